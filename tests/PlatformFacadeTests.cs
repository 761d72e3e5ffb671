/*
 * Checks FacadeBase and FacadeActionManager through the session facade. A request repeated while
 * its task is running shares that task, and an action that throws faults its task without raising
 * the completion event.
 */
using Brimerel.MIP.Platform.Domain;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;


namespace Brimerel.MIP.Tests
{
    public class PlatformFacadeTests
    {
        private readonly Host _host = new Host();

        [Fact]
        public async Task ARunningTaskIsSharedByItsId_AndAnEndedOneRunsAgain()
        {
            var gate = new ManualResetEventSlim();
            // Blocking in the settings service's event handler keeps the first SaveCurve task
            // running, so the second call arrives while it is still in the manager.
            _host.SettingsService.CurvesUpdated += (sender, e) => gate.Wait();
            var curve = new Curve { Type = CurveType.Calibration };

            var first = _host.SessionFacade.SaveCurve(curve);
            var second = _host.SessionFacade.SaveCurve(curve);
            gate.Set();
            await first;
            var third = _host.SessionFacade.SaveCurve(curve);
            await third;

            Assert.Same(first, second);
            Assert.NotSame(first, third);
            // Two saves, not three: the shared second call never ran its own action.
            Assert.Equal(2, _host.SettingsService.GetCurvesOfType(CurveType.Calibration).Count);
        }

        [Fact]
        public async Task AThrowingActionFaultsTheTaskAndRaisesNoEvent()
        {
            var heard = false;
            _host.SessionFacade.RecalculateResultsEvent += (sender, e) => heard = true;

            // The new session is not in the result service, so its lookup throws inside the task.
            await Assert.ThrowsAsync<KeyNotFoundException>(
                () => _host.SessionFacade.RecalculateResults(new Session(System.Guid.NewGuid(), "sessions/b.mip")));

            Assert.False(heard);
        }
    }
}
