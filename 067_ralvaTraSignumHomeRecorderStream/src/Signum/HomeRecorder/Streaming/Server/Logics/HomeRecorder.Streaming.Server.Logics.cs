/*
 * Sets up and tears down the exam-data streaming service. Initialization looks for a reset marker
 * file in the temp folder; if it is there, it deletes the persisted transfer state and matching
 * temp zips, then initializes the transfer info manager and the file monitor. Start opens a
 * net.tcp WCF host for Streamer and then starts the shared TransferLoop with the configured
 * concurrency limit. Stop shuts down the loop, the file monitor, the host and finally the transfer
 * info manager, in that order.
 */
using System;
using System.IO;
using System.ServiceModel;
using ralvaTra.Patient.Data;
using ralvaTra.Server.Logics.Common;
using ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics;
using log4net;
using Toolbox.Utils.Wcf;

namespace Signum.HomeRecorder.Streaming.Server.Logics
{
    /// <summary>
    /// Lean version of a future server. 
    /// </summary>
    public class HomeRecorderStreamingServerLogics : ServerLogicsBase
    {
        #region fields

        /// <summary>
        /// Persisted transfer state: the file monitor is pointed at it in _Initialize, and it is
        /// deleted when a reset marker is found.
        /// </summary>
        public static readonly string FileTransferManagerPath = Path.Combine(CommonPaths.CommonAppDataClient, "Streamer.IFileStream.FileTransfersFile.xml");

        private static readonly ILog _logger = LogManager.GetLogger(typeof(HomeRecorderStreamingServerLogics));
        private ServiceHost _host;

        /// <summary>
        /// Read only in _Start, where it becomes the TransferLoop's limit on how many transfers run
        /// at once.
        /// </summary>
        private int _maxConcurrentTransfers;
        #endregion fields

        #region properties

        public override string ServerName
        {
            get { return "HomeRecorder.Streaming.Server"; }
        }

        #endregion properties

        #region ctors

        public HomeRecorderStreamingServerLogics(int maxConcurrentTransfers)
        {
            _maxConcurrentTransfers = maxConcurrentTransfers;
        }
        #endregion

        #region methods

        #region private

        protected override void _Initialize()
        {
            // Once the marker has been seen this stays true even if a later cleanup step throws,
            // so the manager still starts in reset mode.
            bool resetTransferInfoManager = false;
            try
            {
                // Streamer.ResetServiceAndClean creates this marker before it ends the process, so
                // finding it means the previous run asked for a clean start.
                var filepath = Path.Combine(Path.GetTempPath(), "iFENVEZAReset.tmp");
                if (File.Exists(filepath))
                {
                    resetTransferInfoManager = true;

                    //Reset the persisted in-memory serialized data
                    File.Delete(FileTransferManagerPath);

                    //Clean the up the zip files in TEMP directory named like ours (8-character random name, see ExamDataImportInfo.Compress)
                    var files = Directory.GetFiles(Path.GetTempPath(), "????????.zip");
                    // Each zip is deleted inside its own try, so one locked file is logged and the
                    // rest are still removed.
                    foreach (var file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                        }
                    }

                    //Clean the ready file
                    File.Delete(filepath);
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged and swallowed, so initialization goes on with whatever
                // cleanup did finish.
                _logger.Error(ex);
            }            
            
            // The manager receives the reset flag first, then the monitor is given the persisted
            // state path, and only then does base initialization run.
            FENVEZATransferInfoManager.Initialize(resetTransferInfoManager);
            FENVEZAFileMonitor.Initialize(FileTransferManagerPath);
            
            base._Initialize();
        }

        protected override void _Start()
        {
            // Each client session gets its own Streamer instance; the error handler behavior is
            // added before Open so that it takes effect on the opened host.
            _host = new ServiceHost(typeof(Streamer));
            _host.Description.Behaviors.Add(new CustomErrorHandlerBase());
            var bf = new BindingsFactory(BindingsFactory.Schemes.NetTcpWithTransportSecurity, true, false);
            _host.AddServiceEndpoint(typeof (IExamDataStreamer), bf.CreateStreamerBinding(false), bf.CreateStreamerEndpointUri());

            _logger.Debug("Opening endpoints...");
            _host.Open();
            foreach (var endpoint in _host.Description.Endpoints)
                _logger.Debug("ExamDataStreamer: Listening @ " + endpoint.Name + " on " + endpoint.Address);

            // The loop starts only after the endpoints are open and their addresses have been
            // logged.
            TransferLoop.Current.Start(_maxConcurrentTransfers);
        }

        protected override void _StartAdminHost()
        {
        }

        protected override void _Stop()
        {
            // The loop is stopped first, so no new transfer is picked up while the monitor, host
            // and manager shut down.
            TransferLoop.Current.Stop();
            FENVEZAFileMonitor.Stop();
            _CloseServiceHost();
            FENVEZATransferInfoManager.Close();
        }

        private void _CloseServiceHost()
        {
            try
            {
                if (_host != null)
                {
                    _host.Close(TimeSpan.FromSeconds(5)); //Using default Close() could potentially wait forever.
                    _host = null;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error while closing Host:", e);
                // If Close throws, for example on the 5-second timeout, Abort tears the host down
                // at once.
                if (_host != null) _host.Abort();
            }
        }
        #endregion private
        #endregion methods
    }
}
