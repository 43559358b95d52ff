/*
 * Detrend options named None, Average and Linear, numbered 0 to 2.
 */
namespace ralvaTra.Signum.Data
{
    public enum Detrend
    {
        None,
        Average,
        Linear
    }
}
