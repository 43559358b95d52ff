/*
 * Archive urgency of an exam: Good, ArchiveSoon and ArchiveOverdue, numbered 0 to 2.
 */
namespace ralvaTra.Patient.Data
{
    public enum ExamArchiveStatuses
    {
        Good,
        ArchiveSoon,
        ArchiveOverdue
    }
}
