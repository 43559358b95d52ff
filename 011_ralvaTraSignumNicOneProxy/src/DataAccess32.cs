/*
 * Exposes a NicOneDataAccess as the WCF service behind IDataAccessPipe, so a client in another
 * process can open an exam and read signal packets, patient, exam and visit data, labels, segments
 * and info records, and write or delete info records. The constructor creates the NicOneDataAccess
 * and Close disposes it; nothing in this class creates a new one afterwards. Every member except
 * Ping forwards one call, logs the result at debug level, and on any exception logs it and
 * rethrows it as a FaultException carrying the exception's full ToString text. Info records cross
 * the pipe as byte arrays written by the data contract serializer, using the type InfoTypes maps
 * from the info type Guid.
 */
using System;
using log4net;
using ralvaTra.Signum.Data;
using System.ServiceModel;
using ralvaTra.Signum.FileFormats.NicOne;
using ralvaTra.Signum.FileFormats.NicOne32;

using ralvaTra.Patient.Extensions;


namespace ralvaTra.Signum.NicOneProxy
{
    public class DataAccess32 : IDataAccessPipe
    {
        /// <summary>
        /// Created once per DataAccess32 instance in the constructor; it is public, so code outside
        /// this class can reach the same object.
        /// </summary>
        public NicOneDataAccess _dataAccess;

        public DataAccess32()
        {
            _logger.Info("Creating NicOneDataAccess");
            _CreateDataAccess();
        }
        void _CreateDataAccess()
        {
            _dataAccess = new NicOneDataAccess();
        }
        public bool Open(Guid examId, string path, bool readOnly)
        {
            try
            {
                _logger.Info("Opening NicOneDataAccess - for ExamId: " + examId);

                // The wrapped result is returned unchanged; false reaches the client as an
                // ordinary return value, and only exceptions become faults.
                bool ok = _dataAccess.Open(examId, path, readOnly);

                _logger.Debug("Open - returned: " + ok);

                return ok;
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                // Wrapping in FaultException sends the whole exception text, including type and
                // stack trace, to the client as the fault reason.
                throw new FaultException(ex.ToString());
            }
        }
        public bool GetIsReadOnly()
        {
            try
            {
                bool isReadOnly = _dataAccess.IsReadOnly;
                _logger.Debug("GetIsReadOnly - returned: " + isReadOnly);
                return isReadOnly;
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }

        /// <summary>
        /// Disposes the wrapped access object; since it is never recreated, calls after Close go to
        /// the disposed object.
        /// </summary>
        public void Close()
        {
            try
            {
                _dataAccess.Dispose();
                _logger.Debug("Close - DataAccess32 Disposed");
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }

        public void Read(DateTime dateTime,
                         double duration,
                         Label[] labels,
                         out byte[] storagePacket)
        {
            try
            {
                _logger.Debug($"Read - DateTime: {dateTime} - Duration: {duration}");
                // The out parameter is set to an empty array first, so the caller gets zero bytes
                // rather than null when no packet is produced.
                storagePacket = new byte[0];

                ralvaTra.Signum.Data.Packets.IPacket packet = null;
                _dataAccess.Read(dateTime, duration, labels, out packet);
                if (packet != null)
                {
                    _logger.Debug("Read - returned packet of length: " + packet.SerializedData?.Length);
                    // A packet whose SerializedData is null is also returned as an empty array.
                    storagePacket = packet.SerializedData ?? new byte[0];
                }
                else
                {
                    _logger.Debug("Read - returned null packet");
                }
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }

        public PatientInfo GetPatient()
        {
            try
            {
                PatientInfo patientInfo = _dataAccess.Patient;
                _logger.Debug("GetPatient - PatientId: " + patientInfo?.PatientId);
                return patientInfo;
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }

        public void WriteInfo(DateTime createDateTime, Guid infoType, byte[] info)
        {
            try
            {
                _logger.Debug($"WriteInfo - createDateTime: {createDateTime} - InfoType: {infoType} - datalen: {info?.Length}");

                // The Guid selects the concrete contract type through InfoTypes; if the
                // deserialized object is not an IInfoBase, the as-cast yields null and null is
                // passed on to WriteInfo.
                IInfoBase infoBase = Toolbox.Utils.Tools.DataContractDeserialize(
                                                                                info,
                                                                                InfoTypes.GetCacheTypeFromInfoType(infoType),
                                                                                false) as IInfoBase;
                _dataAccess.WriteInfo(createDateTime, infoBase);
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }

        public byte[] ReadInfo(Guid infoType,
                               Guid uniqueId)
        {
            try
            {
                _logger.Debug("ReadInfo - InfoType: " + infoType + " - UniqueId: " + uniqueId);
                IInfoBase info = _dataAccess.ReadInfo(infoType, uniqueId);
                // A missing record reaches the client as a zero-length array rather than null.
                if (info == null)
                    return new byte[0];

                // Serialized with the same type lookup that WriteInfo and DeleteInfo use to
                // deserialize, so bytes returned here can be sent back to them for the same info
                // type.
                byte[] packet = Toolbox.Utils.Tools.DataContractSerialize(info,
                                        InfoTypes.GetCacheTypeFromInfoType(infoType),
                                        false);

                _logger.Debug("ReadInfo - returned packet of length: " + packet?.Length);

                return packet;
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }

        public AsRecordedMontageCollection GetAsRecordedMontageCollection(Guid displayId)
        {
            try
            {
                AsRecordedMontageCollection montages = _dataAccess.GetAsRecordedMontageCollection(displayId);
                _logger.Debug("GetAsRecordedMontageCollection - returned: " + montages?.Count + " montages.");
                return montages;
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }

        public ExamInfo GetExam()
        {
            try
            {
                ExamInfo examInfo = _dataAccess.Exam;
                _logger.Debug("GetExam - returned ExamId: " + examInfo?.ExamId);
                return examInfo;
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }
        public VisitInfo GetVisit()
        {
            try
            {
                VisitInfo visitInfo = _dataAccess.Visit;
                _logger.Debug("GetVisit - VisitId: " + visitInfo?.VisitId);
                return visitInfo;
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }

        public int GetChannelCount()
        {
            try
            {
                int channelCount = _dataAccess.ChannelCount;
                _logger.Debug("GetChannelCount - returned: " + channelCount);
                return channelCount;
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }
        public void DeleteInfo(Guid infoType, byte[] info)
        {
            try
            {
                _logger.Debug("DeleteInfo - InfoType: " + infoType + " - datalen: " + info?.Length);

                // Decoded exactly as in WriteInfo: the whole record is sent and rebuilt here
                // before it is handed over for deletion.
                IInfoBase infoBase = Toolbox.Utils.Tools.DataContractDeserialize(
                                                                                info,
                                                                                InfoTypes.GetCacheTypeFromInfoType(
                                                                                                                  infoType),
                                                                                false) as IInfoBase;
                _dataAccess.DeleteInfo(infoBase);
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }

        public Segments ReadSegments()
        {
            try
            {
                Segments segments = _dataAccess.ReadSegments();
                _logger.Debug("ReadSegments - returned: " + segments?.Count + " segments.");
                return segments;
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }

        public LabelCollection ReadLabels()
        {
            try
            {
                LabelCollection labels = _dataAccess.ReadLabels();
                _logger.Debug("ReadLabels - returned: " + labels?.Count + " labels.");
                return labels;
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }

        /// <summary>
        /// Does no data access and has no try block, so it only shows that a call reaches the
        /// service.
        /// </summary>
        public void Ping()
        {
            _logger.Debug("Client connecting and pinging");
        }
        public string GetFilePath()
        {
            try
            {
                string filePath = _dataAccess.FilePath;
                _logger.Debug("GetFilePath - returned: " + filePath);
                return filePath;
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }

        public bool GetHasVideo()
        {
            try
            {
                bool hasVideo = _dataAccess.HasVideo;
                _logger.Debug("GetHasVideo - returned: " + hasVideo);
                return hasVideo;
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }

        public string[] GetFileList()
        {
            try
            {
                // The list may be null; the log line copes with that through the null-conditional
                // Length.
                var fileList = _dataAccess.FileList;
                _logger.Debug("GetFileList - returned: " + fileList?.Length + " strings.");
                return fileList;
            }
            catch (Exception ex)
            {
                _logger.Info(ex);
                throw new FaultException(ex.ToString());
            }
        }

        private static ILog _logger = LogManager.GetLogger(typeof(DataAccess32));
    }
}
