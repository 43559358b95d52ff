using System;
using System.Collections.Generic;
using log4net;
using SelraLor.Packets;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Amplifiers
{
	/// <summary>
	/// Implementation of the Signum Ant Neuro driver based upon the IStratus SDK
	/// </summary>
	internal class AntNeuroAmplifier : StratusInterfaceAmplifier
	{
		/// <summary>
		/// Pairs a recording time with the sample counter at that time, and is used to date
		/// external events.
		/// </summary>
		protected Tuple<DateTime, long> _latestCurrentTimeSampleCounterPair;

		public AntNeuroAmplifier()
			: base()
		{
		}

		protected override void _SampleContinuityCheckIfAppropriate(long sampleCounterFirst, ref List<StratusHeadboxData> list)
		{
			// save for further use... time / sample counter are 'in sync' here since the data packets
			// start at a second boundary. 

			_latestCurrentTimeSampleCounterPair = new Tuple<DateTime, long>(_CurrentTime, sampleCounterFirst);

			_CheckSampleCounterContinuityToFile(sampleCounterFirst, ref list);
		}




		protected override void _SendStopIfNeededToChangeReordingMode()
		{
			// Nothing happends here, this is just for the NeuroWon but and disabling it with AntNeuro devices...
		}

		protected override TimeAndDuration _CheckTime(DateTime PCTime, int samlesNow, bool ensureSegmentBreak)
		{
			// make sure we check for time continuity using the time, nothing more...
			return base._CheckTime(PCTime, samlesNow, true);
		}


		protected override void _ProcessAmpEvent(StratusPacket data)
		{
			base._ProcessAmpEvent(data);

			var evt = (Event)data.GetPayload();

			// Only events of type 4 become trigger markers.
			if (evt.event_type_id == 4)
			{
				long extEventSC = (long)evt.sample_counter;
				DateTime extEventTime;

				if (_latestCurrentTimeSampleCounterPair == null)
				{
					// No data batch has arrived yet, so the current time is used.
					extEventTime = _CurrentTime;
				}
				else
				{
					// Example: a counter 512 past the pair at 256 Hz gives the pair's time plus 2
					// s.
					extEventTime = _latestCurrentTimeSampleCounterPair.Item1 + TimeSpan.FromSeconds((extEventSC - _latestCurrentTimeSampleCounterPair.Item2) / (double)_amplifierSetup.CommonSamplingRate);
				}


				var markerInfoPacket = new InfoPacket(new EventMarker(extEventTime, TimeSpan.Zero, EventTypes.Trigger, evt.info.ToString(), "System", false));

				_packetQueue.Enqueue(markerInfoPacket);
			}
		}

		/// <summary>
		/// Always reports external power, whatever the battery status.
		/// </summary>
		protected override bool _UsingExternalPower(byte batteryStatus)
		{
			// default is assume external power since in certification we use external power.
			return true;
		}
	}
}
