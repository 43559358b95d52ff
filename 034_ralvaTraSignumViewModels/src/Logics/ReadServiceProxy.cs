/*
 * Wraps a reader service connection so the view models can read trace packets, exam data and
 * configuration without handling its transport faults themselves. Lost or timed-out connections
 * are mostly rethrown as ReaderConnectionNotAvailableException, and Gzip payloads are decompressed
 * before PacketSerializer turns them into packets. Each review-traces data supplier gets its own
 * AsyncReadSupplier loop, kept in _readThreads under its instance id: NewDataSupplier adds it, the
 * per-supplier calls use it, and Close aborts and removes it. A repeating timer pings the reader
 * once a minute and records a connection error in the shared SignumStateManager when the ping
 * fails. Configuration infos are fetched in one of three ways chosen by server version, the newer
 * ones reusing locally cached data when the server reports it up to date.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.ServiceModel;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using System.Timers;
using System.Threading;
using Toolbox.Utils.Compression;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.ViewModels.Logics;
using ralvaTra.Signum.MachineLearning.Data;

namespace ralvaTra.Signum.ViewModels.Logics {
    public class ReadServiceProxy : IDisposable, IConfigCache {
        /// <summary>
        /// In seconds; the constructor multiplies it by 1000 because System.Timers.Timer takes
        /// milliseconds, so the interval becomes 60000 ms.
        /// </summary>
        private const int _pingTimerInterval = 60; //60 seconds
        protected IReader _reader;
        Guid _examId;
        /// <summary>
        /// Maps data supplier instance id to its read loop, and is also the object Close and
        /// NewDataSupplier lock on. The per-supplier methods below index it directly, so a supplier
        /// with no loop throws KeyNotFoundException there.
        /// </summary>
        protected Dictionary<Guid, AsyncReadSupplier> _readThreads;
        SignumStateManager _state;

        /// <summary>
        /// Set by Reset from the reader's GetPacketCompression; only the Gzip value makes Read and
        /// ReadPages decompress before deserializing.
        /// </summary>
        PacketCompression _compression;
        CompressionLogics _compressionLogics;

        private System.Timers.Timer _pingTimer;
        private string _packetFolder;

        /// <summary>
        /// Stays false unless the WritePacketsToTempFolder app setting parses as true; TryParse
        /// writes false for any unparsable text.
        /// </summary>
        private bool _writePacketsToTempFolder = false;
        /// <summary>
        /// Counts non-null reads so that the compressed and decompressed dumps of one read share a
        /// number.
        /// </summary>
        private int _packetNumber = 0;

        /// <summary>
        /// Null when no WPF Application exists, since _InitilizeDispatcher only assigns it from
        /// Application.Current.
        /// </summary>
        protected virtual Dispatcher _UIdispatcher { get; set; }

        /// <summary>
        /// Reset runs before _state is assigned and before the dictionary exists, and it already
        /// calls the reader for its compression mode. The ping timer is started last, so its first
        /// tick finds state and reader set.
        /// </summary>
        public ReadServiceProxy(IReader reader, SignumStateManager state) {
            try {
                if(System.Configuration.ConfigurationManager.AppSettings["WritePacketsToTempFolder"] != null) {
                    Boolean.TryParse(System.Configuration.ConfigurationManager.AppSettings["WritePacketsToTempFolder"].ToString(), out _writePacketsToTempFolder);
                }
            } catch { }
            // The dump folder is created under a random name even when dumping is off; a failed
            // create is swallowed, and _WriteToTempFolder then skips writing because the folder
            // does not exist.
            _packetFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try {
                Directory.CreateDirectory(_packetFolder);
            }catch {
            }
            Reset(reader);
            _state = state;
            _InitilizeDispatcher();

            _readThreads = new Dictionary<Guid, AsyncReadSupplier>();

            _compressionLogics = new CompressionLogics(10);

            _pingTimer = new System.Timers.Timer(_pingTimerInterval * 1000);
            _pingTimer.AutoReset = true;
            // Removing before adding keeps the handler attached exactly once.
            _pingTimer.Elapsed -= _PingTimerElapsed;
            _pingTimer.Elapsed += _PingTimerElapsed;
            _pingTimer.Enabled = true;
            _pingTimer.Start();
        }

        /// <summary>
        /// Only sets the reader; no state, dispatcher, read-loop dictionary or ping timer is
        /// created.
        /// </summary>
        protected ReadServiceProxy(IReader reader) {
            Reset(reader);
        }

        /// <summary>
        /// The timer is stopped while the handler runs, so a slow Ping cannot overlap the next
        /// tick, and the finally block restarts it on every path, the early returns included. After
        /// Dispose sets _pingTimer to null, the handler returns without pinging and without
        /// restarting.
        /// </summary>
        private void _PingTimerElapsed(object sender, ElapsedEventArgs e) {
            try {
                if(_pingTimer != null) {
                    _pingTimer.Stop(); 
                }
                else {
                    return;
                }

                // No ping while the state is missing or already reconnecting; the timer is still
                // restarted by the finally block.
                if (_state == null || _state.IsReconnecting) {
                    if(_state?.IsReconnecting ?? false) {
                        _logger.Info("PingTimer elapsed, State is reconnecting to ReaderService");
                    }
                    return;
                }

                if (_reader != null) {
                    _logger.Info("PingTimer elapsed, Ping()");
                    _reader.Ping();
                }
            }
            catch (CommunicationException ex) {
                // A failed ping does not throw further; it only records
                // ReaderConnectionNotAvailableException in the state's Error.
                _logger.Error("Failed to Ping() ReaderService, Reconnecting to Reader Service", ex);
                if (_state != null) {
                    _state.Error = new ReaderConnectionNotAvailableException();
                }
            }
            catch(Exception ex) {
                // Any other failure is logged and swallowed, so the timer keeps running.
                _logger.Error("Unexpected exception while pinging reader server: ", ex); 
            }
            finally {
                if (_pingTimer != null) {
                    _pingTimer.Start();
                }
            }
        }

        /// <summary>
        /// Exam-level data, with no supplier or date. Only a faulted channel or a message
        /// containing "timeout", compared in lower case, becomes
        /// ReaderConnectionNotAvailableException; other communication errors are rethrown
        /// unchanged.
        /// </summary>
        public byte[] GetInfo(Guid InfoType) {
            try {
                return _reader.GetExamData(InfoType);
            }
            catch (CommunicationException ex) {
                if (ex is CommunicationObjectFaultedException || ex.Message.ToLower().Contains("timeout"))
                    throw new ReaderConnectionNotAvailableException();
                throw;
            }
        }

        public byte[] GetInfo(Guid infoType, Guid dataSupplierInstanceId, DateTime date) {
            try {
                return _reader.GetInfo(infoType, dataSupplierInstanceId, date);
            }
            catch (CommunicationException ex) {
                if (ex is CommunicationObjectFaultedException || ex.Message.ToLower().Contains("timeout"))
                    throw new ReaderConnectionNotAvailableException();
                throw;
            }
        }

        protected virtual void _InitilizeDispatcher() {
            if (Application.Current != null)
                _UIdispatcher = Application.Current.Dispatcher;
        }

        #region IReadServiceProxy


        /// <summary>
        /// Aborts and drops the supplier's read loop first, then asks the server to close it. The
        /// server call is skipped when the reader is a WCF communication object whose channel is
        /// not Opened, as calls on a faulted or closed channel fail. Any error is logged and
        /// rethrown, which also skips the dictionary replacement.
        /// </summary>
        public virtual void Close(Guid dataSupplierInstanceId) {
            lock (_readThreads) {
                // Cleared on every Close, whichever supplier is closed.
                _examId = Guid.Empty;
                try {
                    if (_readThreads.ContainsKey(dataSupplierInstanceId)) {
                        _readThreads[dataSupplierInstanceId].Abort();
                        // Remove right after a true ContainsKey under the same lock should
                        // succeed; the exception guards that assumption.
                        if (!_readThreads.Remove(dataSupplierInstanceId))
                            throw new NotSupportedException("Can't release read loop!");
                    }

                    if (!(_reader is ICommunicationObject) || 
                         (_reader as ICommunicationObject).State == CommunicationState.Opened)
                    {
                        _reader.Close(dataSupplierInstanceId);
                    }
                }
                catch (Exception ex) {
                    _logger.Error("Close", ex);
                    throw;
                }
                // Once the last loop is gone the dictionary is swapped for a fresh, empty one.
                if (_readThreads.Count == 0)
                    _readThreads = new Dictionary<Guid, AsyncReadSupplier>();
            }
        }

        public ConfigCacheProxy ConfigCache {
            get {
                return _state.ConfigCache;
            }
        }

        /// <summary>
        /// The server assigns the instance id; the client-side proxy is built around it. Only
        /// ReviewTracesSupplier types get a read loop, so other suppliers cannot use ASyncRead,
        /// AutoPage, Stop, Clear or MoveNext.
        /// </summary>
        public IReviewDataSupplier NewDataSupplier(Guid dataSupplierTypeId, Guid displayId) {
            lock (_readThreads) {
                var id = _reader.NewDataSupplier(dataSupplierTypeId, displayId);
                var ds = new DataSupplierProxy(id, dataSupplierTypeId, displayId, this);
                if(dataSupplierTypeId == DataSupplierTypes.ReviewTracesSupplier) {
                    _CreateAndAddReadLoop(ds, id);
                }
                return ds;
            }
        }

        /// <summary>
        /// The loop receives this proxy, the UI dispatcher and the state; the client is subscribed
        /// to DataReady only if it implements IDataHandler, with -= before += so it is attached
        /// once. The indexer assignment replaces any entry already stored under the same id.
        /// </summary>
        protected virtual void _CreateAndAddReadLoop(DataSupplierProxy client, Guid dataSupplierInstanceId) {
            var asyncLoop = new AsyncReadSupplier(_UIdispatcher, dataSupplierInstanceId, _state, this);
            var handler = client as IDataHandler;
            if (handler != null) {
                asyncLoop.DataReady -= handler.OnDataReady;
                asyncLoop.DataReady += handler.OnDataReady;
            }
            _readThreads[dataSupplierInstanceId] = asyncLoop;
        }

        public void Connect() {
        }

        public void CloseLive() {
        }

        public IPacket[] EmptyBuffer() {
            return null;
        }

        /// <summary>
        /// The previous reader's WCF channel, if any, is aborted before the new reader is taken.
        /// Compression becomes the PacketCompression value zero when the new reader is null.
        /// </summary>
        public void Reset(IReader reader) {
            if(_reader is ICommunicationObject) {
                (_reader as ICommunicationObject).Abort();
            }
            _reader = reader;
            _compression = _reader != null ? (PacketCompression)reader.GetPacketCompression() : 0;
        }

        /// <summary>
        /// Start and duration are parallel arrays sent in one ReadPages2 call; each returned byte
        /// array is one page, deserialized into its own IPacket array. In Gzip mode every page is
        /// decompressed with the single dataSize the call returned. A null reply gives an empty
        /// jagged array.
        /// </summary>
        public virtual IPacket[][] ReadPages(DateTime[] start, TimeSpan[] duration, Guid supplier) {
            try {
                List<IPacket[]> returnValue = new List<IPacket[]>();
                byte[][] packets = null;
                int dataSize = 0;
                packets = _reader.ReadPages2(start, duration, supplier, out dataSize);
                if (packets == null) {
                    return new IPacket[0][];
                }
                if (_compression == PacketCompression.Gzip) {
                    foreach (var item in packets) {
                        var decompressed = _compressionLogics.Decompress(item, dataSize);
                        returnValue.Add(PacketSerializer.Deserialize(decompressed, _compression));
                    }
                }
                else {
                    foreach (var item in packets) {
                        returnValue.Add(PacketSerializer.Deserialize(item, _compression));
                    }
                }
                return returnValue.ToArray();
            }
            catch (FaultException) {
                throw;
            }
            catch (CommunicationException) {
                throw new ReaderConnectionNotAvailableException();
            }
            catch (TimeoutException) {
                throw new ReaderConnectionNotAvailableException();
            }
        }

        /// <summary>
        /// Returns the raw bytes without decompressing; originalSize comes straight from the reader
        /// so the caller can decompress.
        /// </summary>
        internal byte[] GetData(int dataType,Guid datasupplierType, out int originalSize) {
            try {
                return _reader.GetAdditionalData(dataType,datasupplierType, out originalSize);
            }
            catch (FaultException) {
                throw;
            }
            catch (CommunicationException) {
                throw new ReaderConnectionNotAvailableException();
            }
            catch (TimeoutException) {
                throw new ReaderConnectionNotAvailableException();
            }
        }

        /// <summary>
        /// Static, so all instances log under the same ReadServiceProxy logger.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ReadServiceProxy));
        /// <summary>
        /// A null reader or a null reply gives an empty array rather than an exception. Only Gzip
        /// payloads are decompressed, here with size 0, before deserializing with the same
        /// compression mode.
        /// </summary>
        public virtual IPacket[] Read(DateTime start, TimeSpan duration, Guid supplier) {
            _logger.Debug($"Read - Start: {start} - Duration: {duration}");
            try {
                if (_reader == null) {
                    return new IPacket[0];
                }
                var packets = _reader.Read(start, duration, supplier);
                if (packets == null) {
                    return new IPacket[0];
                }
                // The first non-null read gets 1, so its dumps are named Compressed_1_ and
                // Decompressed_1_ followed by a random file name.
                _packetNumber++;
                _logger.Debug("ReadServiceProxy.Read. Packet size: " + packets.Length);
                _WriteToTempFolder($"Compressed_{_packetNumber}_", packets);
                if (_compression == PacketCompression.Gzip) {
                    packets = _compressionLogics.Decompress(packets, 0);
                    _WriteToTempFolder($"Decompressed_{_packetNumber}_", packets);
                }
                return PacketSerializer.Deserialize(packets, _compression);
            }
            catch (FaultException ex) {
                _logger.Debug(ex);
                throw;
            }
            catch (CommunicationException) {
                throw new ReaderConnectionNotAvailableException();
            }
            catch (TimeoutException) {
                throw new ReaderConnectionNotAvailableException();
            }
            catch (NullReferenceException ex) {
                if (_reader == null) {
                    _logger.Error(ex);
                    return new IPacket[0];
                }
                throw;
            }
        }

        /// <summary>
        /// Returns at once unless dumping is on and the folder exists. Each dump is written on its
        /// own new thread, so Read does not wait on the disk, and write errors are swallowed there;
        /// the random suffix keeps repeated prefixes from overwriting each other.
        /// </summary>
        private void _WriteToTempFolder(string prefix, byte[] packets) {
            if (!_writePacketsToTempFolder)
                return;
            if (!Directory.Exists(_packetFolder))
                return;
            Thread t = new Thread(() => {
                try {
                    File.WriteAllBytes(Path.Combine(_packetFolder, prefix + Path.GetRandomFileName()), packets);
                }catch {
                }
            });
            t.Name = "_WriteToTempFolder thread";
            t.Start();
        }

        public void Clear(Guid supplier) {
            _readThreads[supplier].ClearQueue();
        }

        /// <summary>
        /// Returns the loop's EnqueueCommand result for the Read command.
        /// </summary>
        public bool ASyncRead(DateTime start, TimeSpan duration, Guid supplier) {
            return _readThreads[supplier].EnqueueCommand(AsyncReadCommands.Read, start, duration);
        }

        public void AutoPage(DateTime start, TimeSpan duration, int direction, Guid supplier) {
            // The direction is folded into the span's sign: direction -1 with a 10 s duration
            // enqueues -10 s, and direction 0 enqueues a zero span.
            _readThreads[supplier].EnqueueCommand(AsyncReadCommands.AutoPage, start, new TimeSpan(direction * duration.Ticks));
        }

        public void Stop(Guid supplier) {
            // Stop carries no range, so the minimum date and a zero span are sent.
            _readThreads[supplier].EnqueueCommand(AsyncReadCommands.Stop, DateTime.MinValue, TimeSpan.Zero);
        }

        public double GetMilliSecondsPerRead(Guid supplier) {
            return _readThreads[supplier].MilliSecondsPerRead;
        }

        /// <summary>
        /// Unlike the other per-supplier calls, a supplier without a loop gives null instead of
        /// throwing.
        /// </summary>
        public IPacket[] GetCurrent(Guid supplier) {
            if (!_readThreads.ContainsKey(supplier)) {
                return null;
            }
            return _readThreads[supplier].Current;
        }

        public int MoveNext(Guid supplier) {
            return _readThreads[supplier].MoveNext();
        }

        /// <summary>
        /// Locks on the reader rather than on _readThreads. For montage, display, artifact-removal,
        /// all-channel and as-recorded-montage infos, the supplier's loop has ClearQueue called
        /// before the info is forwarded, when that supplier has a loop.
        /// </summary>
        public virtual void SetInfo(byte[] infoBase, Guid infoType, Guid supplier) {
            try {
                lock (_reader) {
                    if (infoType == InfoTypes.MontageInfo || infoType == InfoTypes.DisplayInfo || infoType == InfoTypes.RemoveArtifactInfo || infoType == InfoTypes.AllChannelInfo || infoType == InfoTypes.UseAsRecordedMontage) {
                        if (_readThreads.ContainsKey(supplier)) {
                            _readThreads[supplier].ClearQueue();
                        }
                    }
                    _reader.SetInfo(infoBase, infoType, supplier);
                }
            }
            catch (CommunicationException ex) {
                // The helper always throws, so no communication error is swallowed here.
                _CheckReaderConnectionNotAvailable(ex);
            }
        }

        /// <summary>
        /// Either replaces the error with ReaderConnectionNotAvailableException, for a faulted
        /// channel or a timeout message, or throws the original exception again; it never returns
        /// normally.
        /// </summary>
        protected virtual void _CheckReaderConnectionNotAvailable(CommunicationException ex) {
            if (ex is CommunicationObjectFaultedException || ex.Message.ToLower().Contains("timeout")) {
                throw new ReaderConnectionNotAvailableException();
            }
            throw ex;
        }

        /// <summary>
        /// Only the model id and range are sent; the method returns null on success, so markers are
        /// not returned through this call.
        /// </summary>
        public EventMarker[] Classify(Model model, DateTime start, TimeSpan duration)
        {
            try {
                _reader.Classify(model.ModelId, start, duration);
                return null;
            } catch (CommunicationException ex) {
                _CheckReaderConnectionNotAvailable(ex);
                throw;
            }
            
        }

        /// <summary>
        /// Only a faulted channel is mapped; timeouts and other communication errors reach the
        /// caller unchanged.
        /// </summary>
        public Guid AutomaticSleepStaging() {
            try {
                return _reader.AutomaticSleepStaging();
            } catch(CommunicationObjectFaultedException) {
                throw new ReaderConnectionNotAvailableException();
            }
        }

        public byte[] GetExamData3(Guid type, DateTime time) {
            try {
                return _reader.GetExamData3(type, time);
            }
            catch(CommunicationException ex) {
                _CheckReaderConnectionNotAvailable(ex);
                throw;
            }
        }

        /// <summary>
        /// Each item's Data is decompressed in place with size 0 before the array is returned.
        /// </summary>
        public ExamData[] GetExamData2(Guid[] types) {
            try {
                var returnValue = _reader.GetExamData2(types);
                foreach(var item in returnValue) {
                    item.Data = _compressionLogics.Decompress(item.Data, 0);
                }
                return returnValue;
            }
            catch (CommunicationException ex) {
                _CheckReaderConnectionNotAvailable(ex);
                throw;
            }
        }

        public AsRecordedMontageCollection GetAsRecordedMontageInfo(Guid supplierId)
        {
            try
            {
                // The reply is data-contract bytes that must hold an AsRecordedMontageCollection;
                // any other type yields null through the as cast.
                return Tools.DataContractDeserialize(_reader.GetAsRecordedMontageInfo(supplierId), typeof(AsRecordedMontageCollection), false) as AsRecordedMontageCollection;
            }
            catch (CommunicationException ex)
            {
                _CheckReaderConnectionNotAvailable(ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the exam-level AmplifierSetup data; a null reply returns null instead of
        /// deserializing.
        /// </summary>
        public AsRecordedAmplifierSetupCollection GetAsRecordedAmplifierSetupCollection(Guid supplierId) {
            try {
                byte[] arr = _reader.GetExamData(InfoTypes.AmplifierSetup);
                if (arr == null) {
                    return null;
                }
                return Tools.DataContractDeserialize(arr, typeof(AsRecordedAmplifierSetupCollection), false) as AsRecordedAmplifierSetupCollection;
            }
            catch (CommunicationException ex) {
                // A server fault saying the data type is not implemented is passed through as is
                // rather than mapped.
                if(ex is FaultException && ex.Message.Contains("This ExamDataType is not implemented!"))
                    throw;
                _CheckReaderConnectionNotAvailable(ex);
                throw;
            }
        }

        /// <summary>
        /// Unsubscribes and disposes the timer, then nulls it so a tick already running will not
        /// restart it. Read loops are not aborted and the reader is not closed; their references
        /// are only dropped, so calls using them afterwards throw NullReferenceException.
        /// </summary>
        public virtual void Dispose() {
            if (_pingTimer != null) {
                _pingTimer.Elapsed -= _PingTimerElapsed;
                _pingTimer.Dispose();
                _pingTimer = null;
            }
            _readThreads = null;
            _reader = null;
            _state = null;
            _examId = Guid.Empty;
            _UIdispatcher = null;
        }

        /// <summary>
        /// Traces go out as data-contract bytes and the reply comes back as a Montage;
        /// communication errors are not mapped here.
        /// </summary>
        public Montage PrepareTransformation(Guid transformationId, MontageTrace[] traces, Guid dataSupplierInstanceId) {
            byte[] serializedTraces = Tools.DataContractSerialize(traces, typeof(MontageTrace[]), false);
            return Tools.DataContractDeserialize(_reader.PrepareTransformation(transformationId, serializedTraces, dataSupplierInstanceId), typeof(Montage), false) as Montage;
        }
        #endregion

        #region IConfigCache

        public IReader Reader {
            get {
                return _reader;
            }
        }

        /// <summary>
        /// The info is serialized as the cache type its InfoType maps to, which the server needs to
        /// read it back.
        /// </summary>
        public virtual void Apply(ISettingsInfo info) {
            try {
                var serializeInfo = Tools.DataContractSerialize(info, InfoTypes.GetCacheTypeFromInfoType(info.InfoType), false);
                _reader.Apply(serializeInfo, info.InfoType);
            }
            catch (CommunicationException ex) {
                _CheckReaderConnectionNotAvailable(ex);
            }
        }

        /// <summary>
        /// All infos go in one server call as type-and-bytes pairs; an empty array sends an empty
        /// batch.
        /// </summary>
        public virtual void ApplyConfigInfos(ISettingsInfo[] infos) {
            try {
                List<ConfigBytes> cbInfos = new List<ConfigBytes>();
                foreach (var info in infos) {
                    var serializeInfo = Tools.DataContractSerialize(info, InfoTypes.GetCacheTypeFromInfoType(info.InfoType), false);
                    cbInfos.Add(new ConfigBytes(info.InfoType,serializeInfo));
                }
                _reader.ApplyConfigInfoBytes(cbInfos.ToArray());
            } catch(CommunicationException ex) {
                _CheckReaderConnectionNotAvailable(ex);
            }
        }

        public virtual void Save(bool doNotSetLastUpdated=false) {
            try {
                _reader.Save(doNotSetLastUpdated);
            }
            catch (CommunicationException ex) {
                _CheckReaderConnectionNotAvailable(ex);
            }
        }

        public void SaveConfigInfoes(List<Guid> infoTypes) {
            try {
                _reader.SaveConfigInfoes(infoTypes);
            }catch(CommunicationException ex) {
                _CheckReaderConnectionNotAvailable(ex);
            }
        }

        public virtual void Delete(ISettingsInfo info) {
            try {
                var serializeInfo = Tools.DataContractSerialize(info, InfoTypes.GetCacheTypeFromInfoType(info.InfoType), false);
                _reader.Delete(serializeInfo, info.InfoType);
            }
            catch (CommunicationException ex) {
                _CheckReaderConnectionNotAvailable(ex);
            }
        }

        /// <summary>
        /// The reply is compressed; _DecompressConfigData both decompresses and deserializes it.
        /// </summary>
        public ISettingsInfo[] GetConfigInfo(Guid infoType) {
            try {
                var compressedInfo = _reader.GetConfigInfo(infoType);
                byte[] decompressedData;
                return _DecompressConfigData(infoType, compressedInfo, out decompressedData);
            }
            catch (CommunicationException ex) {
                _CheckReaderConnectionNotAvailable(ex);
                throw;
            }
        }

        /// <summary>
        /// An empty reply is not decompressed and is deserialized as is, leaving decompressData
        /// null, so callers that cache the data store null for it.
        /// </summary>
        private ISettingsInfo[] _DecompressConfigData(Guid infoType, byte[] configInfoData, out byte[] decompressData) {
            decompressData = null;
            if (configInfoData.Length != 0) {
                configInfoData = _compressionLogics.Decompress(configInfoData, 0);
                decompressData = configInfoData;
            }
            return configInfoData.DeserializeSettingsInfoArray(infoType);
        }

        public event EventHandler<ConfigCacheChangedEventArgs> ConfigCacheChanged;

        /// <summary>
        /// Gets the config infos from server. If server is older than 2.0 it uses GetConfigInfo to get the info.
        /// </summary>
        /// <param name="infoTypes">The info types.</param>
        /// <returns></returns>
        public IEnumerable<Tuple<Guid, ISettingsInfo[]>> GetConfigInfos(Guid[] infoTypes) {
            // Server version picks the path: 1.9 asks per type in the old way, 2.0.5 uses one
            // batched call with decompression here, and 2.1.3 uses the per-type hash cache.
            List<Tuple<Guid, ISettingsInfo[]>> returnValue = new List<Tuple<Guid, ISettingsInfo[]>>();

            if(_state.ServerVersion < new Version("2.0") ) {
                return _GetConfigInfoOldStyle(infoTypes);
            }
            else if(_state.ServerVersion < new Version("2.1")) {
                foreach(var configInfo in _reader.GetConfigInfos(infoTypes)) {
                    byte[] decompressedInfo;
                    var info = _DecompressConfigData(configInfo.InfoType, configInfo.Info,out decompressedInfo);
                    returnValue.Add(new Tuple<Guid, ISettingsInfo[]>(configInfo.InfoType, info));
                }
            }
            else {
                return _GetCachedConfigInfos(infoTypes);
            }
            return returnValue;
        }

        /// <summary>
        /// Always uses the MD5 hash cache with a single server call, whatever the server version.
        /// </summary>
        public IEnumerable<Tuple<Guid, ISettingsInfo[]>> GetConfigInfos22(Guid[] infoTypes) {
            return _GetCachedConfigInfosMD5_2(infoTypes);
        }

        /// <summary>
        /// First pass reads each type's locally cached hash and data for the selected connection; a
        /// duplicate type in the input throws from Dictionary.Add. One server call then compares
        /// all hashes, and each result either reuses the cached data or is decompressed and saved
        /// to the cache. A reply for a type not requested fails the lookup and is logged and
        /// rethrown.
        /// </summary>
        private List<Tuple<Guid,ISettingsInfo[]>> _GetCachedConfigInfosMD5_2(Guid[] infoTypes) {
            Dictionary<Guid, String> infoType2Hash = new Dictionary<Guid, string>();
            Dictionary<Guid, CachedEntityHelperMD5> ceHelpers = new Dictionary<Guid, CachedEntityHelperMD5>();
            foreach (var infoType in infoTypes) {

                var cachedEntityHelper = new CachedEntityHelperMD5(_state.SelectedConnectionId, infoType);
                byte[] cachedData = null;
                string hash = cachedEntityHelper.GetCachedEntitiesHash(infoType, _state.SelectedConnectionId, out cachedData);

                infoType2Hash.Add(infoType, hash);
                ceHelpers.Add(infoType, cachedEntityHelper);
            }

            ConcurrentBag<Tuple<Guid, ISettingsInfo[]>> configInfos = new ConcurrentBag<Tuple<Guid, ISettingsInfo[]>>();

            foreach (var configInfo in _reader.GetCachedConfigInfoMD5_2(infoType2Hash)) {
                try {

                    ISettingsInfo[] settingsInfos = null;
                    if (configInfo.IsUpToDate) {
                        var uncompressedData = ceHelpers[configInfo.InfoType].CachedData;
                        configInfo.Info = uncompressedData;
                        settingsInfos = uncompressedData.DeserializeSettingsInfoArray(configInfo.InfoType);
                    }
                    else {
                        byte[] uncompressedData2;
                        settingsInfos = _DecompressConfigData(configInfo.InfoType, configInfo.Info, out uncompressedData2);
                        configInfo.Info = uncompressedData2;
                        ceHelpers[configInfo.InfoType].Save(uncompressedData2);
                    }

                    configInfos.Add(new Tuple<Guid, ISettingsInfo[]>(configInfo.InfoType, settingsInfos)); 
                } catch (Exception ex) {
                    _logger.Error($"Failed to Get Info of type: {configInfo.InfoType.ToString()}", ex);
                    throw;
                }
            }
            // ConcurrentBag does not keep insertion order, so callers should match results by the
            // Guid in each tuple, not by position.
            return new List<Tuple<Guid, ISettingsInfo[]>>(configInfos.ToArray());
        }
        // This is to get the cached infos since there was a fault in v2.2 release with md5 not working
        private List<Tuple<Guid, ISettingsInfo[]>> _GetCachedConfigInfos(Guid[] infoTypes) {
            // One server round trip per type, each sending the local hash built from the type,
            // connection and cache type.
            ConcurrentBag<Tuple<Guid, ISettingsInfo[]>> configInfos = new ConcurrentBag<Tuple<Guid, ISettingsInfo[]>>();
            foreach(var infoType in infoTypes) {
                var cachedEntityHelper = new CachedEntityHelper(_state.SelectedConnectionId, infoType);
                string hash = CachedEntityHelper.GetCachedEntitiesHash(infoType, _state.SelectedConnectionId, InfoTypes.GetCacheTypeFromInfoType(infoType));
                var configInfo = _reader.GetCachedConfigInfo(infoType, hash);
                ISettingsInfo[] settingsInfos;
                if (configInfo.IsUpToDate) {
                    // Up to date means the server sent no new data, so the locally saved bytes are
                    // loaded and deserialized instead.
                    var uncompressedData = cachedEntityHelper.Load();
                    configInfo.Info = uncompressedData;
                    settingsInfos = uncompressedData.DeserializeSettingsInfoArray(infoType);
                }
                else {
                    byte[] uncompressedData;
                    settingsInfos = _DecompressConfigData(infoType, configInfo.Info, out uncompressedData);
                    configInfo.Info = uncompressedData;
                    cachedEntityHelper.Save(uncompressedData);
                }
                configInfos.Add(new Tuple<Guid, ISettingsInfo[]>(infoType, settingsInfos));
            }
            return new List<Tuple<Guid,ISettingsInfo[]>>(configInfos.ToArray());
        }

        /// <summary>
        /// Asks per type through GetConfigInfo; a type the server cannot supply gets an empty array
        /// of its cache type, so one failure does not stop the remaining types.
        /// </summary>
        private List<Tuple<Guid, ISettingsInfo[]>> _GetConfigInfoOldStyle(Guid[] infoTypes) {
            var returnValue = new List<Tuple<Guid, ISettingsInfo[]>>();
            _logger.Warn("Using old style GetConfigInfo");
            foreach (var infoType in infoTypes) {
                ISettingsInfo[] settings;
                try {
                    settings = GetConfigInfo(infoType);
                }
                catch (Exception ex) {
                    _logger.Error("Info not supported on server: " + ex);
                    settings = Array.CreateInstance(InfoTypes.GetCacheTypeFromInfoType(infoType), 0) as ISettingsInfo[];
                }
                returnValue.Add(new Tuple<Guid, ISettingsInfo[]>(infoType, settings));
            }
            return returnValue;
        }

        public void SetExclusiveExamLabels(LabelCollection exclusiveExamLabels) {
            // Always throws NotSupportedException.
            throw new NotSupportedException();
        }

        public void RefreshAll() {
            _logger.Info("Readservice refresh all");
            // Forwarded without mapping communication errors.
            _reader.RefreshAll();
        }

        #endregion
    }
}
