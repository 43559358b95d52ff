/*
 * Reads an exam recording by launching a separate proxy executable and forwarding data-access
 * calls to it over a WCF named-pipe channel. _Open starts the proxy with a fresh pipe GUID,
 * connects to the endpoint built from that GUID, and checks the link with Ping before asking the
 * proxy to open the file. Most reads, such as segments, labels, channel count, file path and
 * packets, are passed straight to the pipe. Settings are serialized locally before sending and
 * deserialized after receiving. Close shuts the remote file, then the channel, then waits for the
 * proxy to exit. Writing, appending, matrix reads and frame buffering throw NotSupportedException.
 */
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Toolbox.Utils;
using System.Diagnostics;
using System.Reflection;
using Binding = System.ServiceModel.Channels.Binding;

namespace ralvaTra.Signum.FileFormats.NicOne32
{
    internal class NicOne32 : ADataAccessBase, IExamInfoProvider
    {
        /// <summary>
        /// Null until _Open connects. Members that call it before a successful open throw
        /// NullReferenceException.
        /// </summary>
        private IDataAccessPipe _pipe = null;
        /// <summary>
        /// The launched proxy, kept so a failed open can kill it and Close can wait for it to exit.
        /// </summary>
        private Process _nicOneProxyProcess = null;
        public NicOne32()
        {

        }

        public override int ChannelCount => _pipe.GetChannelCount();

        protected override Segments _ReadSegments()
        {
            return _pipe.ReadSegments();
        }

        protected override LabelCollection _ReadLabels()
        {
            return _pipe.ReadLabels();
        }

        public override string FilePath => _pipe.GetFilePath();
        protected override string _GetVideoSubfolderName(string fenvezaFilePath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns true only when the proxy started, a channel answered Ping, and the remote Open
        /// succeeded. On any other outcome it aborts the channel, kills the proxy and returns
        /// false.
        /// </summary>
        protected override bool _Open(Guid examId, string path, bool readOnly, FileOptions? fileOptions = null)
        {
            // The GUID becomes both the proxy's command-line argument and the last segment of the
            // pipe address, so the two processes meet on a unique endpoint.
            var pipeGuid = Guid.NewGuid();
            var entryAssembly = Assembly.GetEntryAssembly();
            string location = null;
            if (entryAssembly != null)
            {
                // The proxy executable is expected to sit next to the entry assembly.
                location = Path.Combine(Path.GetDirectoryName(entryAssembly.Location), "Signum.NicOneProxy.exe");
            }
            else
            {
                // With no entry assembly, try a fixed install folder under Program Files first,
                // then fall back to this AppDomain's base directory.
                var pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                location = Path.Combine(pf, @"Fenmerio ehf\Stratus FENVEZA Server - 2.x", "Signum.NicOneProxy.exe");

                //check if it is installed as separate client
                if (!File.Exists(location))
                {
                    var myFolder = AppDomain.CurrentDomain.BaseDirectory;
                    location = Path.Combine(myFolder, "Signum.NicOneProxy.exe");
                }
            }

            // The pipe GUID is the only argument passed to the proxy.
            var startInfo = new ProcessStartInfo(location, pipeGuid.ToString())
            {
                UseShellExecute = true,
                CreateNoWindow = true,
            };

            _nicOneProxyProcess = new Process
            {
                StartInfo = startInfo
            };

            try
            {
                _logger.Info("Starting Signum.NicOneProxy.exe (for examId: " + examId.ToString() + ") - pipe guid: " + pipeGuid.ToString());
                _nicOneProxyProcess.Start();

                int tryCount = 0;
                _pipe = null;
                // Up to 10 connection attempts, with a 1-second sleep after each failure. That
                // gives the proxy roughly 10 seconds to open its endpoint.
                while (tryCount++ < 10)
                {
                    try
                    {
                        // The client binding sets a 15-second send timeout, so a Ping to a proxy
                        // that is not listening yet fails instead of hanging.
                        _pipe = ChannelFactory<IDataAccessPipe>.CreateChannel(NicOnePipeHelper.CreateNicOneBinding(true), NicOnePipeHelper.GetEndpoint(pipeGuid));
                        if (_pipe != null)
                        {
                            // Creating a channel does not contact the server. Ping is the first
                            // real call, and a throw here lands in the catch, which aborts this
                            // attempt's channel.
                            _pipe.Ping();
                            break;
                        }
                    }
                    catch
                    {
                        (_pipe as ICommunicationObject)?.Abort();
                    }
                    System.Threading.Thread.Sleep(1000);
                }
                // Reached only after the loop, so the remote Open runs on the channel from the
                // last attempt.
                if (_pipe != null && _pipe.Open(examId, path, readOnly)) return true;
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
            }
            (_pipe as ICommunicationObject)?.Abort();
            // Runs on every failed open, so a failure never leaves a proxy process behind.
            _KillProxyProcess();
            return false;
        }

        /// <summary>
        /// Kills the proxy only if it is still running, logs any failure to kill, then disposes the
        /// handle and clears the field. Calling it again is harmless.
        /// </summary>
        private void _KillProxyProcess()
        {
            if (_nicOneProxyProcess == null) return;
            try
            {
                if (!_nicOneProxyProcess.HasExited) _nicOneProxyProcess.Kill();
            }
            catch (Exception ex)
            {
                _logger.Info("Kill of Signum.NicOneProxy.exe failed", ex);
            }
            _nicOneProxyProcess.Dispose();
            _nicOneProxyProcess = null;
        }
        /// <summary>
        /// Any pipe failure is logged as fatal, and the file is then reported as read-only.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                try
                {
                    return _pipe.GetIsReadOnly();
                }
                catch (Exception ex)
                {
                    _logger.Fatal("IsReadOnly", ex);
                }

                return true;
            }
        }
        /// <summary>
        /// Order matters: the remote Close lets the proxy release the file and exit, then the
        /// channel is closed, then the method waits for the process. Nothing happens if no channel
        /// was ever created.
        /// </summary>
        public override void Close()
        {
            if (_pipe != null)
            {
                try
                {
                    _pipe.Close();

                    var comm = _pipe as ICommunicationObject;
                    comm.Close();

                    if (_nicOneProxyProcess != null)
                    {
                        // Waits at most 10 seconds for the proxy to exit.
                        if (_nicOneProxyProcess.WaitForExit(10000))
                        {
                            while (!_nicOneProxyProcess.HasExited)
                            {
                                System.Threading.Thread.Sleep(500);
                            }
                        }
                        else
                        {
                            // This throw is caught below and only logged. The process is not
                            // killed, and the field keeps its reference.
                            throw new Exception("nicone proxy did not exit gracefullly");
                        }

                        _nicOneProxyProcess = null;
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    // A channel that was already disposed is logged at Info level only. All other
                    // errors are logged as errors and also swallowed.
                    _logger.Info("Close failed (but we are ignoring this error).", ex);
                }
                catch (Exception ex)
                {
                    _logger.Error("Close", ex);
                }
            }
        }

        protected override string _GetFileExtension()
        {
            return NicOne32DataAccess.NicOneFileExtension;
        }

        protected override void _OnWrite(IPacket packet)
        {
            throw new NotSupportedException();
        }

        public override void Append(IPacket packet)
        {
            throw new NotSupportedException();
        }

        protected override void _Read(DateTime dateTime, double duration, Label[] labels, out IPacket packet)
        {
            // The proxy returns only the serialized bytes; they are wrapped in a StoragePacket for
            // the caller.
            _pipe.Read(dateTime, duration, labels, out byte[] sp);
            packet = new StoragePacket { SerializedData = sp };
        }

        public override IPacket ReadMatrix(DateTime timestamp, Guid seriesDescriptionId)
        {
            throw new NotSupportedException();
        }

        public override void WriteInfo(DateTime createDateTime, IInfoBase settings)
        {
            // The info type picks the concrete type used for data-contract serialization, and the
            // same mapping is used to deserialize in ReadInfo.
            var cacheType = InfoTypes.GetCacheTypeFromInfoType(settings.InfoType);
            var prefs = Tools.DataContractSerialize(settings, cacheType);
            _pipe.WriteInfo(createDateTime, settings.InfoType, prefs);
        }

        public override void DeleteInfo(IInfoBase settings)
        {
            var cacheType = InfoTypes.GetCacheTypeFromInfoType(settings.InfoType);
            var prefs = Tools.DataContractSerialize(settings, cacheType);
            _pipe.DeleteInfo(settings.InfoType, prefs);
        }

        public override IInfoBase ReadInfo(Guid infoType, Guid uniqueId)
        {
            var data = _pipe.ReadInfo(infoType, uniqueId);
            // The proxy signals "no such info" with an empty array, which maps to null here.
            if (data.Length == 0) return null;
            var cacheType = InfoTypes.GetCacheTypeFromInfoType(infoType);
            return Tools.DataContractDeserialize(data, cacheType) as IInfoBase;
        }

        public override AsRecordedMontageCollection GetAsRecordedMontageCollection(Guid displayId)
        {
            return _pipe.GetAsRecordedMontageCollection(displayId);
        }

        /// <summary>
        /// No packet type is reported as writable or appendable, consistent with the write methods
        /// throwing.
        /// </summary>
        public override bool SupportsPacket(Guid packetTypeId, out bool canAppend)
        {
            canAppend = false;
            return false;
        }

        protected override TimeSpan _GetDataFrameDuration()
        {
            throw new NotSupportedException();
        }

        protected override void _OnDequeueBuffer()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Opens read-only with a newly generated exam id, then caches the patient, visit and exam
        /// infos, each read with an empty unique id. Returns false without caching anything if the
        /// open fails.
        /// </summary>
        public bool Open(string path)
        {
            if (!_Open(Guid.NewGuid(), path, true)) return false;

            Patient = ReadInfo(ExtensionInfoTypes.PatientInfo, Guid.Empty) as PatientInfo;
            Visit = ReadInfo(ExtensionInfoTypes.VisitInfo, Guid.Empty) as VisitInfo;
            Exam = ReadInfo(ExtensionInfoTypes.ExamInfo, Guid.Empty) as ExamInfo;
            // Duration is taken once from the segments at open time and is not refreshed
            // afterwards.
            Duration = Segments.ExamDuration;

            return true;
        }

        public PatientInfo Patient { get; private set; } = null;
        public VisitInfo Visit { get; private set; } = null;
        public ExamInfo Exam { get; private set; } = null;
        /// <summary>
        /// FileList, FileName and HasVideo query the proxy on every access, so they need an open
        /// channel.
        /// </summary>
        public string[] FileList => _pipe.GetFileList();
        public string FileName => Path.GetFileName(FilePath);
        public TimeSpan Duration { get; private set; }
        public bool HasVideo => _pipe.GetHasVideo();

        protected override Segments _GetSegments()
        {
            return _pipe.ReadSegments();
        }

        protected override void _OnWriteSynchronusly(IPacket packet)
        {
            throw new NotSupportedException();
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(NicOne32));

    }
}
