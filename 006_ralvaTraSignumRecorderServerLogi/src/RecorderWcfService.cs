/*
 * Serves one client session of the recorder over WCF and connects it to the shared RecorderBuilder
 * singleton. Each instance builds its own ServerDataReceiver and registers it with the builder, so
 * packets meant for this session can be pulled later through GetData. Clients push serialized
 * packet batches through SetPacket, which sends info packets, resync notices and other packets
 * down different paths, and start an exam through StartNewExam. A static lock guards registration
 * and removal of receivers for all sessions. Failures are logged and rethrown as FaultException
 * carrying the full exception text.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using log4net;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    /// <summary>
    /// Multiple concurrency lets calls within one session run in parallel, so only the code inside
    /// the static lock is serialized.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RecorderWcfService : IRecorderServer, IDisposable
    {
        private static ILog _logger = LogManager.GetLogger(typeof(RecorderWcfService));

        /// <summary>
        /// Static, so one lock is shared by every session of this class and its subclasses.
        /// </summary>
        protected static object _lock = new object();
        protected RecorderBuilder _recorderBuilder;
        protected ServerDataReceiver _myReceiver;
        /// <summary>
        /// A fresh GUID for each session, given to the receiver so the builder can tell this
        /// session's receiver apart.
        /// </summary>
        private Guid _recorderServerID;

        /// <summary>
        /// Gets the singleton, builds the receiver and registers it inside the lock, so no other
        /// session can add or remove a receiver halfway through.
        /// </summary>
        public RecorderWcfService()
        {
            lock (_lock)
            {
                _recorderBuilder = RecorderBuilder.GetInstance();
                _recorderServerID = Guid.NewGuid();
                _myReceiver = new ServerDataReceiver(_recorderServerID);
                _recorderBuilder.AddReceiver(_MyReceiver);
            }
        }

        /// <summary>
        /// Virtual, so a derived class can supply a different receiver; GetData and Dispose read it
        /// through this property.
        /// </summary>
        protected virtual ServerDataReceiver _MyReceiver
        {
            get { return _myReceiver; }
        }

        /// <summary>
        /// Leaves the builder and receiver null and registers nothing, so a derived class that uses
        /// this constructor must set both itself.
        /// </summary>
        internal RecorderWcfService(bool i)
        {
        }

        /// <summary>
        /// Refuses while an exam is running; that FaultException is caught below and rethrown as a
        /// new FaultException with the full exception text.
        /// </summary>
        public void StartNewExam(PatientInfo patient, VisitInfo visit, ExamInfo exam)
        {
            try
            {
                if (IsExam())
                {
                    throw new FaultException("A new exam file can not be started when amplifier is running: AmplifierStatus.FENVEZAData, AmplifierStatus.Impedance");
                }

                // Exam, visit and patient are set first, then the stored license, label,
                // event-type, notch-frequency and montage infos current at this moment.
                _recorderBuilder.SetInfo(exam);
                _recorderBuilder.SetInfo(visit);
                _recorderBuilder.SetInfo(patient);

                // Only the license is skipped when absent; the other stored infos are passed to
                // SetInfo even when null.
                IInfoBase license = _recorderBuilder.InfoManager.GetInfo(InfoTypes.LicenseInfo, DateTime.Now);
                if (license != null)
                {
                    _recorderBuilder.SetInfo(license);
                }

                _recorderBuilder.SetInfo(_recorderBuilder.InfoManager.GetInfo(InfoTypes.LabelInfo, DateTime.Now));
                _recorderBuilder.SetInfo(_recorderBuilder.InfoManager.GetInfo(InfoTypes.EventTypeCollectionInfo, DateTime.Now));
                _recorderBuilder.SetInfo(_recorderBuilder.InfoManager.GetInfo(ExtensionInfoTypes.NotchFrequencyInfo, DateTime.Now));


                // The all-channel control is attached to the montage before the montage is handed
                // to the builder.
                Montage montage = _recorderBuilder.InfoManager.GetInfo(InfoTypes.MontageInfo, DateTime.Now) as Montage;
                montage.AllChannelControl = _recorderBuilder.InfoManager.GetInfo(InfoTypes.AllChannelInfo, DateTime.Now) as AllChannelControl;
                _recorderBuilder.SetInfo(montage);

                // Blocks until the builder reports its file writer ready, so the call returns only
                // after the new exam file can be written.
                _recorderBuilder.WaitForFileWriteToBeReady();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw new FaultException(ex.ToString());
            }
        }

        /// <summary>
        /// Repeats StartNewExam and then, once the file writer is ready, starts the split-exam
        /// timer with a zero TimeSpan and the caller's access string.
        /// </summary>
        public void StartNewExamWithAccess(PatientInfo patient, VisitInfo visit, ExamInfo exam, string access)
        {
            try
            {
                if (IsExam())
                {
                    throw new FaultException("A new exam file can not be started when amplifier is running: AmplifierStatus.FENVEZAData, AmplifierStatus.Impedance");
                }

                _recorderBuilder.SetInfo(exam);
                _recorderBuilder.SetInfo(visit);
                _recorderBuilder.SetInfo(patient);

                IInfoBase license = _recorderBuilder.InfoManager.GetInfo(InfoTypes.LicenseInfo, DateTime.Now);
                if (license != null)
                {
                    _recorderBuilder.SetInfo(license);
                }

                _recorderBuilder.SetInfo(_recorderBuilder.InfoManager.GetInfo(InfoTypes.LabelInfo, DateTime.Now));
                _recorderBuilder.SetInfo(_recorderBuilder.InfoManager.GetInfo(InfoTypes.EventTypeCollectionInfo, DateTime.Now));
                _recorderBuilder.SetInfo(_recorderBuilder.InfoManager.GetInfo(ExtensionInfoTypes.NotchFrequencyInfo, DateTime.Now));


                Montage montage = _recorderBuilder.InfoManager.GetInfo(InfoTypes.MontageInfo, DateTime.Now) as Montage;
                montage.AllChannelControl = _recorderBuilder.InfoManager.GetInfo(InfoTypes.AllChannelInfo, DateTime.Now) as AllChannelControl;
                _recorderBuilder.SetInfo(montage);

                _recorderBuilder.WaitForFileWriteToBeReady();
                _recorderBuilder.StartSplitExamTimer(exam, new TimeSpan(), access);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw new FaultException(ex.ToString());
            }
        }

        /// <summary>
        /// Returns null when the builder has no info of that type; otherwise serializes with the
        /// runtime type, so a derived info class keeps its own members.
        /// </summary>
        public byte[] GetInfo(Guid infoType)
        {
            try
            {
                var info = _recorderBuilder.GetInfo(infoType);
                if (info == null)
                    return null;
                return info.DataContractSerialize(info.GetType());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw new FaultException(ex.ToString());
            }
        }

        /// <summary>
        /// A recording command asking to record to file is refused unless an exam is running, while
        /// other recording commands still reach SetInfo. Event infos go through SetPacket as whole
        /// packets and skip SetInfo.
        /// </summary>
        private void _SetInfo(InfoPacket packet)
        {
            if (packet.Info.InfoType == InfoTypes.RecorderCommandInfo)
            {
                if ((packet.Info as RecordingCommandInfo).RecordToFile)
                {
                    if (_recorderBuilder.IsExam == false)
                    {
                        const string notStartedMessage = "Can not start recording because no Exam has been started with StartNew(...)";
                        throw new FaultException(notStartedMessage);
                    }
                }
            }
            else if (packet.Info.InfoType == InfoTypes.EventInfo)
            {
                _recorderBuilder.SetPacket(packet);
                return;
            }
            _recorderBuilder.SetInfo(packet.Info);
        }

        /// <summary>
        /// Run inside the shared lock so the check does not interleave with another session's
        /// receiver registration.
        /// </summary>
        private void _CheckInitialized()
        {
            lock (_lock)
            {
                if (_recorderBuilder == null || _recorderBuilder.IsInitialized == false)
                {
                    const string msg = "Server not Initialized";
                    _logger.Error(msg);
                    throw new FaultException(msg);
                }
            }
        }

        /// <summary>
        /// Packets are handled in batch order; if one throws, the rest of the batch is dropped
        /// while packets already handled stay applied. A NotifyInfoPacket of any type other than
        /// NotifyRemoteResync is ignored.
        /// </summary>
        public void SetPacket(byte[] info)
        {
            try
            {
                _CheckInitialized();
                IPacket[] packets = PacketSerializer.Deserialize(info);
                for (int i = 0; i < packets.Length; i++)
                {
                    IPacket packet = packets[i];
                    if (packet is InfoPacket)
                    {
                        InfoPacket infoPacket = packet as InfoPacket;
                        _SetInfo(infoPacket);
                    }
                    else if (packet is NotifyInfoPacket)
                    {
                        if ((packet as NotifyInfoPacket).InfoTypeId == InfoTypes.NotifyRemoteResync)
                        {
                            _logger.Info("GOT NotifyRemoteResync packet");
                            // On a resync request the builder sends its current state again.
                            _recorderBuilder.SendCurrentState();
                        }
                    }
                    else
                        _recorderBuilder.SetPacket(packet);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw new FaultException(ex.ToString());
            }
        }

        /// <summary>
        /// Drains this session's queue and returns null rather than an empty array when nothing is
        /// waiting.
        /// </summary>
        public byte[] GetData()
        {
            try
            {
                List<IPacket> packets = _MyReceiver.GetPacketsInQueue();
                if (packets.Count == 0)
                    return null;
                return PacketSerializer.Serialize(packets.ToArray());
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw new FaultException(ex.ToString());
            }
        }

        /// <summary>
        /// Unregisters this session's receiver; errors are only logged, so disposing never throws.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                lock (_lock)
                {
                    if (_recorderBuilder == null)
                        return;
                    _recorderBuilder.RemoveReceiver(_MyReceiver);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Returns quietly when the builder is not initialized; otherwise the flag decides whether
        /// ambulatory recording carries on after the stop.
        /// </summary>
        public void StopAll(bool continueAmbulatoryRecording)
        {
            try
            {
                if (!_recorderBuilder.IsInitialized)
                    return;
                _recorderBuilder.StopAll(continueAmbulatoryRecording);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw new FaultException(ex.ToString());
            }
        }

        public bool IsExam()
        {
            try
            {
                return _recorderBuilder.IsExam;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw new FaultException(ex.ToString());
            }
        }

        public bool IsAmplifier()
        {
            try
            {
                return _recorderBuilder.IsAmplifier;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw new FaultException(ex.ToString());
            }
        }

        /// <summary>
        /// Always returns true, so a reply only shows that the channel and service are reachable.
        /// </summary>
        public bool Ping()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        public byte[] PushAndPull(byte[] packets)
        {
            throw new FaultException("Not Implemented");
        }

        public void SetRemoteClientType(RemoteClientType remoteClientType)
        {
            throw new FaultException("Not Implemented");
        }

        public IEnumerable<Guid> GetRequiredPacketIds()
        {
            throw new FaultException("Not Implemented");
        }

        public RemoteClientType GetRemoteClientTypes()
        {
            throw new FaultException("Not Implemented");
        }
    }
}
