/*
 * Produces two Base64 fingerprints of the exam in Source: a SHA-256 over its raw data packets and
 * an encoding of its video file count. The FENVEZA hash opens a raw-data supplier on Source and
 * reads it continuously in chunks of _fenvezaChunkLengthSec. Packets stamped before the exam start
 * are skipped. Each remaining packet's serialized bytes go into one incremental hash until the end
 * time or full progress is reached. Both properties recompute on every read and throw when Source
 * has not been set.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;

namespace ralvaTra.Signum.Server
{
    /// <summary>
    /// Computes checksums of an exam's raw FENVEZA data and of its video file count.
    /// </summary>
    public class ExamDataHashProvider : IExamDataHashProvider
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExamDataHashProvider));

        public IDataAccess2 Source { get; set; }

        public string FENVEZAHash
        {
            get
            {
                if (Source == null)
                {
                    throw new InvalidOperationException("Source cannot be null");
                }

                return  _ComputeFENVEZAHash();
            }
        }

        /// <summary>
        /// Read by _ComputeFENVEZAHash on each computation, so a change takes effect on the next
        /// FENVEZAHash read; the value is passed to TimeSpan.FromSeconds without any check.
        /// </summary>
        private double _fenvezaChunkLengthSec = 600d;
        /// <summary>
        /// Changes the read length of each chunk used for the FENVEZA hash; the default is 600 seconds.
        /// </summary>
        public void SetDifferentChunkSizeSec(double chunkSize)
        {
            _fenvezaChunkLengthSec = chunkSize;
        }

        public string VideoHash
        {
            get
            {
                if (Source == null)
                {
                    throw new InvalidOperationException("Source cannot be null");
                }

                return _ComputeVideoHash();
            }
        }

        private string _ComputeFENVEZAHash()
        {
            var startTime = Source.Segments.ExamStartTime;
            var endTime = Source.Segments.ExamEndTime;

            var timeSpan = TimeSpan.FromSeconds(_fenvezaChunkLengthSec);

            _logger.DebugFormat("Starting computing FENVEZA hash");

            // A single SHA-256 instance accumulates every block, so packet order and the choice of
            // final packet both change the result.
            using (var sha256 = new SHA256Managed())
            {
                var supp = new DataSupplier(DataSupplierTypes.RealRawDataSupplier,
                    ContextTypes.MontageTypeId.RawDataMontage);
                _logger.Debug("Created data supplier");

                try
                {
                    supp.Open(Source);
                    supp.SetInfo(Source.Segments);
                    _logger.Debug("Opened data supplier");

                    supp.StartContinuousRead(timeSpan, TimeSpan.Zero);

                    IPacket[] packets;
                    var finalized = false;

                    var sw = Stopwatch.StartNew();

                    // The finalized flag ends the outer loop once a final block has been hashed,
                    // because the algorithm accepts no further input after TransformFinalBlock.
                    while (!finalized && supp.GetNext(out packets))
                    {
                        var dataPackets = packets.OfType<DataPacket>();
                        foreach (var dataPacket in dataPackets)
                        {
                            // Packets stamped before the exam start are logged and left out of the
                            // hash entirely.
                            if (dataPacket.Timestamp < startTime)
                            {
                                _logger.DebugFormat("Haven't received the specified timestamp yet. Current = {0:o}\tDesired = {1:o}",  (dataPacket as ITimestamp)?.Timestamp, startTime);
                                continue;
                            }

                            var data = dataPacket.SerializedData;

                            // Reading stops after the final block. If no final block is reached,
                            // an empty final block is applied after the loop.
                            if (supp.Progress < 1 && dataPacket.Timestamp < endTime)
                            {
                                _logger.DebugFormat("Progress = {0:P2}. Transforming block of length {1}.", supp.Progress, data.Length);
                                // The output buffer is the input array itself, so the copy that
                                // TransformBlock makes leaves data unchanged.
                                sha256.TransformBlock(data, 0, data.Length, data, 0);
                            }
                            else
                            {
                                // The packet that first meets full progress or the end time is
                                // still hashed, as the last block; for example, a packet stamped
                                // exactly at endTime is included.
                                _logger.DebugFormat("Progress = {0:P2}. Transforming final block of length {1}.", supp.Progress, data.Length);
                                sha256.TransformFinalBlock(data, 0, data.Length);
                                finalized = true;
                                break;
                            }
                        }
                    }

                    if (!finalized)
                    {
                        sha256.TransformFinalBlock(new byte[0], 0, 0);
                    }

                    // Hash can only be read after a final transform, and the branch above ensures
                    // one on every path that reaches this line.
                    var hashString = Convert.ToBase64String(sha256.Hash);
                    _logger.DebugFormat("Finished computing FENVEZA hash ({0}). Elapsed time: {1:g}", hashString, sw.Elapsed);
                    sw.Stop();
                    return hashString;
                }
                finally
                {
                    // Closes the supplier even when reading or hashing throws; the hash object is
                    // disposed afterwards by the using block.
                    supp.Close();
                }
            }
        }

        private string _ComputeVideoHash()
        {
            // Without video sync info the count falls back to 0, so the hash is then the encoding
            // of zero.
            var syncInfo = Source.ReadInfo(InfoTypes.VideoSyncInfo, Guid.Empty) as VideoSyncInfo;
            if (syncInfo != null)
            {
                // Configured before VideoFileCount is read; the video path is the directory that
                // holds the exam file.
                syncInfo.OnlyReady = true;
                syncInfo.VideoPath = System.IO.Path.GetDirectoryName(Source.FilePath);
            }

            // BitConverter yields the count's bytes in the machine's byte order, and those bytes
            // are Base64-encoded; any two exams with the same count get the same hash.
            return Convert.ToBase64String(BitConverter.GetBytes(syncInfo?.VideoFileCount ?? 0));
        }
    }
}
