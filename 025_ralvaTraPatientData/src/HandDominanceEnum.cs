/*
 * Hand dominance codes: Left 0, Right 1, Unknown 2.
 */
namespace ralvaTra.Patient.Data
{
    public enum HandDominanceEnum
    {
        Left = 0,
        Right = 1,
        Unknown = 2
    }
}
