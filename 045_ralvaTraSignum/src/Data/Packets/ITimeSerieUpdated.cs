/*
 * Declares a time series item and its header: a series holds its samples as an untyped Array,
 * together with a sampling rate, duration and series-description id, and it can be allocated,
 * filled, appended to, truncated and trimmed. Because it is an IPacketItem, a series also reads
 * and writes itself in a packet's byte array.
 */
using System;
using ralvaTra.Patient.Extensions.Data.Processors;

namespace ralvaTra.Signum.Data.Packets
{
	public interface ITimeSerieHeader: IPacketItemHeader
	{
		Guid SeriesDescriptionId { get; set; }
		SamplingRate SamplingRate { get; set; }
		TimeSpan Duration { get; set; }
		int Count { get; set; }
		short Index { get; set; }
		double FirstX { get; set; }
		double FirstY { get; set; }
    }

	public interface ITimeSerie: ICloneable, IPacketItem
	{
        string Name { get; set; }
        Guid UniqueId { get; set; }

        Guid SeriesDescriptionId { get; set; }
		SamplingRate SamplingRate { get; set; }
        TimeSpan Duration { get; set; }
        int Count { get; }
		int NoCount { get; }

		void Alloc(int samples, bool empty);
		
		void Alloc(int samples);
		int Allocated { get; }

		/// <summary>
		/// Samples is typed as Array, so only the implementation fixes the element type.
		/// </summary>
		Array Samples { get; set; }
        void Set(Array data, int startIndex, int samples);
		void Set(Array data);
		void Add(Array data);
		void Append(Array data, int samples);
		void Append(ITimeSerie serie);
		void CopyDescriptionFrom(ITimeSerie serie);
        void Trunc(int newLength);
		Array GetSamples(TimeSpan offset, TimeSpan duration);

        void Trim(double frontSecs, double backSecs);
	}
}
