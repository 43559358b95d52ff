/*
 * Outcomes of deleting an exam, numbered 0 to 4; Ok and ExamInUse alias Success and ExamLocked.
 */
namespace ralvaTra.Patient.Data
{
    public enum DeleteExamResult
    {
        Success,
        ExamLocked,
        ExamOnOtherServer,
        Error,
        LockedIndirectly,
        Ok = Success,
        ExamInUse = ExamLocked

    }
}
