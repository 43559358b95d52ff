/*
 * Turns one DataPacket of raw series into display series for drawing. Each DataSerie is matched to
 * its montage trace and given display parameters. It is then converted into a signal serie, a
 * numeric serie, both, or an off serie, depending on its DisplayType flags. Results are written in
 * order through the self-growing indexer, and timing fields are copied into the header from the
 * data packet. The number of series written is finally passed to Trim.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.DisplayTypes;
using ralvaTra.Signum.Data.Packets;
using log4net;

namespace ralvaTra.Signum.Server.Packets
{
	public class DisplayPacketUnsafe : DisplayPacket
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof (DisplayPacketUnsafe));

		/// <summary>
		/// Reading or writing past the end first pads the list with empty DisplaySerieUnsafe
		/// entries. For example, index 5 on a 2-item packet adds 4 items before item 5 is returned
		/// or replaced.
		/// </summary>
		public override DisplaySerie this[int index]
		{
			get
			{
				while (Count <= index)
				{
					DisplaySerie newDisplayPacketResult = new DisplaySerieUnsafe();
					Add(newDisplayPacketResult);
				}
				return (Items[index]);
			}
			set
			{
				while (Count <= index)
				{
					Add(new DisplaySerieUnsafe());
				}
				Items[index] = value;
			}
		}

		public override void FromDataPacket(Dictionary<int, PointF> firstPoints, DataPacket dataPacket,
			Montage montage, DisplayInfo display, AllChannelControl allChannelControl)
		{
			_header.Timestamp = dataPacket.Timestamp;
			_header.BaseSamplingRate = dataPacket.BaseSamplingRate;
			var displayPacketCount = 0;
			foreach (var dataSerie in dataPacket)
			{
				var trace = montage.Find(dataSerie.Name, dataSerie.Index);
				MontageDisplayParameter dispParam = trace?.MontageDisplayParameter.Clone() ?? new MontageDisplayParameter(allChannelControl.Sensitivity, allChannelControl.Deflection);

				// Only a trace marked Special keeps its own sensitivity and deflection. Every
				// other serie, including one with no trace, takes the values from
				// allChannelControl.
				if (trace?.Special != true)
				{
					dispParam.Sensitivity = allChannelControl.Sensitivity;
					dispParam.Deflection = allChannelControl.Deflection;
				}

				PointF firstpoint;
				// A serie whose index has no first point falls back to the first entry of
				// firstPoints. With an empty dictionary, First() throws.
				if (firstPoints.ContainsKey(dataSerie.Index))
				{
					firstpoint = firstPoints[dataSerie.Index];
				}
				else
				{
					_logger.Warn("Serie index not found in firstPoints array");
					firstpoint = firstPoints.First().Value;
				}
				DisplayTypeEnum displayType = dispParam.DisplayType;
				// DisplayType is a flag set, so a serie flagged both SignalView and Numeric yields
				// two consecutive entries. displayPacketCount advances once per entry written.
				if ((displayType & DisplayTypeEnum.SignalView) == (DisplayTypeEnum.SignalView))
				{
					dispParam.DisplayType = DisplayTypeEnum.SignalView;
					var newDisplaySerie = new DisplaySerieUnsafe();
					newDisplaySerie.FromDataSerie(firstpoint, dataSerie, trace, dispParam, display);
					newDisplaySerie.SeriesDescriptionId = dataSerie.SeriesDescriptionId;
					this[displayPacketCount] = newDisplaySerie;
					displayPacketCount++;
				}
				if ((displayType & DisplayTypeEnum.Numeric) == (DisplayTypeEnum.Numeric))
				{
					// The numeric serie gets its own clone with DisplayType Numeric, so the object
					// handed to the signal serie keeps SignalView.
					dispParam = dispParam.Clone();
					dispParam.DisplayType = DisplayTypeEnum.Numeric;
					var newDisplaySerie = new NumericalDisplaySerieUnsafe();
					newDisplaySerie.FromDataSerie(firstpoint, dataSerie, trace, dispParam, display);
					newDisplaySerie.SeriesDescriptionId = dataSerie.SeriesDescriptionId;
					this[displayPacketCount] = newDisplaySerie;
					displayPacketCount++;
				}
				// Off is tested by equality, so a value that has neither flag and is not exactly
				// Off produces no entry.
				if (displayType == DisplayTypeEnum.Off)
				{
					displayPacketCount = _AddTraceOffSerie(display, displayPacketCount, dataSerie, trace, dispParam, firstpoint);
				}
			}
			_header.Duration = dataPacket.Duration;
			_header.BaseSamplingRate = dataPacket.BaseSamplingRate;
			_UpdateHeader();
			// The indexer overwrites entries left from earlier calls, so Trim receives the count
			// written by this call.
			Trim(displayPacketCount);
		}

		/// <summary>
		/// Writes one serie, with DisplayType forced to Off, at the given position and returns the
		/// next free position.
		/// </summary>
		private int _AddTraceOffSerie(DisplayInfo display, int displayPacketCount, DataSerie serie, MontageTrace trace,
			MontageDisplayParameter dispParam, PointF myfirstpoint)
		{
			dispParam.DisplayType = DisplayTypeEnum.Off;
			var newDisplaySerie = new DisplaySerieUnsafe();
			newDisplaySerie.FromDataSerie(myfirstpoint, serie, trace, dispParam, display);
			newDisplaySerie.SeriesDescriptionId = serie.SeriesDescriptionId;
			this[displayPacketCount] = newDisplaySerie;
			displayPacketCount++;
			return displayPacketCount;
		}
	}
}
