// Stand-in for the host's report generation: no real Excel or PDF, each export is plain text
// naming its kind, the session's path, the export types and the session's results.
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;


namespace Brimerel.MIP.Stubs
{
    [Export(typeof(Reader.Domain.IReportingService))]
    public class ReportingService : Reader.Domain.IReportingService
    {
        private readonly Dictionary<string, byte[]> _excelExports = new Dictionary<string, byte[]>();

        public byte[] GetExcelExport(Session session, List<ReportExportType> exportTypes, ReportExportUiData uiData, IResultService resultService)
        {
            var data = Export("Excel", session, exportTypes, resultService);
            _excelExports[session.GetLoadedPath()] = data;
            return data;
        }

        public bool TryGetExcelExportToTemplate(Session session, List<ReportExportType> exportTypes, ReportExportUiData uiData,
            IResultService resultService, string templateFileName, out byte[] data, out string message)
        {
            if (!File.Exists(templateFileName))
            {
                data = null;
                message = "Template not found: " + templateFileName;
                return false;
            }
            var export = Export("Excel", session, exportTypes, resultService);
            data = File.ReadAllBytes(templateFileName).Concat(export).ToArray();
            message = "Filled template " + templateFileName;
            return true;
        }

        public byte[] GetPdfExport(Session session, List<ReportExportType> exportTypes, ReportExportUiData uiData, IResultService resultService)
        {
            return Export("Pdf", session, exportTypes, resultService);
        }

        public byte[] GetXmlExport(Session session, List<ReportExportType> exportTypes, ReportExportUiData uiData, IResultService resultService)
        {
            return Export("Xml", session, exportTypes, resultService);
        }

        public byte[] GetTxtExport(Session session, List<ReportExportType> exportTypes, ReportExportUiData uiData, IResultService resultService)
        {
            return Export("Txt", session, exportTypes, resultService);
        }

        public bool VerifyExcelFile(string path, byte[] verificationFileStream)
        {
            return _excelExports.TryGetValue(path, out var export) && export.SequenceEqual(verificationFileStream);
        }

        public byte[] ExportVerificationResults(string path, IResultTree results, ReportExportUiData uiData, byte[] verificationFileStream)
        {
            var verdict = VerifyExcelFile(path, verificationFileStream) ? "Verified" : "Not verified";
            return Export(verdict, path, new List<ReportExportType>(), results);
        }

        private static byte[] Export(string kind, Session session, List<ReportExportType> exportTypes, IResultService resultService)
        {
            return Export(kind, session.GetLoadedPath(), exportTypes, resultService.GetResultForSession(session));
        }

        private static byte[] Export(string kind, string path, IEnumerable<ReportExportType> exportTypes, IResultTree results)
        {
            var values = string.Join(";", results.Select(n => n.Id + "=" + n.Value));
            return Encoding.UTF8.GetBytes($"{kind} {path} [{string.Join(",", exportTypes)}] {values}");
        }
    }
}
