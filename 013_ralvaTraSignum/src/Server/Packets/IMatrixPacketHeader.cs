/*
 * Describes a matrix packet header: timestamp, series description, sampling rate, and read-only
 * column and row counts.
 */
using System;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;


namespace ralvaTra.Signum.Server.Packets
{
    public interface IMatrixPacketHeader : IPacketHeader
    {
        DateTime Timestamp { get; set; }
        Guid SeriesDescriptionId { get; set; }
        SamplingRate SamplingRate { get; set; }
        int Columns { get; }
        int Rows { get; }
    }
}
