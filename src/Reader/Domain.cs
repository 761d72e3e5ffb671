/*
 * Declares the reader's back-end contracts and the facade interfaces that callers hold.
 * IResultService recalculates a session's result tree and raises events per node and per tree.
 * IReportingService extends the platform's empty reporting contract with one method per export
 * format, plus Excel verification. ISessionFacade turns these service calls into tasks, pairs each
 * with a completion event carrying its result, and also relays the service events.
 * IReaderSettingsFacade does the same for curve deletion and listing.
 */
using Brimerel.MIP.Platform.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Brimerel.MIP.Reader.Domain
{
    #region Services

    public interface IResultService
    {
        event EventHandler<IResultTreeNode> CalculationReady;
        event EventHandler<IResultTree> CalculationsUpdated;

        RecalculateResponse RecalculateResults(Session session, Guid requesterId, bool forceFullRecalc, bool bypassActualCalculation);
        IEnumerable<Guid> GetItemsToRecalculate(Session session, Guid requesterId);
        bool StepRemoveNeedsRecalculation(Session session, Guid requesterId);

        /// <summary>
        /// Summarises the tree, leaving out the excluded result ids; null excludes none.
        /// </summary>
        SummaryResponse GetSummary(Session session, IResultTree resultTree, ICollection<Guid> excludedIds);

        IResultTree GetResultForSession(Session session);
    }

    public interface IReportingService : Platform.Domain.IReportingService
    {
        /// <summary>
        /// Every export method receives the result service itself rather than a tree, so the
        /// reporting side fetches the session's results on its own.
        /// </summary>
        byte[] GetExcelExport(Session session, List<ReportExportType> exportTypes, ReportExportUiData uiData, IResultService resultService);
        /// <summary>
        /// Follows the Try pattern: the bool tells success and message carries the reason, instead
        /// of an exception.
        /// </summary>
        bool TryGetExcelExportToTemplate(Session session, List<ReportExportType> exportTypes, ReportExportUiData uiData,
            IResultService resultService, string templateFileName, out byte[] data, out string message);
        byte[] GetPdfExport(Session session, List<ReportExportType> exportTypes, ReportExportUiData uiData, IResultService resultService);
        byte[] GetXmlExport(Session session, List<ReportExportType> exportTypes, ReportExportUiData uiData, IResultService resultService);
        byte[] GetTxtExport(Session session, List<ReportExportType> exportTypes, ReportExportUiData uiData, IResultService resultService);
        bool VerifyExcelFile(string path, byte[] verificationFileStream);
        /// <summary>
        /// Takes a path and a tree where ISessionFacade's method takes a session; the tests expect
        /// the path used to be the session's loaded path.
        /// </summary>
        byte[] ExportVerificationResults(string path, IResultTree results, ReportExportUiData uiData, byte[] verificationFileStream);
    }

    #endregion

    #region Data

    /// <summary>
    /// NeedsRecalculation is the only settable member, so recalculation works by changing this flag
    /// in place on nodes the tree already holds.
    /// </summary>
    public interface IResultTreeNode
    {
        Guid Id { get; }
        double Value { get; }
        bool NeedsRecalculation { get; set; }
    }

    public interface IResultTree : IEnumerable<IResultTreeNode>
    {
    }

    public class SummaryResponse
    {
        public int Count { get; set; }
        public double Mean { get; set; }
    }

    public class RecalculateResponse
    {
        public IList<Guid> RecalculatedIds { get; set; }
    }

    #endregion

    #region Facades

    /// <summary>
    /// The reader session facade as its callers hold it.
    /// </summary>
    public interface ISessionFacade : IDisposable
    {
        /// <summary>
        /// Service events relayed by the facade; the session facade tests expect relaying to stop
        /// after Dispose.
        /// </summary>
        event EventHandler<IResultTreeNode> CalculationReady;
        event EventHandler<IResultTree> CalculationsUpdated;
        event EventHandler<Curve> CurvesUpdated;
        event EventHandler<KFactor> KFactorsUpdated;
        /// <summary>
        /// Completion events, one per operation, each carrying that operation's result; the tests
        /// expect the carried object to be the same instance the task returns, and no event when
        /// the operation throws.
        /// </summary>
        event EventHandler<GenericEvent<bool>> SetResultDisableEvent;
        event EventHandler<GenericEvent<SummaryResponse>> GetSummaryEvent;
        event EventHandler<GenericEvent<RecalculateResponse>> RecalculateResultsEvent;
        event EventHandler<GenericEvent<IEnumerable<Guid>>> GetItemsToRecalculateEvent;
        event EventHandler<GenericEvent<Curve>> CurveSavedEvent;
        event EventHandler<GenericEvent<IList<Curve>>> GetCurvesEvent;
        event EventHandler<GenericEvent<IEnumerable<KFactor>>> GetKFactorsEvent;
        event EventHandler<GenericEvent<ExportData>> SessionExportedEvent;
        event EventHandler<GenericEvent<bool>> VerifyExcelFileEvent;
        event EventHandler<GenericEvent<byte[]>> ExportVerificationResultsEvent;

        /// <summary>
        /// forceFullRecalc defaults to true, so a call that passes only a session recalculates
        /// every result; the tests' default call reports both of the host's nodes.
        /// </summary>
        Task<RecalculateResponse> RecalculateResults(Session session, Guid requesterId = default(Guid), bool forceFullRecalc = true,
            bool bypassActualCalculation = false);
        Task<IEnumerable<Guid>> GetItemsToRecalculate(Session session, Guid requesterId);
        Task<bool> StepRemoveNeedsRecalculation(Session session, Guid requesterId);
        /// <summary>
        /// Summarises the tree passed in rather than the session's stored tree; the tests pass a
        /// one-node tree and get a count of 1.
        /// </summary>
        Task<SummaryResponse> GetSummary(Session session, IResultTree resultTree);
        Task<bool> SetResultDisable(Session session, List<Guid> resultId, bool disabled);
        /// <summary>
        /// The tests expect a null task, not a faulted one, when the command has no export or the
        /// template name is blank, so callers check before awaiting.
        /// </summary>
        Task<ExportData> GetExportData(Session session, List<ReportExportType> exportTypes, ReportExportUiData uiData,
            ExportCommand reportType, string templateFileName = default(string));
        Task<bool> VerifyExcelFile(string path, byte[] verificationFileStream);
        Task<byte[]> ExportVerificationResults(Session session, ReportExportUiData uiData, byte[] verificationFileStream);
        /// <summary>
        /// Saving a curve sits on this facade while listing and deletion sit on the settings
        /// facade; both reach the same settings service in the tests' host.
        /// </summary>
        Task<Curve> SaveCurve(Curve curve);
        Task<IList<Curve>> GetCompatibleCurves(MeasurementSuperTechnologyType technologyType, InstrumentType instrumentType);
        Task<IEnumerable<KFactor>> GetKFactors();
    }

    /// <summary>
    /// The reader settings facade as its callers hold it.
    /// </summary>
    public interface IReaderSettingsFacade : IDisposable
    {
        /// <summary>
        /// Relayed from the settings service, like the session facade's event of the same name.
        /// </summary>
        event EventHandler<Curve> CurvesUpdated;
        event EventHandler<GenericEvent<bool>> DeleteCurveEvent;
        event EventHandler<GenericEvent<IList<Curve>>> GetCurvesEvent;

        /// <summary>
        /// These take the whole Curve, though the settings service works by id.
        /// </summary>
        Task<bool> DeleteCurve(Curve curve);
        Task<bool> CanDeleteCurve(Curve curve);
        Task<IList<Curve>> GetCurves(CurveType type);
    }

    #endregion
}
