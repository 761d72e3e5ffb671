/*
 * Gives each test a fresh host. It holds one session with two results, one already current and one
 * flagged as needing recalculation. The services are public fields so that tests can drive them
 * directly. Both facades are built over one container and one shared action manager. xUnit creates
 * a new test class instance per test and each instance builds its own Host, so no state carries
 * over between tests.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Facade;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Stubs;
using System;
using System.Threading.Tasks;


namespace Brimerel.MIP.Tests
{
    /// <summary>
    /// Builds both reader facades as a host does: the stand-ins in a container, a
    /// FacadeActionManager and the default scheduler, through the container constructors.
    /// </summary>
    internal class Host
    {
        public readonly Session Session = new Session(Guid.NewGuid(), "sessions/a.mip");
        public readonly ResultTreeNode Done = new ResultTreeNode { Value = 1 };
        /// <summary>
        /// The values 1 and 3 let tests tell the nodes apart; a summary of this node alone averages
        /// to 3.
        /// </summary>
        public readonly ResultTreeNode Stale = new ResultTreeNode { Value = 3, NeedsRecalculation = true };
        public readonly ResultTree Results;
        public readonly SessionService SessionService = new SessionService();
        public readonly ResultService ResultService = new ResultService();
        public readonly SettingsService SettingsService = new SettingsService();
        public readonly ISessionFacade SessionFacade;
        public readonly IReaderSettingsFacade SettingsFacade;

        public Host()
        {
            Results = new ResultTree { Done, Stale };
            ResultService.AddSession(Session, Results);
            var container = new Container(SessionService, ResultService, SettingsService, new ReportingService(),
                new AuditTrailService(), new InstrumentService(), new EntityCopier());
            var manager = new FacadeActionManager();
            SessionFacade = new Reader.Facade.SessionFacade(container, TaskScheduler.Default, manager);
            SettingsFacade = new Reader.Facade.SettingsFacade(container, TaskScheduler.Default, manager);
        }
    }
}
