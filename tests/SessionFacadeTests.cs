/*
 * Drives each operation of the reader session facade against the host's services, checking the
 * awaited answer and, where there is one, the completion event carrying the same object. Result
 * tests follow the recalculation flags of the host's two nodes. Export tests read the reporting
 * service's plain-text output, which starts with the format, the session path and the export
 * types. Settings tests seed curves and k-factors directly on the settings service. The last test
 * checks that relayed service events stop once the facade is disposed.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Stubs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;


namespace Brimerel.MIP.Tests
{
    public class SessionFacadeTests
    {
        private readonly Host _host = new Host();
        /// <summary>
        /// With Summary as the only export type, the exports' bracket reads [Summary], which the
        /// export tests match.
        /// </summary>
        private readonly List<ReportExportType> _types = new List<ReportExportType> { ReportExportType.Summary };

        #region Results

        [Fact]
        public async Task RecalculateResults_ReturnsTheAnswerAndRaisesItsEvent()
        {
            RecalculateResponse heard = null;
            _host.SessionFacade.RecalculateResultsEvent += (sender, e) => heard = e.Data;

            var task = _host.SessionFacade.RecalculateResults(_host.Session);
            var response = await task;

            // The default forceFullRecalc is true, so both nodes come back, current or not, in
            // tree order.
            Assert.Equal(new[] { _host.Done.Id, _host.Stale.Id }, response.RecalculatedIds);
            Assert.Same(response, heard);
            // The facade is expected to run recalculation as a long-running task.
            Assert.True(task.CreationOptions.HasFlag(TaskCreationOptions.LongRunning));
        }

        [Fact]
        public async Task GetItemsToRecalculate_AnswersForTheSession()
        {
            Assert.Equal(new[] { _host.Stale.Id }, await _host.SessionFacade.GetItemsToRecalculate(_host.Session, Guid.NewGuid()));
        }

        [Fact]
        public async Task StepRemoveNeedsRecalculation_AnswersForTheSession()
        {
            var requester = Guid.NewGuid();
            // True while Stale is still flagged; the full recalculation clears every flag, so the
            // same question then answers false.
            Assert.True(await _host.SessionFacade.StepRemoveNeedsRecalculation(_host.Session, requester));

            await _host.SessionFacade.RecalculateResults(_host.Session);

            Assert.False(await _host.SessionFacade.StepRemoveNeedsRecalculation(_host.Session, requester));
        }

        [Fact]
        public async Task GetSummary_SummarisesTheGivenTree()
        {
            // The given one-node tree is summarised, not the session's two-node tree, so the count
            // is 1 and the mean is Stale's value of 3.
            var summary = await _host.SessionFacade.GetSummary(_host.Session, new ResultTree { _host.Stale });

            Assert.Equal(1, summary.Count);
            Assert.Equal(3, summary.Mean);
        }

        [Fact]
        public async Task SetResultDisable_DisablesAndEnablesTheResults()
        {
            var ids = new List<Guid> { _host.Done.Id };

            // Each call changes the one id's state, so both the disable and the re-enable answer
            // true.
            Assert.True(await _host.SessionFacade.SetResultDisable(_host.Session, ids, true));
            Assert.True(_host.SessionService.IsDisabled(_host.Done.Id));
            Assert.True(await _host.SessionFacade.SetResultDisable(_host.Session, ids, false));
            Assert.False(_host.SessionService.IsDisabled(_host.Done.Id));
        }

        #endregion

        #region Exports

        /// <summary>
        /// Several commands share one format: the five PDF-style commands all give a Pdf export,
        /// checked by the first word of the text.
        /// </summary>
        [Theory]
        [InlineData(ExportCommand.ExcelExportType, "Excel")]
        [InlineData(ExportCommand.MipPdfExportType, "Pdf")]
        [InlineData(ExportCommand.AdditionalPdfExportType, "Pdf")]
        [InlineData(ExportCommand.ForensicsPdfExportType, "Pdf")]
        [InlineData(ExportCommand.EmailReview, "Pdf")]
        [InlineData(ExportCommand.AutoLoadingPdfExportType, "Pdf")]
        [InlineData(ExportCommand.MipXmlExportType, "Xml")]
        [InlineData(ExportCommand.MipTxtExportType, "Txt")]
        public async Task GetExportData_GivesTheCommandsExport(ExportCommand command, string kind)
        {
            ExportData heard = null;
            _host.SessionFacade.SessionExportedEvent += (sender, e) => heard = e.Data;

            var export = await _host.SessionFacade.GetExportData(_host.Session, _types, new ReportExportUiData(), command);

            Assert.True(export.Success);
            // Example for MipTxtExportType: the text begins Txt sessions/a.mip [Summary], followed
            // by the id=value pairs of the results.
            Assert.StartsWith(kind + " sessions/a.mip [Summary]", Encoding.UTF8.GetString(export.SessionExportData));
            Assert.Same(export, heard);
        }

        [Fact]
        public async Task GetExportData_FillsTheTemplateOrFailsWithAMessage()
        {
            // The template must be a real file because the template export reads it from disk;
            // deleting it before the second call turns the same name into a template that is not
            // found.
            var template = Path.GetTempFileName();
            File.WriteAllText(template, "TEMPLATE ");

            var filled = await _host.SessionFacade.GetExportData(_host.Session, _types, new ReportExportUiData(),
                ExportCommand.AutoLoadingExcelExportType, template);
            File.Delete(template);
            var missing = await _host.SessionFacade.GetExportData(_host.Session, _types, new ReportExportUiData(),
                ExportCommand.AutoLoadingExcelExportType, template);

            Assert.True(filled.Success);
            // The filled export is the template's bytes followed by the Excel export, hence the
            // TEMPLATE prefix.
            Assert.StartsWith("TEMPLATE Excel sessions/a.mip", Encoding.UTF8.GetString(filled.SessionExportData));
            Assert.Contains(template, filled.Message);
            Assert.False(missing.Success);
            Assert.Null(missing.SessionExportData);
            Assert.StartsWith("Template not found", missing.Message);
        }

        [Fact]
        public void GetExportData_IsNullWithoutTemplateOrForAnUnmatchedCommand()
        {
            // Called without await: a blank template name under AutoLoadingExcelExportType, and
            // the value 99, which matches no ExportCommand member, both give a null task rather
            // than a failed ExportData.
            Assert.Null(_host.SessionFacade.GetExportData(_host.Session, _types, new ReportExportUiData(),
                ExportCommand.AutoLoadingExcelExportType, " "));
            Assert.Null(_host.SessionFacade.GetExportData(_host.Session, _types, new ReportExportUiData(), (ExportCommand)99));
        }

        [Fact]
        public async Task VerifyExcelFile_MatchesTheExcelExportOfThePath()
        {
            var export = await _host.SessionFacade.GetExportData(_host.Session, _types, new ReportExportUiData(),
                ExportCommand.ExcelExportType);

            // Verification matches by the session's loaded path: the reporting service keeps the
            // last Excel export for each path, and any other bytes fail.
            Assert.True(await _host.SessionFacade.VerifyExcelFile("sessions/a.mip", export.SessionExportData));
            Assert.False(await _host.SessionFacade.VerifyExcelFile("sessions/a.mip", new byte[] { 1 }));
        }

        [Fact]
        public async Task ExportVerificationResults_ExportsThePathsVerification()
        {
            var export = await _host.SessionFacade.GetExportData(_host.Session, _types, new ReportExportUiData(),
                ExportCommand.ExcelExportType);

            var verification = Encoding.UTF8.GetString(
                await _host.SessionFacade.ExportVerificationResults(_host.Session, new ReportExportUiData(), export.SessionExportData));

            // The verdict word leads the text, then the session's path; Stale's pair, its id
            // followed by =3, shows that the session's results are included.
            Assert.StartsWith("Verified sessions/a.mip", verification);
            Assert.Contains(_host.Stale.Id + "=3", verification);
        }

        #endregion

        #region Settings

        [Fact]
        public async Task SaveCurve_StoresTheCurveAndRaisesItsEvent()
        {
            Curve heard = null;
            _host.SessionFacade.CurveSavedEvent += (sender, e) => heard = e.Data;
            var curve = new Curve { Type = CurveType.Calibration };

            // SaveCurve gives back the very curve passed in.
            Assert.Same(curve, await _host.SessionFacade.SaveCurve(curve));
            Assert.Same(curve, heard);
            Assert.Equal(new[] { curve }, _host.SettingsService.GetCurvesOfType(CurveType.Calibration));
        }

        [Fact]
        public async Task GetCompatibleCurves_ReturnsTheMatchingCurves()
        {
            var match = _host.SettingsService.AddCurve(new Curve
            {
                TechnologyType = MeasurementSuperTechnologyType.Fluorescence,
                InstrumentType = InstrumentType.Imager
            });
            // This curve keeps the default InstrumentType, Reader, so only the first curve matches
            // both the technology and the instrument.
            _host.SettingsService.AddCurve(new Curve { TechnologyType = MeasurementSuperTechnologyType.Fluorescence });

            Assert.Equal(new[] { match }, await _host.SessionFacade.GetCompatibleCurves(
                MeasurementSuperTechnologyType.Fluorescence, InstrumentType.Imager));
        }

        [Fact]
        public async Task GetKFactors_ReturnsTheHeldKFactors()
        {
            var kFactor = new KFactor { Value = 1.2 };
            // Seeded directly on the service, so the facade has exactly one k-factor to return.
            _host.SettingsService.AddKFactor(kFactor);

            Assert.Equal(new[] { kFactor }, await _host.SessionFacade.GetKFactors());
        }

        #endregion

        [Fact]
        public async Task ServiceEvents_AreRelayedUntilDispose()
        {
            var heard = new List<object>();
            _host.SessionFacade.CalculationReady += (sender, e) => heard.Add(e);
            _host.SessionFacade.CalculationsUpdated += (sender, e) => heard.Add(e);
            _host.SessionFacade.CurvesUpdated += (sender, e) => heard.Add(e);
            _host.SessionFacade.KFactorsUpdated += (sender, e) => heard.Add(e);
            var curve = new Curve();
            var kFactor = new KFactor();

            // With forceFullRecalc false only Stale is recalculated, giving one CalculationReady
            // for Stale and one CalculationsUpdated carrying the whole tree.
            await _host.SessionFacade.RecalculateResults(_host.Session, forceFullRecalc: false);
            _host.SettingsService.AddCurve(curve);
            _host.SettingsService.AddKFactor(kFactor);
            // The service calls after Dispose still raise their events, but none of them reaches
            // heard.
            _host.SessionFacade.Dispose();
            _host.ResultService.RecalculateResults(_host.Session, Guid.Empty, true, false);
            _host.SettingsService.AddCurve(new Curve());
            _host.SettingsService.AddKFactor(new KFactor());

            // The order follows the calls: node, tree, curve, then k-factor.
            Assert.Equal(new object[] { _host.Stale, _host.Results, curve, kFactor }, heard);
        }
    }
}
