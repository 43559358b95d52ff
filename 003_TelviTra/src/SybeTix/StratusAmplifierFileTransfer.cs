/*
 * Transfers files to and from an amplifier over a caller-owned StratusConnection, and lists the
 * files of a given type. DownloadFile sends a transfer request and then drains the connection. It
 * appends each FileTransferData chunk to a local file until a last-packet status, a Nack,
 * cancellation or a silence timeout. UploadFile sends a request and waits for an Ack. It then
 * sends the file in chunk-size pieces, each awaiting its own Ack, with the MD5 of the whole file
 * attached to the last piece. BytesTransferred counts bytes for the current call, and Cancel sets
 * an event that both transfers poll between steps.
 */
using log4net;
using SelraLor;
using SelraLor.Packets;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

namespace SybeTix
{
    public class StratusAmplifierFileTransfer : IDisposable
    {
        /// <summary>
        /// BytesTransferred is reset to zero at the start of each transfer. It counts bytes written
        /// locally on download and bytes acknowledged on upload.
        /// </summary>
        public UInt32 BytesTransferred { get; set; }
        public ManualResetEvent _cancelEvent = new ManualResetEvent(false);
        protected static ILog _logger = LogManager.GetLogger(typeof(StratusAmplifierFileTransfer));

        public void Cancel() { this._cancelEvent.Set(); }
        public bool IsCancelled() { return this._cancelEvent.WaitOne(0); }

        /// <summary>
        /// On success the result is NONE and downloadedFile holds the full local path. Cancellation
        /// is reported as METADATA_TIMEOUT, the same code as a silence timeout.
        /// </summary>
        public NackStatus DownloadFile(StratusConnection connection, FileTransferRequest ftr, string dest_folder, out string downloadedFile)
        {
            this.BytesTransferred = 0;
            _logger.Info("DownloadFile: " + ftr.ToString());

            downloadedFile = null;
            NackStatus rc = NackStatus.NONE;

            StratusPacket packet = new StratusPacket();
            packet.SetPayload(ftr);

            // With a zero timeout the reply is not awaited here; the Ack, data or Nack are picked
            // up by Flush in the loop below.
            connection.SendPacket(packet, 0);           // throw-away packet
            Thread.Sleep(50);                           // give time for ftr packet to be processed


            string file_pathname = Path.Combine(dest_folder, ftr.GetFileName());
            BinaryWriter writer = null;

            // t_start is reset on each received packet, so the timeout below counts from the last
            // packet, not from the request.
            DateTime t_start = DateTime.Now;

            bool done = false;
            while ((done == false) && (rc == NackStatus.NONE))
            {
                if (this._cancelEvent.WaitOne(0))
                {
                    rc = NackStatus.METADATA_TIMEOUT;
                    break;
                }

                var packets = connection.Flush();
                foreach (IStratusPacket packetBase in packets)
                {
                    // This break leaves only the packet loop; the check at the top of the outer
                    // loop then sets the cancellation result.
                    if (this._cancelEvent.WaitOne(0))
                        break;

                    t_start = DateTime.Now;

                    // Cast the StratusPacket into the correct type. 
                    switch (packetBase.GetPacketType())
                    {
                        case (ushort)StratusPacketTypes.Nack:  // FTR Error -> Nack was received
                            rc = (NackStatus)((Nack)packetBase.GetPayload()).error_code;
                            done = true;
                            _logger.Error("Download finished with error: " + rc.ToString());
                            break;

                        case (ushort)StratusPacketTypes.FileTransferData:   // file contents was received
                            {
                                FileTransferData data = (FileTransferData)packetBase.GetPayload();

                                // The file is created lazily on the first chunk, so a Nack before
                                // any data leaves no file. FileMode.Create overwrites an existing
                                // file of the same name.
                                if (writer == null)
                                {
                                    writer = new BinaryWriter(new FileStream(file_pathname, FileMode.Create));
                                }
                                writer.Write(data.file_data);
                                this.BytesTransferred += (UInt32)data.file_data.Length;

                                if (data.GetStatus() == FileTransferStatus.LAST_PACKET)
                                {
                                    _logger.Debug("download successful.");
                                    done = true;
                                    downloadedFile = file_pathname;
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }

                // This is checked after every poll. A stretch with no packets lasting at least
                // ftr_rsp_timeout milliseconds ends the transfer.
                TimeSpan elapsed = DateTime.Now - t_start;
                if (elapsed.TotalMilliseconds >= StratusConnection.ftr_rsp_timeout)
                {
                    rc = NackStatus.METADATA_TIMEOUT;
                    _logger.Error("Download finished with timeout (no packets received within time limits)");
                    break; ;
                }
            }   // End-of-transfer

            // The writer is closed first, so the unfinished file is no longer held open when it is
            // deleted below.
            if (writer != null)
            {
                writer.Close();
            }

            if ((rc != NackStatus.NONE) && (File.Exists(file_pathname)))
            {
                _logger.Info("Delete unfinished downloaded file: " + file_pathname);
                File.Delete(file_pathname);
            }

            return rc;
        }



        /// <summary>
        /// Returns NONE when every chunk was acknowledged. Otherwise it returns the Nack code,
        /// INTERNAL for an unexpected reply type, or METADATA_TIMEOUT for cancellation, short
        /// reads, missing Acks and exceptions.
        /// </summary>
        public NackStatus UploadFile(StratusConnection connection, string pathname, FileType fileType)
        {
            _logger.Info(String.Format("UploadFile: {0} {1}", fileType, pathname));
            this.BytesTransferred = 0;

            FileStream fileStream = null;

            try
            {
                FileInfo fileInfo = new FileInfo(pathname);

                byte[] md5_hash;

                using (FileStream fs = fileInfo.OpenRead())
                {
                    // The hash covers the whole file and is read through its own stream. The file
                    // is then reopened, so chunked reading starts at position 0.
                    md5_hash = MD5.Create().ComputeHash(fs);
                }

                fileStream = new FileStream(pathname, FileMode.Open);

                // This random serial, between 1000 and 999999, tags every chunk of this upload.
                UInt32 serial_number = (UInt32)new Random().Next(1000, 1000000);

                FileTransferRequest rq = FileTransferRequest.MakeUploadRq(fileType, Path.GetFileName(pathname), serial_number, (UInt32)fileStream.Length);
                StratusPacket packet = new StratusPacket();
                packet.SetPayload(rq);

                // The request waits up to 2000 ms. Any reply that is neither Ack nor Nack ends the
                // upload with INTERNAL.
                IStratusPacket rsp = connection.SendPacket(packet, 2000);

                // Check if we got an error
                if (rsp.GetPacketType() == (ushort)StratusPacketTypes.Nack)
                {
                    Nack nack = (Nack)rsp.GetPayload();
                    _logger.Error(String.Format("FileTransferRequest failed. Nack {0}", nack));
                    return (NackStatus)nack.error_code;
                }
                else if (rsp.GetPacketType() != (ushort)StratusPacketTypes.Ack)
                {
                    _logger.Error("FileTransferRequest failed. Unknown error.");
                    return NackStatus.INTERNAL;
                }

                bool done = false;
                NackStatus rc = NackStatus.NONE;

                ushort packet_num = 0;
                UInt32 offset = 0;

                while ((done == false) && (rc == NackStatus.NONE))
                {
                    if (this._cancelEvent.WaitOne(0))
                    {
                        _logger.Info("Upload cancelled.");
                        return NackStatus.METADATA_TIMEOUT;
                    }

                    long amountLeft = fileStream.Length - fileStream.Position;
                    // For example, a 2500-byte file with a 1024-byte chunk_size is sent as 1024,
                    // 1024 and 452 bytes; the third is last because it equals what remains.
                    long read_size = amountLeft > rq.chunk_size ? rq.chunk_size : amountLeft;

                    // A zero-length file gives amountLeft 0, so a single empty last packet
                    // carrying the hash is sent.
                    bool is_last_packet = read_size == amountLeft ? true : false;

                    byte[] readBuffer = new byte[read_size];
                    int bytes_read = fileStream.Read(readBuffer, 0, (int)read_size);

                    if (bytes_read != read_size)
                    {
                        _logger.Error("UploadFirmware failed. bytes_read != read_size");
                        return NackStatus.METADATA_TIMEOUT;
                    }

                    FileTransferData ftd = new FileTransferData();

                    ftd.header = new FileTransferDataHeader()
                    {
                        status = (is_last_packet == true ? (byte)FileTransferStatus.LAST_PACKET
                                                       : (byte)FileTransferStatus.SUCCESS),
                        packet_number = packet_num,
                        file_serial = serial_number,
                        offset = offset,
                        data_size = (UInt16)bytes_read
                    };
                    ftd.file_data = readBuffer;

                    // Only the last chunk carries the hash; its longer timeout below allows for
                    // the receiver's MD5 check.
                    if (is_last_packet == true)
                    {
                        ftd.header.md5_hash = md5_hash;
                        _logger.Debug("Sending last packet");
                    }

                    StratusPacket packet2 = new StratusPacket();
                    packet2.SetPayload(ftd);

                    // The last packet will take longer before it receives a NACK/ACK
                    // because it has to perform an MD5
                    int timeout = (is_last_packet == true ? StratusConnection.ftr_data_last_pkt_timeout
                                                        : StratusConnection.ftr_data_timeout);

                    rsp = connection.SendPacket(packet2, timeout);

                    // Each chunk must be acknowledged before the next is read; there is no retry,
                    // so one failed chunk ends the upload.
                    if ((rsp == null) || (rsp.GetPacketType() != (ushort)StratusPacketTypes.Ack))
                    {
                        _logger.Error("Upload failed because Ack was not received.");

                        if ((rsp != null) && (rsp.GetPacketType() == (ushort)StratusPacketTypes.Nack))
                        {
                            Nack nack = (Nack)Convert.ChangeType(rsp.GetPayload(), typeof(Nack));
                            NackStatus status = (NackStatus)nack.error_code;

                            _logger.Error(String.Format("FileTransferData failed. Nack {0}", status));
                            return (NackStatus)nack.error_code;
                        }

                        _logger.Error("FileTransferData failed. Unknown error.");
                        return NackStatus.METADATA_TIMEOUT;
                    }

                    packet_num++;
                    // The offset advances by the bytes actually sent, so each chunk header gives
                    // its position in the file.
                    offset += (UInt32)bytes_read;

                    this.BytesTransferred += (UInt32)bytes_read;

                    if (is_last_packet == true)
                    {
                        done = true;
                    }
                }

                return rc;
            }
            catch (Exception e)
            {
                // Any exception ends the upload with METADATA_TIMEOUT, and the finally block
                // closes the stream on every return path.
                _logger.Error("UploadFirmware failed. Error: ", e);
                return NackStatus.METADATA_TIMEOUT;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Asks for the list of files of one type. Returns null, with the Nack code or
        /// METADATA_TIMEOUT in status, when no list comes back.
        /// </summary>
        public FileListInfo GetFileList(StratusConnection connection, FileType fileType, out NackStatus status)
        {
            _logger.Info("GetFileList: " + fileType);
            StratusPacket packet = new StratusPacket();
            packet.SetPayload(new FileListRequest() { file_type = (byte)fileType });

            IStratusPacket rsp = connection.SendPacket(packet, StratusConnection.ftr_rsp_timeout);
            if (rsp == null)
            {
                status = NackStatus.METADATA_TIMEOUT;
                return null;
            }
            if (rsp.GetPacketType() == (ushort)StratusPacketTypes.Nack)
            {
                status = (NackStatus)((Nack)rsp.GetPayload()).error_code;
                _logger.Error("GetFileList failed. Nack " + status);
                return null;
            }

            // A payload that is not a FileListInfo yields null with INTERNAL.
            FileListInfo fileList = rsp.GetPayload() as FileListInfo;
            status = fileList == null ? NackStatus.INTERNAL : NackStatus.NONE;
            return fileList;
        }

        public void Dispose()
        {
            _cancelEvent.Dispose();
        }

    }
}
