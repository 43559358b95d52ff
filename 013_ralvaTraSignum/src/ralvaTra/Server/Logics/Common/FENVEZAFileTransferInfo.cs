/*
 * Collects per-packet hashes and sizes for one exam transfer while debug logging is on, and writes
 * them as XML to a temp folder when it is disposed. Callers create one instance per exam, call
 * AddPacketDetailInfo for each compressed packet, and then dispose it. Every method catches and
 * logs its own exceptions, so a failure here never reaches the transfer itself.
 */
using ralvaTra.Signum.Data.Packets;
using System.Xml.Serialization;
using log4net;
using System.IO;
using System.Security.Cryptography;
using System;

namespace ralvaTra.Server.Logics.Common
{
    public class FENVEZAFileTransferInfo : IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(FENVEZAFileTransferInfo));
        private readonly SHA256Managed _hashProvider2;
        private readonly FENVEZAFileTransferDetailInfo _detailInfo;

        /// <summary>
        /// If construction fails, the error is only logged and the fields stay null; later calls
        /// then throw inside their own try blocks, and those exceptions are logged too.
        /// </summary>
        public FENVEZAFileTransferInfo(System.Guid examId, string examPath)
        {
            try
            {
                _hashProvider2 = new SHA256Managed();
                _detailInfo = new FENVEZAFileTransferDetailInfo { ExamGuid = examId, ExamPath = examPath };
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public void AddPacketDetailInfo(StoragePacket storagepacket, byte[] compressedPacket)
        {
            try
            {
                // Hashing and recording happen only while debug logging is enabled; otherwise
                // nothing is collected, so TotalBytes stays 0 and the saved list is empty.
                if (_logger.IsDebugEnabled)
                {
                    var packetHash = _hashProvider2.ComputeHash(compressedPacket);
                    // A packet that is not of this time-series type throws InvalidCastException
                    // here, so that packet is logged and skipped.
                    var timeSeriesPacket = (ATimeSeriesPacket<AStorageSerie, TimeSeriesPacketHeader>)storagepacket;

                    var ftpi = new FENVEZAFileTransferPacketInfo
                        {
                            Timestamp = timeSeriesPacket.Timestamp,
                            DurationTicks = timeSeriesPacket.Duration.Ticks,
                            PacketLengthBytes = compressedPacket.Length,
                            PacketHash = Convert.ToBase64String(packetHash)
                        };
                    _detailInfo.HashedPackets.Add(ftpi);
                    // The total counts compressed bytes; for example, packets of 1000 and 500
                    // bytes give 1500.
                    _detailInfo.TotalBytes += compressedPacket.Length;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public void Dispose()
        {
            try
            {
                _hashProvider2?.Dispose();

                // An empty exam GUID skips the log line and the file, so nothing is written for an
                // unidentified exam.
                if (_detailInfo.ExamGuid != System.Guid.Empty)
                {
                    _logger.Info("ExamGuid: " + _detailInfo.ExamGuid + " - Total bytes: " + _detailInfo.TotalBytes);

                    string tempDetailPath = Path.Combine(Path.GetTempPath(), "ralvaTra", "FENVEZAFileTransferInfos");

                    if (!Directory.Exists(tempDetailPath))
                        Directory.CreateDirectory(tempDetailPath);

                    // The name joins the exam GUID and the current UTC time down to the minute, so
                    // two disposals of the same exam within one minute target the same file and
                    // the later one overwrites it.
                    string filename = _detailInfo.ExamGuid + "_" + System.DateTime.UtcNow.ToString("yyyy_MM_dd_hh_mm") + ".xml";
                    string savePath = Path.Combine(tempDetailPath, filename);

                    XmlSerializer serializer = new XmlSerializer(typeof(FENVEZAFileTransferDetailInfo));
                    TextWriter writer = new StreamWriter(savePath);
                    serializer.Serialize(writer, _detailInfo);
                    writer.Close();
                }
            }
            catch (Exception ex)
            { 
                _logger.Error(ex);
            }
        }
    }
}
