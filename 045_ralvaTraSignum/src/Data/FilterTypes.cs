/*
 * Short codes 1 to 7 naming filter kinds; the class has no member for 0, so the value 0 matches
 * none of them.
 */
namespace ralvaTra.Signum.Data
{
    public static class FilterTypes
    {
        public const short LowPass = 1;
        public const short HighPass = 2;
        public const short BandPass = 3;
        public const short BandStop = 4;
        public const short Notch = 5;
        public const short Identity = 6;
        /// <summary>IIR notch at the stored frequency (Lower).</summary>
        public const short SingleNotch = 7;

    }
}
