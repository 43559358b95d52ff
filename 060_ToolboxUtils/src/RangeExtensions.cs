using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Toolbox.Utils.Interfaces;

namespace Toolbox.Utils
{
    /// <summary>
    /// Intersections, merges and chunks of range lists (after the intersection of ranges in Range.cs).
    /// </summary>
    public static class RangeExtensions
    {
        private static readonly MethodInfo _memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Every overlap of a left range with a right range; Left and Right of each result are the
        /// two ranges it came from. Ranges that only touch give nothing.
        /// </summary>
        public static IEnumerable<IntersectRange<T>> Intersect<T>(this IEnumerable<IRange<T>> left, IEnumerable<IRange<T>> right) where T : IComparable<T>
        {
            List<IRange<T>> rights = right.ToList();
            foreach (IRange<T> l in left)
            {
                foreach (IRange<T> r in rights)
                {
                    T start = Range.Max(l.Start, r.Start);
                    T end = Range.Min(l.End, r.End);
                    if (start.CompareTo(end) < 0)
                        yield return new IntersectRange<T>(start, end, l, r);
                }
            }
        }

        /// <summary>
        /// Joins ranges (in start order) that overlap or touch and that canMerge allows into one
        /// range of the first one's type; the given ranges stay unchanged.
        /// </summary>
        public static IEnumerable<IRange<T>> Merge<T>(this IEnumerable<IRange<T>> ranges, Func<IRange<T>, IRange<T>, bool> canMerge) where T : IComparable<T>
        {
            IRange<T> current = null;
            bool copied = false;
            foreach (IRange<T> range in ranges.OrderBy(r => r.Start))
            {
                if (current != null && range.Start.CompareTo(current.End) <= 0 && canMerge(current, range))
                {
                    if (range.End.CompareTo(current.End) > 0)
                    {
                        if (!copied)
                        {
                            current = (IRange<T>)_memberwiseClone.Invoke(current, null);
                            copied = true;
                        }
                        current.End = range.End;
                    }
                    continue;
                }
                if (current != null)
                    yield return current;
                current = range;
                copied = false;
            }
            if (current != null)
                yield return current;
        }

        /// <summary>
        /// Groups the ranges (in start order) into chunks of ranges that overlap or touch one another.
        /// </summary>
        public static IEnumerable<Queue<IRange<T>>> GetOverlappingChunks<T>(this IEnumerable<IRange<T>> ranges) where T : IComparable<T>
        {
            Queue<IRange<T>> chunk = null;
            T chunkEnd = default(T);
            foreach (IRange<T> range in ranges.OrderBy(r => r.Start))
            {
                if (chunk != null && range.Start.CompareTo(chunkEnd) > 0)
                {
                    yield return chunk;
                    chunk = null;
                }
                if (chunk == null)
                {
                    chunk = new Queue<IRange<T>>();
                    chunkEnd = range.End;
                }
                chunk.Enqueue(range);
                chunkEnd = Range.Max(chunkEnd, range.End);
            }
            if (chunk != null)
                yield return chunk;
        }

        /// <summary>
        /// The range from the earliest start to the latest end of a chunk.
        /// </summary>
        public static IRange<T> GetRange<T>(this Queue<IRange<T>> chunk) where T : IComparable<T>
        {
            return new Range<T>(chunk.Min(r => r.Start), chunk.Max(r => r.End));
        }
    }
}
