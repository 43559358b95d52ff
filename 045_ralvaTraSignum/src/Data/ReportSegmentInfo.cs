/*
 * Pairs a full report window with its list of split sub-ranges and a free-text note.
 */
using ralvaTra.Patient.Data;
using System.Collections.Generic;

namespace ralvaTra.Signum.Data
{
    public class ReportSegmentInfo
    {
        public ReportSegmentInfo()
        {
        }
        public DateTimeRange ReportSegmentFull { get; set; }
        public List<DateTimeRange> ReportSegmentSplit { get; set; }

        public string Note { get; set; }
    }
}
