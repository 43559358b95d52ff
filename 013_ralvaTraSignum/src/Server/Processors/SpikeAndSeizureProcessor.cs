/*
 * Bridges the signal pipeline to two external Encevis plugins through EncevisWrapper. Storage
 * packets wait in a concurrent queue that a background loop drains after a one-slot semaphore
 * wakes it, while data packets are handled on the caller's thread. Both paths end in
 * _ProcessFloatPacket, which holds a lock, restarts plugins when needed, fills gaps, sends data
 * and parses results. Findings collect in a concurrent queue and are appended after the input
 * packet on a later _Process call. Activation comes from a config parameter at construction and
 * later from GlobalParameters and recording commands via _Start and _Stop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Parameters;
using log4net;

namespace ralvaTra.Signum.Server.Processors
{
    /// <summary>
    /// Feeds FENVEZA and ECG series to the EpiSpike and NeuroTrend plugins and turns their XML findings
    /// into spike and seizure event packets. Storage packets are queued for a background loop,
    /// while data packets are sent inline on the caller's thread.
    /// </summary>
    public class SpikeAndSeizureProcessor : AInfoPacketProcessor
    {
        /// <summary>
        /// Chains with shouldThrow true, so a failed start during construction throws.
        /// </summary>
        public SpikeAndSeizureProcessor() : this(true)
        {
        }

        /// <summary>
        /// When the config enables Encevis, a throwing instance connects synchronously and throws
        /// on failure, while a non-throwing one connects on a background task and stays off until
        /// that succeeds.
        /// </summary>
        public SpikeAndSeizureProcessor(bool shouldThrow = true)
        {
            // Runs before _Start because connecting uses _ip.
            _GetEncevisIpAddress();
            _shouldThrow = shouldThrow;

            if (_GetEncevisParameter() == 1)
            {
                _Start(!shouldThrow);
            }
        }

        /// <summary>
        /// Replaces the default loopback address only when the config value is non-empty. Any
        /// exception, including one from reading Length on a null value, is logged and the default
        /// kept.
        /// </summary>
        private void _GetEncevisIpAddress()
        {
            try
            {
                string ip;
                using (var configDomain = new ConfigDomain(Data.ConnectionStringHelper.ConfigConnectionString))
                {
                    ip = configDomain.GetParameter(Config.Data.ParameterIds.EncevisIPAddress);
                }

                if (ip.Length > 0)
                {
                    _logger.DebugFormat("Setting the ip address of Encevis services to {0}", ip);
                    _ip = ip;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        ~SpikeAndSeizureProcessor()
        {
            Dispose();
        }

        /// <summary>
        /// Hides the base Dispose: runs the override with disposing true, suppresses finalization,
        /// then calls the base Dispose.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            base.Dispose();
        }

        /// <summary>
        /// Returns early only when a stop has already happened and the processor is off; otherwise
        /// it stops the loop and connection before base cleanup. _Stop itself returns at once when
        /// already off.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed && !_isOn)
            {
                return;
            }

            if (disposing)
            {
                _Stop();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A missing or non-numeric value parses to 0 through TryParse, and any exception also
        /// returns 0, so the constructor starts processing only for a value of exactly 1.
        /// </summary>
        private int _GetEncevisParameter()
        {
            try
            {
                string enableString;
                using (var configDomain = new ConfigDomain(Data.ConnectionStringHelper.ConfigConnectionString))
                {
                    enableString = configDomain.GetParameter(Config.Data.ParameterIds.IsEncevisActive);
                }

                int.TryParse(enableString, out var enable);

                return enable;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return 0;
            }
        }

        /// <summary>
        /// While off, and for packet types other than storage or data, the input passes through
        /// unchanged with false. Storage and data packets are processed and then followed by every
        /// event packet queued so far.
        /// </summary>
        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            if (!_isOn)
            {
                packetsOut = new[] { packetIn };
                return false;
            }

            if (packetIn is StoragePacket storagePacket)
            {
                _ProcessStoragePacket(storagePacket);
            }
            else if (packetIn is DataPacket dataPacket)
            {
                _ProcessDataPacket(dataPacket);
            }
            else
            {
                packetsOut = new[] { packetIn };
                return false;
            }

            // The input stays first; the events that follow may come from earlier packets
            // processed by the background loop.
            var result = new List<IPacket> { packetIn };
            while (_outputPackets.TryDequeue(out var outputPacket))
            {
                result.Add(outputPacket);
            }

            packetsOut = result.ToArray();
            return true;
        }

        private void _ProcessDataPacket(DataPacket dataPacket)
        {
            // Keeps only FENVEZA and EKG series; this path never forces a plugin reset.
            var serie = FloatDataPacket.FromDataPacket(dataPacket).GetSeries(_EEGorEKG) as FloatDataPacket;
            _ProcessFloatPacket(serie);
        }

        /// <summary>
        /// The loop drains the whole queue on each wake-up, so one pending signal covers any number
        /// of queued packets. Releasing again while CurrentCount is 1 would exceed the semaphore's
        /// maximum of 1 and throw SemaphoreFullException.
        /// </summary>
        private void _ProcessStoragePacket(StoragePacket storagePacket)
        {
            _storage.Enqueue(storagePacket);
            if (_isProcessing || _signal.CurrentCount > 0)
            {
                return;
            }

            _signal.Release();
        }

        /// <summary>
        /// A reset is needed for the first packet or whenever the channel count or any name at the
        /// same index differs from the previous storage packet; the same names in another order
        /// also reset.
        /// </summary>
        private bool _ShouldReset(StoragePacket packet)
        {
            if (_previousPacket == null)
            {
                return true;
            }

            var packetCountNotEqual = packet.Count != _previousPacket.Count;
            var channelsNotEqual = false;
            // The loop is skipped when counts differ, so indexing never runs past the shorter
            // packet.
            for (var i = 0; !packetCountNotEqual && i < packet.Count; i++)
            {
                if (packet[i].Name != _previousPacket[i].Name)
                {
                    channelsNotEqual = true;
                    break;
                }
            }

            var shouldReset = packetCountNotEqual || channelsNotEqual;
            return shouldReset;
        }

        /// <summary>
        /// Each wake-up moves queued storage packets into the buffer and feeds buffered packets to
        /// the plugins. A cancellation ends the loop quietly only when _disposed is set. Any other
        /// failure stops the plugins and is logged, and the loop keeps waiting unless the token was
        /// cancelled, so the next packet restarts the plugins.
        /// </summary>
        private async Task _Loop(CancellationToken cancellationToken)
        {
            _logger.Info("Starting encevis loop");

            while (true)
            {
                try
                {
                    await _signal.WaitAsync(cancellationToken);
                    _isProcessing = true;

                    _BufferStorage();

                    _ProcessBuffer();
                }
                catch (OperationCanceledException) when (_disposed)
                {
                    _logger.Info("Stopping encevis loop");
                    break;
                }
                catch (Exception e)
                {
                    _logger.Error("Encevis loop failed", e);
                    _StopPlugins();
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                }
                finally
                {
                    _isProcessing = false;
                }
            }
        }

        /// <summary>
        /// Returns when _storage is null, which _Stop leaves behind.
        /// </summary>
        private void _BufferStorage()
        {
            if (_storage == null)
            {
                return;
            }

            while (_storage.TryDequeue(out var storage))
            {
                // A changed channel layout replaces the buffer; packets not yet dequeued from the
                // old buffer are dropped, and _bufferReset makes the next processed packet force a
                // plugin restart.
                if (_buffer == null || _ShouldReset(storage))
                {
                    _buffer = new StoragePacketBuffer(storage) { Duration = TimeSpan.FromSeconds(15) };
                    _bufferReset = true;
                }
                else
                {
                    _buffer.Enqueue(storage);
                }

                _previousPacket = storage;
            }
        }

        /// <summary>
        /// Only the first packet after a buffer reset forces a restart, since _bufferReset is
        /// cleared right after it is used.
        /// </summary>
        private void _ProcessBuffer()
        {
            if (_buffer == null)
            {
                return;
            }

            while (_buffer.Dequeue(out var storage))
            {
                var dataPacket = new DataPacket();
                ralvaTra.Signum.Server.Packets.DataPacketUnsafe.FromStoragePacket(dataPacket, storage);

                var serie = (FloatDataPacket.FromDataPacket(dataPacket)).GetSeries(_EEGorEKG) as FloatDataPacket;
                _ProcessFloatPacket(serie, forceReset: _bufferReset);
                _bufferReset = false;
            }
        }

        /// <summary>
        /// The lock keeps the caller-thread path and the loop from interleaving plugin calls. Empty
        /// or zero-duration packets are dropped before any state changes. When plugins are stopped
        /// or a reset is forced, they restart with this packet's layout and gap handling is
        /// skipped.
        /// </summary>
        private void _ProcessFloatPacket(FloatDataPacket packet, bool forceReset = false)
        {
            lock (_pluginLock)
            {
                if (packet.Duration <= TimeSpan.Zero || packet.Count == 0)
                {
                    return;
                }

                var needsReset = false;
                if (!_pluginsRunning | forceReset)
                {
                    _RestartPlugins(packet);
                    needsReset = true;
                }

                _HandleGaps(packet, needsReset);

                // These must update after _HandleGaps, which reads the old values to place
                // zero-fill after the previous packet's end.
                _previousTime = packet.Timestamp;
                _previousDuration = packet.Duration;

                _PrepareData(packet, out var dimensions, out var data);
                _logger.Info($"Sending data with timestamp {packet.Timestamp}");
                // Both plugins receive the same buffer and dimensions.
                _encevis.SendData(_epiSpike, data, dimensions, "float");
                _encevis.SendData(_neuroTrend, data, dimensions, "float");

                // Results are read right after each send under the same lock.
                _ReadResults(out var spikeResults, out var seizureResults);

                _MakeEvents(spikeResults, seizureResults);
            }
        }

        /// <summary>
        /// Does nothing while running, so _RestartPlugins depends on _StopPlugins clearing the flag
        /// first. Both plugins are configured with this packet's timestamp and base sampling rate.
        /// </summary>
        private void _StartPlugins(FloatDataPacket packet)
        {
            if (_pluginsRunning)
            {
                return;
            }

            // Channel order here must match the column order _PrepareData writes. A series whose
            // description is neither FENVEZA nor EKG throws KeyNotFoundException.
            var channelInfo = packet.Select(_ChannelSetup).ToList();

            _encevis.StartPlugin(_epiSpike);
            _encevis.SendInitialConfig(_epiSpike, packet.Timestamp, packet.BaseSamplingRate, channelInfo);

            _encevis.StartPlugin(_neuroTrend);
            _encevis.SendInitialConfig(_neuroTrend, packet.Timestamp, packet.BaseSamplingRate, channelInfo);

            _pluginsRunning = true;
        }

        /// <summary>
        /// The null-conditional calls let this run after _encevis has been cleared; the flag is
        /// cleared in either case.
        /// </summary>
        private void _StopPlugins()
        {
            if (!_pluginsRunning)
            {
                return;
            }

            _encevis?.ExitPlugin(_epiSpike);
            _encevis?.ExitPlugin(_neuroTrend);
            _pluginsRunning = false;
        }

        private void _RestartPlugins(FloatDataPacket packet)
        {
            _StopPlugins();
            _StartPlugins(packet);
        }

        /// <summary>
        /// Example: a previous packet at 10:00:00 lasting 2 s ends at 10:00:02. A next packet at
        /// 10:00:32 leaves a 30 s gap that is zero-filled. One at 10:01:03 leaves a 61 s gap, which
        /// restarts the plugins. Overlaps and back-to-back packets send nothing.
        /// </summary>
        private void _HandleGaps(FloatDataPacket packet, bool justReset)
        {
            var previousEndTime = _previousTime + _previousDuration;
            var gapDuration = packet.Timestamp - previousEndTime;

            // Do nothing if this is the first packet, or if the buffer was reset
            if (_previousTime == DateTime.MinValue | justReset)
            {
                return;
            }

            // Restart plugins if there's a gap of more than 1 minute
            if (gapDuration > TimeSpan.FromMinutes(1))
            {
                // The restart reconfigures both plugins with this packet's timestamp, so no
                // zero-fill is sent.
                _RestartPlugins(packet);
                return;
            }

            // If there's a gap but it is not big enough to reset the plugins, send zero data
            if (gapDuration > TimeSpan.Zero)
            {
                _SendZeroData(packet.Header, gapDuration);
            }
        }

        private (string serieLabel, string serieAcronym) _ChannelSetup(FloatSerie serie)
        {
            return (serie.Name, _acronyms[serie.SeriesDescriptionId]);
        }

        /// <summary>
        /// Sends zero-valued float blocks of at most 15 s each, sized by the header's channel count
        /// and base rate. Whole seconds only: a 30.8 s gap sends two 15 s blocks, and a gap under 1
        /// s sends nothing. New byte arrays are zeroed, and zero bytes read as 0.0f.
        /// </summary>
        private void _SendZeroData(TimeSeriesPacketHeader header, TimeSpan gapDuration)
        {
            var gapSeconds = (int)gapDuration.TotalSeconds;
            var elapsed = 0;

            while (elapsed < gapSeconds)
            {
                var chunkSeconds = Math.Min(15, gapSeconds - elapsed);

                var numSamples = (int)(header.BaseSamplingRate * chunkSeconds);
                var byteCount = numSamples * header.Count * sizeof(float);

                var data = new byte[byteCount];
                uint[] dims = { (uint)numSamples, (uint)header.Count };

                // Used only for logging; SendData is given no timestamp.
                var timestamp = _previousTime + _previousDuration + TimeSpan.FromSeconds(elapsed);
                _logger.Info($"Sending zero-filled data with timestamp {timestamp}");
                _encevis.SendData(_epiSpike, data, dims, "float");
                _encevis.SendData(_neuroTrend, data, dims, "float");

                elapsed += chunkSeconds;
            }
        }

        /// <summary>
        /// Lays the series out channel after channel, each taking maxSamples floats, so shorter
        /// series are zero-padded at their end. Example: 2 channels of 500 and 498 samples give
        /// dimensions {500, 2} and 4000 bytes. The second channel starts at byte 2000 and its last
        /// 8 bytes stay zero.
        /// </summary>
        private static void _PrepareData(FloatDataPacket packet, out uint[] dimensions, out byte[] data)
        {
            var maxSamples = packet.Max(serie => serie.Samples.Length);
            var serieBytesSize = maxSamples * sizeof(float);
            var bufferSize = packet.Count * serieBytesSize;

            dimensions = new[] { (uint)maxSamples, (uint)packet.Count };
            data = new byte[bufferSize];
            for (var i = 0; i < packet.Count; i++)
            {
                var sampleBytesSize = packet[i].Samples.Length * sizeof(float);
                Buffer.BlockCopy(packet[i].Samples, 0, data, i * serieBytesSize, sampleBytesSize);
            }
        }

        /// <summary>
        /// Spike results are drained completely before seizure results; either list may end up
        /// empty.
        /// </summary>
        private void _ReadResults(out List<string> spikeResults, out List<string> seizureResults)
        {
            spikeResults = new List<string>();
            seizureResults = new List<string>();

            // Each read is expected to lower NumResults. A read that throws ends its loop.
            while (_epiSpike.NumResults != 0)
            {
                try
                {
                    spikeResults.Add(_encevis.ReadResults(_epiSpike));
                }
                catch (Exception e)
                {
                    _logger.Error("Error reading spike results: " + e.Message);
                    break;
                }
            }

            while (_neuroTrend.NumResults != 0)
            {
                try
                {
                    seizureResults.Add(_encevis.ReadResults(_neuroTrend));
                }
                catch (Exception e)
                {
                    _logger.Error("Error reading seizure results: " + e.Message);
                    break;
                }
            }
        }

        /// <summary>
        /// Each result is parsed on its own, so one malformed string is logged and skipped without
        /// losing the others. Markers queued before a failure inside one document stay queued.
        /// Spike events are queued before seizure events.
        /// </summary>
        private void _MakeEvents(List<string> spikeResults, List<string> seizureResults)
        {
            foreach (var result in spikeResults)
            {
                try
                {
                    _MakeSpikeEvent(result);
                }
                catch (Exception)
                {
                    _logger.Error("Invalid XML response from Encevis.");
                }
            }

            foreach (var result in seizureResults)
            {
                try
                {
                    _MakeSeizureEvent(result);
                }
                catch (Exception)
                {
                    _logger.Error("Invalid XML response from Encevis.");
                }
            }
        }

        /// <summary>
        /// Queues one zero-length Spike marker per Marker element, at its Period Begin time, bound
        /// to a montage trace named by its Clusterlabel. A missing Period, Begin or Clusterlabel
        /// throws, and _MakeEvents logs it.
        /// </summary>
        private void _MakeSpikeEvent(string xmlResults)
        {
            if (string.IsNullOrEmpty(xmlResults))
            {
                return;
            }

            var doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.LoadXml(xmlResults);
            var nodes = doc.SelectNodes("//Marker");
            foreach (XmlNode node in nodes)
            {
                var dateTime = node.SelectSingleNode("Period").Attributes["Begin"].Value;
                var label = node.SelectSingleNode("Clusterlabel").InnerText;
                var eventMarker = new EventMarker(DateTime.Parse(dateTime), TimeSpan.Zero, EventTypes.Spike, string.Empty);
                var trace = new MontageTrace(label);
                eventMarker.SetTrace(trace);
                var infoPacket = new InfoPacket(eventMarker);
                _outputPackets.Enqueue(infoPacket);
            }
        }

        private void _MakeSeizureEvent(string xmlResults)
        {
            if (string.IsNullOrEmpty(xmlResults))
            {
                return;
            }

            // A case-sensitive text check skips parsing when "Seizure" appears nowhere in the
            // string.
            if (!xmlResults.Contains("Seizure"))
            {
                return;
            }

            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xmlResults);
            var nodes = doc.SelectNodes("//Marker");
            foreach (XmlNode node in nodes)
            {
                var begin = node.SelectSingleNode("Period").Attributes["Begin"].Value;
                // A missing End falls back to Begin, giving a zero duration.
                var end = node.SelectSingleNode("Period").Attributes["End"]?.Value ?? begin;
                var eventStart = DateTime.Parse(begin);
                var eventDuration = DateTime.Parse(end) - eventStart;
                // Any duration under one second, including zero or negative, becomes 10 s. For
                // example, Begin 12:00:00 with End 12:00:00.5 gives 0.5 s, which is replaced by 10
                // s.
                if (eventDuration < TimeSpan.FromSeconds(1))
                {
                    eventDuration = TimeSpan.FromSeconds(10);
                }

                var seizureType = node.Attributes["Type"].Value;
                // Markers whose Type lacks "Seizure" are skipped; the Type text is passed into the
                // event marker.
                if (!seizureType.Contains("Seizure"))
                {
                    continue;
                }

                var guid = EventTypes.Seizure;

                _logger.DebugFormat("Inserting Encevis Seziure Event at time {0}, Type is {1}", eventStart, seizureType);
                var infoPacket = new InfoPacket(new EventMarker(eventStart, eventDuration, guid, seizureType));
                _outputPackets.Enqueue(infoPacket);
            }
        }

        /// <summary>
        /// Leaves plugin, buffer and gap state untouched.
        /// </summary>
        public override void Reset()
        {
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        /// <summary>
        /// Does nothing while on. Fresh queues are created, and a new wrapper if _Stop disposed the
        /// old one, because _Stop nulls them. The synchronous path connects here. The async path
        /// returns before connecting, and a second async start is ignored while one is still
        /// configuring.
        /// </summary>
        private void _Start(bool async = false)
        {
            if (_isOn)
            {
                return;
            }

            _logger.Info("Starting Encevis Spike & Seizure");
            try
            {
                _outputPackets = new ConcurrentQueue<IPacket>();
                _storage = new ConcurrentQueue<StoragePacket>();

                if (_encevis == null)
                {
                    _encevis = new EncevisWrapper();
                }

                if (async)
                {
                    _ConnectAndStartAsync();
                }
                else
                {
                    _ConnectAndStart();
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                if (_shouldThrow)
                {
                    throw e;
                }

                _Stop();
            }

            // On the async path _isOn is still false here, so only the synchronous path throws
            // when shouldThrow is set.
            if (!async && !_isOn && _shouldThrow)
            {
                throw new Exception("Encevis is turned off.");
            }
        }

        /// <summary>
        /// The semaphore (initial 0, maximum 1) is created anew after _Stop cleared it. _isOn is
        /// set only after Connect returns, so a failing Connect leaves the processor off.
        /// </summary>
        private void _ConnectAndStart()
        {
            _encevis.Connect(_ip, _port);
            {
                if (_signal == null)
                {
                    _signal = new SemaphoreSlim(0, 1);
                }

                _isOn = true;
                _cts = new CancellationTokenSource();
                _processing = Task.Run(() => _Loop(_cts.Token));
            }
        }

        /// <summary>
        /// Same steps on a thread-pool task. _isConfiguring blocks overlapping attempts and clears
        /// in finally whether Connect succeeded or not; failures are only logged, leaving the
        /// processor off.
        /// </summary>
        private void _ConnectAndStartAsync()
        {
            if (_isConfiguring)
            {
                return;
            }

            _isConfiguring = true;

            Task.Run(() =>
            {
                try
                {
                    _encevis.Connect(_ip, _port);
                    {
                        if (_signal == null)
                        {
                            _signal = new SemaphoreSlim(0, 1);
                        }

                        _isOn = true;
                        _cts = new CancellationTokenSource();
                        _processing = Task.Run(() => _Loop(_cts.Token));
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
                finally
                {
                    _isConfiguring = false;
                }
            });
        }

        /// <summary>
        /// Queued events and storage packets are disposed rather than emitted, while _buffer is
        /// cleared but kept. _isOn resets and the token source is disposed in finally even when a
        /// step throws.
        /// </summary>
        private void _Stop()
        {
            if (!_isOn)
            {
                return;
            }

            _logger.Info("Stopping Encevis Spike & Seizure");
            try
            {
                // Set before Cancel so the loop's filtered catch treats the cancellation as a
                // shutdown.
                _disposed = true;
                _cts.Cancel();

                if (_pluginsRunning)
                {
                    // Plugins exit before the wrapper they run on is disposed.
                    _StopPlugins();
                }

                _encevis?.Dispose();
                _encevis = null;

                if (_signal != null)
                {
                    _signal?.Dispose();
                    _signal = null;
                }

                if (_outputPackets != null)
                {
                    while (_outputPackets.TryDequeue(out var packet))
                    {
                        packet?.Dispose();
                    }

                    _outputPackets = null;
                }

                if (_buffer != null && _buffer.Length > 0)
                {
                    _buffer.Clear();
                }

                if (_storage != null)
                {
                    while (_storage.TryDequeue(out var storage))
                    {
                        storage?.Dispose();
                    }

                    _storage = null;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            finally
            {
                _isOn = false;
                _cts.Dispose();
            }
        }

        /// <summary>
        /// A detection flag of 1 in GlobalParameters starts asynchronously, which does nothing when
        /// already on; any other value stops. The parameters are kept for later recording commands.
        /// </summary>
        protected override void _OnNewInfo(IInfoBase info)
        {
            if (info.InfoType == InfoTypes.GlobalParameters)
            {
                var globalParameters = info as GlobalParameters;
                if (globalParameters != null)
                {
                    _parameters = globalParameters;

                    if (globalParameters.SpikeAndSeizureDetectionEnabled == 1)
                    {
                        _Start(async: true);
                    }
                    else
                    {
                        _Stop();
                    }
                }
            }

            if (info.InfoType == InfoTypes.RecorderCommandInfo)
            {
                _OnRecorderCommandInfo(info as RecordingCommandInfo);
            }
        }

        /// <summary>
        /// Repeats of the current command are ignored. A new command with detection enabled in the
        /// last GlobalParameters triggers a full stop and async reconnect. Without stored
        /// parameters nothing restarts.
        /// </summary>
        private void _OnRecorderCommandInfo(RecordingCommandInfo command)
        {
            if (command.RecordingCommand.Equals(_currentRecordingCommand))
            {
                return;
            }

            _currentRecordingCommand = command.RecordingCommand;
            if (_parameters != null)
            {
                if (_parameters.SpikeAndSeizureDetectionEnabled == 1)
                {
                    _Stop();
                    _Start(async: true);
                }
            }
        }

        public override bool UpdatePacketSize => false;

        private static readonly ILog _logger =
            LogManager.GetLogger(typeof(SpikeAndSeizureProcessor));

        private bool _disposed;
        /// <summary>
        /// MinValue marks that no packet has been processed yet, which _HandleGaps checks.
        /// </summary>
        private DateTime _previousTime = DateTime.MinValue;
        private TimeSpan _previousDuration = TimeSpan.Zero;
        /// <summary>
        /// The last storage packet buffered, compared against the next for a layout change.
        /// </summary>
        private StoragePacket _previousPacket;
        private RecordingCommand _currentRecordingCommand;
        private GlobalParameters _parameters;
        private bool _pluginsRunning;

        /// <summary>
        /// Created eagerly; _Start makes another only after _Stop nulls this one.
        /// </summary>
        private EncevisWrapper _encevis = new EncevisWrapper();
        private Plugin _epiSpike = new Plugin(Plugins.EpiSpike);
        private Plugin _neuroTrend = new Plugin(Plugins.NeuroTrend);
        private const uint _port = 7000;
        /// <summary>
        /// Loopback default, replaced by a non-empty configured address in the constructor.
        /// </summary>
        private string _ip = "127.0.0.1";
        private StoragePacketBuffer _buffer;
        private bool _bufferReset;
        /// <summary>
        /// Set by the loop for the span of one wake-up; _ProcessStoragePacket reads it to avoid a
        /// redundant signal.
        /// </summary>
        private bool _isProcessing;
        private Task _processing;
        private CancellationTokenSource _cts;
        private SemaphoreSlim _signal;
        private volatile bool _isOn;
        private bool _shouldThrow;
        private volatile bool _isConfiguring;
        private readonly object _pluginLock = new object();

        /// <summary>
        /// Recreated by _Start after _Stop sets these to null.
        /// </summary>
        private ConcurrentQueue<IPacket> _outputPackets = new ConcurrentQueue<IPacket>();
        private ConcurrentQueue<StoragePacket> _storage = new ConcurrentQueue<StoragePacket>();

        /// <summary>
        /// Must hold a key for every series _EEGorEKG keeps, or _ChannelSetup throws.
        /// </summary>
        private readonly Dictionary<Guid, string> _acronyms = new Dictionary<Guid, string>()
        {
            {SeriesDescriptions.FENVEZA, "FENVEZA"},
            {SeriesDescriptions.EKG, "EKG"}
        };

        private readonly Guid[] _EEGorEKG = { SeriesDescriptions.FENVEZA, SeriesDescriptions.EKG };
    }
}
