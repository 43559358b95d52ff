/*
 * One monitoring-log entry for an exam: who wrote it, when, a comment, and optional status codes
 * for amplifier, camera, quality, patient and concurrent exams.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public class MonitoringLogResult
    {
        public Guid ExamId { get; set; }
        public Guid UserId { get; set; }
        public string Username { get; set; }
        public string Comment { get; set; }
        public DateTime Date { get; set; }
        public int? AmplifierStatus { get; set; }
        public int? CameraStatus { get; set; }
        public int? FENVEZAQualityStatus { get; set; }
        public int? PatientStatus { get; set; }
        public int? ConcurrentExams { get; set; }
        public int RecordType { get; set; }
    }
}
