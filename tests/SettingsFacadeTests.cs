/*
 * Tests a settings facade against the settings service that share one Host: delete results,
 * whether a curve can be deleted, filtering curves by type, and relaying curve events until the
 * facade is disposed.
 */
using Brimerel.MIP.Platform.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;


namespace Brimerel.MIP.Tests
{
    public class SettingsFacadeTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with its own Host and no
        /// stored curves.
        /// </summary>
        private readonly Host _host = new Host();

        [Fact]
        public async Task DeleteCurve_IsTrueForAStoredCurveAndFalseWhenTheServiceThrows()
        {
            var curve = _host.SettingsService.AddCurve(new Curve());

            Assert.True(await _host.SettingsFacade.DeleteCurve(curve));
            // The curve was already removed, so the second delete must yield false rather than let
            // an exception escape the await.
            Assert.False(await _host.SettingsFacade.DeleteCurve(curve));
        }

        [Fact]
        public async Task CanDeleteCurve_AnswersWhetherTheCurveIsStored()
        {
            var curve = _host.SettingsService.AddCurve(new Curve());

            Assert.True(await _host.SettingsFacade.CanDeleteCurve(curve));
            // A curve never added through the service counts as not stored.
            Assert.False(await _host.SettingsFacade.CanDeleteCurve(new Curve()));
        }

        [Fact]
        public async Task GetCurves_ReturnsTheCurvesOfThatTypeOnly()
        {
            var calibration = _host.SettingsService.AddCurve(new Curve { Type = CurveType.Calibration });
            _host.SettingsService.AddCurve(new Curve { Type = CurveType.Standard });

            // Assert.Equal compares sequences, so the result must hold exactly the calibration
            // curve and leave out the Standard one.
            Assert.Equal(new[] { calibration }, await _host.SettingsFacade.GetCurves(CurveType.Calibration));
        }

        [Fact]
        public void CurvesUpdated_IsRelayedUntilDispose()
        {
            var heard = new List<Curve>();
            _host.SettingsFacade.CurvesUpdated += (sender, e) => heard.Add(e);
            var curve = _host.SettingsService.AddCurve(new Curve());

            // After disposal, the next AddCurve must not reach the handler, so heard keeps only
            // the first curve.
            _host.SettingsFacade.Dispose();
            _host.SettingsService.AddCurve(new Curve());

            Assert.Equal(new[] { curve }, heard);
        }
    }
}
