/*
 * Computes continuous electrode impedances from the live storage stream while the amplifier is in
 * impedance mode, passes on a filtered copy of the signal, and every ten seconds reports averaged
 * impedances and high-impedance events. Setup, recording-command and notch infos arrive through
 * _OnNewInfo, and any change of setup or command stops and restarts the processor; _Start only
 * arms it when _CanStart agrees. While running, _Process hands each storage packet to
 * _OnStoragePacket, which feeds samples to the ImpedanceCalculator, queues every completed result
 * and starts the timer. The timer's _SendImpedanceEvent drains that queue from a thread-pool
 * thread, which is why the queue and the high-impedance list are locked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.EDF.Trackit;
using ralvaTra.Signum.Server.Packets;
using ralvaTra.Signum.Server.Processors;
using Toolbox.Utils;

namespace ralvaTra.Signum.RecorderServer.Logics
{
	public class ContinuousImpedanceProcessor : AInfoPacketProcessor
	{
		#region Private Fields

		/// <summary>
		/// Gates storage-packet handling in _Process; only _Start and _Stop change it.
		/// </summary>
		private bool _running = false;
		/// <summary>
		/// Created on the first completed impedance result and set back to null by
		/// _StopImpedanceEventTimer.
		/// </summary>
		private Timer _ImpedanceEventTimer;
		private AmplifierSetup _currentAmplifierSetup;
		private RecordingCommand _currentRecordingCommand;
		private ImpedanceResults _lastImpedanceTest = null;
		private ImpedanceCalculator _impedanceCalculator = null;
        /// <summary>
        /// Starts at the 62.5 test-signal frequency and becomes a quarter of the sampling rate on
        /// each new setup; it configures both the calculator and newly created filters.
        /// </summary>
        private double _filterFrequency = 0;
        private NotchFrequency _notchFrequency;
        /// <summary>
        /// The one live high-impedance marker; it is closed before another is opened, so at most
        /// one is live at a time.
        /// </summary>
        private EventMarker _openHighImpedanceEvent = null;
        /// <summary>
        /// Results gathered between timer ticks, written by the packet path and drained by the
        /// timer, always under a lock on this list.
        /// </summary>
        private List<ContinuousImpedanceResults> _impedanceResults = null;
		/// <summary>
		/// One filter per channel name, created on first use so its state carries over from packet
		/// to packet.
		/// </summary>
		private ConcurrentDictionary<string, FilterSingleChannel> _filters = null;
		/// <summary>
		/// Threshold in kOhm that averaged impedances are compared against; SetThreshold replaces
		/// it only for non-null values.
		/// </summary>
		private int _impedanceThreshold = 50;
		/// <summary>
		/// Labels currently over the threshold; a change in membership is what opens a new event.
		/// </summary>
		private List<string> _highImpedanceChannles = new List<string>();
		private ConcurrentDictionary<string, double> _impedanceChannelResolution = new ConcurrentDictionary<string, double>();
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ContinuousImpedanceProcessor));

		protected double _DefaultImpedanceTestSignalCurrent { get { return 0.012; } }
		protected double _DefaultImpedanceTestSignalFrequency { get { return 62.5; } }
		/// <summary>
		/// Amplifier name fragment paired with its output resistance; _Start picks the first
		/// fragment found in the amplifier node and falls back to the first entry.
		/// </summary>
		private List<Tuple<string, double>> _impedanceTestOutputResistances = new List<Tuple<string, double>>();

        #endregion

        #region Ctor

        public ContinuousImpedanceProcessor()
            : base(true)
		{
			_impedanceTestOutputResistances.Add(new Tuple<string, double>("R40Amplifier", 5000));
			_impedanceTestOutputResistances.Add(new Tuple<string, double>("T4A_Amplifier", 9400));
			_impedanceTestOutputResistances.Add(new Tuple<string, double>("StratusAmplifier", 4700));
			_filterFrequency = _DefaultImpedanceTestSignalFrequency;
			// Provisional configuration; _Start calls Configure and SetOutputResistance again with
			// the real setup.
			_impedanceCalculator = new ImpedanceCalculator(_DefaultImpedanceTestSignalCurrent, _impedanceTestOutputResistances.First().Item2, _filterFrequency, true, false);
			_impedanceResults = new List<ContinuousImpedanceResults>();
			_filters = new ConcurrentDictionary<string, FilterSingleChannel>();
		}

		#endregion

		#region Overriden Base Methods

		protected override log4net.ILog _GetLogger()
		{
			return _logger;
		}

		/// <summary>
		/// The checks are independent; a notch frequency is only stored here and takes effect at
		/// the next _Start through Configure.
		/// </summary>
		protected override void _OnNewInfo(Patient.Extensions.IInfoBase info)
		{
			if (info.InfoType == InfoTypes.AmplifierSetup)
			{
				_OnAmplifierSetup(info as AmplifierSetup);
			}
			if(info.InfoType == InfoTypes.RecorderCommandInfo)
			{
				_OnRecorderCommandInfo(info as RecordingCommandInfo);
			}
            if (info.InfoType == ExtensionInfoTypes.NotchFrequencyInfo) {
                _notchFrequency = (info as NotchFrequencyInfo).NotchFrequency;
            }
            
        }

        /// <summary>
        /// A storage packet is handled here only while running: it is replaced by its filtered copy
        /// and true is returned without calling base. Impedance packets are recorded and still
        /// passed to base, and so are storage packets while stopped.
        /// </summary>
        protected override bool _Process(Data.Packets.IPacket packetIn, out Data.Packets.IPacket[] packetsOut)
		{
			if (packetIn.PacketType == Data.Packets.PacketTypes.StoragePacket && _running)
			{
				var packet = packetIn.Clone() as StoragePacket;
				var packets = default(StoragePacket[]);
				_OnStoragePacket(packet, out packets);
				var packets2 = packets;
				packetsOut = packets2;
				return true;
			}
			if (packetIn.PacketType == Data.Packets.PacketTypes.ImpedancePacket)
			{
				var packet = packetIn.Clone() as ImpedancePacket;
				_OnImpedancePacket(packet);
			}
			return base._Process(packetIn, out packetsOut);
		}

		#endregion

		#region EventHandlers and Packet Management

		private void _OnImpedancePacket(ImpedancePacket packet)
		{
			if (packet != null && packet.ImpedanceResults != null)
			{
				if (_lastImpedanceTest == null)
				{
					_lastImpedanceTest = new ImpedanceResults();
				}
				lock (_lastImpedanceTest)
				{
					_lastImpedanceTest = packet.ImpedanceResults;
				}
				_impedanceChannelResolution.Clear();
			}
		}

		/// <summary>
		/// Each sample index forms one row across all series; the calculator receives rows one at a
		/// time and signals with true when a result set is ready. Out-of-range flags come from the
		/// raw stored integers, while the calculator gets the converted values from signalData.
		/// </summary>
		private void _OnStoragePacket(StoragePacket packet, out StoragePacket[] packetsOut)
		{
			var storagePacket = (StoragePacket)packet.Clone();
			var signalData = new DataPacket();
			DataPacketUnsafe.FromStoragePacket(signalData, (StoragePacket)packet.Clone());

			DataPacket filteredData;
			_FilterDataPacket(signalData, out filteredData);
			var impedanceResults = new ContinuousImpedanceResults(packet.Timestamp);
			var buffer = new double[storagePacket.Count];
			bool[] unphysical = new bool[storagePacket.Count];

			// Assumes every series holds as many samples as series 0.
			for (int i = 0; i < storagePacket[0].Count; i++)
			{
				for (int j = 0; j < storagePacket.Count; j++)
				{
					if (storagePacket[j] is StorageSerieInt)
					{
						unphysical[j] = _ImpedanceValuesAtBoundariesOfPhysicalRange((storagePacket[j] as StorageSerieInt).Samples[i]);
					} else if (storagePacket[j] is StorageSerieShort)
					{
						unphysical[j] = _ImpedanceValuesAtBoundariesOfPhysicalRange((storagePacket[j] as StorageSerieShort).Samples[i], true);
					}
					buffer[j] = signalData[j][i];
				}
				if (_impedanceCalculator.Add(buffer))
				{
					var impedances = _impedanceCalculator.GetResults();
					// Results use the first FENVEZA-channel count of storage series. This assumes the
					// FENVEZA channels come first in the packet.
					for (int k = 0; k < _GetFENVEZAChannels().Count(); k++)
					{
						// An out-of-range channel is stored as minus the output resistance; that
						// lies below -0.8 times the resistance, so _ChangeNegativeValues leaves it
						// negative and the average counts it as unphysical.
						impedanceResults.AddorUpdate(storagePacket[k].Name, unphysical[k] ? -_impedanceCalculator.GetOutputResistanceInKOhm() : (double)impedances.Values[k]);
					}
					// Locked because the timer callback copies and clears this list.
					lock (_impedanceResults)
					{
						_impedanceResults.Add(impedanceResults);
					}
					// Has no effect once the timer exists, so only the first result starts it.
					_SetupImpedanceEventTimer();
				}
			}

			// Each series is rebuilt from the filtered data using the original resolution and
			// sample type, and the original offset is restored afterwards.
			for(int i = 0; i < filteredData.Count; i++)
			{
				storagePacket[i] = _StorageSerieFromDataSerie(filteredData[i], packet[i].Resolution, packet.GetStorageSampleType());
                storagePacket[i].Offset = packet[i].Offset;
            }

			packetsOut = new StoragePacket[] { storagePacket };
		}

		/// <summary>
		/// Any sample type other than short, int or double throws, and the exception leaves
		/// _Process.
		/// </summary>
		private AStorageSerie _StorageSerieFromDataSerie(DataSerie from, double resolution, Type storageType)
		{
			if (storageType == typeof(short))
			{
				return StorageSerieShort.FromDataSerie(from, resolution);
			}
			if (storageType == typeof(int))
			{
				return StorageSerieInt.FromDataSerie(from, resolution);
			}
			if (storageType == typeof(double))
			{
				return StorageSerieDouble.FromDataSerie(from);
			}
			throw new NotImplementedException("StorageType not supported!");
		}

		/// <summary>
		/// Series are matched to OnChannels by position, so packet order must follow OnChannels.
		/// Series whose channel is off are allocated but not filtered. On any exception the error
		/// is logged and the unfiltered input is returned.
		/// </summary>
		private void _FilterDataPacket(DataPacket packetIn, out DataPacket packetOut)
		{
			try
			{
				var signalDataPacket = packetIn;
				packetOut = new DataPacket();
				var channels = _currentAmplifierSetup.OnChannels.ToList();
				for (int i = 0; i < signalDataPacket.Count; i++)
				{
					var signalDataSerie = signalDataPacket[i];
					var dataSerie = new DataSerie();
					packetOut.Add(dataSerie);

					dataSerie.CopyDescriptionFrom(signalDataSerie);
					dataSerie.Alloc(signalDataSerie.Count);

					if (channels[i].On && _filters != null)
					{
						var buffer = signalDataSerie.Clone() as DataSerie;
						FilterSingleChannel channelFilter;
						if (!_filters.TryGetValue(buffer.Name, out channelFilter))
						{
							channelFilter = _CreateFilter(buffer.Name);
						}
						channelFilter.FilterSerie(buffer, dataSerie);
                        buffer.Dispose();
                    }
				}
				packetOut.Timestamp = signalDataPacket.Timestamp;
				packetOut.Duration = signalDataPacket.Duration;
				packetOut.BaseSamplingRate = signalDataPacket.BaseSamplingRate;
				packetOut.LeftMargin = signalDataPacket.LeftMargin;
			} catch (Exception ex)
			{
				_logger.Error("Error filtering Impedance signal", ex);
				packetOut = packetIn;
			}
		}

		/// <summary>
		/// Only a setup that differs from the current one does anything; for example a 256 Hz
		/// common rate gives a 64 Hz filter frequency.
		/// </summary>
		private void _OnAmplifierSetup(AmplifierSetup amplifierSetup)
		{
			if (!amplifierSetup.Equals(_currentAmplifierSetup))
			{
				_currentAmplifierSetup = amplifierSetup;
				_filterFrequency = (double)_currentAmplifierSetup.CommonSamplingRate / 4;
                SetThreshold(_currentAmplifierSetup.HighImpedanceThreshold);
                // _Start does nothing while running, so stopping first is what makes the
                // calculator pick up the new values.
                _Stop();
				_Start();
			}
		}

		/// <summary>
		/// An identical command is ignored; a new one restarts the processor so _CanStart is
		/// evaluated against it.
		/// </summary>
		private void _OnRecorderCommandInfo(RecordingCommandInfo command)
		{
			if (command.RecordingCommand.Equals(_currentRecordingCommand))
			{
				return;
			}
			_currentRecordingCommand = command.RecordingCommand;
			_Stop();
			_Start();
		}

		private FilterSingleChannel _CreateFilter(string channelName)
		{
			_logger.Info("Creating Filter for " + channelName);

			var filter = new FilterSingleChannel();
			// Uses _filterFrequency for both frequency arguments, so filters created after a setup
			// change follow the new sampling rate.
			var filterIIR = new Filter(5, _filterFrequency, _filterFrequency);
			
			filter.Filter = filterIIR;
			_filters.TryAdd(channelName, filter);
			return filter;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Results are copied and cleared under the lock, so anything arriving during sending
		/// belongs to the next interval. Each FENVEZA channel gets one short sample holding its
		/// rounded average, where -1 means no valid data; a failure on one channel is logged and
		/// skipped.
		/// </summary>
		private void _SendImpedanceEvent()
		{
			// Also reached from _Stop, where it flushes whatever is left before values are
			// deleted.
			if (_impedanceResults.Count == 0)
			{
				return;
			}
			var currentImpedanceList = default(List<ContinuousImpedanceResults>);
			lock (_impedanceResults)
			{
				currentImpedanceList = new List<ContinuousImpedanceResults>(_impedanceResults);
				_impedanceResults.Clear();
			}
			_logger.Debug("Continuous Impedance Results last 10 sek");
			bool channelsOverThresholdChanged = false;
			var packet = new ContinuousImpedancePacket() { Timestamp = TimeTools.Now };

			foreach (var channel in _GetFENVEZAChannels().ToList())
			{
				try
				{
					var impedance = _GetAverageFromImpedanceResults(currentImpedanceList, channel.Name);

					var storageSeries = new StorageSerieShort(channel.Name, channel.ChannelIndex, _currentAmplifierSetup.CommonSamplingRate, 0, 1, channel.SeriesDescriptionId);
					storageSeries.Add(new short[] { Convert.ToInt16(Math.Round(impedance)) });
					packet.Add(storageSeries);
					// OR-ing means a change on any single channel is enough to trigger a new
					// event.
					channelsOverThresholdChanged |= _UpdateHighImpedanceChannels(channel.Name, impedance);
				} catch (Exception ex)
				{
					_logger.Error(ex);
				}
			}
			if (packet.Items.Count() > 0)
			{
				_PushToPostProcessors(packet);
				_SendImpedanceOverThreshold(channelsOverThresholdChanged);
			}
			currentImpedanceList.Clear();
			packet.Dispose();
		}

		/// <summary>
		/// Values that are negative after _ChangeNegativeValues, or 99 and above, count as
		/// unphysical, and -1 is returned when these are at least as many as the valid ones.
		/// Example: 10, 12 and 120 give an average of 11; 10 and one unphysical value give -1; an
		/// empty list gives -1.
		/// </summary>
		private double _GetAverageFromImpedanceResults(List<ContinuousImpedanceResults> impedanceList, string channel)
		{
			if (impedanceList.Count > 0)
			{
				try
				{
					double sum = 0;
					int numberOfValues = 0;
					int numberOfUnphysical = 0;
					foreach (var result in impedanceList)
					{
						var impedance = _ChangeNegativeValues(result.GetImpedance(channel), _impedanceCalculator.GetOutputResistanceInKOhm());
						if (impedance < 0 || impedance >= 99)
						{
							numberOfUnphysical++;
						} else
						{
							sum += impedance;
							numberOfValues++;
						}
					}
					return (numberOfUnphysical >= numberOfValues) ? -1 : (sum / (double)numberOfValues);
				} catch (Exception ex)
				{
					_logger.Error(ex);
				}
			}
			return -1;
		}

		private void _DeleteImpedanceValues()
		{
			lock (_impedanceResults)
			{
				_impedanceResults.Clear();
			}
			_lastImpedanceTest = null;
			_impedanceChannelResolution.Clear();
		}
		
		/// <summary>
		/// Returns true only when the label joins or leaves the list; a negative average, including
		/// the -1 no-data value, counts as over the threshold.
		/// </summary>
		private bool _UpdateHighImpedanceChannels(string labelName, double impedance)
		{

			bool impedanceOverThreshold = impedance > _impedanceThreshold || impedance < 0;
			lock (_highImpedanceChannles)
			{
				if (_highImpedanceChannles.Contains(labelName))
				{
					if (!impedanceOverThreshold)
					{
						_highImpedanceChannles.Remove(labelName);
						return true;
					}
				} else if (impedanceOverThreshold)
				{
					_highImpedanceChannles.Add(labelName);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Acts only while recording. With channels over the threshold and a changed set, the open
		/// event is closed and a new live one listing all labels is sent; an unchanged set leaves
		/// the current event running, and an empty list just closes it.
		/// </summary>
		private void _SendImpedanceOverThreshold(bool hasChanged)
		{
			try
			{
				if (!_currentRecordingCommand.Record)
					return;

				string labelsOverThreshold = null;
				if (_highImpedanceChannles.Count > 0)
				{
					var sb = new StringBuilder();
					sb.AppendLine($"Channels over Impedance threshold ({_impedanceThreshold}KOhm): \n");
					foreach (var label in _highImpedanceChannles)
					{
						sb.AppendLine(label);
					}
					labelsOverThreshold = sb.ToString().Trim();

					if (hasChanged)
					{
						_CloseOngoingHighImpedanceEvent();

						var ev = new EventMarker(TimeTools.Now, EventMarker.MinimumDuration, EventTypes.HighImpedanceEvent, labelsOverThreshold, "System", true)
						{
							IsLive = true,
						};

						_openHighImpedanceEvent = ev;

						_PushToPostProcessors(new InfoPacket(ev));
					}
				} else
				{
					_CloseOngoingHighImpedanceEvent();
				}
			} catch (Exception ex)
			{
				_logger.Error("Error Creating High Impedance Event", ex);
			}
		}

		/// <summary>
		/// Sends the same marker again, no longer live, with its duration set to the time since its
		/// start.
		/// </summary>
		private void _CloseOngoingHighImpedanceEvent()
		{
			if (_openHighImpedanceEvent != null)
			{
				var ev = _openHighImpedanceEvent;
				ev.IsLive = false;
				ev.Duration = TimeTools.Now - ev.StartTime;
				_openHighImpedanceEvent = null;

				_PushToPostProcessors(new InfoPacket(ev));
			}
		}

		/// <summary>
		/// Filters of channels in the current setup are removed and disposed; whatever remains in
		/// the dictionary is then cleared.
		/// </summary>
		private void _DeleteFilters()
		{
			try
			{
				if (_filters == null || _filters.Count == 0 || _currentAmplifierSetup == null)
				{
					return;
				}

				FilterSingleChannel singleChannel;

				foreach (var channel in _currentAmplifierSetup.Channels)
				{
					if (_filters.TryRemove(channel.LabelName, out singleChannel))
					{
						_logger.Info("Removing filter for " + channel.LabelName);
						singleChannel.Dispose();
					}
				}
				_filters.Clear();
			} catch (Exception ex)
			{
				_logger.Error(ex);
			}
		}

		public void SetThreshold(int? threshold)
		{
			if (threshold != null)
			{
				_impedanceThreshold = (int)threshold;
			}
		}

		#endregion

		#region Utility methods
		/// <summary>
		/// Keeps on channels whose hardware channel lies outside both 3 to 23 and 60 to 65,
		/// inclusive.
		/// </summary>
		private IEnumerable<ChannelDescription> _GetFENVEZAChannels()
		{
			return _currentAmplifierSetup.OnChannels.Where((ch) => ((ch.HardwareChannel < 3 || ch.HardwareChannel > 23) && (ch.HardwareChannel < 60 || ch.HardwareChannel > 65)));
		}

		/// <summary>
		/// A negative value above -0.8 times the output resistance becomes 0.01. Example with a
		/// resistance of 5: -3 becomes 0.01, while -4.5 stays as it is.
		/// </summary>
		private double _ChangeNegativeValues(double impedance, double outputResistance)
		{
			if (impedance < 0 && (-outputResistance * 0.8) < impedance)
			{
				impedance = Math.Max(0.01, impedance);
			}
			return impedance;
		}

		/// <summary>
		/// Repeating 10 s timer; only one exists at a time.
		/// </summary>
		private void _SetupImpedanceEventTimer()
		{
			if (_ImpedanceEventTimer != null)
			{
				return;
			}

			var impedanceEventInterval = 10.0;
			_logger.Debug("Creating a ImpedanceEventTimer");
			_ImpedanceEventTimer = new Timer(impedanceEventInterval * 1000);
			_ImpedanceEventTimer.Elapsed += _ImpedanceEventTimer_Elapsed;
			_ImpedanceEventTimer.AutoReset = true;
			_ImpedanceEventTimer.Start();
		}

		private void _ImpedanceEventTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			_SendImpedanceEvent();
		}

		/// <summary>
		/// Detached, stopped and set to null, so the next result after a restart creates a new
		/// timer.
		/// </summary>
		private void _StopImpedanceEventTimer()
		{
			if (_ImpedanceEventTimer != null)
			{
				_logger.Debug("Stop ImpedanceEvent timer");
				_ImpedanceEventTimer.Elapsed -= _ImpedanceEventTimer_Elapsed;
				_ImpedanceEventTimer.Stop();
				_ImpedanceEventTimer = null;
			}
		}

		#endregion

		#region Start and Stop and Dispose
		/// <summary>
		/// Requires both a setup and a command, a supported recording mode, continuous impedance
		/// switched on, recording to PC, impedance amplifier mode and no calibration.
		/// </summary>
		private bool _CanStart()
		{
			if (_currentAmplifierSetup == null || _currentRecordingCommand == null)
			{
				return false;
			}
			return _AmplifierRecordingModeSupport(_currentAmplifierSetup) && _currentAmplifierSetup.ContinuousImpedanceOn
				&& _currentRecordingCommand.RecordToPC && _currentRecordingCommand.AmplifierMode == AmplifierModes.Impedance && !_currentRecordingCommand.CalibrationMode;
		}

		private void _Start()
		{
			if (!_running && _CanStart())
			{
				_logger.Info("Starting Continuous Impedance Processor");

				_impedanceCalculator.Configure(_currentAmplifierSetup.OnChannels.Count(), (int)_currentAmplifierSetup.CommonSamplingRate, _DefaultImpedanceTestSignalCurrent, _filterFrequency, _notchFrequency);
				// For example, a node containing "T4A_Amplifier" gives 9400, and an unmatched node
				// gives the first entry's 5000.
				var outputResistance = _impedanceTestOutputResistances.FirstOrDefault(r => _currentAmplifierSetup.Amplifier.AmplifierNode.Contains(r.Item1))?.Item2 ?? _impedanceTestOutputResistances.First().Item2;
				_impedanceCalculator.SetOutputResistance(outputResistance);

				_running = true;
			}
		}

		/// <summary>
		/// Clearing the flag first stops _Process from feeding new samples. The remaining results
		/// are flushed while the setup is still current, and only then are values, the open event,
		/// the high-impedance list and the filters cleared.
		/// </summary>
		private void _Stop()
		{
			if (_running)
			{
				_logger.Info("Stopping Continuous Impedance Processor");

				_running = false;
				_StopImpedanceEventTimer();
				_SendImpedanceEvent();
				_DeleteImpedanceValues();
				_CloseOngoingHighImpedanceEvent();
				_highImpedanceChannles.Clear();
				_DeleteFilters();
			}
		}

		/// <summary>
		/// Checks if the current amplifierSetup supports the RecordingMode.
		/// </summary>
		/// <param name="setup"></param>
		/// <returns>True if supported, False otherwise.</returns>
		private bool _AmplifierRecordingModeSupport(AmplifierSetup setup)
		{
			if (AmplifierConstants.IsStratusAmplifier(setup.AmplifierId))
			{
				return setup.RecordingMode != RecordingModes.Unused;
			}
			return setup.RecordingMode == RecordingModes.Standard;
		}

		/// <summary>
		/// Flags raw samples beyond 95 percent of the range; integer division matters, so for short
		/// anything above 31128 or below -31129 is flagged.
		/// </summary>
		private bool _ImpedanceValuesAtBoundariesOfPhysicalRange(int value, bool shortInt = false)
		{
			int maxValue = 0x7fffff;
			int minValue = 8388678;
			if (shortInt)
			{
				maxValue = 0x7fff;
				minValue = 0x8000; 
			}
			// 95% of the range
			if (value > maxValue * 19 / 20 || -minValue * 19 / 20 > value)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Stops the processor, which also sends a last event, and releases references; errors are
		/// logged, and base.Dispose runs in every case.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			_logger.Info("Dispose called.");
			if (disposing)
			{
				try
				{
					_Stop();
					if (_impedanceCalculator != null)
					{
						_impedanceCalculator = null;
					}
					_impedanceTestOutputResistances.Clear();
					_impedanceTestOutputResistances = null;
				} catch (Exception ex)
				{
					_logger.Error("Dispose error.", ex);
				}
			}
			base.Dispose(disposing);
		}
		#endregion
	}
}
