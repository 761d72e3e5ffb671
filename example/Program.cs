/*
 * Builds a session with a two-node result tree and registers the services in a container. It then
 * opens the reader session and settings facades over the default scheduler and one shared action
 * manager, and subscribes to their relayed events. Next it awaits a recalculation, a summary, a
 * text export, a curve save, a curve listing and a curve deletion in turn, printing each answer.
 * The using block disposes both facades once these calls finish.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Facade;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Facade;
using Brimerel.MIP.Stubs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;


namespace Brimerel.MIP.Example
{
    /// <summary>
    /// Starts both reader facades as a host does, on the stand-ins of stubs/, and prints what a few
    /// operations give back.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            var session = new Session(Guid.NewGuid(), "sessions/plate-1.mip");
            var results = new ResultService();
            // Only the second node is flagged as needing recalculation, which is what a
            // recalculation with forceFullRecalc false selects in this ResultService.
            results.AddSession(session, new ResultTree
            {
                new ResultTreeNode { Value = 1.5 },
                new ResultTreeNode { Value = 2.5, NeedsRecalculation = true }
            });
            // Each service is exported under its interface, so the facades' container constructors
            // resolve them by type.
            var container = new Container(new SessionService(), results, new SettingsService(), new ReportingService(),
                new AuditTrailService(), new InstrumentService(), new EntityCopier());
            // Both facades share this manager, so its table of running tasks by id spans both of
            // them.
            var manager = new FacadeActionManager();

            using (ISessionFacade sessionFacade = new Reader.Facade.SessionFacade(container, TaskScheduler.Default, manager))
            using (IReaderSettingsFacade settingsFacade = new Reader.Facade.SettingsFacade(container, TaskScheduler.Default, manager))
            {
                sessionFacade.CalculationReady += (sender, node) => Console.WriteLine($"Calculation ready: {node.Id} = {node.Value}");
                settingsFacade.CurvesUpdated += (sender, curve) => Console.WriteLine($"Curves updated: {curve.Id}");

                var recalculated = await sessionFacade.RecalculateResults(session, forceFullRecalc: false);
                Console.WriteLine($"Recalculated {recalculated.RecalculatedIds.Count} result(s)");

                // If no result is excluded, the two values give count 2 and mean (1.5 + 2.5) / 2 =
                // 2.
                var summary = await sessionFacade.GetSummary(session, results.GetResultForSession(session));
                Console.WriteLine($"Summary: {summary.Count} results, mean {summary.Mean}");

                var export = await sessionFacade.GetExportData(session, new List<ReportExportType> { ReportExportType.Results },
                    new ReportExportUiData(), ExportCommand.MipTxtExportType);
                // This ReportingService writes its exports as UTF-8 text, so decoding the bytes
                // prints readable output.
                Console.WriteLine($"Export ({export.Success}): {Encoding.UTF8.GetString(export.SessionExportData)}");

                // The curve saved through the session facade is listed through the settings facade
                // because both reach the one SettingsService in the container.
                var curve = await sessionFacade.SaveCurve(new Curve { Type = CurveType.Calibration });
                var curves = await settingsFacade.GetCurves(CurveType.Calibration);
                Console.WriteLine($"Calibration curves: {string.Join(", ", curves.Select(c => c.Id))}");
                Console.WriteLine($"Deleted {curve.Id}: {await settingsFacade.DeleteCurve(curve)}");
            }
        }
    }
}
