/*
 * Kinds of signal data: raw, montaged, filtered, FFT, display or ICA matrix.
 */
namespace ralvaTra.Signum.Data
{
    public enum DataType
    {
        RawData,
        Montaged,
        Filtered,
        FFT,
        Display,
        ICAMatrix
    }
}
