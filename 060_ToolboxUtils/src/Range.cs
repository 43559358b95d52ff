/*
 * Static factory for the interval Range<T>, which returns a new instance built from start and end
 * through its constructor.
 */
using System;
using System.Linq;
// from http://blogs.msdn.com/marcinon/archive/2009/09/02/calculating-intersection-of-ranges.aspx

namespace Toolbox.Utils
{
    // basic interval class, generic
    public partial class Range<T> where T : IComparable<T>
    {
        public static Range<T> Make(T start, T end)
        {
            return new Range<T>(start, end);
        }

    }

}
