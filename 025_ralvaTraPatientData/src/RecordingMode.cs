namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// How an exam was recorded, stored in Exam.RecordingMode: a live recording on the PC
    /// (Exam.RecordingModes.PC) or a digital one on the amplifier (Exam.RecordingModes.Amplifier).
    /// </summary>
    public enum RecordingMode
    {
        LiveRecording = Exam.RecordingModes.PC,
        Digital = Exam.RecordingModes.Amplifier
    }
}
