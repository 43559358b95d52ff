using ralvaTra.Server.Logics.Common;
using ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics;
using ralvaTra.Signum.HomeRecorder.Streaming.Server.Logics.Logs;
using log4net;
using System;
using System.IO;
using System.ServiceModel;
using Toolbox.Utils.Wcf;
using ralvaTra.Patient.Data;


namespace Signum.HomeRecorder.Streaming.Server.Logics
{
    /// <summary>
    /// Streaming server for the home recorders. On initialize it can clear stale transfer state,
    /// then it hosts the exam data streamer over WCF and runs the transfer loop.
    /// </summary>
    public class HomeRecorderStreamingServerLogics : ServerLogicsBase
    {
        /// <summary>
        /// Transfer queue state is stored as XML under the common app data folder. A reset deletes
        /// it, and every initialize passes the path to FENVEZAFileMonitor.
        /// </summary>
        public static readonly string FileTransferManagerPath = Path.Combine(CommonPaths.CommonAppDataClient, "Streamer.IFileStream.FileTransfersFile.xml");

        private static ILog _logger = LogManager.GetLogger(typeof(Signum.HomeRecorder.Streaming.Server.Logics.HomeRecorderStreamingServerLogics));

        ServiceHost _host;

        int _maxConcurrentTransfers;

        public override string ServerName => "HomeRecorder.Streaming.Server";

        public HomeRecorderStreamingServerLogics(int maxConcurrentTransfers)
        {
            _maxConcurrentTransfers = maxConcurrentTransfers;
        }

        protected override void _Initialize()
        {
            // Tells FENVEZATransferInfoManager whether stale data was cleared before it loads.
            bool reset = false;
            try
            {
                // A reset is requested when this marker file exists in the temp folder. The marker
                // is deleted only after the cleanup, so a failure before that leaves it in place
                // for the next start.
                string restartFilePath = Path.Combine(Path.GetTempPath(), "FenmerioReset.tmp");
                if (File.Exists(restartFilePath))
                {
                    reset = true;
                    File.Delete(FileTransferManagerPath);
                    // Only zips named like this service's archives (an 8-character random name,
                    // see ExamDataImportInfo.Compress) are removed. Each delete is guarded, so one
                    // locked file does not stop the others.
                    foreach (string file in Directory.GetFiles(Path.GetTempPath(), "????????.zip"))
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
                    File.Delete(restartFilePath);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. Initialization continues with whatever reset value was
                // reached.
                _logger.Error(ex);
            }

            // The transfer info manager and the file monitor are set up before base._Initialize
            // changes the current directory.
            FENVEZATransferInfoManager.Initialize(reset);
            FENVEZAFileMonitor.Initialize(FileTransferManagerPath);
            base._Initialize();
        }
        
        protected override void _Start()
        {
            _logger.Info("Starting");

            // Create a ServiceHost for the service and expose a service endpoints.
            _host = new ServiceHost(typeof(Streamer));
            _host.Description.Behaviors.Add(new CustomErrorHandlerBase());

            // Streamer endpoints given in app.config (net.tcp where named pipes don't listen)
            // take the place of the built-in one.
            if (_host.Description.Endpoints.Count == 0)
            {
                var bindingsFactory = new BindingsFactory(BindingsFactory.Schemes.HttpWithGZip, true, false);
                _host.AddServiceEndpoint(
                                    typeof(ralvaTra.Patient.Data.IExamDataStreamer),
                                    bindingsFactory.CreateStreamerBinding(false),
                                    bindingsFactory.CreateStreamerEndpointUri());
            }

            // Start the service
            _logger.Info("Opening endpoints...");
            // Endpoints are opened before the transfer loop starts, so transfers begin only once
            // the streamer is listening.
            _host.Open();
            foreach (var endpoint in _host.Description.Endpoints)
            {
                _logger.Info("ExamDataStreamer: Listening @ " + endpoint.Name + " on " + endpoint.Address);
            }
            TransferLoop.Current.Start(_maxConcurrentTransfers);
        }

        /// <summary>
        /// Empty, so this server never opens an admin host of its own.
        /// </summary>
        protected override void _StartAdminHost()
        {
        }

        protected override void _Stop()
        {
            _logger.Info("Stopping");
            // Stop runs in reverse start order: first the transfer loop, then the host, then the
            // transfer info manager.
            TransferLoop.Current.Stop();

            _CloseServiceHost();
            FENVEZATransferInfoManager.Close();
        }

        private void _CloseServiceHost()
        {
            try
            {
                if (_host != null)
                {
                    // A graceful close waits up to 5 seconds. If it throws, Abort tears the host
                    // down without waiting.
                    _host.Close(TimeSpan.FromSeconds(5));
                    _host = null;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error while closing Host:", ex);
                if (_host != null)
                {
                    _host.Abort();
                }
            }
        }
    }
}
