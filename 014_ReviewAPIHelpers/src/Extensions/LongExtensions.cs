/*
 * Turns tick counts into DateTime values with DateTimeKind.Unspecified, including an overload that
 * maps a missing count to null.
 */
using System;
using GrpcData = ReviewAPI.Data;

namespace ReviewAPI.Helpers.Extensions
{
    internal static class LongExtensions
    {
        public static DateTime? TicksToDateTime(this long? ticks)
        {
            if (!ticks.HasValue) return null;
            return new DateTime(ticks.Value);
        }
        public static DateTime TicksToDateTime(this long ticks)
        {
            return new DateTime(ticks);
        }
    }
}
