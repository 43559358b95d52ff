namespace ralvaTra.Patient.Data
{
    public enum DeleteExamResult
    {
        Success,
        ExamLocked,
        ExamOnOtherServer,
        Error

    }
}
