/*
 * Drives an amplifier that speaks the Stratus packet protocol, through an IStratusConnection
 * loaded at run time from an external assembly. A background thread loops: it connects and
 * authenticates when needed, then flushes the connection and routes each received packet by type.
 * Data blocks go to a headbox queue or the impedance path, status packets become the software
 * AmplifierStatus, and device events become event markers, all passed on through the base class's
 * packet queue. The base class's generator hooks drain these queues, and commands such as
 * recording mode, setup, exam info and LED states are sent synchronously through _SendPacket. The
 * raw status is shared between the flush thread and command callers under a reader-writer lock.
 * SetConnection starts the thread and creates the impedance queue, and Dispose tears everything
 * down.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.FileFormats.EDF.Trackit;
using log4net;
using SybeTix;
using SelraLor;
using SelraLor.Packets;
using SelraLor.Services;
using SelraLor.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Toolbox.PellaNix;
using Toolbox.Utils;
using AmplifierStatus = ralvaTra.Signum.Data.AmplifierStatus;
using AmplifierSetup = ralvaTra.Signum.Data.AmplifierSetup;
using AmplifierConnectionType = ralvaTra.Signum.Data.AmplifierConnectionType;
using RecordingCommand = ralvaTra.Signum.Data.RecordingCommand;
using DataType = SelraLor.Packets.DataType;
using StatusError = SelraLor.Packets.StatusError;

namespace ralvaTra.Signum.Amplifiers
{
    /// <summary>
    /// Handles communication with a Stratus amplifier.
    /// </summary> 
    class StratusInterfaceAmplifier : AmplifierBase, IDisposable, IAmplifier
    {
        #region 'constuctor'
        /// <summary>
        /// Recomputed by _HandleDataRate once per measurement interval from the number_of_samples
        /// totals that _ProcessData returns, divided by the seconds elapsed since the last
        /// computation.
        /// </summary>
        public double AverageDataRate { get; set; }

        protected static ILog _logger = LogManager.GetLogger(typeof(StratusInterfaceAmplifier)); 

        /// <summary>
        /// Length of the data-rate window in milliseconds; a value of zero or less turns the
        /// computation in _HandleDataRate off.
        /// </summary>
        private int _averageDataRateMeasurementIntervalMs = 5000;

        /// <summary>
        /// Behaviour flags for special behaviour in classes that inherits this class
        /// </summary>
        protected StratusAmpBehaviour _ampBehaviour;
        #endregion 'constuctor'

        #region 'private field'
        /// <summary>
        /// Background thread that runs _FlushFromAmp; it is replaced each time
        /// StartFenmerioAmpThread actually starts a thread.
        /// </summary>
        private Thread _fenmerioAmpThread;
        /// <summary>
        /// Loop condition for _FlushFromAmp. The thread sets it true itself when it begins running,
        /// StopFenmerioAmpThread clears it, and both exception handlers in the thread clear it too.
        /// </summary>
        private bool _fenmerioAmpThreadRunning;

        /// <summary>
        /// Current protocol connection. Null together with a Disconnected status makes
        /// _ReconnectIfNeeded load and connect a new one.
        /// </summary>
        protected SelraLor.IStratusConnection _stratusConnection;

        /// <summary>
        /// Filled by the flush thread through _OnHeadboxData and drained by _OnGenerateFENVEZAData.
        /// It is emptied when the recording mode or the setup changes, so blocks from the old
        /// configuration are not written.
        /// </summary>
        protected ConcurrentQueue<StratusHeadboxData> _headboxQueue = new ConcurrentQueue<StratusHeadboxData>();
        /// <summary>
        /// Stays null until SetConnection runs; _OnGenerateImpedanceData returns null while it is
        /// null.
        /// </summary>
        protected ConcurrentQueue<ImpedanceData> _lastImpedanceData;

        /// <summary>
        /// Created when the flush thread starts and restarted by every status packet and every
        /// successful connection; more than 5 s without a restart drops the connection.
        /// </summary>
        private Stopwatch _timeSinceGotStatus;
        protected Stopwatch _timeSinceGotData = Stopwatch.StartNew();
        private Stopwatch _timeSinceLoggedDataRate;

        /// <summary>
        /// True once a status has been accepted either from the flush loop or from
        /// _RequestAmplifierStatus. It is cleared on every disconnect, and command paths that
        /// compare against the device state check it first.
        /// </summary>
        protected volatile bool _hasReceivedAmpStatus;
        /// <summary>
        /// A struct holding the last raw status from the device. It is read and written only under
        /// _stratusAmpStatusLock, so the flush thread and command callers see a whole status.
        /// </summary>
        protected SelraLor.Packets.AmplifierStatus _stratusAmpStatus;
        /// <summary>
        /// Created with the default constructor, so recursive entry is not allowed; a method must
        /// release this lock before it calls anything that takes it again.
        /// </summary>
        protected ReaderWriterLockSlim _stratusAmpStatusLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Taken from the common sampling rate of each setup passed to _ProcessAmplifierSetup.
        /// </summary>
        protected int _fenvezaSamplingRate;

        /// <summary>
        /// Holds the setup comparison, impedance handling, channel counts and storage-packet
        /// building that this class delegates.
        /// </summary>
        protected StratusDataHelper _stratusDataHelper = new StratusDataHelper();
        protected ReaderWriterLockSlim _examInfoLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Packets handed back by a StratusConnectionException in _Flush; a later successful
        /// authentication checks this list.
        /// </summary>
        List<IStratusPacket> _remainingPackages;

        /// <summary>
        /// Written by _ProcessAmplifierVersion under the write lock and read by
        /// GetLatestAmplifierVersionInfo under the read lock.
        /// </summary>
        private SelraLor.Packets.AmplifierVersionInfo _latestAmplifierVersionInfo;
        private ReaderWriterLockSlim _stratusAmpVersionLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Timeout in milliseconds passed to _SendPacket for recording commands.
        /// </summary>
        protected int _recordingCommandTimeout_ms = 2000;

        /// <summary>
        /// Set for one reconnect pass when authentication fails; it makes _DisposeAndSetDisconnect
        /// wait 30 s instead of 0.5 s.
        /// </summary>
        protected volatile bool _isAuthenticateError;

        /// <summary>
        /// Packet-type counters for the diagnostic summary that _Flush logs after every 100
        /// non-empty flushes.
        /// </summary>
        ulong _emptyFlushCount;
        ulong _flushCount;
        ulong _dataCount;
        ulong _statusCount;
        uint _otherCount;
        uint _eventCount;
        uint _nackCount;
        uint _ackCount;
        uint _daisyChainCount;
        /// <summary>
        /// Value of _dataCount at the last data-rate computation; the difference to the current
        /// count is the sample total for the window.
        /// </summary>
        ulong _dataCountWhenLastDataRateLogged;

        /// <summary>
        /// Number of impedance or GSR blocks dropped in a row because the last status was not in
        /// impedance mode; it is logged once ordinary data arrives again.
        /// </summary>
        private int _notProcessed;

        /// <summary>
        /// Guards _lastImpedanceResults, which the impedance generator writes and the mode-change
        /// marker code reads.
        /// </summary>
        private object _lockLastImpedanceResult = new object();
        private ImpedancePacket _lastImpedanceResults;

        /// <summary>
        /// Sample counter the next block written to file should start at. Zero means there is no
        /// reference, and the gap check is then skipped.
        /// </summary>
        protected long _nextSampleCounterToFileInOnGenerateFENVEZAData;
        protected TopWarningMessage _CurrentTopWarningMessage;
        protected NotchFrequency _NotchFrequency;
        /// <summary>
        /// Blocks last written to file; FlatlineFill gets them when it builds fill data for a gap.
        /// </summary>
        protected List<StratusHeadboxData> _latestList = new List<StratusHeadboxData>();
        #endregion 'private field'

        #region 'public'
        /// <summary>
        /// Returns early when the loop flag is already set. The flag is set only once the new
        /// thread begins running, not here.
        /// </summary>
        public void StartFenmerioAmpThread()
        {
            if (_fenmerioAmpThreadRunning)
            {
                _logger.Debug("_fenmerioAmpThread already running");
                return;
            }

            _logger.Info("Start _FenmerioAmpThread thread");
            // The thread runs _FlushFromAmp until the flag is cleared or an exception ends it.
            _fenmerioAmpThread = new Thread(_FlushFromAmp);
            _fenmerioAmpThread.Start();
        }

        /// <summary>
        /// Clears the loop flag so the current pass is the last, waits up to 5 s for the thread to
        /// end, and aborts it if it has not.
        /// </summary>
        public void StopFenmerioAmpThread()
        {
            try
            {
                if (_fenmerioAmpThread != null && _fenmerioAmpThread.IsAlive)
                {
                    _logger.Info("Stopping _fenmerioAmpThread");
                    // Must be cleared before Join, otherwise the while loop in _FlushFromAmp never
                    // ends and Join waits for the full timeout.
                    _fenmerioAmpThreadRunning = false;

                    if (!_fenmerioAmpThread.Join(5000))
                    {
                        _fenmerioAmpThread.Abort();
                    }

                    _logger.Info("_fenmerioAmpThread stopped");
                }
            }
            catch (ThreadAbortException tae)
            {
                _logger.Info("FenmerioAmpThread stopped with threadAbortionException", tae);
            }
            catch (Exception e)
            {
                _logger.Error("Unable to stop _FenmerioAmpThread", e);
            }
        }

        /// <summary>
        /// Flush-thread body. Each pass first runs _ReconnectIfNeeded and flushes only when it
        /// reports a usable connection. Every false result has already slept in
        /// _DisposeAndSetDisconnect, so a failed connection does not make the loop spin.
        /// </summary>
        private void _FlushFromAmp()
        {
            try
            {
                _logger.Debug("_FenmerioAmpThread thread started");
                _fenmerioAmpThreadRunning = true;

                // Both stopwatches are created on this thread before the loop because
                // _ReconnectIfNeeded and _HandleDataRate read them on every pass.
                _timeSinceLoggedDataRate = Stopwatch.StartNew();
                _timeSinceGotStatus = Stopwatch.StartNew();
                while (_fenmerioAmpThreadRunning)
                {
                    if (_ReconnectIfNeeded())
                    {
                        _Flush();
                    }
                }
                _logger.Debug("_FenmerioAmpThread thread ends");
            }
            catch (ThreadAbortException tae)
            {
                _logger.Debug("_FenmerioAmpThread thread aborted");

                // On abort the connection is disposed directly and the status is set to
                // Disconnected, so the rest of the class sees no open connection.
                _amplifierStatus.ConnectionStatus = AmplifierConnectionStatuses.Disconnected;
                _stratusConnection?.Dispose();
                _stratusConnection = null;

                _fenmerioAmpThreadRunning = false;

                _logger.Error("IncomingData thread ABORTED", tae);
            }
            catch (Exception e)
            {
                // Any other exception marks the amplifier disconnected and clears the flag, then
                // rethrows, which ends the thread.
                _amplifierStatus.ConnectionStatus = AmplifierConnectionStatuses.Disconnected;
                _fenmerioAmpThreadRunning = false;

                _logger.Error("Unhandled exception in _FenmerioAmpThread thread", e);
                throw;
            }
        }

        /// <summary>
        /// Returns true when the current connection may be flushed. It drops the connection when
        /// status packets have stopped. When there is neither a connection nor a connected status,
        /// it loads, connects and authenticates a new connection. Every false result goes through
        /// _DisposeAndSetDisconnect, which also sleeps.
        /// </summary>
        private bool _ReconnectIfNeeded()
        {
            try
            {
                // Cleared on every pass so that only a failure in this pass makes the following
                // back-off 30 s long.
                _isAuthenticateError = false; //reset the error flag

                var timeout = TimeSpan.FromSeconds(5);

                // Have we received a package recently?
                if ((_ampBehaviour & StratusAmpBehaviour.DoNotDisposeConnection) == 0 && _timeSinceGotStatus.Elapsed > timeout)
                {
                    _logger.Debug("Did not receive amplifier status for: " + _timeSinceGotStatus.Elapsed.TotalSeconds +
                                   " seconds. Dispose and disconnect.");

                    // Reset and then Stop leave the watch at zero and stopped. This branch cannot
                    // fire again until a successful connection or a status packet restarts it.
                    _timeSinceGotStatus.Reset();
                    _timeSinceGotStatus.Stop();

                    _DisposeAndSetDisconnect();

                    return false;
                }

                // Any other state counts as usable and returns true. A null connection with a
                // status other than Disconnected therefore reaches _Flush, and its
                // NullReferenceException handler sets Disconnected.
                if (_amplifierStatus.ConnectionStatus == AmplifierConnectionStatuses.Disconnected &&
                    _stratusConnection == null)
                {
                    _logger.Debug("Attempt connecting to amplifier.");

                    // Both values come from the base setup. Until they are filled in, each pass
                    // logs, disconnects and sleeps 0.5 s before trying again.
                    var externalAssembly = base.AmplifierSetup?.ExternalAssembly;
                    var className = base.AmplifierSetup?.ExternalConnectionName;

                    if (string.IsNullOrEmpty(externalAssembly) || string.IsNullOrEmpty(className))
                    {
                        string logInfo = "AmplifierSetup does not contain assembly info yet. The AmplifierSetup takes time to populate.";

                        //message is not really an error due to the fact that it has no functionality.. we might want to remove it as an error/warning
                        _logger.Debug(logInfo);
                        _DisposeAndSetDisconnect();
                        return false;
                    }

                    // The result is cast with 'as'. If the loaded object is not an
                    // IStratusConnection the field becomes null, and the calls that follow throw;
                    // the catch below turns that into a disconnect.
                    _stratusConnection = AssemblyLoader.GetConnectionFromAssembly(className, externalAssembly) as SelraLor.IStratusConnection;

                    // Both hooks run on the new object before Connect, so subclasses can configure
                    // it while it is still unconnected.
                    _SetIPAddressIfNeeded(_stratusConnection);

                    _SetAmplifierSpecialSettingsInfo(_stratusConnection);

                    // Attempt connection
                    if (_stratusConnection.Connect())
                    {
                        _amplifierStatus.ConnectionStatus = AmplifierConnectionStatuses.Connected;

                        if (_Authenticate(_stratusConnection, out NackStatus nackStatus))
                        {
                            _isAuthenticateError = false;

                            // Set only by a StratusConnectionException in _Flush; this is checked
                            // after each successful authentication.
                            if (_remainingPackages != null)
                            {
                                _ProcessPackagesFromPreviousConnection();
                            }

                            // The 5 s status timeout is counted from this successful connection.
                            _timeSinceGotStatus.Restart();
                            _logger.Debug("Successfully connected to the amplifier.");

                            // Runs after authentication, so the requests it sends pass the
                            // connection-status check in _SendPacket.
                            _OnConnected();

                            return true;
                        }

                        // Authentication failed. The code falls through to the shared disconnect
                        // below, and the flag makes it wait 30 s.
                        _isAuthenticateError = true;
                        _logger.Debug("Amplifier authentication failed: " + nackStatus);
                    }
                    else
                    {
                        _logger.Debug("Failed to connect to the amplifier.");
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Exception in _ReconnectIfNeeded()", e);
            }


            // Reached after a failed Connect, failed authentication or any exception during the
            // attempt.
            _DisposeAndSetDisconnect();
            return false;
        }

        /// <summary>
        /// Empty in this class; subclasses override it to set an address on the connection before
        /// Connect is called.
        /// </summary>
        protected virtual void _SetIPAddressIfNeeded(IStratusConnection connection)
        {
            // Note: Do not remove this!
            // If this function is removed it will make it harder to track the 
            // purpose of this method when new amplifiers are created in the future.
        }

        /// <summary>
        /// Parses _amplifierSpecialSettings as comma-separated name=value pairs and sends them in
        /// one packet. For example "a=1, b = 2,c" yields the pairs a/1 and b/2. "c" is ignored
        /// because splitting it gives one part, and "x=y=z" is ignored because it gives three. A
        /// null string sends nothing, but any other string sends a packet even with zero pairs.
        /// </summary>
        protected virtual void _SetAmplifierSpecialSettingsInfo(IStratusConnection connection)
        {
            if (_amplifierSpecialSettings == null)
            {
                return;
            }

            SelraLor.Packets.AmplifierSpecialSettingsInfo ampSpecialSettingPacket = new SelraLor.Packets.AmplifierSpecialSettingsInfo();
            var settings = _amplifierSpecialSettings.Split(',');
            foreach (string s in settings)
            {
                var splitted = s.Split('=');
                if (splitted.Length == 2)
                {
                    SelraLor.Packets.AmplifierSpecialSettingInfo setting = new SelraLor.Packets.AmplifierSpecialSettingInfo();
                    setting.SetSettingName(splitted[0].Trim());
                    setting.SetSettingValue(splitted[1].Trim());

                    ampSpecialSettingPacket.key_value_pairs.Add(setting);
                }
            }

            // The header count must match the list, so it is set after parsing and cast to ushort.
            ampSpecialSettingPacket.header.settings_count = (ushort)ampSpecialSettingPacket.key_value_pairs.Count;

            StratusPacket packet = new StratusPacket();
            packet.SetPayload(ampSpecialSettingPacket);
            // Sent straight to the connection with timeout 0, not through _SendPacket. This method
            // runs before Connect, while the status is still Disconnected, so _SendPacket would
            // refuse the packet.
            connection.SendPacket(packet, 0);
        }

        /// <summary>
        /// Runs after each successful connection. It hands the current setup to the helper, clears
        /// a connection banner, asks for the version, and queues an AmplifierReconnected marker
        /// stamped with PC time and marked live.
        /// </summary>
        protected virtual void _OnConnected()
        {
            _stratusDataHelper.SetAmplifierSetup(_amplifierSetup);

            _ClearTopWarningMessageOnConnected();

            _RequestAmplifierVersion();

            EventMarker evm = new EventMarker(TimeTools.Now, TimeSpan.Zero, EventTypes.AmplifierReconnected, null, "System", true);
            InfoPacket info = new InfoPacket(evm);
            _packetQueue.Enqueue(info);
        }

        protected virtual void _OnDisconnected()
        {

        }

        /// <summary>
        /// The base class accepts every connection and reports NoError; subclasses override this to
        /// authenticate.
        /// </summary>
        protected virtual bool _Authenticate(SelraLor.IStratusConnection connection, out NackStatus nackStatus)
        {
            nackStatus = NackStatus.NoError;
            return true;
        }

        /// <summary>
        /// Shared teardown on the flush thread. It disposes the connection, clears per-connection
        /// state and calls _OnDisconnected only when the status changes to Disconnected. It then
        /// sleeps as the back-off before the next reconnect pass.
        /// </summary>
        private void _DisposeAndSetDisconnect()
        {
            _logger.Debug("_DisposeAndSetDisconnect()");

            _DisposeStratusConnection();
            // A new connection must report a status again before command paths compare against it.
            _hasReceivedAmpStatus = false;
            _stratusDataHelper.OnSetDisconnect();
            _hasAppliedAmplifierSetup = false;

            // _OnDisconnected runs only on the change to Disconnected, so repeated failed attempts
            // do not call it again.
            if (_amplifierStatus.ConnectionStatus != AmplifierConnectionStatuses.Disconnected)
            {
                _amplifierStatus.ConnectionStatus = AmplifierConnectionStatuses.Disconnected;
                _OnDisconnected();
            }

            // 30 s after a failed authentication, otherwise 0.5 s. The sleep blocks the flush
            // thread, which is what spaces out reconnect attempts.
            Thread.Sleep(_isAuthenticateError ? 30000 : 500);
        }

        #endregion 'public'

        private void _ProcessPackagesFromPreviousConnection()
        {
            foreach (var packet in _remainingPackages)
            {
            }
        }

        /// <summary>
        /// One poll of the connection. An empty or null batch counts as an empty flush and sleeps
        /// 20 ms. Otherwise each packet is dispatched by its type, the data rate is checked after
        /// each one, and a counter summary is logged every 100 non-empty flushes. Connection
        /// exceptions drop the connection; other exceptions keep it.
        /// </summary>
        private void _Flush()
        {
            try
            {
                var packets = this._stratusConnection.Flush();
                if (packets == null || packets.Count == 0)
                {
                    _emptyFlushCount++;

                    Thread.Sleep(20);
                    return;
                }

                // Each packet in the batch is cast to StratusPacket.
                foreach (StratusPacket packet in packets)
                {
                    var type = packet.GetPacketType();

                    if (type == (ushort)StratusPacketTypes.Data)
                    {
                        // _ProcessData returns the block's sample count, which feeds _dataCount
                        // and so AverageDataRate.
                        _dataCount += (ulong)_ProcessData(packet);
                    }
                    else if (type == (ushort)StratusPacketTypes.AmplifierStatus)
                    {
                        _ProcessAmplifierStatus(packet);
                        _statusCount++;
                    }
                    else if (type == (ushort)StratusPacketTypes.AmplifierSetup)
                    {
                        // A bare setup packet is only logged; setup state changes only through
                        // AmplifierSetupResponse.
                        String errorStr = "Amplifier is expected to respond with AmplifierSetupResponse not only AmplifierSetup";
                        _logger.Info(errorStr);
                    }
                    else if (type == (ushort)StratusPacketTypes.AmplifierSetupResponse)
                    {
                        _ProcessAmplifierSetupResponse(packet);
                    }
                    else if (type == (ushort)StratusPacketTypes.Event)
                    {
                        _ProcessAmpEvent(packet);
                    }
                    else if (type == (ushort)StratusPacketTypes.Nack)
                    {
                        _nackCount++;
                    }
                    else if (type == (ushort)StratusPacketTypes.Ack)
                    {
                        _ackCount++;
                    }
                    else if (type == (ushort)StratusPacketTypes.DaisyChain)
                    {
                        _daisyChainCount++;
                    }
                    else if (type == (ushort)StratusPacketTypes.AmplifierVersionInfoResponse)
                    {
                        _ProcessAmplifierVersion(packet);
                    }
                    else if (type == (ushort)StratusPacketTypes.NetworkStatusResponse)
                    {
                        _ProcessNetworkStatus(packet);
                    }
                    else if (type == (ushort)StratusPacketTypes.ReceiveSerial)
                    {
                        _ProcessReceiveSerialData(packet);
                    }
                    else if (type == (ushort)StratusPacketTypes.MissingDataPacket)
                    {
                        _ProcessMissingDataPacket(packet);
                    }
                    else
                    {
                        _otherCount++;
                    }

                    // Checked after every packet so the rate window closes close to its configured
                    // length even within a large batch.
                    _HandleDataRate();

                    // Data, status and serial packets are left out of the debug log.
                    if (type != (ushort)StratusPacketTypes.Data && type != (ushort)StratusPacketTypes.AmplifierStatus && type != (ushort)StratusPacketTypes.ReceiveSerial)
                    {
                        // Not so interesting packets to log
                        _logger.Debug("RX packet: " + (StratusPacketTypes)type);
                    }
                }

                //Debug only
                this._flushCount++;
                // Only non-empty flushes reach this point. For example, after 250 non-empty
                // flushes summaries have been logged at 100 and 200.
                if (this._flushCount % 100 == 0)
                {
                    var str = "Counts: flush " + this._flushCount + ", data " + _dataCount + ", empty flush " + _emptyFlushCount + ", status " + this._statusCount + ", event " + this._eventCount +
                              ", nack " + this._nackCount + ", ack " + this._ackCount + ", daysyChain " + this._daisyChainCount + ", other " + this._otherCount;
                    _logger.Info(str);
                }

                // Very, Very fast loop ...
                Thread.Sleep(20);
            }
            catch (StratusConnectionException e)
            {
                // The exception carries the packets still unprocessed. They are kept in
                // _remainingPackages before the connection is dropped and the thread backs off.
                _logger.Info("StratusConnectionException. ", e);
                _remainingPackages = e.RemainingPackets;
                _DisposeAndSetDisconnect();
            }
            catch (NullReferenceException e)
            {
                // Also catches a null _stratusConnection, because Flush is called on the field
                // without a null check.
                _logger.Warn("Amplifier connection responded with null to a Flush call. We will set Disconnected state. Error: ", e);
                // Something is wrong with the connection to the amplifier so we will have to reconnect.
                _DisposeAndSetDisconnect();
            }
            catch (Exception e)
            {
                // Other exceptions leave the connection in place and pause only 10 ms before the
                // next pass.
                _logger.Error(e);
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Called both from the flush loop and from _RequestAmplifierVersion. The write lock keeps
        /// GetLatestAmplifierVersionInfo from reading while the field is replaced.
        /// </summary>
        protected virtual void _ProcessAmplifierVersion(StratusPacket data)
        {
            var version = (SelraLor.Packets.AmplifierVersionInfo)data.GetPayload();
            _stratusAmpVersionLock.EnterWriteLock();
            _latestAmplifierVersionInfo = version;
            _stratusAmpVersionLock.ExitWriteLock();
            _logger.Info($"_ProcessAmplifierVersion - {version}");
        }

        protected virtual void _ProcessNetworkStatus(StratusPacket data)
        {
           
        }

        protected virtual void _ProcessReceiveSerialData(SelraLor.Packets.StratusPacket data)
        {
           
        }

        protected virtual void _ProcessAmplifierSetupResponse(StratusPacket data)
        {
            // A null payload is logged and ignored below.
            var ampsetupResponse = (SelraLor.Packets.AmplifierSetupResponse)data.GetPayload();    

            if (ampsetupResponse == null)
            {
                _logger.Error("AmplifierSetupResponse packet expected but cast to AmplifierSetupResponse returns null");
                return;
            }

            bool settingsChanged;
            // The helper compares the response with _amplifierSetup. Only when it reports success
            // and changed settings is the setup re-published through the packet queue.
            if (_stratusDataHelper.ProcessAmplifierSetupResponse(ampsetupResponse, _amplifierSetup, out settingsChanged))
            {
                if (settingsChanged)
                {
                    // This will rewrite the exam info and also update the app with settings.
                    InfoPacket info = new InfoPacket(_amplifierSetup);
                    _packetQueue.Enqueue(info);
                }
            }
        }

        /// <summary>
        /// Status handler on the flush thread. It restarts the status watch, which keeps the
        /// connection from timing out, and replaces the stored raw status under the write lock
        /// unless the packet looks stale. Outside the lock it may re-request status, then refreshes
        /// the caller-facing status, queues a status packet and writes impedance mode-change
        /// markers.
        /// </summary>
        protected virtual void _ProcessAmplifierStatus(StratusPacket data)
        {
            _timeSinceGotStatus.Restart();

            byte recordingModeBefore;
            byte recordingModeAfter;
            bool doReRequestAmplifierStatus = false;
            _stratusAmpStatusLock.EnterWriteLock();
            try
            {
                // statusBefore is a struct copy, so it keeps the previous values after the field
                // is replaced below.
                var statusBefore = _stratusAmpStatus; // NOTE: This is just a struct (value copy!)
                recordingModeBefore = _stratusAmpStatus.recording_mode;

                // NOTE: In the future, to save CPU load, perhaps we don't have to create the managed "envelope" for the payload
                // every time we get status. Don't know yet what advantages and disadvantages of letting payload be null. It is now.
                // Safest is obviously to always have payloads set. But for high frequent packets, like impedance, we don't have to
                // have it set to avoid being delayed in processing.
                SelraLor.Packets.AmplifierStatus newStatus = (SelraLor.Packets.AmplifierStatus)data.GetPayload(); // NOTE: This is just a struct (value copy!)

                // There is a risk we get an older AmplifierStatus after a new that we have requested.
                // This could happen if we are sending commands to amplifier frequently.
                // To avoid this we need to check if the packet is older than the previous one.
                if (statusBefore.sample_counter > newStatus.sample_counter &&
                    recordingModeBefore != newStatus.recording_mode)
                {
                    _logger.Info("We have a newer status with a different recording mode, request new one");
                    doReRequestAmplifierStatus = true;
                }
                else
                {
                    _stratusAmpStatus = newStatus;

                    var amplifierStatusBefore = _amplifierStatus;
                    // A new AmplifierStatus object is built from the raw status each time; the
                    // previous object is kept only for the change log.
                    _amplifierStatus = _AmpToSoftwareAmplifierStatus(_stratusAmpStatus);
                    if (_stratusAmpStatus.HasSignificantStatusChanged(statusBefore))
                    {
                        _logger.Debug("_ProcessAmplifierStatus (changed)\r\n" + _stratusAmpStatus.ToLogString(statusBefore) +
                                      "\r\nAmplifierStatus:\r\n" + _amplifierStatus.ToLogString(amplifierStatusBefore));
                    }

                    _hasReceivedAmpStatus = true;
                }

                recordingModeAfter = _stratusAmpStatus.recording_mode;
            }
            finally
            {
                // Released before _RequestAmplifierStatus runs, because that method takes the same
                // write lock and the lock does not allow recursion.
                _stratusAmpStatusLock.ExitWriteLock();
            }

            if (doReRequestAmplifierStatus)
            {
                // The request stores its reply itself and runs the impedance marker check, so this
                // handler skips that check when it re-requests.
                _RequestAmplifierStatus(1000);
            }

            // The argument is _amplifierStatus itself, so the field copies in
            // _OnGetAmplifierStatus copy onto the same object. Only the storage-time estimate and
            // the base handling change it.
            _OnGetAmplifierStatus(_amplifierStatus);
            _packetQueue.Enqueue(new AmplifierStatusPacket(_amplifierStatus));

            if (!doReRequestAmplifierStatus)
            {
                _WriteImpedanceEventMarkersIfNeeded(recordingModeBefore, recordingModeAfter);
            }
        }

        protected virtual void _ProcessMissingDataPacket(StratusPacket data)
        {

        }

        /// <summary>
        /// Wraps the payload together with the PC time of arrival and routes it through
        /// _AddDataToQueue. The header's sample count is returned even for impedance blocks that
        /// are dropped, so they still count towards the data rate.
        /// </summary>
        protected virtual int _ProcessData(StratusPacket data)
        {   
            StratusHeadboxData _deviceData = new StratusHeadboxData();

            _deviceData.Data = (SelraLor.Packets.Data)data.GetPayload();
            _deviceData.PCTime = TimeTools.Now;

            _AddDataToQueue(_deviceData);

            return _deviceData.Data.header.number_of_samples;
        }

        /// <summary>
        /// Routes a block by its data type. Impedance and GSR blocks go to the impedance helper,
        /// but only while the last accepted status is in impedance-check mode. Every other type
        /// goes to _OnHeadboxData.
        /// </summary>
        protected void _AddDataToQueue(StratusHeadboxData data)
        {
            if ((data.Data.header.data_type == (byte)DataType.Impedance) ||
                (data.Data.header.data_type == (byte)DataType.Gsr))
            {
                // Impedance and GSR blocks are used only while the last status shows impedance
                // mode. Others are counted and dropped, and the count is logged once FENVEZA data
                // resumes.
                if (_stratusAmpStatus.recording_mode != (byte)RecordingMode.ImpedanceCheckMode)
                {
                    _notProcessed++;
                    return;
                }

                _notProcessed = 0; //reset

                // The helper receives the block and the queue that _OnGenerateImpedanceData
                // drains. A non-null result is an LED state, which is sent back to the amplifier.
                var impedanceLedState = _stratusDataHelper.ProcessImpedanceData(data.Data, _lastImpedanceData);

                if (impedanceLedState != null)
                {
                    _SendImpedanceLEDstatus(impedanceLedState);
                }
            }
            else
            {
                // The first ordinary block after a run of dropped impedance blocks logs how many
                // were dropped and resets the count.
                if (_notProcessed != 0)
                {
                    _logger.Info($"Skipped {_notProcessed} impedance packets after switching to FENVEZA Mode");
                    _notProcessed = 0;
                }

                _OnHeadboxData(data);
            }
        }

        /// <summary>
        /// Virtual so subclasses can handle headbox blocks differently; the base class only queues
        /// them for _OnGenerateFENVEZAData.
        /// </summary>
        protected virtual void _OnHeadboxData(StratusHeadboxData data)
        {
            _headboxQueue.Enqueue(data);
        }

        /// <summary>
        /// Turns a device event into an event marker queued as an InfoPacket. Event types without a
        /// case produce nothing.
        /// </summary>
        protected virtual void _ProcessAmpEvent(SelraLor.Packets.StratusPacket data)
        {
            var ev = (SelraLor.Packets.Event)data.GetPayload();

            _logger.Debug("_ProcessAmpEvent - Type: " + ev.GetEventType() + ", SampleCounter: " + ev.sample_counter);

            InfoPacket info = null;
            switch (ev.GetEventType())
            {
                case EventTypeEnum.ButtonTrigger:

                    //if we are not set up already then we assume
                    if (_amplifierSetup == null || (_amplifierSetup.RecordingMode & RecordingModes.RecordToPC) > RecordingModes.NotRecording || _examInfo == null)
                    {
                        EventMarker evmPC = new EventMarker(TimeTools.Now, TimeSpan.Zero, EventTypes.PatientEvent, null, "System", true);
                        info = new InfoPacket(evmPC);
                        break;
                    }

                    //we use the elapsed time from the amp
                    EventMarker evmAmp = new EventMarker(_examInfo.RecordedDate + _GetRecordingElapsedTimeForEvent(), TimeSpan.Zero, EventTypes.PatientEvent, null, "System", false);
                    info = new InfoPacket(evmAmp);
                    break;

                case EventTypeEnum.InternalStorageFull:
                    _logger.Debug("_ProcessAmpEvent - Internal Storage is full");

                    // The base _HandleStorageFullEvent returns false, so by default an annotation
                    // is added; an override that returns true suppresses it.
                    if (!_HandleStorageFullEvent())
                    {
                        EventMarker evm = new EventMarker(_CurrentTime, TimeSpan.Zero, EventTypes.Annotation, "Internal storage full", "System", false);
                        info = new InfoPacket(evm);
                    }
                    break;

                // The remaining cases stamp non-live markers with _CurrentTime. Reconnected and
                // NetworkPerformanceLow are the exceptions and use PC time from TimeTools.Now.
                case EventTypeEnum.RecordingRestart:
                    _logger.Info("_ProcessAmpEvent - RecordingRestart");
                    EventMarker evmr = new EventMarker(_CurrentTime, TimeSpan.Zero, EventTypes.RecordingStart, null, "System", false);
                    info = new InfoPacket(evmr);
                    break;

                case EventTypeEnum.OnBattery:
                    _logger.Info("_ProcessAmpEvent - OnBattery");
                    EventMarker evmob = new EventMarker(_CurrentTime, TimeSpan.Zero, EventTypes.AmplifierOnBatteryPower, null, "System", false);
                    info = new InfoPacket(evmob);
                    break;

                case EventTypeEnum.BatteryLow:
                    _logger.Info("_ProcessAmpEvent - BatteryLow");
                    EventMarker evmbl = new EventMarker(_CurrentTime, TimeSpan.Zero, EventTypes.AmplifierBatteryLow, null, "System", false);
                    info = new InfoPacket(evmbl);
                    break;

                case EventTypeEnum.BatteryEmpty:
                    _logger.Info("_ProcessAmpEvent - BatteryEmpty");
                    EventMarker evmbe = new EventMarker(_CurrentTime, TimeSpan.Zero, EventTypes.AmplifierBatteryEmpty, null, "System", false);
                    info = new InfoPacket(evmbe);
                    break;

                case EventTypeEnum.UserPowerDown:
                    _logger.Info("_ProcessAmpEvent - UserPowerDown");
                    EventMarker evmupd = new EventMarker(_CurrentTime, TimeSpan.Zero, EventTypes.AmplifierUserPowerDown, null, "System", false);
                    info = new InfoPacket(evmupd);
                    break;

                case EventTypeEnum.InternalStorageError:
                    _logger.Info("_ProcessAmpEvent - InternalStorageError");
                    EventMarker evmise = new EventMarker(_CurrentTime, TimeSpan.Zero, EventTypes.AmplifierInternalStorageError, null, "System", false);
                    info = new InfoPacket(evmise);
                    break;

                case EventTypeEnum.RecordingError:
                    _logger.Info("_ProcessAmpEvent - RecordingError");
                    EventMarker evmre = new EventMarker(_CurrentTime, TimeSpan.Zero, EventTypes.AmplifierRecordingError, null, "System", false);
                    info = new InfoPacket(evmre);
                    break;

                case EventTypeEnum.AbortCatchup:
                    _logger.Info("_ProcessAmpEvent - AbortCatchup");
                    EventMarker evmca = new EventMarker(_CurrentTime, TimeSpan.Zero, EventTypes.Annotation, "Catchup aborted by user", "System", false);
                    info = new InfoPacket(evmca);
                    break;

                case EventTypeEnum.Reconnected:
                    _logger.Info("_ProcessAmpEvent - Reconnected");
                    EventMarker evmrec = new EventMarker(TimeTools.Now, TimeSpan.Zero, EventTypes.AmplifierReconnected, null, "System", false);
                    info = new InfoPacket(evmrec);
                    break;

                case EventTypeEnum.ScheduledRecordingRestart:
                    _logger.Info("_ProcessAmpEvent - ScheduledRecordingRestart");
                    EventMarker evmsrr = new EventMarker(_CurrentTime, TimeSpan.Zero, EventTypes.Annotation, "Scheduled recording restart", "System", false);
                    info = new InfoPacket(evmsrr);
                    break;

                case EventTypeEnum.BadSampleCounter:
                    _logger.Info("_ProcessAmpEvent - BadSampleCounter");
                    EventMarker evmBSCE = new EventMarker(_CurrentTime, TimeSpan.Zero, EventTypes.Annotation, "Bad Sample Counter Error", "System", false);
                    info = new InfoPacket(evmBSCE);
                    break;

                case EventTypeEnum.NetworkPerformanceLow:
                    _logger.Info("_ProcessAmpEvent - NetworkPerformanceLow");
                    EventMarker evmNPLE = new EventMarker(TimeTools.Now, TimeSpan.Zero, EventTypes.Annotation, "Network performance low", "System", false);
                    info = new InfoPacket(evmNPLE);
                    break;
            }

            // info stays null for event types without a case.
            if (info != null)
            {
                _packetQueue.Enqueue(info);
            }
        }

        /// <summary>
        /// Closes a measurement window once it has lasted the configured interval. For example,
        /// 2600 more samples counted over 5.2 s give an AverageDataRate of 500, after which the
        /// window and the baseline count start over.
        /// </summary>
        private void _HandleDataRate()
        {
            /* If we don't have dropped packages communication works excellent and the amp is
             * dependent on the rate we flush the communication.
             * If our average data rate is lower than expected we know that we have dropped packages.
             */
            if (_averageDataRateMeasurementIntervalMs > 0 && _timeSinceLoggedDataRate.ElapsedMilliseconds >= _averageDataRateMeasurementIntervalMs)
            {
                ulong data = _dataCount - _dataCountWhenLastDataRateLogged;
                // The ulong difference is divided by a double, so the rate is fractional rather
                // than truncated.
                this.AverageDataRate = data / _timeSinceLoggedDataRate.Elapsed.TotalSeconds;
                _timeSinceLoggedDataRate.Restart();
                _logger.Debug("Average data rate = " + this.AverageDataRate.ToString("0") + " bytes per second");
                _dataCountWhenLastDataRateLogged = _dataCount;
            }
        }

        /// <summary>
        /// Builds a fresh software status from the raw one. Bits 0x01, 0x02 and 0x04 of
        /// operation_flags give calibration, recording and sending-to-PC. The connection state
        /// depends only on whether the error field equals StatusError.Disconnected.
        /// </summary>
        private AmplifierStatus _AmpToSoftwareAmplifierStatus(SelraLor.Packets.AmplifierStatus ampStatusFromAmp)
        {
            DateTime pcTime = TimeTools.Now;

            var ampStatus = new AmplifierStatus();
            var error = (StatusError)ampStatusFromAmp.error;
            ampStatus.ConnectionStatus = error != StatusError.Disconnected
                ? AmplifierConnectionStatuses.Connected
                : AmplifierConnectionStatuses.Disconnected;

            var operationFlags = ampStatusFromAmp.operation_flags;
            ampStatus.IsCalibrationMode = (operationFlags & 0x01) != 0;
            bool isRecording = (operationFlags & 0x02) != 0;
            ampStatus.IsSendingDataToPC = (operationFlags & 0x04) != 0;

            var recordingMode = ampStatusFromAmp.recording_mode;
            // Modes 0, 1 and 2 are mapped. Only mode 1 reports the recording bit; any other value
            // leaves Mode and IsRecording at their defaults.
            switch (recordingMode)
            {
                case 0:
                    ampStatus.Mode = AmplifierModes.Idle;
                    ampStatus.IsRecording = false;
                    break;

                case 1:
                    ampStatus.Mode = AmplifierModes.FENVEZAMode;
                    ampStatus.IsRecording = isRecording;
                    break;

                case 2:
                    ampStatus.Mode = AmplifierModes.ImpedanceCheckMode;
                    ampStatus.IsRecording = false;
                    break;
            }

            double batteryLevel = ampStatusFromAmp.battery_level;
            ampStatus.BatteryLevel = (int)batteryLevel;

            var batteryStatus = ampStatusFromAmp.battery_status;
            ampStatus.UsingExternalPower = _UsingExternalPower(batteryStatus);

            var totalSpaceMB = ampStatusFromAmp.internal_storage_mb;
            // Storage figures are multiplied by 10 when this object's runtime type maps to an ID
            // that IsStratusAmplifier accepts. For example, 3200 becomes 32000 there and stays
            // 3200 otherwise. HasInternalStorage follows from a total above zero.
            ampStatus.InternalStorageTotalMB = AmplifierConstants.IsStratusAmplifier(_GetAmplifierTypeUsingTypeofThis()) ? 10 * totalSpaceMB : totalSpaceMB;
            ampStatus.HasInternalStorage = ampStatus.InternalStorageTotalMB > 0;

            var freeSpaceMB = ampStatusFromAmp.remaining_mb;
            ampStatus.InternalStorageRemainingMB = AmplifierConstants.IsStratusAmplifier(_GetAmplifierTypeUsingTypeofThis()) ? 10 * freeSpaceMB : freeSpaceMB;

            ulong dcrc = ampStatusFromAmp.daisy_chain_crc;
            ampStatus.DaisyChainCRC = dcrc;

            // Fills the elapsed time and timing info only when a recording is running; otherwise
            // they keep the defaults of the new object.
            this._HandleTimeFromStatus(ampStatusFromAmp, pcTime, ampStatus);

            ampStatus.StatusError = ampStatusFromAmp.error;
            // The raw bytes are cast to enums without range checks.
            ampStatus.ImpedanceType = (ImpedanceType)ampStatusFromAmp.impedance_config;
            ampStatus.IsChargingBattery = _IsChargingBattery(batteryStatus);
            ampStatus.IsBatteryOverload = _IsBatteryOverload(batteryStatus);
            ampStatus.AlarmStatus = (AlarmStatus)ampStatusFromAmp.alarm_status;
            ampStatus.ModulesConnectedState = (ModulesState)ampStatusFromAmp.fenveza_modules_state;
            ampStatus.ModulesConfigError = (ModulesConfigError)ampStatusFromAmp.fenveza_cfg_error;
            var status2 = ampStatusFromAmp.status2_flags;
            ampStatus.IsOnDockingStation = _IsOnDockingStation(status2);
            ampStatus.IsDCadapterConnected = _IsDCadapterConnected(status2);
            ampStatus.IsCoolingFanOn = _IsCoolingFanOn(status2);
            ampStatus.IsSTANDBYmode = _IsSTANDBYmode(status2);
            ampStatus.AmplifierConnectionType = _DataConnectionTypeToSelraLor(ampStatusFromAmp.GetConnectionType());
            ampStatus.WiFi_signal_dbm = ampStatusFromAmp.wifi_signal_strength;

            return ampStatus;
        }

        /// <summary>
        /// The battery_status bits are 0x01 external power, 0x02 charging and 0x04 overload. These
        /// helpers are virtual so subclasses can read the bits differently.
        /// </summary>
        protected virtual bool _UsingExternalPower(byte batteryStatus)
        {
            return (batteryStatus & 0x01) != 0;
        }

        protected virtual bool _IsChargingBattery(byte batteryStatus)
        {
            return (batteryStatus & 0x02) != 0;
        }

        protected virtual bool _IsBatteryOverload(byte batterystatus)
        {
            return (batterystatus & 0x04) != 0;
        }

        /// <summary>
        /// The status2_flags bits are 0x01 docking station, 0x02 DC adapter, 0x04 cooling fan and
        /// 0x08 standby.
        /// </summary>
        protected virtual bool _IsOnDockingStation(byte status2_flags)
        {
            return (status2_flags & 0x01) != 0;
        }

        protected virtual bool _IsDCadapterConnected(byte status2_flags)
        {
            return (status2_flags & 0x02) != 0;
        }

        protected virtual bool _IsCoolingFanOn(byte status2_flags)
        {
            return (status2_flags & 0x04) != 0;
        }

        protected virtual bool _IsSTANDBYmode(byte status2_flags)
        {
            return (status2_flags & 0x08) != 0;
        }

        /// <summary>
        /// Acts only when the helper knows a sampling rate above zero and the current command
        /// records. The first nonzero counter seen outside power-loss recovery becomes the exam's
        /// start counter and is published. Elapsed time is then the counter's distance from that
        /// start over the rate. For example, start 1000, counter 26000 and rate 250 give 100 s.
        /// </summary>
        private void _HandleTimeFromStatus(SelraLor.Packets.AmplifierStatus ampStatusFromAmp, DateTime pcTime, AmplifierStatus ampStatus)
        {
            if (this._stratusDataHelper.SamplingRate > 0 && this._recordingCommand.Record)
            {
                // We don't have the _latestAmpInputSampleCounter (only need it for non power loss recovery)
                // or new Input sample counter is 0.
                if (!IsPowerLossRecovery && _examInfo.CounterAtStart == 0 && _GetCounterFromStatus(ampStatusFromAmp) != 0)
                {
                    // Also publishes the exam info through the packet queue, so the stored start
                    // counter reaches the rest of the application.
                    _examInfo.CounterAtStart = _GetCounterFromStatus(ampStatusFromAmp);
                    // NOTE: Intentionally don't write back when we are in power loss recovery mode as we want to start from where we were when power came back.
                    InfoPacket info = new InfoPacket(_examInfo);
                    _packetQueue.Enqueue(info);
                }

                // Requires a start counter that is set and a current counter strictly past it;
                // until then no elapsed time or timing info is set.
                if (_GetCounterFromStatus(ampStatusFromAmp) > _examInfo.CounterAtStart && _examInfo.CounterAtStart != 0)
                {
                    ushort samplingRate = this._stratusDataHelper.SamplingRate;
                    var recordingElapsedTime = TimeSpan.FromSeconds((_GetCounterFromStatus(ampStatusFromAmp) - _examInfo.CounterAtStart) / (double)samplingRate);

                    ampStatus.RecordingElapsedTime = recordingElapsedTime;

                    if (_recordingCommand.AmbulatoryRecord)
                    {
                        // For ambulatory recording the device time is the exam's recorded start
                        // plus the elapsed time.
                        DateTime recordedStart = _examInfo.RecordedDate;
                        DateTime current_FENVEZA_timeStamp = recordedStart + recordingElapsedTime;

                        ampStatus.SetTimingInfo(new FENVEZAAndPcTime(current_FENVEZA_timeStamp, pcTime));
                    }
                    else
                    {
                        // Outside ambulatory recording, the FENVEZA timestamp is the absolute counter
                        // converted to time, counted from a fixed epoch of 1 Jan 2000.
                        DateTime current_FENVEZA_timeStamp = new DateTime(2000, 1, 1) +
                                                         TimeSpan.FromSeconds((_GetCounterFromStatus(ampStatusFromAmp) / (double)samplingRate));

                        ampStatus.SetTimingInfo(new FENVEZAAndPcTime(current_FENVEZA_timeStamp, pcTime));
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can take the counter from another status field.
        /// </summary>
        protected virtual ulong _GetCounterFromStatus(SelraLor.Packets.AmplifierStatus status)
        {
            return status.sample_counter;
        }

        /// <summary>
        /// With no cached status it defers to the base class. Otherwise it copies cached fields
        /// onto the caller's object, and when recording to the amplifier with a known
        /// bytes-per-sample it estimates the storage time left. For example, 90,000,000 remaining
        /// with 300 bytes per sample at 500 Hz gives 600 s. The division is integer, so the result
        /// is truncated.
        /// </summary>
        protected override void _OnGetAmplifierStatus(AmplifierStatus statusToReturn)
        {
            //we need to account for the status internal storage being off by default, because we have loaded an amplifier still in a disconnected state
            if (this._amplifierStatus == null)
            {
                base._OnGetAmplifierStatus(statusToReturn);
                return;
            }

            statusToReturn.BatteryLevel = _amplifierStatus.BatteryLevel;
            statusToReturn.RecordingElapsedTime = _amplifierStatus.RecordingElapsedTime;
            statusToReturn.HasInternalStorage = _amplifierStatus.HasInternalStorage;
            statusToReturn.InternalStorageTotalMB = _amplifierStatus.InternalStorageTotalMB;
            statusToReturn.InternalStorageRemainingMB = _amplifierStatus.InternalStorageRemainingMB;
            statusToReturn.IsRecording = _amplifierStatus.IsRecording;

            if (this._recordingCommand.RecordToAmplifier && this._stratusDataHelper.ExpectedBytesPerSample != 0)
            {
                statusToReturn.EstimatedStorageTimeLeft =
                    Toolbox.Utils.Tools.FromSeconds(statusToReturn.InternalStorageRemaining /
                                      (ulong)(this._stratusDataHelper.ExpectedBytesPerSample *
                                              this._amplifierSetup.CommonSamplingRate));
            }

            base._OnGetAmplifierStatus(statusToReturn);
        }

        /// <summary>
        /// Only FENVEZA and impedance-check modes map to device modes; every other software mode is
        /// sent as Idle.
        /// </summary>
        protected virtual RecordingMode _SoftwareToAmpRecordingMode(RecordingCommand recordingCommand)
        {
            var modeToSend = RecordingMode.Idle;
            if (recordingCommand.AmplifierMode == AmplifierModes.FENVEZAMode)
            {
                modeToSend = RecordingMode.FENVEZAMode;
            }

            if (recordingCommand.AmplifierMode == AmplifierModes.ImpedanceCheckMode)
            {
                modeToSend = RecordingMode.ImpedanceCheckMode;
            }
            return modeToSend;
        }

        /// <summary>
        /// RecordingOn is set only when the command both records and records to the amplifier;
        /// HeadboxOn and calibration map directly.
        /// </summary>
        protected virtual SelraLor.Packets.OperationFlags _SoftwareToAmpOperationFlags(RecordingCommand recordingCommand)
        {
            var flagsToSend = SelraLor.Packets.OperationFlags.None;

            if (recordingCommand.HeadboxOn)
            {
                flagsToSend = flagsToSend | SelraLor.Packets.OperationFlags.HeadboxOn;
            }

            if (recordingCommand.Record && recordingCommand.RecordToAmplifier)
            {
                flagsToSend = flagsToSend | SelraLor.Packets.OperationFlags.RecordingOn;
            }

            if (recordingCommand.CalibrationMode)
            {
                flagsToSend = flagsToSend | SelraLor.Packets.OperationFlags.CalibrationModeOn;
            }

            return flagsToSend;
        }

        /// <summary>
        /// ModuleCount is copied from the header and is not compared with the number of module
        /// entries whose IDs are collected.
        /// </summary>
        protected DaisyChainInfo _StratusToSoftwareDaisy(SelraLor.Packets.DaisyChain daisyChain)
        {
            var daisyChainInfo = new DaisyChainInfo();
            daisyChainInfo.ModuleCount = daisyChain.header.module_count;
            var uniqueIds = new List<string>();
            foreach (var module in daisyChain.modules)
            {
                uniqueIds.Add(module.GetUniqueID());
            }
            daisyChainInfo.UniqueModuleIds = uniqueIds;
            return daisyChainInfo;
        }

        /// <summary>
        /// Maps the device connection type onto the software enum; any unmatched value becomes
        /// Unknown.
        /// </summary>
        private AmplifierConnectionType _DataConnectionTypeToSelraLor(SelraLor.Packets.AmplifierConnectionType connectionType)
        {
            if (connectionType == SelraLor.Packets.AmplifierConnectionType.USB_PCI)
            {
                return AmplifierConnectionType.USB_PCI;
            }
            if (connectionType == SelraLor.Packets.AmplifierConnectionType.WiFi_Channel_1)
            {
                return AmplifierConnectionType.WiFi_Channel_1;
            }
            if (connectionType == SelraLor.Packets.AmplifierConnectionType.WiFi_Channel_2)
            {
                return AmplifierConnectionType.WiFi_Channel_2;
            }
            if (connectionType == SelraLor.Packets.AmplifierConnectionType.WiFi_Channel_3)
            {
                return AmplifierConnectionType.WiFi_Channel_3;
            }
            if (connectionType == SelraLor.Packets.AmplifierConnectionType.NDonglePreSdk6)
            {
                return AmplifierConnectionType.NDonglePreSdk6;
            }

            return AmplifierConnectionType.Unknown;
        }

        /// <summary>Number of channels available for usage</summary>
        protected override int _GetOnChannelCount()
        {
            return _stratusDataHelper.OnChannelCount;
        }

        /// <summary>
        /// Acts only when the recording mode changed. It picks the marker time: PC time and live by
        /// default, but device-based and not live when the setup does not record to PC and exam
        /// info exists. Then it optionally turns the LEDs off and writes a marker for
        /// FENVEZA-to-impedance or impedance-to-FENVEZA transitions. Changes to or from Idle write
        /// no marker.
        /// </summary>
        private void _WriteImpedanceEventMarkersIfNeeded(byte recordingModeBefore, byte recordingModeNow)
        {
            if (recordingModeBefore != recordingModeNow)
            {
                InfoPacket info = null;

                DateTime usedDateTimeForEventMarker = TimeTools.Now;
                bool evmIsLiveMarker = true; // If no exam info has been set yet it will be a live time.

                bool evIsPatientmarker = true; // will use the markertime as sent to the amplifier rather the time recieved from the amplifier.

                if (_amplifierSetup != null)
                {
                    // True when the setup records to PC. Without a setup it stays true, which
                    // suppresses the impedance-results marker below.
                    evIsPatientmarker = (_amplifierSetup.RecordingMode & RecordingModes.RecordToPC) != RecordingModes.NotRecording;
                    if (_examInfo != null && !evIsPatientmarker)
                    {
                        // For none patient markers, i.e. system markers like imdpedance marker
                        // We need to make sure they are only sent to file after datafiles are created (i.e. after exam info is set).
                        usedDateTimeForEventMarker = _examInfo.RecordedDate + _GetRecordingElapsedTimeForEvent();
                        evmIsLiveMarker = false;
                    }
                }

                // Leaving impedance mode turns all LEDs off, but only for amplifiers whose
                // behaviour includes EnsureImpedanceLEDsOff.
                if (recordingModeBefore  == (byte)RecordingMode.ImpedanceCheckMode && 
                    (_ampBehaviour & StratusAmpBehaviour.EnsureImpedanceLEDsOff) != 0)
                {
                    _SendImpedanceLEDstatus_AllOff();
                }

                if (recordingModeBefore == (byte)RecordingMode.FENVEZAMode && recordingModeNow == (byte)RecordingMode.ImpedanceCheckMode)
                {
                    // we have switched to impedance mode
                    _logger.Info("Writing ImpedanceCheckMode event marker");
                    EventMarker evm = new EventMarker(usedDateTimeForEventMarker, TimeSpan.Zero, EventTypes.ImpedanceCheckMode, "Imp. Check mode", "System", evmIsLiveMarker);
                    info = new InfoPacket(evm);
                }

                else if (recordingModeBefore == (byte)RecordingMode.ImpedanceCheckMode && recordingModeNow == (byte)RecordingMode.FENVEZAMode && !evIsPatientmarker)
                {
                    // we have switched from impedance mode, but we don't want to put the impedance event as a patient marker
                    lock (_lockLastImpedanceResult)
                    {
                        _logger.Info("Writing Impedance Test (results) event marker");
                        EventMarker evm = new EventMarker(usedDateTimeForEventMarker, TimeSpan.Zero, EventTypes.Impedance, "", "System", evmIsLiveMarker)
                        {
                            Impedance = _lastImpedanceResults?.ImpedanceResults
                        };
                        info = new InfoPacket(evm);
                    }
                }

                if (info != null)
                {
                    _packetQueue.Enqueue(info);
                }
            }
        }

        /// <summary>
        /// Translates both the new and the current command into device flags and mode before
        /// storing the new one. Time is reset, and true returned, only when the translation
        /// differs. For example, switching HeadboxOn from false to true changes the flags and
        /// resets time. A change to a field the translation ignores does not.
        /// </summary>
        protected override bool _ProcessRecorderCommand(RecordingCommand command)
        {
            _logger.Debug($"_ProcessRecorderCommand - {command}");

            bool resetTime = false;

            var flagsToSend = _SoftwareToAmpOperationFlags(command);

            var modeToSend = _SoftwareToAmpRecordingMode(command);

            var flags = _SoftwareToAmpOperationFlags(this._recordingCommand);
            var mode = _SoftwareToAmpRecordingMode(this._recordingCommand);


            // The new command is stored whether or not it changes anything on the device.
            this._recordingCommand = command;


            if (flagsToSend != flags || modeToSend != mode)
            {
                ResetTime();
                resetTime = true;
            }

            return resetTime;
        }

        #region 'Interface Amplifier'

        /// <summary>
        /// Drops any existing connection so the flush thread builds a new one, starts the thread if
        /// it is not running, and creates a fresh impedance queue. It then tells the helper the
        /// amplifier type, taken from the connection or, when that is null, from this object's
        /// runtime type.
        /// </summary>
        public virtual void SetConnection(AmplifierConnection connection)
        {
            _DisposeStratusConnection();
            StartFenmerioAmpThread();
            _lastImpedanceData = new ConcurrentQueue<ImpedanceData>();
            var ampType = connection != null ? connection.AmplifierId : _GetAmplifierTypeUsingTypeofThis();
            _stratusDataHelper.OnSetConnection(ampType, _ampBehaviour);

            _StartTimers();
        }

        /// <summary>
        /// Matches the exact runtime type, so a subclass of one of the listed types does not match;
        /// unmatched types log an error and return Guid.Empty.
        /// </summary>
        private Guid _GetAmplifierTypeUsingTypeofThis()
        {
            if (this.GetType() == typeof(StatX24Amplifier))
            {
                return AmplifierConstants.StatX24;
            }
           
            if (this.GetType() == typeof(StratusAmplifier))
            {
                return AmplifierConstants.M48;
            }
            if (this.GetType() == typeof(MorpheusAmplifier))
            {
                return AmplifierConstants.Morpheus;
            }
            if (this.GetType() == typeof(SDPlusAmplifier))
            {
                return AmplifierConstants.SDPlus;
            }
            if (this.GetType() == typeof(TelviTraAmplifier))
            {
                return AmplifierConstants.TelviTra32;
            }
            if (this.GetType() == typeof(TelviTra64Amplifier))
            {
                return AmplifierConstants.TelviTra64;
            }
            if (this.GetType() == typeof(TelviTra128Amplifier))
            {
                return AmplifierConstants.TelviTra128;
            }
            if (this.GetType() == typeof(TelviTraSleepAmplifier))
            {
                return AmplifierConstants.TelviTraSleep;
            }

            else
            {
                string error = "Amplifier type is unknown - is 'this' a new type of amplifier?";
                _logger.Error("_GetAmplifierTypeUsingTypeofThis - " + error);
                return Guid.Empty;
            }
        }

        protected virtual void _ConfigureImpedanceCalculators(RecordingMode recordingMode)
        {
        }

        /// <summary>
        /// The impedance and channel overrides here delegate to the helper, which holds the current
        /// channel layout.
        /// </summary>
        protected override int _GetImpedanceChannelCount()
        {
            return _stratusDataHelper.GetImpedanceChannelCount();
        }

        protected override void _AddRefToImpedanceResults(double[] impedance, ImpedanceResults impResults)
        {
            _stratusDataHelper.AddRefToImpedanceResults(impedance, impResults);
        }

        protected override void _RemovePolyFromResultsIfAppropriate(ImpedanceResults impResults)
        {
            _stratusDataHelper.RemovePolyFromResultsIfAppropriate(impResults);
        }

        private void _StartTimers()
        {
        }

        /// <summary>
        /// Unless an ambulatory recording should continue, it sends Idle with no flags and, for
        /// amplifiers with StopAll_SendEndOfRecording, an end-of-recording packet. It then clears
        /// the file continuity reference and disposes everything. Exceptions are logged, not
        /// thrown.
        /// </summary>
        public virtual void StopAll(bool continueAmbulatoryRecording = false)
        {
            try
            {
                _logger.Debug("StopAll called. continueAmbulatoryRecording=" + continueAmbulatoryRecording);

                // We will stop which ever mode we are in.
                if (!continueAmbulatoryRecording)
                {
                    _SendRecordingCommand(RecordingMode.Idle, SelraLor.Packets.OperationFlags.None);
                    if ((_ampBehaviour & StratusAmpBehaviour.StopAll_SendEndOfRecording) != 0)
                    {
                        _SendEndOfRecording();
                    }
                }
                // Cleared so the next recording starts without a continuity reference and no gap
                // is reported against the old one.
                _nextSampleCounterToFileInOnGenerateFENVEZAData = 0;

                Dispose();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Takes the longest run at the head of the queue whose blocks continue each other's sample
        /// counters and share one block size, and builds a storage packet from it. For example, a
        /// block at counter 1000 with 10 samples and 640 values sets block size 64 and expects
        /// 1010. A next block at 1010 joins, while one at 1030 ends the run and waits for the next
        /// call.
        /// </summary>
        protected override IPacket _OnGenerateFENVEZAData()
        {
            StratusHeadboxData latest;
            List<StratusHeadboxData> sensorDataList = new List<StratusHeadboxData>();

            // By keeping track of expected sample counter we could potentially also spot if the amp sends too old or in wrong order data.
            long expectedSampleCounter = 0;

            // It could happen that recording mode is switched and the blocksize is changed.
            // If they are different, we must not mix them in these headboxDataList list.
            long expectedBlocksize = 0;


            // There could also be a combination of both of the above. I.e. a device is resent old data (with wrong sample counter)
            // and the device has crashed and switch to high performance mode.
            while (_headboxQueue.TryPeek(out latest))
            {

                // The first block has no expectation (zero), so it is always taken.
                if ((expectedSampleCounter != 0) && ((long)latest.Data.header.sample_counter != expectedSampleCounter))
                {
                    break;
                }

                // Block size is the number of values per sample, taken from the array length over
                // the sample count; a change means the layout changed and must not be mixed.
                long blocksize = latest.Data.data_array.Length / latest.Data.header.number_of_samples;

                if ((expectedBlocksize != 0) && (blocksize != expectedBlocksize))
                {
                    break;
                }

                sensorDataList.Add(latest);

                expectedSampleCounter = (long)latest.Data.header.sample_counter + latest.Data.header.number_of_samples;
                expectedBlocksize = blocksize;

                // Removal happens only after the block is accepted, so a block that ends the run
                // stays at the head of the queue.
                _headboxQueue.TryDequeue(out latest);
            }

            if (sensorDataList == null || sensorDataList.Count == 0)
            {
                // Null means nothing to store this time.
                return null;
            }

            var earliestStratusHeadboxData = sensorDataList.FirstOrDefault();
            long sampleCounterFirst = (long)earliestStratusHeadboxData.Data.header.sample_counter;
            //only alter the data if we are recording

            this._SampleContinuityCheckIfAppropriate(sampleCounterFirst, ref sensorDataList);

            // Read again because the continuity hook may have replaced the list, for example with
            // flatline blocks in front.
            earliestStratusHeadboxData = sensorDataList.FirstOrDefault();
            sampleCounterFirst = (long)earliestStratusHeadboxData.Data.header.sample_counter;


            int nSamplesTotal = sensorDataList.Sum(x => x.Data.header.number_of_samples);

            var earliestPCtime = earliestStratusHeadboxData.PCTime;

            // Passes the PC arrival time of the first block and the total sample count of the run.
            var timeAndDuration = _CheckTime(earliestPCtime, nSamplesTotal);
                       
            var storagePacket = new StoragePacket();
            // The helper fills the storage packet; when it reports failure nothing is returned.
            if (_stratusDataHelper.AddStorageSerieInt(sensorDataList, timeAndDuration, storagePacket))
            {
                return storagePacket;
            }

            return null;
        }

        /// <summary>
        /// Empty in this class; subclasses that need continuity checks call
        /// _CheckSampleCounterContinuityToFile here.
        /// </summary>
        protected virtual void _SampleContinuityCheckIfAppropriate(long sampleCounterFirst, ref List<StratusHeadboxData> list)
        { }

        /// <summary>
        /// Compares the run's first counter with the expected next counter. Older data is logged
        /// together with the queue contents and the list is left as it is. A forward gap is
        /// reported as a drop event and either filled with flatline or turned into a time reset.
        /// Finally the expected counter is advanced, or cleared when not recording to PC.
        /// </summary>
        private protected void _CheckSampleCounterContinuityToFile(long sampleCounterFirst, ref List<StratusHeadboxData> list)
        {
            if (sampleCounterFirst < this._nextSampleCounterToFileInOnGenerateFENVEZAData)
            {
                // If this happens, the software will crash afterwards, because we have written wrong data to file.

                StringBuilder str = new StringBuilder("Older data going to file than was last written. This should never happen. " +
                                                      "sampleCounterFirst=" + sampleCounterFirst + ", " +
                                                      "_nextSampleCounterToFileInOnGenerateFENVEZAData=" + this._nextSampleCounterToFileInOnGenerateFENVEZAData + "\n" +
                                                      "_headboxQueue contains:\n");

                foreach (StratusHeadboxData elem in _headboxQueue)
                {
                    str.AppendLine(elem.ToString());
                }

                _logger.Error(str);
            }
            // Normal case, should be run when both recording,
            // as well as when just unploading from amplifier.
            // But not when in streaming-mode
            // But it is also run on first gen, when we only know
            // the first sample_counter. So _latestCounterToFileInOnGenerateFENVEZAData != 0
            else if (sampleCounterFirst != this._nextSampleCounterToFileInOnGenerateFENVEZAData && this._nextSampleCounterToFileInOnGenerateFENVEZAData != 0)
            {
                // Counter gap! We should pad with flatline to match the expected time
                _logger.Info(
                    "Gap into file: [_latestCounterToFileInOnGenerateFENVEZAData, sampleCounterFirst-1]  = [" +
                    this._nextSampleCounterToFileInOnGenerateFENVEZAData + ", " + (sampleCounterFirst - 1) + "]");

                // For example, expected 5000, first 5100 and rate 200 give 100 missing samples,
                // which is 0.5 s and at most 0.95 s, so 100 flatline samples are put in front. A
                // first counter of 5300 gives 1.5 s, so time is reset and the list stays
                // unchanged.
                long samplesMissing = sampleCounterFirst - this._nextSampleCounterToFileInOnGenerateFENVEZAData;

                _AddDropEvent(this._nextSampleCounterToFileInOnGenerateFENVEZAData, samplesMissing);

                double timeMissingS = samplesMissing / (double)this._amplifierSetup.CommonSamplingRate;

                double maxMissingSmapleTime = 0.95;

                if (timeMissingS > maxMissingSmapleTime)
                {
                    _logger.Info("Segment break created due to counter gap");

                    //creates a time miss match in the file on storage.
                    this.ResetTime();
                }
                else
                {
                    _logger.Info("Flatline used to fill gap");

                    // create flatline headbox data objects to match the sample_counter difference.
                    var extraData = this._stratusDataHelper.FlatlineFill(_nextSampleCounterToFileInOnGenerateFENVEZAData, _latestList, samplesMissing);

                    // add the lost data at the front of the list.
                    extraData.AddRange(list);

                    // we should now have a continuous set of data;
                    list = extraData;
                }
            }

            int nSamplesTotal = list.Sum(x => x.Data.header.number_of_samples);

            if (_recordingCommand.RecordToPC)
            {
                // list is non-empty because the caller returns before this on an empty run. After
                // a flatline fill, list[0] is the fill block, so the next counter is, for example,
                // 5000 + (100 + 50) = 5150 for 50 original samples.
                this._nextSampleCounterToFileInOnGenerateFENVEZAData = (long)list[0].Data.header.sample_counter + nSamplesTotal;
                this._latestList = list;
            }

            else
            {
                // Zero disables the gap check on the next call.
                this._nextSampleCounterToFileInOnGenerateFENVEZAData = 0;
            }
        }

        /// <summary>
        /// Hands out at most one queued impedance measurement per call, turned into a packet by the
        /// base class. It stores a copy of the result for the impedance-results marker written when
        /// impedance mode ends.
        /// </summary>
        protected override IPacket _OnGenerateImpedanceData()
        {
            if (this._lastImpedanceData == null)
            {
                return null;
            }

            ImpedanceData impedacedata = null;
            _lastImpedanceData.TryDequeue(out impedacedata);

            if (impedacedata == null)
            {
                return null;
            }

            IPacket impedancePacket = base._CreateImpedancePacket(impedacedata.Values);
            lock (_lockLastImpedanceResult)
            {
                if (impedancePacket is ImpedancePacket ip)
                {
                    // Stores the result of Clone rather than the packet being returned.
                    _lastImpedanceResults = ip.Clone() as ImpedancePacket;
                }
            }

            return impedancePacket;
        }

        /// <summary>
        /// Brings the device setup in line with the software setup. It first fetches the device
        /// setup if none has been received. When the helper reports a difference it stops the
        /// device if it is running, sends the setup, discards pending data and resets time, then
        /// fetches the setup again and restarts the previous mode. It refuses while a catch-up is
        /// in progress.
        /// </summary>
        protected override bool _ProcessAmplifierSetup(AmplifierSetup setup)
        {
            string str = "Process amplifier setup";

            bool sendingOk = true;
            _logger.Debug(str);
            _fenvezaSamplingRate = (int)setup.CommonSamplingRate;

            // If we don't have amplifier setup.
            if (!_stratusDataHelper.HasReceivedAmpSetupFromAmplifier)
            {
                // A successful request passes the response to _ProcessAmplifierSetupResponse;
                // false means no setup response arrived.
                sendingOk = _RequestAmplifierSetup();
            }

            // Can't get setup from amplifier. Give up?
            if (!sendingOk)
            {
                _logger.Warn("Not able to get setup from amplifier");
                return false;
            }

            // Check if the setup is different from software. Or if we received a CRC error.
            if (_stratusDataHelper.SetAmplifierSetup(_amplifierSetup))
            {
                // send settings.
                _logger.Info("Amplifier Setup is not current. Current setup will be sent to amplifier.");

                if (_IsCatchupInProgress)
                {
                    string error = "Amplifier Setup change is not possible while catchup is in progress.";
                    _logger.Error(error);
                    return false;
                }

                if (!_hasReceivedAmpStatus)
                {
                    _RequestAmplifierStatus();
                }

                RecordingMode recordingModeBefore = _GetStratusAmpStatusRecordingMode();
                SelraLor.Packets.OperationFlags operationFlagsBefore = SelraLor.Packets.OperationFlags.None;

                // A stop is needed only when a status is known and the device is in a mode other
                // than Idle.
                bool hadToStopAmplifier = _hasReceivedAmpStatus && recordingModeBefore != RecordingMode.Idle;

                if (hadToStopAmplifier)
                {
                    _logger.Info("Sending STOP command to amplifier before setup change.");

                    operationFlagsBefore = _GetStratusAmpStatusOperationFlags();
                    // The device is stopped with its current operation flags, changing only the
                    // mode; the same flags are sent again when the mode is restored.
                    _SendRecordingCommand(RecordingMode.Idle, operationFlagsBefore);
                    _RequestAmplifierStatus();

                    Thread.Sleep(500);
                }

                StratusPacket response = _SendAmplifierSetup();

                // Blocks queued before the change belong to the old setup, so they are discarded
                // and time is reset.
                _EmptyQueue(this._headboxQueue); // discard any pending data
                ResetTime();

                _RequestAmplifierSetup();

                if (hadToStopAmplifier)
                {
                    _logger.Info($"Sending {recordingModeBefore} command to amplifier after setup change.");

                    _SendRecordingCommand(recordingModeBefore, operationFlagsBefore);
                    _RequestAmplifierStatus();

                    Thread.Sleep(500);

                }
                this._isConfiguringAmplifier = false;

                // The result reflects only whether the setup packet got an Ack; the outcome of the
                // restart command does not affect it.
                return _IsAck(response);
            }

            // The helper reported no difference, so nothing is sent.
            return true;
        }

        /// <summary>
        /// Each lock and the helper is disposed in its own try so one failure does not stop the
        /// rest; then the flush thread is stopped and the connection dropped.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                _stratusAmpStatusLock.Dispose();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            try
            {
                _stratusDataHelper.Dispose();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            try
            {
                _examInfoLock.Dispose();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            try
            {
                _stratusAmpVersionLock.Dispose();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            StopFenmerioAmpThread();

            _DisposeStratusConnection();
        }
        #endregion 'Interface Amplifier'

        #region 'Stratus Connection Helper Methods'
        /// <summary>
        /// The field is set to null even when Dispose throws, so the flush thread builds a new
        /// connection on its next pass.
        /// </summary>
        protected void _DisposeStratusConnection()
        {
            _logger.Debug("Calling dispose on connection");
            if (_stratusConnection != null)
            {
                try
                {
                    _stratusConnection.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error("Uncaught exception when disposing _StratusConnection", e);
                }
            }

            _stratusConnection = null;
        }
        #endregion 'Stratus Helper Methods'

        /// <summary>Calling StratusConnection.SendPacket(...)</summary>
        protected StratusPacket _SendPacket<T>(SelraLor.IStratusConnection connection, IPayload key, int timeOut_mS = 1000)
        {
            try
            {
                // The packet is built before the connection check, so a call while disconnected
                // builds it but sends nothing and returns null.
                IStratusPacket packet = new StratusPacket();

                packet.SetPayload(key);


                // Refuses while the base status is Disconnected, which is why _ReconnectIfNeeded
                // marks the amplifier Connected before authenticating.
                if (connection == null || _amplifierStatus.ConnectionStatus == AmplifierConnectionStatuses.Disconnected)
                {
                    return null;
                }

                Stopwatch sw = new Stopwatch();
                sw.Start();

                // A reply that is not a StratusPacket becomes null through the 'as' cast.
                var ret = connection?.SendPacket(packet, timeOut_mS) as StratusPacket;

                StratusPacketTypes packetType = (StratusPacketTypes)packet.GetPacketType();

                if (packetType != StratusPacketTypes.Data) // common command, don't write to log
                {
                    string str = "_SendPacket - Packet type: " + packetType + ", timeout: " + timeOut_mS + " ms, response time: " + sw.ElapsedMilliseconds + " ms";
                    _logger.Debug(str);
                }

                // Logs a missing or null-payload reply and dispatches known nack codes to their
                // handler hooks; exceptions anywhere make the method return null.
                _CheckNacks(ret, packet.GetPacketType());

                return ret;

            }
            catch (Exception e)
            {
                _logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Sends the stored recording command only when the device state differs from it. It first
        /// makes sure a status is known, then compares under the read lock and returns true without
        /// sending when they match. It leaves a device that is recording to its card alone at
        /// startup. Otherwise it stops the device, configures impedance, sends exam info if needed,
        /// sends the command and refreshes status.
        /// </summary>
        protected override bool _SendRecordingCommandToAmplifier()
        {
            _logger.Debug($"_SendRecordingCommandToAmplifier - {this._recordingCommand}");

            var flagsToSend = _SoftwareToAmpOperationFlags(this._recordingCommand);
            var modeToSend = _SoftwareToAmpRecordingMode(this._recordingCommand);

            if (!_hasReceivedAmpStatus)
            {
                _RequestAmplifierStatus();
            }

            // Checked again because the status request above may have been nacked or timed out.
            if (!_hasReceivedAmpStatus)
            {
                return false;
            }

            _stratusAmpStatusLock.EnterReadLock();
            try
            {
                if (_FlagsDifferentFromStatus(_stratusAmpStatus, flagsToSend, modeToSend))
                {
                    string str =
                        "Sending command to Amplifier - HeadBoxOn is set to " + this._recordingCommand.HeadboxOn + "\n" +
                        "operation flags: " + flagsToSend + "\n" +
                        "recording mode: " + modeToSend + "\n" +
                        "amp status operation flags: " + _stratusAmpStatus.operation_flags + "\n" +
                        "amp status recording mode: " + _stratusAmpStatus.recording_mode;

                    _logger.Info(str);
                }
                else
                {
                    return true;
                }
            }
            finally
            {
                _stratusAmpStatusLock.ExitReadLock();
            }

            // A device found recording while the software is not recording and has no exam yet is
            // treated as recording to its card, and no command is sent.
            if (_amplifierStatus.IsRecording && this._recordingCommand.RecordingMode == RecordingModes.NotRecording && this._examInfo == null)
            {
                _logger.Info("Amplifier is recording to Card - do not send Command on startup");
                return true;
            }

            // Stops the device first if it is in any mode other than Idle, so the new mode is
            // always entered from Idle.
            this._SendStopIfNeededToChangeReordingMode();

            this._ConfigureImpedanceCalculators(modeToSend);

            this._SendExamInfoIfRecordingStartingAndHasNotBeenSent(flagsToSend, modeToSend);

            bool ret = _SendRecordingCommand(modeToSend, flagsToSend);

            if (ret)
            {
                _RequestAmplifierStatus();
            }

            return ret;
        }

        /// <summary>
        /// When the device is not Idle, it sends Idle with the current flags, waits 500 ms,
        /// discards queued blocks from the old mode and resets time.
        /// </summary>
        protected virtual void _SendStopIfNeededToChangeReordingMode()
        {
            if (_GetStratusAmpStatusRecordingMode() != RecordingMode.Idle)
            {
                // We need to stop before sending this.
                string str = $"Stopping amplifier to send a new recording command";
                _logger.Debug(str);
                var operationFlags = this._GetStratusAmpStatusOperationFlags();
                this._SendRecordingCommand(RecordingMode.Idle, operationFlags);
                System.Threading.Thread.Sleep(500);
                this._EmptyQueue(this._headboxQueue);
                ResetTime();
            }
        }

        /// <summary>Sending recording command to the amplifier (start/stop FENVEZA recording to card)</summary>        
        protected bool _SendRecordingCommand(RecordingMode mode, SelraLor.Packets.OperationFlags flags)
        {
            //create Info text with recording flags (flags is below)
            string str = "Send Recording Command: operation_flags: " + flags + " and recording_mode: " + mode;
            _logger.Info(str);

            SelraLor.Packets.RecordingCommand command = new SelraLor.Packets.RecordingCommand();
            // host_time is the local DateTime.Now in ticks.
            command.host_time = DateTime.Now.Ticks;
            command.operation_flags = (byte)flags;
            command.recording_mode = (byte)mode;

            var response = _SendPacket<SelraLor.Packets.RecordingCommand>(_stratusConnection, command, _recordingCommandTimeout_ms);

            // Two nack codes trigger recovery. On an exam-ID mismatch the setup is sent again and
            // its response processed; when no exam ID is set, exam info is sent through the
            // virtual hook.
            if (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.Nack)
            {
                var nack = (SelraLor.Packets.Nack)response.GetPayload();

                const byte noExamId = 1;
                const byte examIdMismatch = 2;

                if (nack.error_code == examIdMismatch) //add failsafe to discover if the amplifier lost the exam ID.
                {
                    // response is replaced here, so the return value then reflects the reply to
                    // the setup: an Ack returns true, an AmplifierSetupResponse returns false.
                    response = _SendAmplifierSetup();
                    if (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.AmplifierSetupResponse)
                    {
                        _ProcessAmplifierSetupResponse(response);
                    }


                }

                else if (nack.error_code == noExamId)
                {
                    _SendExamInfoOnNackFromRecordingCommand();
                }
            }

            var ret = _IsAck(response);
            _logger.Debug(ret ? "Did receive Ack as response to recording command" : "Did not receive Ack as response to recording command");
            return ret;
        }

        /// <summary>
        /// The base class sends an empty Guid as the exam ID; subclasses override this to send
        /// their own.
        /// </summary>
        protected virtual void _SendExamInfoOnNackFromRecordingCommand()
        {
            _SendExamInfo(_stratusConnection, Guid.Empty);
        }

        /// <summary>Send amplifier setup</summary>
        protected StratusPacket _SendAmplifierSetup()
        {
            // Returns null when there is no software setup or the helper cannot produce the device
            // form of it; otherwise it returns whatever the device replied.
            string str = "_SendAmplifierSetup";
            _logger.Debug(str);

            if (_amplifierSetup == null)
            {
                _logger.Warn("_amplifierSetup is null");
                return null;
            }

            var setup = _stratusDataHelper.GetSDK_AmplifierSetup();
            if (setup == null)
            {
                return null;
            }

            var response = _SendPacket<SelraLor.Packets.AmplifierSetup>(_stratusConnection, setup, 1000);
            if (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.Ack)
            {
                _logger.Debug("Response to AmplifierSetup command is Ack");
            }
            return response;
        }

        protected void _SendOSTime(SelraLor.IStratusConnection connection)
        {
            string str = "Send OSTime";
            _logger.Debug(str);

            // The timestamp is DateTime.Now converted with Time.ToUnixTime.
            SelraLor.Packets.OSTime OStimestamp = new SelraLor.Packets.OSTime
            {
                timestamp = Time.ToUnixTime(DateTime.Now)
            };            

            var response = this._SendPacket<SelraLor.Packets.OSTime>(connection, OStimestamp, 1000);
            if (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.Ack)
            {
                _logger.Debug("Response to OSTime command is Ack");
            }                
        }

        /// <summary>
        /// For amplifiers with SendOStimeWhenSendExamInfo, the OS time is sent first. The exam ID
        /// is then sent and the raw reply returned.
        /// </summary>
        protected StratusPacket _SendExamInfo(SelraLor.IStratusConnection connection, Guid examId)
        {
            //NOTE, MORPHEUS sends OStime by default, - but M48 needs this to be sent on some connections, so StratusBehaviour can be set to request time sent to amp when ExamInfo is sent.
            if ((_ampBehaviour & StratusAmpBehaviour.SendOStimeWhenSendExamInfo) != 0)
            {
                _SendOSTime(connection);
            }

            string str = "Send Exam Info: " + examId;
            _logger.Debug(str);

            SelraLor.Packets.ExamInfo examInfo = new SelraLor.Packets.ExamInfo();
            examInfo.SetExamID(examId);

            var response = this._SendPacket<SelraLor.Packets.ExamInfo>(connection, examInfo, 1000);
            if (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.Ack)
            {
                _logger.Debug("Response to ExamInfo command is Ack");
            }
            return response;
        }

        /// <summary>
        /// Runs only when the flags start headbox streaming or recording to the card. Exam info is
        /// sent when the software has an exam and the device has none or a different one. For
        /// example, device empty with software X sends X; device X with software X sends nothing.
        /// </summary>
        protected virtual void _SendExamInfoIfRecordingStartingAndHasNotBeenSent(SelraLor.Packets.OperationFlags flags, RecordingMode mode)
        {
           if ((flags & SelraLor.Packets.OperationFlags.RecordingOn) != 0 
           || (flags & SelraLor.Packets.OperationFlags.HeadboxOn) != 0)
           {
                // Recording to Card or recording to PC
                var examIdFromAmp = _RequestExamIDFromAmp();

                // A missing reply, a nack and an empty Guid all count as no exam ID on the device.
                var noExamIdOnAmp = !examIdFromAmp.HasValue || examIdFromAmp == Guid.Empty;

                var examIdSoftware = Guid.Empty;

                bool isExamIdSoftware;
                _examInfoLock.EnterReadLock();
                try
                {
                    // ExamId is assigned to a Guid below, so this is false only when _examInfo is
                    // null; an empty ExamId still counts as present.
                    isExamIdSoftware = _examInfo?.ExamId != null;
                    if (isExamIdSoftware)
                    {
                        examIdSoftware = _examInfo.ExamId;
                    }
                }
                finally
                {
                    _examInfoLock.ExitReadLock();
                }

                // Subclasses can remove data from the device here, before the software's exam ID
                // is sent.
                _RemoveDataIfExamIdsDontMatch(noExamIdOnAmp, isExamIdSoftware, examIdFromAmp, examIdSoftware, 1000);

           
                if ((noExamIdOnAmp && isExamIdSoftware) || (!noExamIdOnAmp && isExamIdSoftware && examIdFromAmp != examIdSoftware))
                {
                    _SendOSTimeIfAppropriate(_stratusConnection);
                    _SendExamInfo(_stratusConnection, examIdSoftware);
                }
           }
        }

        protected virtual void _RemoveDataIfExamIdsDontMatch(bool noExamIdOnAmp, bool isExamIdSoftware, 
            Guid? examIdFromAmp, Guid examIdSoftware, int timeout)
        {
        }

        protected virtual void _SendOSTimeIfAppropriate(SelraLor.IStratusConnection connection)
        {
            //no implementation here
        }

        protected virtual void _SendEndOfRecording()
        {
            string str = $"_SendEndOfRecording";
            _logger.Debug(str);
            var response = this._SendPacket<EndOfRecording>(_stratusConnection, new EndOfRecording());
            if (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.Ack)
            {
                _logger.Debug("Response to EndOfRecording command is Ack");
            }
        }

        public void Deblock()
        {
            _SendDeblock();
        }

        private void _SendDeblock()
        {
            var response = this._SendPacket<Deblock>(_stratusConnection, new Deblock());
            if (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.Ack)
            {
                _logger.Debug("Response to Deblock command is Ack");
            }
        }

        /// <summary>
        /// Uses a 3000 ms default timeout; only an Ack is logged.
        /// </summary>
        protected void _SendRemoveDataFromAmp(Guid examId, int timeout = 3000)
        {
            _logger.Debug("Send Remove Data command to amplifier - examId: " + examId);
            var data = new RemoveData();
            data.SetExamID(examId);

            var response = this._SendPacket<RemoveData>(_stratusConnection, data, timeout);
            if (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.Ack)
            {
                _logger.Debug("Response to RemoveData command is Ack");
            }
        }

        /// <summary>
        /// The LED state goes out with timeout 0; exceptions are logged, not thrown.
        /// </summary>
        protected void _SendImpedanceLEDstatus(ImpedanceLedState ledState)
        {
            try
            {
                this._SendPacket<ImpedanceLedState>(_stratusConnection, ledState, 0);
            }
            catch (Exception e)
            {
                _logger.Error("_SendImpedanceLEDstatus failed. Error: ", e);
            }
        }

        protected void _SendImpedanceLEDstatus_AllOff()
        {
            try
            {
                // An all-off command has only its header command set and an empty item list.
                var allOff = new ImpedanceLedState();
                allOff.header = new ImpedanceLedStateHeader();
                allOff.infos = new List<ImpedanceLedStateItem>();
                allOff.header.cmd_type = (byte)LedCommand.LedsAllOff;

                this._SendPacket<ImpedanceLedState>(_stratusConnection, allOff, 0);
            }
            catch (Exception e)
            {
                _logger.Error("_SendImpedanceLEDstatus_AllOff failed. Error: ", e);
            }
        }

        /// <summary>
        /// Returns the device's exam ID, or null when there is no reply or _RemoveDataIfAppropriate
        /// claims the reply. In the base class a nack is claimed that way.
        /// </summary>
        protected Guid? _RequestExamIDFromAmp()
        {
            string str = "RequestExamIdFromAmp";
            _logger.Debug(str);

            var response = this._SendPacket<ExamInfoRequest>(_stratusConnection, new ExamInfoRequest());
            if (response == null)
            {
                return null;
            }

            if (_RemoveDataIfAppropriate(response))
            {
                return null;
            }

            var examInfo = (SelraLor.Packets.ExamInfo)response.GetPayload();
            var examId = examInfo.GetExamID();

            _logger.Debug("Response to ExamInfoRequest is ExamInfo packet with guid=" + examId);

            return examId;
        }

        /// <summary>
        /// A nack means the headbox has no exam ID; subclasses can treat other replies the same
        /// way.
        /// </summary>
        protected virtual bool _RemoveDataIfAppropriate(StratusPacket response)
        {
            if (response.GetPacketType() == (ushort)StratusPacketTypes.Nack)
            {
                // No exam id on this headbox. Needs unconditional deletion.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Synchronous status request. Any non-nack reply replaces the stored status without the
        /// sample-counter comparison used in the flush loop, updates the software status, then runs
        /// the mode-change marker check outside the lock. It does not restart the status timeout
        /// watch and queues no status packet.
        /// </summary>
        protected void _RequestAmplifierStatus(int timeout = 1000)
        {
            string str = "RequestAmplifierStatus";
            _logger.Debug(str);
            var response = this._SendPacket<AmplifierStatusRequest>(_stratusConnection, new AmplifierStatusRequest(), timeout);
            if (response != null && (response.GetPacketType() != (ushort)StratusPacketTypes.Nack))
            {
                _stratusAmpStatusLock.EnterWriteLock();

                byte recordingModeBefore, recordingModeAfter;
                try
                {
                    recordingModeBefore = _stratusAmpStatus.recording_mode;
                    _stratusAmpStatus = (SelraLor.Packets.AmplifierStatus)response.GetPayload();
                    _logger.Debug(_stratusAmpStatus.ToLogString());

                    _hasReceivedAmpStatus = true;
                    _amplifierStatus = _AmpToSoftwareAmplifierStatus(_stratusAmpStatus);
                    _logger.Debug("AmplifierStatus:\r\n" + _amplifierStatus.ToLogString());

                    recordingModeAfter = _stratusAmpStatus.recording_mode;
                }
                finally
                {
                    _stratusAmpStatusLock.ExitWriteLock();
                }
                _WriteImpedanceEventMarkersIfNeeded(recordingModeBefore, recordingModeAfter);
            }
            else
            {
                _logger.Info("Requesting Amplifier Status nacked or timed out");
            }
        }

        /// <summary>Request amplifier setup</summary>
        private bool _RequestAmplifierSetup(ulong sampleCounter = ulong.MaxValue, int timeout = 1000)
        {
            string str = "RequestAmplifierSetup";
            _logger.Debug(str);
            var response = this._SendPacket<AmplifierSetupRequest>(_stratusConnection, new AmplifierSetupRequest { sample_counter = sampleCounter }, timeout);
            // Only a setup response counts as success; an Ack, a nack or no reply returns false.
            if (response != null && response.GetPacketType() == (ushort)StratusPacketTypes.AmplifierSetupResponse)
            {
                _ProcessAmplifierSetupResponse(response);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates the version, firmware and connection-type info held by the base class from the
        /// device reply, then stores the raw version through _ProcessAmplifierVersion. The firmware
        /// text includes the monitor firmware only when the device reports one.
        /// </summary>
        protected void _RequestAmplifierVersion()
        {
            try
            {
                _logger.Debug("Send AmplifierVersionInfoRequest");
                var response = this._SendPacket<AmplifierVersionInfoRequest>(_stratusConnection, new AmplifierVersionInfoRequest(), 1000);
                if (response != null)
                {
                    var version = (SelraLor.Packets.AmplifierVersionInfo)response.GetPayload();
                    _logger.Info("Amplifier version: " + version);
                    _UpdateAmpVersionInfo(
                        version.GetAmplifierName() + " + " + version.GetModuleInfo(),
                        version.GetSerialNumber(),
                        serialNumber3: version.GetModuleSerial(),
                        vseFPGA: version.GetVersionsFPGAs());
                    string fw = string.IsNullOrEmpty(version.GetMonitorFW_Version()) ?
                         version.GetFirmwareVersion() :
                         (version.GetFirmwareVersion() + "...),  (MonFW: " + version.GetMonitorFW_Version() + ")");
                    _UpdateAmpFirmwareVersionInfo(fw);

                    _UpdateAmpConnectionType(_DataConnectionTypeToSelraLor(version.GetConnectionType()));
                    _ProcessAmplifierVersion(response);
                }
                else
                {
                    _logger.Debug("Failed to get version from amp. Response was null");
                }
            }
            catch (Exception e)
            {
                _logger.Error("_RequestAmplifierVersion failed.", e);
            }
        }

        /// <summary>
        /// The reply goes to _ProcessNetworkStatus, which is empty in this class.
        /// </summary>
        protected void _RequestNetworkStatus()
        {
            try
            {
                _logger.Debug("Send NetworkStatusRequest");
                var response = this._SendPacket<NetworkStatusRequest>(_stratusConnection, new NetworkStatusRequest(), 1000);
                if (response != null)
                {
                    _ProcessNetworkStatus(response);
                }
                else
                {
                    _logger.Debug("Failed to get NetworkStatus from amp. Response was null");
                }
            }
            catch (Exception e)
            {
                _logger.Error("_RequestNetworkStatus failed.", e);
            }
        }

        /// <summary>
        /// This getter and the next read one field of the stored status under the read lock; before
        /// any status arrives they read the struct's default values.
        /// </summary>
        protected RecordingMode _GetStratusAmpStatusRecordingMode()
        {
            _stratusAmpStatusLock.EnterReadLock();
            try
            {
                return (RecordingMode)_stratusAmpStatus.recording_mode;
            }
            finally
            {
                _stratusAmpStatusLock.ExitReadLock();
            }
        }

        private SelraLor.Packets.OperationFlags _GetStratusAmpStatusOperationFlags()
        {
            _stratusAmpStatusLock.EnterReadLock();
            try
            {
                return (SelraLor.Packets.OperationFlags)_stratusAmpStatus.operation_flags;
            }
            finally
            {
                _stratusAmpStatusLock.ExitReadLock();
            }
        }

        #region 'protected helper methods'
        /// <summary>
        /// Logs the current and wanted modes, then lets the base class configure the command retry.
        /// </summary>
        protected override void _ConfigureRecordingCommandRetryMechanism()
        {
            _logger.Info("Current RecordingMode is: " + _recordingCommand.RecordingMode);
            _logger.Info("Current Status:" + this.AmplifierStatus.Mode + ", Setting the AmplifierStatus to what is Should be! = " + _recordingCommand.AmplifierMode);

            base._ConfigureRecordingCommand();
        }

        /// <summary>
        /// Compares the stored device state with what the current command asks for and starts the
        /// retry mechanism when they differ. A device that is active while the software wants Idle
        /// is left alone. For example, device in FENVEZA mode with command Idle does nothing, while
        /// device Idle with command FENVEZA retries.
        /// </summary>
        protected override void _CheckAmpStatus()
        {
            if (!_hasReceivedAmpStatus)
            {
                // We have not yet received amp status from amp.
                return;
            }

            // Current status on amp
            SelraLor.Packets.OperationFlags currentFlags;
            RecordingMode currentRecordingMode;
            _stratusAmpStatusLock.EnterReadLock();
            try
            {
                currentFlags = (SelraLor.Packets.OperationFlags)_stratusAmpStatus.operation_flags;
                currentRecordingMode = (RecordingMode)_stratusAmpStatus.recording_mode;
            }
            finally
            {
                _stratusAmpStatusLock.ExitReadLock();
            }

            // Set status we should have
            var expectedFlags = _SoftwareToAmpOperationFlags(_recordingCommand);
            var expectedRecordingMode = _SoftwareToAmpRecordingMode(_recordingCommand);
            bool doNotSendChangeDuEcatchup = currentRecordingMode != RecordingMode.Idle && expectedRecordingMode == RecordingMode.Idle;

            if (!doNotSendChangeDuEcatchup)
            {
                // Compare and send new command if needed
                if (currentFlags != expectedFlags || currentRecordingMode != expectedRecordingMode)
                {
                    _ConfigureRecordingCommandRetryMechanism();
                }
            }
        }

        /// <summary>
        /// Removes items until the queue reports empty; items other threads add at the same time
        /// may also be removed.
        /// </summary>
        protected void _EmptyQueue<T>(ConcurrentQueue<T> queue)
        {
            if (!queue.IsEmpty)
            {
                T element;
                while (queue.TryDequeue(out element))
                {
                }
            }
        }

        /// <summary>
        /// Compares the raw status bytes with the enum values; either difference counts.
        /// </summary>
        protected bool _FlagsDifferentFromStatus(SelraLor.Packets.AmplifierStatus ampStatus,
            SelraLor.Packets.OperationFlags operationFlags, RecordingMode recordingMode)
        {
            if (ampStatus.operation_flags != (int)operationFlags)
            {
                return true;
            }

            if (ampStatus.recording_mode != (int)recordingMode)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A missing reply or null payload is only logged, and non-nack replies pass silently. A
        /// nack code is matched against the NackStatus values. Three of them also call handler
        /// hooks, which are empty in this class, and an unmatched code is logged as unknown.
        /// </summary>
        protected void _CheckNacks(StratusPacket response, ushort type)
        {
            string logInfo;
            if (response == null)
            {
                logInfo = "Did not receive resoponse from stratus amplifier for packet: " + (StratusPacketTypes)type;
                _logger.Info(logInfo);
                return;
            }

            if (response.GetPayload() == null)
            {
                logInfo = "Null payload response to packet of type: " + (StratusPacketTypes)type;
                _logger.Info(logInfo);                
                return;
            }

            if (response.GetPacketType() == (ushort)StratusPacketTypes.Nack)
            {
                var nak = (Nack)response.GetPayload();
                Array values = Enum.GetValues(typeof(NackStatus));
                foreach (NackStatus nackStatus in values.Cast<NackStatus>())
                {
                    if (nak.error_code == (byte)nackStatus)
                    {
                        logInfo = "Nack with status: " + nackStatus + " after sending command: " + (StratusPacketTypes)type;
                        _logger.Info(logInfo);

                        if (nak.error_code == (byte)NackStatus.InvalidModuleConnected)
                        {
                            _HandleInvalidModuleConnected();
                        }
                        else if (nak.error_code == (byte)NackStatus.NoModuleConnected)
                        {
                            _HandleNoModuleConnected();
                        }
                        else if (nak.error_code == (byte)NackStatus.SDCardFailure)
                        {
                            _HandleSDCardFailure();
                        }
                        return;
                    }
                }

                logInfo = "Unknown nack status after sending command: " + (StratusPacketTypes)type;
                _logger.Info(logInfo);
            }
        }

        protected virtual void _HandleInvalidModuleConnected()
        {
        }

        protected virtual void _HandleNoModuleConnected()
        {
        }

        protected virtual void _HandleSDCardFailure()
        {
        }



        /// <summary>
        /// Only a non-null reply of packet type Ack counts as success.
        /// </summary>
        protected bool _IsAck(StratusPacket response)
        {
            if (response == null)
            {
                return false;
            }

            if (response.GetPacketType() == (ushort)StratusPacketTypes.Ack)
            {
                return true;
            }

            return false;
        }

        protected SelraLor.Packets.AmplifierVersionInfo GetLatestAmplifierVersionInfo()
        {
            _stratusAmpVersionLock.EnterReadLock();
            try
            {
                return _latestAmplifierVersionInfo;
            }
            finally
            {
                _stratusAmpVersionLock.ExitReadLock();
            }
        }

        protected void _ClearTopWarningMessageOnConnected()
        {
            // Only a connection-related banner is cleared on reconnect; other warnings stay.
            if (AmplifierTopWarningBanner.IsConnectionMessage(_CurrentTopWarningMessage))
            {
                _SetTopWarningMessage(TopWarningMessage.NONE);
            }
        }

        /// <summary>
        /// Remembers the banner for _ClearTopWarningMessageOnConnected and publishes it through the
        /// packet queue.
        /// </summary>
        protected void _SetTopWarningMessage(TopWarningMessage topWarning)
        {
            _logger.Debug("_SetTopWarningMessage - '" + topWarning.ToString() + "'");
            this._CurrentTopWarningMessage = topWarning;
            AmplifierTopWarningBanner banner = new AmplifierTopWarningBanner
            {
                WarningMessage = topWarning
            };

            _packetQueue.Enqueue(new InfoPacket(banner));
        }

        /// <summary>
        /// Queues a non-live DroppedSamples marker whose text is the gap length in seconds,
        /// formatted to four decimals with the current culture. For example, 100 samples at 200 Hz
        /// give 0.5000 s.
        /// </summary>
        protected virtual void _AddDropEvent(long sample_counter_start, long length)
        {
            try
            {
                double durationInSec = length / (double)this._amplifierSetup.CommonSamplingRate;
                String durationString = String.Format("{0:F4} s", durationInSec);

                InfoPacket evmInfo = new InfoPacket(new EventMarker(this._CurrentTime, TimeSpan.Zero, EventTypes.DroppedSamples, durationString, "System", false));
                _packetQueue.Enqueue(evmInfo);

            }
            catch (Exception ex)
            {
                _logger.Error("_AddDropEvent failed. Error: ", ex);
            }
        }

        /// <summary>
        /// Determines what to do when the amplifier internal storage is full.
        /// This is a blocking call, i.e. wait for user decision if the user should be prompted upon the incident.
        /// </summary>
        protected virtual bool _HandleStorageFullEvent()
        {
            // Returning false lets _ProcessAmpEvent add an "Internal storage full" annotation;
            // overrides that handle the event themselves return true.
            return false;
        }

        /// <summary>
        /// Fetches the recording elapsed time, and uses that when it seems plausible, i.e. it is greater than 0 and not greater than the elapsed time since the amplifier was started.
        /// </summary>
        /// <returns></returns>
        private TimeSpan _GetRecordingElapsedTimeForEvent()
        {
            // For example, if the exam started 300 s ago by the PC clock and the device reports
            // 298 s, 298 s is used. A report of 0 s or of 310 s falls back to 300 s.
            var timeElapsedByPC = (TimeTools.Now - _examInfo.RecordedDate);

            if (_amplifierStatus.RecordingElapsedTime <= TimeSpan.Zero || _amplifierStatus.RecordingElapsedTime > timeElapsedByPC)
            {
                _logger.Warn($"RecordedElapsedTime: {_amplifierStatus.RecordingElapsedTime} is not within expected Range, using PCTimeElapsed: {timeElapsedByPC} for event");
                return timeElapsedByPC;
            }

            return _amplifierStatus.RecordingElapsedTime;
        }

        /// <summary>
        /// Always false in this class; while an override reports true, _ProcessAmplifierSetup
        /// refuses setup changes.
        /// </summary>
        protected virtual bool _IsCatchupInProgress
        {
            get
            {
                return false;
            }
        }
        #endregion 'protected helper methods'

        #region 'explicit interface implementation'

        /// <summary>
        /// The explicit interface members forward to the base class implementations.
        /// </summary>
        void IAmplifier.SetupAmplifier(AmplifierSetup info)
        {
            base.SetupAmplifier(info);
        }

        void IAmplifier.SetRecordingCommand(RecordingCommand info)
        {
            base.SetRecordingCommand(info);
        }

        IPacket IAmplifier.GetNextPacket()
        {
            return base.GetNextPacket();
        }

        void IAmplifier.CheckAmplifierSetup()
        {
            base.CheckAmplifierSetup();
        }

        AmplifierConnection IAmplifier.GetLastConnection
        {
            get
            {
                return base.GetLastConnection;
            }
        }

        AmplifierStatus IAmplifier.AmplifierStatus => base.AmplifierStatus;
        AmplifierSetup IAmplifier.AmplifierSetup => base.AmplifierSetup;

        RecordingCommand IAmplifier.CurrentRecordingCommand => base.CurrentRecordingCommand;

        #endregion 'explicit interface implementation'

    }
}
