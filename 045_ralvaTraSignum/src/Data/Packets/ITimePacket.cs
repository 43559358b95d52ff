/*
 * Describes a packet that covers a time window, with a start timestamp, duration and base sampling
 * rate, and is trimmed by seconds at each end.
 */
using System;
using ralvaTra.Patient.Extensions.Data.Processors;

namespace ralvaTra.Signum.Data.Packets
{
	public interface ITimePacket: IPacket, ICloneable, IDisposable
	{
		TimeSpan Duration { get; set;}

		DateTime Timestamp { get; set; }
		SamplingRate BaseSamplingRate { get; set; }

		void Trim(double frontSecs, double backSecs);
	}
}
