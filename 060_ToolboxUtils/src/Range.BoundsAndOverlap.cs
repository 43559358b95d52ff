/*
 * Defines a generic ordered interval with Start no greater than End and helpers that compare
 * values and intervals. Ranges sort by their start point only. A range can only be widened through
 * UpdateStart and UpdateEnd. Overlap treats ranges that merely touch at one point as not
 * overlapping.
 */
using System;
using Toolbox.Utils.Interfaces;

namespace Toolbox.Utils
{
    public partial class Range<T> : IRange<T>, IComparable<Range<T>> where T : IComparable<T>
    {   
        public T Start { get; set; }
        public T End { get; set; }

        /// <summary>
        /// Reversed bounds are swapped, so (5, 2) becomes 2-5. The public setters can still break
        /// this order later.
        /// </summary>
        public Range(T start, T end)
        {
            if (end.CompareTo(start) < 0)
            {
                T temp = start;
                start = end;
                end = temp;
            }
            Start = start;
            End = end;
        }

        /// <summary>
        /// Only a smaller value is taken, so the range can grow but never shrink.
        /// </summary>
        public void UpdateStart(T newStart)
        {
            if (newStart.CompareTo(Start) < 0)
            {
                Start = newStart;
            }
        }

        /// <summary>
        /// Only a larger value is taken, mirroring UpdateStart.
        /// </summary>
        public void UpdateEnd(T newEnd)
        {
            if (newEnd.CompareTo(End) > 0)
            {
                End = newEnd;
            }
        }

        public override string ToString()
        {
            return Start.ToString() + "-" + End.ToString();
        }

        /// <summary>
        /// Ranges with equal starts compare as equal whatever their ends.
        /// </summary>
        public int CompareTo(Range<T> other)
        {
            return Start.CompareTo(other.Start);
        }

    }

    public static class Range
    {
        /// <summary>
        /// Equal starts or equal ends count as overlap. Otherwise the later-starting range must
        /// begin strictly before the other ends: 1-3 and 3-5 give false, while 1-4 and 3-5 give
        /// true.
        /// </summary>
        public static bool Overlap<T>(IRange<T> A, IRange<T> B) where T : IComparable<T> 
        {
            if (A.Start.CompareTo(B.Start) == 0)
            {
                return true;
            }
            else if (A.End.CompareTo(B.End) == 0)
            {
                return true;
            }
            else if (A.Start.CompareTo(B.Start) > 0)
            {
                return A.Start.CompareTo(B.End) < 0;
            }
            else
            {
                return B.Start.CompareTo(A.End) < 0;
            }
        }

        /// <summary>
        /// Gets max of two IComparable objects
        /// </summary>
        public static T Max<T>(T left, T right) where T : System.IComparable<T>
        {
            // On a tie the left argument is returned.
            if (left.CompareTo(right) == 0)
            {
                return left;
            }
            else if (left.CompareTo(right) > 0)
            {
                return left;
            }
            else
            {
                return right;
            }
        }

        /// <summary>
        /// Gets min of two IComparable objects
        /// </summary>
        public static T Min<T>(T left, T right) where T : System.IComparable<T>
        {
            // Ties return left, as in Max.
            if (left.CompareTo(right) == 0)
            {
                return left;
            }
            else if (left.CompareTo(right) < 0)
            {
                return left;
            }
            else
            {
                return right;
            }
        }
    }
}
