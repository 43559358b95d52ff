using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.Data
{
    public static class FilterExtensions
    {
        public static double GetLowPass(this IList<Filter> filters)
        {
            // Band-pass and low-pass filters both carry the low-pass value in Upper. A null list or no match
            // gives NaN. SingleOrDefault throws if more than one matching filter is present.
            return filters?.SingleOrDefault(x => x.FilterTypeId == FilterTypes.BandPass || x.FilterTypeId == FilterTypes.LowPass)?.Upper ?? double.NaN;
        }

        public static double GetHighPass(this IList<Filter> filters)
        {
            return filters?.SingleOrDefault(x => x.FilterTypeId == FilterTypes.BandPass || x.FilterTypeId == FilterTypes.HighPass)?.Lower ?? double.NaN;
        }

        public static bool GetNotch(this IList<Filter> filters)
        {
            // A null list reads as notch off.
            return filters?.Any(x => x.FilterTypeId == FilterTypes.Notch) == true;
        }

        public static double GetNotchFrequency(this IList<Filter> filters)
        {
            // The notch frequency is stored in Upper of the notch filter.
            return filters?.SingleOrDefault(x => x.FilterTypeId == FilterTypes.Notch)?.Upper ?? double.NaN;
        }
    }
}
