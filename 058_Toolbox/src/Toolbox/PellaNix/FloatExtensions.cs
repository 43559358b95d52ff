/*
 * Holds a private check that throws an Exception with the numeric code whenever an IppStatus is
 * not NoErr.
 */
using System;

namespace Toolbox.PellaNix
{
    public static unsafe partial class FloatExtensions
    {
        private static void _ThrowError(IppStatus status)
        {
            if (status != IppStatus.NoErr)
                throw new Exception("Ipp error: " + (int)status);
        }
    }
}
