/*
 * Describes one report of an exam as listed by ICentrum.GetAllReports; its ReportId fetches the
 * content through GetReportData.
 */
using ralvaTra.Signum.Data;

namespace CentrumAPI
{
    public class ReportData
    {
        public System.Guid ReportId { get; set; }
        public System.Guid ExamId { get; set; }
        public string Name { get; set; }
        public string FileExtension { get; set; }
    }
}
