/*
 * Prune choices for an exam's data, numbered 0 to 2.
 */
namespace ralvaTra.Patient.Data
{
    public enum ExamPruneOption
    {
        PruneFenveza = 0,
        KeepAllFenveza = 1,
        Copy = 2
    }
}
