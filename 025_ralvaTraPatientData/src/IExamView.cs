/*
 * Declares an exam view: read-only exam, visit and string ids and server modification time, plus
 * settable offline availability and path.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public interface IExamView
    {
        Guid ExamId { get; }
        Guid VisitId { get; }
        string Id { get; }
        DateTime FileLastModifiedOnServer { get; }

        OfflineAvailability OfflineAvailability { get; set; }
        string OfflinePath { get; set; }

    }
}
