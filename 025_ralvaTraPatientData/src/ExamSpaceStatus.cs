/*
 * States of an exam space numbered 0 to 4; Standby aliases Idle, value 2.
 */
namespace ralvaTra.Patient.Data
{
    public enum ExamSpaceStatus
    {
        Ready,
        Recording,
        Idle,
        Offline,
        Busy,
        Standby = Idle
    }
}
