/*
 * Extension methods that carry a nullable DateTimeOffset over gRPC as a tick count plus a
 * whole-minute offset, with null mapping to null in both directions.
 */
using System;
using GrpcData = ReviewAPI.Data;

namespace ReviewAPI.Helpers.Convertes
{
    public static class DateTimeOffsetConverter
    {
        public static DateTimeOffset? GrpcToDateTimeOffset(this GrpcData.DateTimeOffset grpcDateTimeOffset)
        {
            if (grpcDateTimeOffset == null)
            {
                return null;
            }
            // The ticks are the clock ticks of the offset value itself, so pairing them with the
            // same offset rebuilds the original instant.
            return new DateTimeOffset(grpcDateTimeOffset.Ticks, TimeSpan.FromMinutes(grpcDateTimeOffset.OffsetMinutes));
        }

        public static GrpcData.DateTimeOffset DateTimeOffsetToGrpc(this DateTimeOffset? dateTimeOffset)
        {
            if (!dateTimeOffset.HasValue)
            {
                return null;
            }
            return new GrpcData.DateTimeOffset
            {
                Ticks         = dateTimeOffset.Value.Ticks,
                OffsetMinutes = (int)dateTimeOffset.Value.Offset.TotalMinutes
            };
        }
    }
}
