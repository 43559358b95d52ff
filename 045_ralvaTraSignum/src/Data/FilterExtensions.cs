using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.Data
{
    public static class FilterExtensions
    {
        public static double GetLowPass(this IList<Filter> filters)
        {
            // Type ids 3 and 1 both carry the low-pass value in Upper. A null list or no match
            // gives NaN. SingleOrDefault throws if more than one matching filter is present.
            return filters?.SingleOrDefault(x => x.FilterTypeId == 3 || x.FilterTypeId == 1)?.Upper ?? double.NaN;
        }

        public static double GetHighPass(this IList<Filter> filters)
        {
            return filters?.SingleOrDefault(x => x.FilterTypeId == 3 || x.FilterTypeId == 2)?.Lower ?? double.NaN;
        }

        public static bool GetNotch(this IList<Filter> filters)
        {
            // A null list reads as notch off.
            return filters?.Any(x => x.FilterTypeId == 5) == true;
        }

        public static double GetNotchFrequency(this IList<Filter> filters)
        {
            // The notch frequency is stored in Upper of the type 5 filter.
            return filters?.SingleOrDefault(x => x.FilterTypeId == 5)?.Upper ?? double.NaN;
        }
    }
}
