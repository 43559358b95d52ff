/*
 * ITimestampPacketHeader redeclares TypeId with a setter, hiding the read-only ITimestamp.TypeId.
 */
using System;

namespace ralvaTra.Signum.Data;

public interface ITimestamp
{
    DateTime Timestamp { get; set; }

    Guid AnalysisSessionId { get; set; }

    Guid TypeId { get; }
}

public interface ITimestampPacketHeader : ITimestamp
{
    new Guid TypeId { get; set; }
}
