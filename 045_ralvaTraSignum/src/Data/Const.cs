/*
 * Holds InvalidSampleCounter, the largest ulong value, named as an invalid sample counter.
 */
namespace ralvaTra.Signum.Data
{
    public static class Const
    {
        public const ulong InvalidSampleCounter = 0xFFFFFFFFFFFFFFFFUL;
    }
}
