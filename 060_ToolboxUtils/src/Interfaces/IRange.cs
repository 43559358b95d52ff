/*
 * Generic start and end pair whose type must be comparable; nothing here enforces that Start comes
 * before End.
 */
using System;

namespace Toolbox.Utils.Interfaces
{
    public interface IRange<T> where T : IComparable<T>
    {
        T Start { get; set; }
        T End { get; set; }

    }
}
