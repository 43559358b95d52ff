/*
 * Declares a packet of time series that joins item-list access to ITimePacket's time window, with
 * a header that carries duration, timestamp and base sampling rate beside the item count. Also
 * declares a spectrum series header, which has a frequency resolution where the time series header
 * has a sampling rate.
 */
using System;
using System.Runtime.InteropServices;
using ralvaTra.Patient.Extensions.Data.Processors;

namespace ralvaTra.Signum.Data.Packets
{
	[ComVisible(false)]
	public interface ITimeSeriesPacketHeader : IItemPacketHeader, IPacketHeader
	{
		TimeSpan Duration { get; set; }
        DateTime Timestamp { get; set; }
        SamplingRate BaseSamplingRate { get; set; }
    }

	public interface ITimeSeriesPacket<TSerieType> : IItemPacket<TSerieType>, IPacket, ICloneable, IDisposable, ITimePacket
		where TSerieType : ITimeSerie
	{
		void CopyDescriptionFrom(ITimeSeriesPacket<TSerieType> packet);

        ITimeSeriesPacket<TSerieType> GetSeries(params Guid[] seriesDescriptionIds);

		ITimeSerie Find(string name);
	}

	public interface ISpectrumSerieHeader : IPacketItemHeader
	{
        Guid SeriesDescriptionId { get; set; }
		double FrequencyResolution { get; set; }
		TimeSpan Duration { get; set; }
		int Count { get; set; }
		short Index { get; set; }
	}
}
