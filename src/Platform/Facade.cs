/*
 * Supplies the base that facades build on: each operation runs as a task on a given scheduler.
 * FacadeActionManager matches requests by an integer id, so a caller whose id matches a running
 * task gets that task. A continuation drops the entry once its task ends, so a later request with
 * that id starts fresh. FacadeBase raises an optional completion event inside the task, and
 * HandleEvent forwards service events to a facade's own handlers. The abstract SessionFacade and
 * SettingsFacade keep only the one service each exposes to subclasses.
 */
using Brimerel.MIP.Platform.Domain;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;


namespace Brimerel.MIP.Platform.Facade
{
    /// <summary>
    /// Dispose only sets the flag through the virtual overload; subclasses override Dispose(bool)
    /// to release their own resources and call the base to keep _disposed set.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        protected bool _disposed;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            _disposed = true;
        }
    }

    /// <summary>
    /// Matches repeated facade requests by task id, so a request whose id matches a running task
    /// gets that task instead of starting another.
    /// </summary>
    public interface IFacadeActionManager
    {
        Task<T> GetOrStart<T>(int id, Func<Task<T>> start);
    }

    public class FacadeActionManager : IFacadeActionManager
    {
        /// <summary>
        /// Maps each task id to the last task started for it; all access locks on the dictionary
        /// itself, both here and in the removal continuation.
        /// </summary>
        private readonly Dictionary<int, Task> _running = new Dictionary<int, Task>();

        public Task<T> GetOrStart<T>(int id, Func<Task<T>> start)
        {
            lock (_running)
            {
                // A stored task is reused only while it is still running and its result type
                // matches T. Example: with id 5 running as a Task<Curve>, GetOrStart<bool>(5, ...)
                // falls through, starts a new task and overwrites the entry.
                if (_running.TryGetValue(id, out var running) && running is Task<T> typed && !typed.IsCompleted)
                {
                    return typed;
                }
                // start runs inside the lock, so it should only create and schedule the task, not
                // wait on anything that needs this lock.
                var task = start();
                _running[id] = task;
                // Removes the entry only if it still holds this task, so a newer task stored under
                // the same id after an overwrite is left in place.
                task.ContinueWith(ended =>
                {
                    lock (_running)
                    {
                        if (_running.TryGetValue(id, out var current) && current == ended)
                        {
                            _running.Remove(id);
                        }
                    }
                }, TaskScheduler.Default);
                return task;
            }
        }
    }

    /// <summary>
    /// Runs facade operations as tasks on the host's scheduler, through the host's action manager,
    /// and relays service events to the facade's subscribers.
    /// </summary>
    public abstract class FacadeBase : DisposableBase
    {
        #region Fields

        private readonly TaskScheduler _taskScheduler;
        private readonly IFacadeActionManager _manager;

        #endregion

        #region Constructor

        protected FacadeBase(TaskScheduler taskScheduler, IFacadeActionManager manager)
        {
            _taskScheduler = taskScheduler;
            _manager = manager;
        }

        #endregion

        #region Tasks and events

        /// <summary>
        /// Starts the action, or returns the running task of the same id. The completed event is
        /// raised with the result before the task completes; an action that throws faults the task
        /// and raises nothing.
        /// </summary>
        protected Task<T> CreateAndStartTask<T>(int id, Func<T> action, EventHandler<GenericEvent<T>> completedEvent = null,
            bool longRunning = false)
        {
            // LongRunning is a hint, which the default scheduler honours by giving the work its
            // own thread; the session facade tests expect it on RecalculateResults.
            var options = longRunning ? TaskCreationOptions.LongRunning : TaskCreationOptions.None;
            // When the id matches a running task, this call's action and event never run: the
            // caller gets the first call's task and result, even if its own arguments differ.
            return _manager.GetOrStart(id, () => Task.Factory.StartNew(() =>
            {
                var result = action();
                // The event runs on the task's thread before the task completes, so handlers see
                // the result before awaiters do; a handler that throws faults the task even though
                // the action succeeded.
                completedEvent?.Invoke(this, new GenericEvent<T>(result));
                return result;
            }, CancellationToken.None, options, _taskScheduler));
        }

        /// <summary>
        /// Passes the service's sender through unchanged, so subscribers see the service, not the
        /// facade, as the sender.
        /// </summary>
        protected void HandleEvent<T>(object sender, T e, EventHandler<T> handler)
        {
            handler?.Invoke(sender, e);
        }

        #endregion
    }

    public abstract class SessionFacade : FacadeBase
    {
        protected SessionFacade(ISessionService sessionService, ISettingsService settingsService,
            IAuditTrailService auditTrailService, IReportingService reportingService, TaskScheduler taskScheduler,
            IFacadeActionManager manager, IEntityCopier copier) : base(taskScheduler, manager)
        {
            SessionService = sessionService;
        }

        protected ISessionService SessionService { get; }

        /// <summary>
        /// A concrete session facade must implement these; ISessionFacade declares the same
        /// signatures.
        /// </summary>
        public abstract Task<ExportData> GetExportData(Session session, List<ReportExportType> exportTypes, ReportExportUiData uiData,
            ExportCommand reportType, string templateFileName = default(string));

        public abstract Task<bool> VerifyExcelFile(string path, byte[] verificationFileStream);

        public abstract Task<byte[]> ExportVerificationResults(Session session, ReportExportUiData uiData, byte[] verificationFileStream);
    }

    public abstract class SettingsFacade : FacadeBase
    {
        protected SettingsFacade(ISettingsService settingsService, IAuditTrailService auditTrailService,
            IInstrumentService instrumentService, TaskScheduler taskScheduler, IFacadeActionManager manager)
            : base(taskScheduler, manager)
        {
            SettingsService = settingsService;
        }

        protected ISettingsService SettingsService { get; }
    }
}
