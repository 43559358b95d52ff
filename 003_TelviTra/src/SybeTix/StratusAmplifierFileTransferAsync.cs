/*
 * Runs amplifier log downloads and file uploads on a background thread so that callers can poll
 * progress. Callers first fill IPaddresses with GetAmplifierConnectionIPaddresses, then call
 * TryDownloadFiles, TryDownloadCurrentLogFiles or TryUploadFile, which reset the shared status
 * fields and start a worker. The worker tries each address until one connects and creates a
 * StratusAmplifierFileTransfer, which CancelTransfer and IsTransferCancelled reach while it
 * exists. It then records results in IsTransferFinished, TransferErrorMessage, DownloadedFilenames
 * and the byte totals. IsTrying stays true until the worker's finally block disposes the
 * connection and the transfer object.
 */
using log4net;
using SelraLor;
using SelraLor.Packets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using Toolbox.Utils;

namespace SybeTix
{
    public class StratusAmplifierFileTransferAsync
    {
        // NOTE - when we upload or download multiple files. All the transferred bytes
        // from completed transfers get added to here.
        // However, BytesTransferred only records the transfer in progress
        private uint _totalBytesTransferred = 0;
        /// <summary>
        /// Holds the most recently started worker; nothing in this class waits on it.
        /// </summary>
        protected Thread _workThread = null;
        /// <summary>
        /// Non-null only while a worker is transferring; the worker's finally block disposes it and
        /// sets it back to null, so cancel and progress calls outside that window see null.
        /// </summary>
        protected StratusAmplifierFileTransfer _amplifierFileTransfer = null;
        /// <summary>
        /// The list passed to TryDownloadFiles, kept by reference and walked by the download
        /// worker; null until the first download starts.
        /// </summary>
        protected List<FileTransferRequest> _fileTransferRequests = null;

        /// <summary>
        /// Tried in list order by _tryConnect; duplicate entries are kept and tried again.
        /// </summary>
        public List<string> IPaddresses = new List<string>();
        public int Port { get; set; } = 4447;

        /// <summary>
        /// Set true only when every requested download succeeded, or when the upload succeeded.
        /// </summary>
        public bool IsTransferFinished { get; set; } = false;
        /// <summary>
        /// True from the start call until the worker's finally block runs, on every exit path
        /// including connect failures.
        /// </summary>
        public bool IsTrying { get; set; } = false;
        public List<string> DownloadedFilenames { get; set; } = new List<string>();
        public uint BytesTransferred {
            get
            {
                // Adds finished files to the live count of the current file: for example, 100000
                // bytes done plus 20000 in progress reports 120000. The live part drops to 0 once
                // the worker releases the transfer object.
                return _totalBytesTransferred + (uint)(_amplifierFileTransfer != null ? _amplifierFileTransfer.BytesTransferred : 0);
            }
        }
        /// <summary>
        /// In the download loop a later successful file resets this to empty, so it reports the
        /// last outcome rather than the first failure.
        /// </summary>
        public string TransferErrorMessage { get; set; } = "";

        protected string _destFolder { get; set; }
        protected string _upload_pathname { get; set; }
        protected FileType _upload_filetype { get; set; }

        // NOTE - We are not using the ObservationSessionInfo because the whole point of this class is to
        // run even when an observation session is not active.
        // Instead we simply parse either the cat config file or lastUsedStratusAmpConnection.txt for the IP address.
        protected static ILog _logger = LogManager.GetLogger(typeof(StratusAmplifierFileTransferAsync));
        public bool GetAmplifierConnectionIPaddresses()
        {
            _logger.Debug("GetAmplifierConnectionIPaddresses");
            IPaddresses.Clear();
            var configFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Fenmerio", "Config");
            var catconfigPath = Path.Combine(configFolder, "57a24210-8cc7-4aaf-b922-aba311724805");
            var txtPath = Path.Combine(configFolder, "lastUsedStratusAmpConnection.txt");
            try
            {
                if (File.Exists(catconfigPath))
                {
                    // parse the addresses...
                    var cat = new XmlDocument();
                    cat.Load(catconfigPath);
                    // The order of these calls sets the order in which _tryConnect tries the
                    // addresses: Address1, Address2, Address, then Address3.
                    _AddIPaddress(cat.GetElementsByTagName("Address1"));
                    _AddIPaddress(cat.GetElementsByTagName("Address2"));
                    _AddIPaddress(cat.GetElementsByTagName("Address"));
                    _AddIPaddress(cat.GetElementsByTagName("Address3"));
                }
                else if (File.Exists(txtPath))
                {
                    string[] lines = File.ReadAllLines(txtPath);
                    // Each line is taken whole as one address; lines are not trimmed, so
                    // surrounding spaces stay in the entry.
                    _AddIPaddresses(lines);
                }
            }
            catch (Exception e)
            {
                _logger.Error("GetAmplifierConnectionIPaddresses failed. Error: ", e);
            }
            return (IPaddresses.Count > 0);
        }


        // This is just a simple example of how to download the firmware and monitorFW log files.
        protected string _firmwareLogFilename = "FenmerioAmplifier.log";
        protected string _monitorFwLogFilename = "FenmerioMonitorFW.log";
        /// <summary>
        /// Builds download requests for the two log files. Each reads from offset 0 in chunks of
        /// 49152 bytes, and both are handed to TryDownloadFiles.
        /// </summary>
        public void TryDownloadCurrentLogFiles(string dest_folder)
        {
            // specify the files we want to download...

            var list2dl = new List<FileTransferRequest>();

            // FenmerioAmplifier.log file
            var firmwareLogRequest = new FileTransferRequest()
            {
                file_type = (byte)FileType.Log,
                direction = (byte)FileTransferDirection.Download,
                file_serial = 0,
                offset = 0,
                read_write_size = UInt32.MaxValue,  // stop reading when eof
                chunk_size = 1024 * 48              // 48 kb per chunk
            };
            firmwareLogRequest.SetFileName(_firmwareLogFilename);
            list2dl.Add(firmwareLogRequest);

            // FenmerioMonitorFW.log file
            var monitorFWLogRequest = new FileTransferRequest()
            {
                file_type = (byte)FileType.Log,
                direction = (byte)FileTransferDirection.Download,
                file_serial = 0,
                offset = 0,
                read_write_size = UInt32.MaxValue,  // stop reading when eof
                chunk_size = 1024 * 48              // 48 kb per chunk
            };
            monitorFWLogRequest.SetFileName(_monitorFwLogFilename);
            list2dl.Add(monitorFWLogRequest);

            TryDownloadFiles(dest_folder, list2dl);
        }

        /// <summary>
        /// Resets status, counters and the filename list, then stores the folder and request list
        /// and starts _downloadThread. It returns at once, and callers poll IsTrying,
        /// IsTransferFinished and BytesTransferred. IPaddresses must already be filled, because the
        /// worker connects only to those addresses.
        /// </summary>
        public void TryDownloadFiles(string dest_folder, List<FileTransferRequest> list2dl)
        {
            _logger.Debug("TryDownloadFiles");
            TransferErrorMessage = "";
            _totalBytesTransferred = 0;
            DownloadedFilenames.Clear();
            _destFolder = dest_folder;
            _fileTransferRequests = list2dl;
            IsTrying = true;
            IsTransferFinished = false;
            _workThread = new Thread(_downloadThread);
            _workThread.Start();
        }

        /// <summary>
        /// Does nothing before the worker has connected or after it has ended, because no transfer
        /// object exists then.
        /// </summary>
        public void CancelTransfer()
        {
            if (_amplifierFileTransfer != null)
            {
                _amplifierFileTransfer.Cancel();
            }
        }

        /// <summary>
        /// Returns false whenever no transfer object exists, which includes the time after a
        /// cancelled worker has released it.
        /// </summary>
        public bool IsTransferCancelled()
        {
            if (_amplifierFileTransfer == null)
            {
                return false;
            }
            return _amplifierFileTransfer.IsCancelled();
        }

        public string GetDownloadProgressString()
        {
            // Counts only successful files, for example "Downloading. File 1 of 2". The total
            // prints empty when _fileTransferRequests is still null.
            return "Downloading. File " + DownloadedFilenames.Count + " of " + _fileTransferRequests?.Count;
        }

        /// <summary>
        /// A failed file does not stop the loop; only cancellation or an exception does.
        /// </summary>
        private void _downloadThread()
        {
            _logger.Debug("_downloadThread Started");
            StratusConnection conn = null;
            try
            {
                conn = _tryConnect();
                if (conn == null)
                {
                    _logger.Error("Can't connect to amplifier to download files.");
                    TransferErrorMessage = "Can't connect to amplifier to download files.";
                    return;
                }

                // this way we can call CancelTransfer()...
                _amplifierFileTransfer = new StratusAmplifierFileTransfer();

                // This command just serves to initialize the internal "ftp_server" in the amp ready for
                // the subsequent upload/download request...
                NackStatus status;
                // A failing status ends the worker before any download, and the finally block
                // still releases the connection.
                _amplifierFileTransfer.GetFileList(conn, FileType.Log, out status);
                if (status != NackStatus.StratusNoError)
                {
                    TransferErrorMessage = "GetFileList failed.";
                    return;
                }

                // Try to download each of the files one at a time...
                foreach (var request in _fileTransferRequests)
                {
                    string fullpath;
                    // DownloadFile returns the saved path through fullpath, and that path is
                    // recorded only on success.
                    var status2 = _amplifierFileTransfer.DownloadFile(conn, request, _destFolder, out fullpath);
                    if (status2 == NackStatus.StratusNoError)
                    {
                        DownloadedFilenames.Add(fullpath);
                        TransferErrorMessage = "";
                        // Moving the per-file count into the total and zeroing it keeps
                        // BytesTransferred from counting a finished file twice while the next file
                        // runs.
                        _totalBytesTransferred += _amplifierFileTransfer.BytesTransferred;
                        _amplifierFileTransfer.BytesTransferred = 0;
                    }
                    else
                    {
                        TransferErrorMessage = "Download '" + request.GetFileName() + "' failed. Error: " + status2;
                    }
                    // Checked after each file, so the result of the file that was running when
                    // cancel came is recorded before this message replaces the status text.
                    if (_amplifierFileTransfer.IsCancelled())
                    {
                        TransferErrorMessage = "Download Cancelled.";
                        return;
                    }
                }
                // For example, with two requests and one failure the count is 1 against 2, so
                // IsTransferFinished stays false.
                if (DownloadedFilenames.Count == _fileTransferRequests.Count)
                {
                    IsTransferFinished = true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_downloadThread - Error: ", ex);
                // remove the stupid hex bytes dump if it exists...
                int index = ex.Message.IndexOf(Environment.NewLine);
                // Only the first line of the exception message goes into the user-facing text; the
                // full exception is written to the log above.
                string exMessage = (index == -1) ? ex.Message : ex.Message.Substring(0, index);
                TransferErrorMessage = "Download failed: " + exMessage;
            }
            finally
            {
                // Runs on the early returns too. Clearing the transfer object here makes
                // BytesTransferred fall back to the accumulated total.
                IsTrying = false;
                conn?.Dispose();
                _amplifierFileTransfer?.Dispose();
                _amplifierFileTransfer = null;
            }
            _logger.Debug("_downloadThread Ends");
            // If !IsTransferFinished then TransferErrorMessage should already be
            // hopefully giving a meaningful error message why...
        }

        /// <summary>
        /// Returns the first connection that reports connected and disposes each failed attempt.
        /// Returns null when IPaddresses is empty or no address connects.
        /// </summary>
        private StratusConnection _tryConnect()
        {
            StratusConnection conn = null;
            foreach (var ip in IPaddresses)
            {
                try
                {
                    _logger.Debug("_tryConnect on: " + ip + ", port: " + Port);
                    conn = StratusAmplifierTools.MakeConnection(ip, Port);
                    if (conn.IsConnected())
                    {
                        _logger.Debug("Connected on: " + ip + ", port: " + Port);
                        break;
                    }
                    conn.Dispose();
                    conn = null;
                }
                catch (Exception) // ignore exception... connection attempt fails, move on...
                {
                    conn?.Dispose();
                    conn = null;
                }
            }
            return conn;
        }

        private void _AddIPaddress(XmlNodeList address)
        {
            // Only the first matching element is used; a missing tag gives null and is skipped.
            string ip = address[0]?.InnerText;
            if (!string.IsNullOrWhiteSpace(ip) && ip != "0.0.0.0")
            {
                IPaddresses.Add(ip);
            }
        }

        private void _AddIPaddresses(string[] ipAddresses)
        {
            foreach (var ip in ipAddresses)
            {
                if (!string.IsNullOrWhiteSpace(ip) && ip != "0.0.0.0")
                {
                    IPaddresses.Add(ip);
                }
            }
        }

        /// <summary>
        /// Same pattern as TryDownloadFiles for a single file: it stores the path and type, resets
        /// status and starts _uploadThread. DownloadedFilenames is left untouched.
        /// </summary>
        public void TryUploadFile(string pathname, FileType fileType)
        {
            _logger.Debug(string.Format("TryUploadFile - {0} {1}", fileType, pathname));
            _upload_pathname = pathname;
            _upload_filetype = fileType;
            TransferErrorMessage = "";
            IsTrying = true;
            IsTransferFinished = false;
            _workThread = new Thread(_uploadThread);
            _workThread.Start();
        }

        private void _uploadThread()
        {
            _logger.Debug("_uploadThread Started");
            // The byte total is reset here on the worker, so BytesTransferred may still show the
            // previous run's total until the thread starts.
            _totalBytesTransferred = 0;
            StratusConnection conn = null;
            try
            {
                conn = _tryConnect();
                if (conn == null)
                {
                    _logger.Error("Can't connect to amplifier to upload file.");
                    TransferErrorMessage = "Can't connect to amplifier to upload file.";
                    return;
                }

                // this way we can call CancelTransfer()...
                _amplifierFileTransfer = new StratusAmplifierFileTransfer();

                var status = _amplifierFileTransfer.UploadFile(conn, _upload_pathname, _upload_filetype);
                if (status == NackStatus.StratusNoError)
                {
                    // Assigned rather than added, since an upload carries one file.
                    _totalBytesTransferred = _amplifierFileTransfer.BytesTransferred;
                    _amplifierFileTransfer.BytesTransferred = 0;
                    IsTransferFinished = true;
                }
                else
                {
                    TransferErrorMessage = $"Upload failed - {status}.";
                }
                if (_amplifierFileTransfer.IsCancelled())
                {
                    TransferErrorMessage = "Upload Cancelled.";
                    return;
                }
            }
            catch (Exception e)
            {
                // An exception is only logged: TransferErrorMessage stays empty and
                // IsTransferFinished stays false.
                _logger.Error("UploadFirmware failed. Error: ", e);
            }
            finally
            {
                IsTrying = false;
                conn?.Dispose();
                _amplifierFileTransfer?.Dispose();
                _amplifierFileTransfer = null;
            }
            _logger.Debug("_uploadThread Ends");
        }
    }
}
