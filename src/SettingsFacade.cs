/*
 * Extends the platform settings facade with curve deletion, deletability checks and curve lookup
 * by type. Each runs through the base CreateAndStartTask with an id summed from a fixed name hash
 * and an input hash. The constructor subscribes to the base SettingsService's CurvesUpdated and
 * re-raises it as this class's own event through HandleEvent, and Dispose removes that handler.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Facade;
using Brimerel.MIP.Reader.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Brimerel.MIP.Reader.Facade
{
    public class SettingsFacade : Platform.Facade.SettingsFacade, IReaderSettingsFacade
    {
        #region Constructor

        public SettingsFacade(IContainer container, TaskScheduler taskScheduler, IFacadeActionManager manager) :
            this(
                container.GetExportedValue<ISettingsService>(),
                container.GetExportedValue<IAuditTrailService>(),
                container.GetExportedValue<IInstrumentService>(),
                 taskScheduler, manager)
        {
        }

        public SettingsFacade(ISettingsService settingsService,
            IAuditTrailService auditTrailService, IInstrumentService instrumentService,
            TaskScheduler taskScheduler, IFacadeActionManager manager) :
            base(settingsService, auditTrailService, instrumentService, taskScheduler, manager)
        {
            // The settings service holds a reference to this facade through this handler until
            // Dispose unsubscribes it.
            SettingsService.CurvesUpdated += SettingsService_CurvesUpdated;
        }


        #endregion

        #region Events

        public event EventHandler<Curve> CurvesUpdated;
        public event EventHandler<GenericEvent<bool>> DeleteCurveEvent;
        public event EventHandler<GenericEvent<IList<Curve>>> GetCurvesEvent;
        #endregion
        #region Implementation
        public Task<bool> DeleteCurve(Curve curve)
        {
            // Keyed by the curve's Id, so two Curve objects sharing an Id produce the same task
            // id.
            var id = nameof(DeleteCurve).GetHashCode() + curve.Id.GetHashCode();

            Func<bool> action = () =>
            {
                try
                {
                    // Any exception thrown here, not only an unrecognized call, comes back as
                    // false.
                    return SettingsService.DeleteCurve(curve.Id);
                }
                catch
                {
                    // Some devices might not recognize this call. For backwards compatibility, we will just return false
                    return false;
                }
            };
            return CreateAndStartTask(id, action, DeleteCurveEvent);
        }

        public Task<bool> CanDeleteCurve(Curve curve)
        {
            var id = nameof(CanDeleteCurve).GetHashCode() + curve.Id.GetHashCode();

            Func<bool> action = () =>
            {
                return SettingsService.CanDeleteCurve(curve.Id);
            };
            // No legacy event is passed for this check.
            return CreateAndStartTask(id, action);
        }

        public Task<IList<Curve>> GetCurves(CurveType type)
        {
            // The id depends only on the curve type, so every request for one type gets the same
            // id.
            var id = nameof(GetCurves).GetHashCode() + type.GetHashCode();

            Func<IList<Curve>> action = () =>
            {
                return SettingsService.GetCurvesOfType(type);
            };
            return CreateAndStartTask(id, action, GetCurvesEvent);
        }        

        #endregion
        #region IDisposable Support


        #region Overrides of DisposableBase

        protected override void Dispose(bool disposing)
        {
            // Handler removal is skipped once _disposed is set, while base.Dispose still runs on
            // every call.
            if (!_disposed)
            {
                if (disposing)
                {
                    SettingsService.CurvesUpdated -= SettingsService_CurvesUpdated;
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion

        #region Event Handlers

        private void SettingsService_CurvesUpdated(object sender, Curve e)
        {
            // Re-raises the updated curve through the base HandleEvent using this class's
            // CurvesUpdated.
            HandleEvent(sender, e, CurvesUpdated);
        }

        #endregion
    }
}
