/*
 * Starts and stops the recorder's WCF hosting as a server-logic component. Start first waits for
 * the config database and upgrades its schema, and the process exits if that fails. It then
 * creates the RecorderBuilder singleton, builds the remote-control, reader, recorder-info and
 * settings hosts, and shares one error handler among them. The recorder and reader hosts are
 * opened with an optional TCP endpoint taken from app.config, falling back to named pipes only if
 * that fails. Stop halts video recording, closes the recorder and remote-control hosts and
 * disposes the singleton.
 */
using System;
using System.ServiceModel;
using log4net;
using ralvaTra.Server.DbVersionHelper;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.LittleHelper;
using ralvaTra.Signum.Server.Data;
using ralvaTra.Server.Logics.Common;
using Toolbox.Utils;
using Toolbox.Utils.Wcf;
using System.ServiceModel.Description;
using System.Configuration;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    public class RecorderWcfServiceLogics : ServerLogicsBase
    {
        /// <summary>
        /// Name this component reports to the server-logic base.
        /// </summary>
        public override string ServerName { get { return "RecorderServer.Service"; } }
        private static ILog _logger = LogManager.GetLogger(typeof(RecorderWcfServiceLogics));

        /// <summary>
        /// Main recorder service host, set by _CreateAndOpenRecorderHost and closed in _Stop.
        /// </summary>
        private ServiceHost _host;
        private ServiceHost _remoteControlHost;

        private ServiceHost _localReaderServiceHost;

        private ServiceHost _recorderInfoHost;

        // Service that exposes methods for control from the Signum Desktop Application
        private ServiceHost _recorderServiceSettingsHost;

        protected override void _Start()
        {
            try
            {
                // Waits up to 20 seconds for the old config connection string to connect before
                // checking the schema.
                DatabaseHelper.EnsureDbConnection(ConnectionStringHelper.OldConfigConnectionString, TimeSpan.FromSeconds(20));
                _logger.Debug("Checking Config Database");
                // Upgrades the config database to the "Latest" revision using the stored
                // authentication, user, password and server settings.
                DbVersionHelper.UpgradeDbRevision(DatabaseSettings.Current.ConfigDatabaseName, false, "", "Latest",
                                                                                                               (int)DatabaseSettings.Current.ConfigAuthentication,
                                                                                                               DatabaseSettings.Current.ConfigSQLUserName,
                                                                                                               DatabaseSettings.Current.ConfigSQLPassword,
                                                                                                               DatabaseSettings.Current.ConfigServerName,
                                                                                                               ralvaTra.Server.DbVersionHelper.DatabaseType.PicoDB);
            }
            catch (Exception ex)
            {
                _logger.Error("Service cannot start because it hasn't been configured", ex);
                // Ends the process with exit code -1, so no host below is created when the
                // database step fails.
                Environment.Exit(-1);
            }


            // Initialize Instance (View Singleton Instance for details of initialization)
            RecorderBuilder.GetInstance();

            _remoteControlHost = new ServiceHost(typeof(RemoteControlWcfService));
            _localReaderServiceHost = new ServiceHost(typeof(RecorderReader));

            _recorderInfoHost = new ServiceHost(typeof(RecorderInfo));

            // The settings host is built by a helper for the RecorderSerciveSettings
            // implementation.
            _recorderServiceSettingsHost = RecorderServiceSettingsConnectionHelper.CreateRecorderServiceSettingsPipe<RecorderSerciveSettings>();

            // One handler instance is added to every host's behaviors.
            CustomErrorHandlerBase errorHandler = new CustomErrorHandlerBase();
            _recorderInfoHost.Description.Behaviors.Add(errorHandler);
            _remoteControlHost.Description.Behaviors.Add(errorHandler);
            _localReaderServiceHost.Description.Behaviors.Add(errorHandler);

            try
            {
                // open main recorder service, possibly with a tcp endpoint (if enabled in app.config file)
                bool useNetTCPEndpoint = false;
                // A missing or unparsable setting leaves the flag false, which keeps the TCP
                // endpoints off.
                Boolean.TryParse(ConfigurationManager.AppSettings["UseNetTCPEndpoint"], out useNetTCPEndpoint);
                // The credentials object is what makes the two helpers add TCP endpoints; null
                // means named pipes only.
                var creds = useNetTCPEndpoint ? Patient.Data.RecorderBindings.CreateRemoteAcquireCredentials() : null;
                _host = _CreateAndOpenRecorderHost(errorHandler, creds);

                _localReaderServiceHost = _CreateAndOpenReaderHost(errorHandler, creds);
            }
            catch (Exception ex)
            {
                // The retry passes null credentials; if it fails too, the exception leaves _Start.
                _logger.Warn("Failed to open recorder and reader hosts: ", ex);

                // can happen in case app.config was updated after upgrade and tcp endpoint was accidentally enabled..
                // so we try to open without providing the credentials object to exclude the tcp endpoint..
                _host = _CreateAndOpenRecorderHost(errorHandler, null);
                _localReaderServiceHost = _CreateAndOpenReaderHost(errorHandler, null);
            }

            // Recorder info and remote control always listen on named pipes only; the
            // remote-control host serves IRecorderServer through RemoteControlWcfService.
            _recorderInfoHost.AddServiceEndpoint(typeof(IRecorderInfo), Patient.Data.RecorderBindings.CreateRecorderBinding(false, "RecorderInfoNamedPipe")
                                                                       , Patient.Data.RecorderBindings.RecorderInfoEndpoint.Uri);

            _remoteControlHost.AddServiceEndpoint(typeof(IRecorderServer), Patient.Data.RecorderBindings.CreateRecorderBinding(false, "RemoteControlNamedPipe")
                                                                          , Patient.Data.RecorderBindings.RemoteControlEndpoint.Uri);

            _logger.Info("Opening endpoints...");

            // Opened after their endpoints are added; the recorder and reader hosts were already
            // opened by their helpers.
            _recorderInfoHost.Open();
            _remoteControlHost.Open();

            // Logs every endpoint of each host so the listening addresses show up in the log.
            foreach (ServiceEndpoint endpoint in this._host.Description.Endpoints)
            {
                _logger.Info("RecorderServer: Listening @ " + endpoint.Name + " on " + endpoint.Address);
            }

            foreach (ServiceEndpoint endpoint in this._recorderInfoHost.Description.Endpoints)
            {
                _logger.Info("RecorderInfoServer: Listening @ " + endpoint.Name + " on " + endpoint.Address);
            }

            foreach (ServiceEndpoint endpoint in this._remoteControlHost.Description.Endpoints)
            {
                _logger.Info("RecorderServer: Listening @ " + endpoint.Name + " on " + endpoint.Address);
            }


            foreach(ServiceEndpoint endpoint in this._localReaderServiceHost.Description.Endpoints)
            {
                _logger.Info("LocalReaderService: Listening @ " + endpoint.Name + " on " + endpoint.Address);
            }
        }

        /// <summary>
        /// Always adds the named-pipe endpoint; the credentials behavior and TCP endpoint are added
        /// only when credentials are given, before Open.
        /// </summary>
        private ServiceHost _CreateAndOpenRecorderHost(CustomErrorHandlerBase errorHandler, ServiceCredentials credentials)
        {
            _logger.Info("Adding named pipe RecorderWcfService service");

            ServiceHost host = new ServiceHost(typeof(RecorderWcfService));
            host.Description.Behaviors.Add(errorHandler);
            host.AddServiceEndpoint(typeof(IRecorderServer), Patient.Data.RecorderBindings.CreateRecorderBinding(false, "RecorderNamedPipe"), Patient.Data.RecorderBindings.RecorderEndpoint.Uri);

            if (credentials != null)
            {
                _logger.Info("Adding net tcp RecorderWcfService service");
                host.Description.Behaviors.Add(credentials);
                host.AddServiceEndpoint(typeof(IRecorderServer), Patient.Data.RecorderBindings.CreateRemoteAcquireTcpBinding(false, "RecorderServiceTCP"),
                    Patient.Data.RecorderBindings.RecorderTcpEndpoint.Uri);
            }

            host.Open();

            return host;
        }

        /// <summary>
        /// Same pattern as the recorder host, for the IReader contract served by RecorderReader.
        /// </summary>
        private ServiceHost _CreateAndOpenReaderHost(CustomErrorHandlerBase errorHandler, ServiceCredentials credentials)
        {
            _logger.Info("Adding named pipe RecorderReader service");

            ServiceHost host = new ServiceHost(typeof(RecorderReader));
            host.Description.Behaviors.Add(errorHandler);
            host.AddServiceEndpoint(typeof(IReader), Patient.Data.RecorderBindings.CreateRecorderBinding(false, "LocalReaderNamedPipe"),
                Patient.Data.RecorderBindings.LocalReaderEndpoint.Uri);

            if (credentials != null)
            {
                _logger.Info("Adding net tcp RecorderReader service");
                host.Description.Behaviors.Add(credentials);
                host.AddServiceEndpoint(typeof(IReader), Patient.Data.RecorderBindings.CreateRemoteAcquireTcpBinding(false, "ReaderServiceTCP"), 
                    Patient.Data.RecorderBindings.ReaderTcpEndpoint.Uri);
            }

            host.Open();

            return host;
        }

        protected override void _StartAdminHost()
        {
        }

        /// <summary>
        /// Video recording is stopped before the hosts close, and the singleton is disposed only
        /// after they are closed.
        /// </summary>
        protected override void _Stop()
        {
            // Close All Hosts
            try
            {
                RecorderBuilder.GetInstance().StopVideoRecording();

                _logger.Info("Stopping Recorder Hosts");

                if (_host != null)
                {
                    // A host that fails to close gracefully is aborted, and the field is then
                    // cleared, so a second stop skips it.
                    try { _host.Close(); }
                    catch { _host.Abort(); }
                    _host = null;
                }

                if (_remoteControlHost != null)
                {
                    try { _remoteControlHost.Close(); }
                    catch { _remoteControlHost.Abort(); }
                    _remoteControlHost = null;
                }

                _logger.Info("Done: Stopping Recorder Hosts");

                RecorderBuilder.GetInstance().Dispose();
            }
            catch (Exception ex)
            {
                // Stop errors are logged and not rethrown.
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// After the base handling, any unhandled error stops the whole component.
        /// </summary>
        protected override void _HandleException(Exception ex, string message)
        {
            base._HandleException(ex, message);
            base.Stop();
        }
    }
}
