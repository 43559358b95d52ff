/*
 * Shared state ties three threads together. Packet processing reads _rsEvent and _IsBeeping, while
 * the one-shot timer closes the event from its own thread. Playback runs on a short-lived STA
 * thread that the caller waits on. A Start command opens a live ResponseTime event and arms the
 * timer, and _StopRTS closes it with an update carrying the same event id. It is closed by the
 * first PatientEvent that arrives while it is open, by the timer, or by a further Start or Reset
 * command. Storage packets keep the clock offset current and pass through.
 */
using System;
using NAudio.Wave.Asio;
using NAudio.Wave;
using ralvaTra.Signum.Server.Processors;
using System.Threading;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;
using log4net;
using System.Configuration;
using System.Timers;

namespace ralvaTra.Signum.RecorderServer.Logics
{
	/// <summary>
	/// Plays a beep on Start and records the time to the next patient event as a ResponseTime
	/// event, measured in the FENVEZA time base. If no response comes within 5 s, the event is closed
	/// at 5 s.
	/// </summary>
	public class ReactionTimeProcessor : AInfoPacketProcessor
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(ReactionTimeProcessor));

		private AudioFileReader _AudioFileReader;
		private AsioOut _AsioOut;
		private TimeSpan _OffsetFromPCTimeToFENVEZATime;
		private DateTime _stimulatePCTime;
		/// <summary>
		/// Volatile because the timer thread writes it while packet processing reads it.
		/// </summary>
		private volatile bool _IsBeeping;
		private System.Timers.Timer _timer;
		/// <summary>
		/// Non-null means a measurement is open; Play then closes it instead of beeping.
		/// </summary>
		private EventMarker _rsEvent;

		/// <summary>
		/// AutoReset is false, so the timer fires once per Start; Stop then Start restarts the full
		/// 5000 ms countdown.
		/// </summary>
		public ReactionTimeProcessor() : base(true)
		{
			_timer = new System.Timers.Timer();
			_timer.AutoReset = false;
			_timer.Elapsed += _timer_Elapsed;
			_timer.Interval = 5000;
		}

		/// <summary>
		/// Closes at the event's own start plus 5 s, which gives exactly 5 s only if the offset has
		/// not changed since the beep.
		/// </summary>
		private void _timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			_IsBeeping = false;
			if (_rsEvent != null)
			{
				_StopRTS(_rsEvent.StartTime + TimeSpan.FromSeconds(5), out IPacket packet);                    
				_PushToPostProcessors(packet);
			}
		}

		protected override ILog _GetLogger()
		{
			return _logger;
		}

		protected override void _OnNewInfo(Patient.Extensions.IInfoBase info)
		{
			if (info.InfoType == InfoTypes.ReactionTimeCommandInfo)
			{
				_OnReactionTimeCommandInfo(info as ReactionTimeCommandInfo);
			}
		}

		/// <summary>
		/// Reset plays without an event when nothing is open, but closes the open event otherwise,
		/// since Play takes its closing branch; Start with an open event likewise closes it instead
		/// of beeping. Any other action opens the ASIO control panel.
		/// </summary>
		private void _OnReactionTimeCommandInfo(ReactionTimeCommandInfo info)
		{
			if (info.Action == ReactionTimeAction.ResetReactionTime)
			{
				Play(sendEvent: false);
			}
			else if (info.Action == ReactionTimeAction.StartReactionTime)
			{
				_IsBeeping = true;
				Play();
				_timer.Stop();
				_timer.Start();
			}
			else
			{
				_ShowConfigureControls();
			}
		}

		private void _ShowConfigureControls()
		{
			try
			{
				if (!AsioOut.isSupported())
				{
					_PushToPostProcessors(new IssuePacket(new IssuePacketHeader(IssueStatus.Warning, "WarningString", "No Asio Driver Installed")));
					_logger.Info("No Asio Driver Installed");
					return;
				}

				// The ASIO control panel runs on its own STA thread and is not joined. The existing
				// device is released first and the panel device is disposed afterwards, so the next
				// Play builds a fresh device.
				var t1 = new Thread(new ThreadStart(() =>
				{
					try
					{
						_ResetASIO();
						using (var panelAsioOut = new AsioOut(0))
						{
							panelAsioOut.ShowControlPanel();
						}
					}
					catch (Exception ee)
					{
						_logger.Error(ee);
					}
				}));
				t1.SetApartmentState(ApartmentState.STA);
				t1.Start();
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}

		}

		protected override void Dispose(bool disposing)
		{
			_ResetASIO();

			base.Dispose(disposing);
		}

		private void _ResetASIO()
		{
			if (_AsioOut != null)
			{
				_AsioOut.Dispose();
				// Assumes a reader exists whenever _AsioOut does. Play creates the reader before
				// the device.
				_AudioFileReader.Dispose();
				_AudioFileReader = null;
				_AsioOut = null;
			}
		}

		/// <summary>
		/// A matching PatientEvent is answered only with the ResponseTime update; the patient event
		/// packet itself is not placed in packetsOut. Every other packet goes to the base
		/// processor.
		/// </summary>
		protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
		{
			if (packetIn.PacketType == PacketTypes.StoragePacket)
			{
				_OnStoragePacket(packetIn as StoragePacket, out packetsOut);
				return true;
			}
			if (packetIn.PacketType == InfoTypes.EventInfo)
			{
				if (_IsBeeping && _rsEvent != null)
				{
					var eventMarker = (EventMarker)((InfoPacket)packetIn).Info;
					if (eventMarker.EventTypeId == EventTypes.PatientEvent)
					{
						_StopRTS(eventMarker.StartTime, out IPacket packet);
						packetsOut = new IPacket[] { packet };
						return true;
					}
				}
			}
			return base._Process(packetIn, out packetsOut);
		}

		private void _OnStoragePacket(StoragePacket packet, out IPacket[] packetsOut)
		{
			// The latest storage packet sets the PC-to-FENVEZA offset. Before the first one arrives,
			// the offset is zero and events are in PC time.
			_OffsetFromPCTimeToFENVEZATime = packet.Timestamp - packet.PCTime;

			packetsOut = new StoragePacket[] { packet };
		}

		/// <summary>
		/// This thread blocks on the wait handle until the STA thread finishes, so _stimulatePCTime
		/// is set before the event time is computed. The ASIO device and reader are built once and
		/// reused, and each play rewinds the reader. A playback error is pushed as an ASIOError
		/// issue packet.
		/// </summary>
		private void Play(bool sendEvent = true)
		{
			//play sound
			try
			{
				if (!AsioOut.isSupported())
				{
					_PushToPostProcessors(new IssuePacket(new IssuePacketHeader(IssueStatus.Warning, "WarningString", "No Asio Driver Installed")));
					_logger.Info("No Asio Driver Installed");
					return;
				}

				if (_rsEvent == null)
				{
					Exception expError = null;

					var waitHandle = new AutoResetEvent(false);
					var t1 = new Thread(new ThreadStart(() =>
					{
						try
						{
							if (_AsioOut == null)
							{
								if (!AsioOut.isSupported())
								{
									_logger.Info("No ASIO driver is installed");
									return;
								}
								var fileName = _GetAudioFileName();
								_logger.Info("Opening audio file: " + fileName);
								_AudioFileReader = new AudioFileReader(fileName);
								int i = 0;
								foreach (var name in AsioOut.GetDriverNames())
								{
									_logger.InfoFormat("Available Asio Driver Name: {0}: {1}", i++, name);
								}
								var asioDriverIndex = _GetAsioDriverIndex();
								_AsioOut = new AsioOut(asioDriverIndex);
								var asioChannelOffset = _GetAsioChannelOffset();
								_AsioOut.ChannelOffset = asioChannelOffset;
								_AsioOut.Init(_AudioFileReader);
								_logger.Info("Asio Driver Name: " + _AsioOut.DriverName);
								_logger.Info("Number of OutPutChannels Channels = " + _AsioOut.NumberOfOutputChannels);
								_logger.Info("Number of Input Channels = " + _AsioOut.NumberOfInputChannels);
								_logger.Info("Channel Offset " + _AsioOut.ChannelOffset);
								_logger.Info("Driver Output Channel Count" + _AsioOut.DriverOutputChannelCount);
								for (int ii = 0; ii < _AsioOut.DriverOutputChannelCount; ii++)
								{
									_logger.Info($"OutPut Channel Name {{i}}: " + _AsioOut.AsioOutputChannelName(ii));
								}
							}
							_AudioFileReader.Position = 0;
							_AsioOut.Play();
							_stimulatePCTime = TimeTools.Now;
							_logger.Info($"Play Sound PC Time: {_stimulatePCTime.ToString("MM/dd/yyyy hh:mm:ss.fff tt")}");
						}
						catch (Exception ex)
						{
							_logger.Error(ex);
							expError = ex;
							return;

						}
						finally
						{
							// Set in finally so the waiting caller is released on success, on
							// error and on the early return.
							waitHandle.Set();
						}
					}));

					t1.SetApartmentState(ApartmentState.STA);
					t1.Start();

					waitHandle.WaitOne();
					if (expError != null)
					{
                        var issuePacket = new IssuePacket(new IssuePacketHeader(IssueStatus.Ok, "ASIOError", ""));
                        _PushToPostProcessors(issuePacket);
					}

					if (sendEvent)
					{
						// Event time = PC play time + FENVEZA offset + 7 ms. For example, with a play
						// time of 10:00:00.000 and an offset of +2 s, the event starts at
						// 10:00:02.007.
						var eventStartTime = _stimulatePCTime + _OffsetFromPCTimeToFENVEZATime + TimeSpan.FromSeconds(0.007);
						_rsEvent = new EventMarker(eventStartTime, EventMarker.MinimumDuration, EventTypes.ResponseTime, null, "System");
						_rsEvent.IsLive = true; // to update graph live

						var infoPacket = new InfoPacket(_rsEvent);
						_PushToPostProcessors(infoPacket);
					}

				}
				else
				{
					// Uses the same offset and 7 ms as the start, so the duration is the time from
					// the beep to this call.
					var RSTime = TimeTools.Now + _OffsetFromPCTimeToFENVEZATime + TimeSpan.FromSeconds(0.007);
					_StopRTS(RSTime, out IPacket packet);
					_PushToPostProcessors(packet);
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
		}

		private string _GetAudioFileName()
		{
			try
			{
				// A missing setting or a path that does not exist falls back to the relative
				// beep-01a.wav file.
				var fileName = ConfigurationManager.AppSettings["RTSFile"];
				if (System.IO.File.Exists(fileName))
				{
					return fileName;
				}
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
			return ".\\beep-01a.wav";
		}
		private int _GetAsioDriverIndex()
		{
			var asioDriverIndex = 0;
			try
			{
				// A missing or unparsable value leaves TryParse's output at 0, so driver 0 is
				// used; the channel offset below falls back the same way.
				int.TryParse(ConfigurationManager.AppSettings["AsioDriver"], out asioDriverIndex);
				return asioDriverIndex;
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
			return asioDriverIndex;
		}
		private int _GetAsioChannelOffset()
		{
			var asioChannelOffset = 0;
			try
			{
				int.TryParse(ConfigurationManager.AppSettings["AsioChannelOffset"], out asioChannelOffset);
				return asioChannelOffset;
			}
			catch (Exception e)
			{
				_logger.Error(e);
			}
			return asioChannelOffset;
		}

		/// <summary>
		/// The start is recomputed from the beep time, offset and 7 ms rather than read from
		/// _rsEvent. Example: beep at 10:00:00.000, offset +2 s, response at 10:00:02.357 gives
		/// start 10:00:02.007 and duration 350 ms. Clearing _rsEvent and _IsBeeping stops later
		/// events from matching.
		/// </summary>
		private void _StopRTS(DateTime time, out IPacket outPacket)
		{
			DateTime stopTime = time;
			var startTime = _stimulatePCTime + _OffsetFromPCTimeToFENVEZATime + TimeSpan.FromSeconds(0.007);
			var duration = stopTime - startTime;
			var eventMarker = new EventMarker(startTime, duration, EventTypes.ResponseTime, null, "System");
			// Reuses the live event's id so the update replaces it. This requires _rsEvent to be
			// non-null; every caller checks it first.
			eventMarker.EventId = _rsEvent.EventId;
			var infoPacket = new InfoPacket(eventMarker);

			_rsEvent = null;

			_logger.InfoFormat("Inserting Reaction Time, TimeStamp = {0}, Duration = {1}", startTime, duration);
			_logger.InfoFormat("eventMarkerDuration, Duration = {0}", eventMarker.Duration);

			outPacket = infoPacket;
			_IsBeeping = false;
		}
	}

}
