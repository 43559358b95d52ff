/*
 * A Range<T> that also carries two untyped objects, Left and Right, for callers to attach; the
 * two-argument constructor leaves both null.
 */
using System;

namespace Toolbox.Utils
{
    // range which with fields for users of range class
    public class IntersectRange<T> : Range<T> where T : IComparable<T>
    {
        public object Left { get; set; }
        public object Right { get; set; }

        public IntersectRange(T start, T end)
            : this(start, end, null, null)
        {
        }

        public IntersectRange(T start, T end, object left, object right)
            : base(start, end)
        {
            Left = left;
            Right = right;
        }
    }
}
