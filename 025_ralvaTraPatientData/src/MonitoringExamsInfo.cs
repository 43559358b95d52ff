/*
 * Holds a set of monitored exams with patient, bed, monitoring and recording details for each
 * exam, along with a maximum inspection interval and a record type.
 */
using System;
using System.Collections.Generic;

namespace ralvaTra.Patient.Data
{
    public class MonitoringExamsInfo
    {
        public int MaxInspectionInterval { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add exams without a null check.
        /// </summary>
        public List<MonitoringExam> MonitoringExams { get; set; } = new List<MonitoringExam>();
        public int RecordType { get; set; }
    }

    public class MonitoringExam
    {
        public Guid ExamId { get; set; }
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string BedName { get; set; }
        public DateTime? LastMonitoredTime { get; set; }
        public int MonitoringLogRecordCount { get; set; }
        public DateTime? RecordedDateUTC { get; set; }
        public string SetupTechnicianName { get; set; }
    }
}
