/*
 * Trend packets hold a list of float series that share a timestamp, a duration and a base sampling
 * rate. Series are created empty on demand and get their samples later. Padding shifts every
 * series and the header together, so the timestamp, the duration and the sample arrays stay in
 * line.
 */
using System;
using System.Collections.Generic;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data.Packets
{
	public class TrendDataPacket : ATimeSeriesPacket<TrendSerie, TimeSeriesPacketHeader>
	{
		#region ctors

		public TrendDataPacket() : base(PacketTypes.TrendPacket) { }

		#endregion ctors

		#region properties

		public override TrendSerie this[int index]
		{
			get
			{
				// Reading an index past the end grows the packet with empty series up to that
				// index, so a read creates slots. The setter does not grow the packet.
				while (this.Count <= index)
				{
					var serie = new TrendSerie();
					base.Add(serie);
				}

				return Items[index];
			}
			set
			{
				Items[index] = value;
			}
		}

		#endregion autoproperties

		#region overrides

		public override object Clone()
		{
			var packet = new TrendDataPacket();
			packet.Timestamp = this.Timestamp;
			packet.Duration = Duration;
			packet.BaseSamplingRate = BaseSamplingRate;
			// Each series is cloned, so the copy shares no series with this packet.
			foreach (var serie in this)
			{
				packet.Add(serie.Clone() as TrendSerie);
			}

			return packet;
		}


		#endregion overrides

		#region locals

		protected override void _Alloc(int seriesCount)
		{
			// allocate empty series
			// do not allocate sample buffer here
			while (this.Count < seriesCount)
			{
				var serie = new TrendSerie();
				base.Add(serie);
			}
		}

		public virtual void Pad(TimeSpan front, TimeSpan back)
		{
			// forward pad to series
			foreach (var serie in Items)
			{
				serie.Pad(front.TotalSeconds, back.TotalSeconds);
			}

			// and adjust timestamp
			_header.Timestamp = _header.Timestamp - front;
			_header.Duration = _header.Duration + front + back;
			_UpdateHeader();
		}

		protected override ITimeSeriesPacket<TrendSerie> _CreateNewPacket(IEnumerable<TrendSerie> series)
		{
			// The new packet has the same runtime type, and the given series are added as they
			// are, without copying.
			var packet = Activator.CreateInstance(this.GetType()) as TrendDataPacket;
			foreach (var serie in series)
			{
				packet.Add(serie);
			}

			return packet;
		}



		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion locals
	}
}
