/*
 * Wraps reader-side session, result, export and curve or K-factor operations as tasks, extending
 * the platform session facade. Each public operation sums the hash of a fixed name with hashes of
 * one or more inputs into an integer id. It wraps the matching service call in a lambda and passes
 * both, usually with a GenericEvent-typed legacy event, to the base CreateAndStartTask. Result and
 * settings service events are subscribed in the constructor and re-raised as this class's own
 * events through the base HandleEvent. Dispose removes those four subscriptions, so construction
 * and disposal must stay paired.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Facade;
using Brimerel.MIP.Reader.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Brimerel.MIP.Reader.Facade
{
    public class SessionFacade : Brimerel.MIP.Platform.Facade.SessionFacade, Reader.Domain.ISessionFacade
    {
        #region Fields

        /// <summary>
        /// Kept alongside the base class's copies; the result service is the only one here that the
        /// base constructor is not given.
        /// </summary>
        private readonly ISessionService _sessionService;
        private readonly IAuditTrailService _auditTrailService;
        private readonly Reader.Domain.IReportingService _reportingService;
        private readonly IResultService _resultService;
        private readonly ISettingsService _settingsService;

        #endregion

        #region Constructor

        /// <summary>
        /// Resolves every service and the entity copier from the container in argument order, then
        /// defers to the main constructor, which does all the wiring.
        /// </summary>
        public SessionFacade(IContainer container, TaskScheduler taskScheduler, IFacadeActionManager manager) :
            this(
                container.GetExportedValue<ISessionService>(),
                container.GetExportedValue<IResultService>(),
                container.GetExportedValue<ISettingsService>(),
                container.GetExportedValue<IAuditTrailService>(),
                container.GetExportedValue<Reader.Domain.IReportingService>(),
                taskScheduler,
                manager,
                container.GetExportedValue<IEntityCopier>())
        {
        }

        public SessionFacade(ISessionService sessionService, IResultService resultService
            , ISettingsService settingsService, IAuditTrailService auditTrailService, Reader.Domain.IReportingService reportingService
           , TaskScheduler taskScheduler, IFacadeActionManager manager, IEntityCopier copier)
            : base(sessionService, settingsService, auditTrailService, reportingService, taskScheduler, manager, copier)
        {
            _resultService = resultService;
            // Once subscribed, the result service holds a reference to this facade until Dispose
            // removes these handlers.
            _resultService.CalculationReady += _resultService_CalculationReady;
            _resultService.CalculationsUpdated += _resultService_CalculationsUpdated;

            #region Save off locally

            _sessionService = sessionService;
            _auditTrailService = auditTrailService;
            _reportingService = reportingService;
            _settingsService = settingsService;
            #endregion

            // Settings changes are forwarded like result events, so these two subscriptions need
            // matching removals in Dispose.
            _settingsService.CurvesUpdated += _settingsService_CurvesUpdated;
            _settingsService.KFactorsUpdated += _settingsService_KFactorsUpdated;
        }

        #endregion
        #region Events

        /// <summary>
        /// These four are raised only from the forwarded service events, never by the task-based
        /// methods below.
        /// </summary>
        public event EventHandler<IResultTreeNode> CalculationReady;
        public event EventHandler<IResultTree> CalculationsUpdated;

        public event EventHandler<Curve> CurvesUpdated;
        public event EventHandler<KFactor> KFactorsUpdated;
        #region Legacy Events

        /// <summary>
        /// Each legacy event is handed to CreateAndStartTask by the method whose result type
        /// matches its GenericEvent payload.
        /// </summary>
        public event EventHandler<GenericEvent<bool>> SetResultDisableEvent;
        public event EventHandler<GenericEvent<SummaryResponse>> GetSummaryEvent;
        public event EventHandler<GenericEvent<RecalculateResponse>> RecalculateResultsEvent;
        public event EventHandler<GenericEvent<IEnumerable<Guid>>> GetItemsToRecalculateEvent;
        public event EventHandler<GenericEvent<Curve>> CurveSavedEvent;
        public event EventHandler<GenericEvent<IList<Curve>>> GetCurvesEvent;
        public event EventHandler<GenericEvent<IEnumerable<KFactor>>> GetKFactorsEvent;
        public event EventHandler<GenericEvent<ExportData>> SessionExportedEvent;
        public event EventHandler<GenericEvent<bool>> VerifyExcelFileEvent;
        public event EventHandler<GenericEvent<byte[]>> ExportVerificationResultsEvent;
        #endregion

        #endregion
        #region Implementation

        public Task<RecalculateResponse>
            RecalculateResults(Session session, Guid requesterId = default(Guid), bool forceFullRecalc = true
            , bool bypassActualCalculation = false)
        {
            // The id depends only on the method name and the session id, so requests for one
            // session from different requesters get the same id.
            var id = nameof(RecalculateResults).GetHashCode() + session.Id.GetHashCode();
            Func<RecalculateResponse> action = () =>
            {
                return _resultService.RecalculateResults(session, requesterId, forceFullRecalc
                    , bypassActualCalculation);
            };
            // This is the only call in this class that passes true as the last argument.
            return CreateAndStartTask(id, action, RecalculateResultsEvent, true);
        }

        public Task<IEnumerable<Guid>> GetItemsToRecalculate(Session session, Guid requesterId)
        {
            // Keyed by requester rather than session, so one requester working on two sessions
            // gets the same id.
            var id = nameof(GetItemsToRecalculate).GetHashCode() + requesterId.GetHashCode();
            Func<IEnumerable<Guid>> action = () =>
            {
                return _resultService.GetItemsToRecalculate(session, requesterId);
            };
            return CreateAndStartTask(id, action, GetItemsToRecalculateEvent, false);
        }

        public Task<bool> StepRemoveNeedsRecalculation(Session session, Guid requesterId)
        {
            var id = nameof(StepRemoveNeedsRecalculation).GetHashCode() + requesterId.GetHashCode();
            Func<bool> action = () =>
            {
                return _resultService.StepRemoveNeedsRecalculation(session, requesterId);
            };
            // No legacy event is passed for this operation.
            return CreateAndStartTask(id, action, null, false);
        }

        public Task<SummaryResponse> GetSummary(Session session, IResultTree resultTree)
        {
            // A fixed string is used instead of nameof, so renaming this method does not change
            // its id.
            var id = "GetReplicateSummary".GetHashCode() + session.Id.GetHashCode();
            Func<SummaryResponse> action = () =>
            {
                // Null is passed for the service's third parameter.
                return _resultService.GetSummary(session, resultTree, null);
            };
            return CreateAndStartTask(id, action, GetSummaryEvent, false);
        }
        public Task<bool> SetResultDisable(Session session, List<Guid> resultId, bool disabled)
        {
            // List<Guid> does not override GetHashCode, so the id follows the list instance, not
            // its contents. For example, two new lists holding the same Guids give different ids,
            // while true and false add 1 and 0.
            var id = nameof(SetResultDisable).GetHashCode() + resultId.GetHashCode() + disabled.GetHashCode();
            Func<bool> action = () =>
            {
                // Goes through the base class's SessionService property.
                return SessionService.SetResultDisable(session, resultId, disabled);
            };
            return CreateAndStartTask(id, action, SetResultDisableEvent, false);
        }

        /// <summary>
        /// Picks the reporting call by reportType and keys each task by a fixed export name plus
        /// the session's loaded path. Two sessions loaded from the same path therefore share an id.
        /// A null path throws here, before any task exists.
        /// </summary>
        public override Task<ExportData> GetExportData(Session session, List<ReportExportType> exportTypes, ReportExportUiData uiData,
            ExportCommand reportType, string templateFileName = default(string))
        {
            var path = session.GetLoadedPath();
            switch (reportType)
            {
                case ExportCommand.ExcelExportType:
                    {
                        var id = "GetExcelExport".GetHashCode() + path.GetHashCode();
                        Func<ExportData> action = () =>
                        {
                            // The result service is handed to the reporting service with the
                            // export inputs, and Success is set true once GetExcelExport returns.
                            byte[] data = _reportingService.GetExcelExport(session, exportTypes, uiData, _resultService);
                            return new ExportData() { SessionExportData = data, Success = true };
                        };
                        return CreateAndStartTask(id, action, SessionExportedEvent, false);
                    }
                case ExportCommand.AutoLoadingExcelExportType:
                    // A blank or whitespace template name reaches the break, and the method then
                    // returns null instead of a task.
                    if (!string.IsNullOrWhiteSpace(templateFileName))
                    {
                        var id = "GetAutoLoadingExcelExport".GetHashCode() + path.GetHashCode();
                        Func<ExportData> action = () =>
                        {
                            // Success, data and message all come from the Try call, so a failed
                            // template export still completes, with Success false and its message.
                            bool success = _reportingService.TryGetExcelExportToTemplate(session, exportTypes, uiData, _resultService,
                                templateFileName, out var data, out var msg);
                            return new ExportData() { SessionExportData = data, Message = msg, Success = success };
                        };
                        return CreateAndStartTask(id, action, SessionExportedEvent, false);
                    }
                    break;
                // All five commands share one call and one id prefix. For example, a
                // MipPdfExportType request and an EmailReview request for the same path get equal
                // ids.
                case ExportCommand.MipPdfExportType:
                case ExportCommand.AdditionalPdfExportType:
                case ExportCommand.ForensicsPdfExportType:
                case ExportCommand.EmailReview:
                case ExportCommand.AutoLoadingPdfExportType:
                    {
                        var id = "GetPdfExport".GetHashCode() + path.GetHashCode();
                        Func<ExportData> action = () =>
                        {
                            byte[] data = _reportingService.GetPdfExport(session, exportTypes, uiData, _resultService);
                            return new ExportData() { SessionExportData = data, Success = true };
                        };
                        return CreateAndStartTask(id, action, SessionExportedEvent, false);
                    }
                case ExportCommand.MipXmlExportType:
                    {
                        var id = "GetXmlExport".GetHashCode() + path.GetHashCode();
                        Func<ExportData> action = () =>
                        {
                            byte[] data = _reportingService.GetXmlExport(session, exportTypes, uiData, _resultService);
                            return new ExportData() { SessionExportData = data, Success = true };
                        };
                        return CreateAndStartTask(id, action, SessionExportedEvent, false);
                    }
                case ExportCommand.MipTxtExportType:
                    {
                        var id = "GetTxtExport".GetHashCode() + path.GetHashCode();
                        Func<ExportData> action = () =>
                        {
                            byte[] data = _reportingService.GetTxtExport(session, exportTypes, uiData, _resultService);
                            return new ExportData() { SessionExportData = data, Success = true };
                        };
                        return CreateAndStartTask(id, action, SessionExportedEvent, false);
                    }
            }
            // Reached by an auto-loading Excel request with no template, or by any reportType not
            // listed above. Callers receive null here, not a task.
            return null;
        }

        public override Task<bool> VerifyExcelFile(string path, byte[] verificationFileStream)
        {
            // Keyed by the path only; the verification bytes do not enter the id.
            var id = nameof(VerifyExcelFile).GetHashCode() + path.GetHashCode();
            Func<bool> action = () =>
            {
                return _reportingService.VerifyExcelFile(path, verificationFileStream);
            };
            return CreateAndStartTask(id, action, VerifyExcelFileEvent, false);
        }

        public override Task<byte[]> ExportVerificationResults(Session session, ReportExportUiData uiData, byte[] verificationFileStream)
        {
            var path = session.GetLoadedPath();
            var id = nameof(ExportVerificationResults).GetHashCode() + path.GetHashCode();
            Func<byte[]> action = () =>
            {
                // The session's results are fetched inside the lambda, so they are read when the
                // task runs, not when this method is called.
                return _reportingService.ExportVerificationResults(path, 
                    _resultService.GetResultForSession(session), uiData, verificationFileStream);
            };
            return CreateAndStartTask(id, action, ExportVerificationResultsEvent, false);
        }

        public Task<Curve> SaveCurve(Curve curve)
        {
            var id = nameof(SaveCurve).GetHashCode() + curve.GetHashCode();
            Func<Curve> action = () =>
            {
                return _settingsService.AddCurve(curve);
            };
            // This method and the two below use the overload without the final bool argument.
            return CreateAndStartTask(id, action, CurveSavedEvent);
        }

        public Task<IList<Curve>> GetCompatibleCurves(MeasurementSuperTechnologyType technologyType, InstrumentType instrumentType)
        {
            // The two enum hashes are summed. For int-backed enums, whose hash is their value, the
            // pairs (1,2) and (2,1) give equal ids.
            var id = nameof(GetCompatibleCurves).GetHashCode() + technologyType.GetHashCode() + instrumentType.GetHashCode();
            Func<IList<Curve>> action = () =>
            {
                return _settingsService.GetCompatibleCurves(technologyType, instrumentType);
            };
            return CreateAndStartTask(id, action, GetCurvesEvent);
        }

        public Task<IEnumerable<KFactor>> GetKFactors()
        {
            // There are no inputs, so every call uses the same id.
            int id = nameof(GetKFactors).GetHashCode();
            Func<IEnumerable<KFactor>> action = () =>
            {
                return _settingsService.GetKFactors();
            };
            return CreateAndStartTask(id, action, GetKFactorsEvent);
        }


        #endregion
        #region IDisposable Support


        #region Overrides of DisposableBase

        /// <summary>
        /// The four handlers are detached only on a disposing call made before _disposed is set.
        /// base.Dispose runs either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // This removal mirrors the constructor's subscriptions. Leaving one out would
                    // keep this facade reachable from that service and still re-raising its event.
                    _resultService.CalculationReady -= _resultService_CalculationReady;
                    _resultService.CalculationsUpdated -= _resultService_CalculationsUpdated;
                    _settingsService.CurvesUpdated -= _settingsService_CurvesUpdated;
                    _settingsService.KFactorsUpdated -= _settingsService_KFactorsUpdated;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion

        #region Event Handlers

        /// <summary>
        /// if there is a script calculation ready or all are complete, pass it along
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _resultService_CalculationReady(object sender, IResultTreeNode e)
        {
            // Re-raises the node through the base HandleEvent using this class's CalculationReady.
            HandleEvent(sender, e, CalculationReady);
        }

        /// <summary>
        /// if there is a script calculation ready or all are complete, pass it along
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _resultService_CalculationsUpdated(object sender, IResultTree e)
        {
            // Re-raises the whole tree through HandleEvent using CalculationsUpdated.
            HandleEvent(sender, e, CalculationsUpdated);
        }

        private void _settingsService_CurvesUpdated(object sender, Curve e)
        {
            // Curve and K-factor changes from the settings service are forwarded the same way as
            // result events.
            HandleEvent(sender, e, CurvesUpdated);
        }

        private void _settingsService_KFactorsUpdated(object sender, KFactor e)
        {
            HandleEvent(sender, e, KFactorsUpdated);
        }


        #endregion
    }
}
