/*
 * Starts and stops the reader server's WCF services: a review API host, a recorder/importer host
 * and a video stream host. _Start checks the database version and reads thread-pool and throttling
 * limits from app settings. It loads the certificate subject from the patient database, then sets
 * credentials, error handling and endpoints on net.tcp and, unless disabled, on HTTPS port 443.
 * Before opening any host it registers the ports with the patient service, retrying for minutes.
 * The validators at the end accept an access code as the user name with an empty password and
 * check the access level the patient service grants for it.
 */
using System;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Data;
using ralvaTra.Signum.Server.Reader;
using ralvaTra.Signum.LittleHelper.Log;
using log4net;
using Toolbox.Utils;
using ralvaTra.Server.Data;
using ralvaTra.Server.Logics.Common;
using ralvaTra.Server.DbVersionHelper;
using ralvaTra.Signum.LittleHelper.Wcf;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Server.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Server.Data;
using System.Net.Security;
using DatabaseSettings = ralvaTra.Signum.Server.Data.DatabaseSettings;
using ConnectionStringHelper = ralvaTra.Patient.Server.Data.ConnectionStringHelper;

namespace ralvaTra.Signum.Reader.Server.Logics
{
    public class ReaderServerLogics : ServerLogicsBase
    {
        /// <summary>
        /// Hosts IReader through ReviewApiReader; the companion field hosts IRecorder through
        /// Recorder3.
        /// </summary>
        private ServiceHost _readerHost;
        private ServiceHost _importerHost;

        #region internal definitions

        private static readonly ILog _logger = LogManager.GetLogger(typeof (ReaderServerLogics));
        /// <summary>
        /// The provider logics are shared with Reader through a static property once the video host
        /// opens.
        /// </summary>
        private ralvaTra.Signum.Server.Video.VideoInstanceProviderLogics _videoInstanceProviderLogics;
        private ralvaTra.Signum.Server.Video.VideoStreamHost _videoHost;

        #endregion

        #region ServerLogicsBase overrides

        protected override void _StartAdminHost()
        {
            // The name must be set before the base call, which starts the host under it.
            this._adminHostName = AdminHosts.ReaderAdminHostName;
            // The admin host is a named pipe, which Mono's WCF cannot host; the reader's own
            // endpoints do not depend on it.
            try
            {
                base._StartAdminHost();
            }
            catch (Exception e)
            {
                // A failed admin host is only logged, so _Start still runs.
                _logger.Warn("Admin host not started", e);
            }
        }

        protected override void _Start()
        {
            try
            {
                // On a version mismatch the server stops in Error before any host is created.
                if (!DbVersionHelper.CheckDbVersions(DbTypes.Operation))
                {
                    Status = ServerStatus.Error;
                    return;
                }
            }
            catch (EntityException e)
            {
                _logger.Error("Unable to communicate with SQL Server", e);

                Status = ServerStatus.Error;
                return;
            }
            
            String ShouldDisableHttps = ConfigurationManager.AppSettings["DisableHttps"];
            var disableHttps = false;
            var parsedValue = false;
            // HTTPS stays enabled unless the setting parses as a Boolean true; a missing or
            // unparsable value keeps it on.
            if (!string.IsNullOrEmpty(ShouldDisableHttps) && Boolean.TryParse(ShouldDisableHttps, out parsedValue))
            {
                disableHttps = parsedValue;
            }

            // A missing or invalid value leaves 0, which switches off the matching tuning below.
            int.TryParse(ConfigurationManager.AppSettings["WcfMaxConcurrentCalls"], out var maxConcurrentCalls);
            int.TryParse(ConfigurationManager.AppSettings["WcfMaxConcurrentSessions"], out var maxConcurrentSessions);
            int.TryParse(ConfigurationManager.AppSettings["WcfMaxConcurrentInstances"], out var maxConcurrentInstances);
            
            int.TryParse(ConfigurationManager.AppSettings["WcfMinWorkerThreads"], out var minWorkerThreads);
            int.TryParse(ConfigurationManager.AppSettings["WcfMinIOThreads"], out var minIoThreads);

            string sslCertificateSubject;
            using (var patientEntities = new PatientEntities(ConnectionStringHelper.ConnectionString))
            {
                var dummy = patientEntities.Parameters.FirstOrDefault(x => x.ParameterId == ralvaTra.Patient.Data.Parameters.CertificateSubject);
                // The subject is null when the parameter row is absent; it is then passed to
                // CertificateHelper as is.
                sslCertificateSubject = patientEntities.Parameters.FirstOrDefault(x => x.ParameterId == ralvaTra.Patient.Data.Parameters.CertificateSubject)?.Value;
            }
            
            // Minimums are only raised, never lowered: configured 50 against a current 8 gives 50,
            // and configured 4 against 8 keeps 8.
            if (minWorkerThreads > 0 && minIoThreads > 0)
            {
                System.Threading.ThreadPool.GetMinThreads(out var curWorkerThreads, out var curIoThreads);
                System.Threading.ThreadPool.SetMinThreads(Math.Max(minWorkerThreads, curWorkerThreads),
                    Math.Max(minIoThreads, curIoThreads));
            }

            ServiceThrottlingBehavior throttling = null;
            // Throttling applies only when all three limits are positive; the same instance is
            // added to the reader, importer and video hosts.
            if (maxConcurrentCalls > 0 && maxConcurrentInstances > 0 && maxConcurrentSessions > 0)
            {
                throttling = new ServiceThrottlingBehavior
                {
                    MaxConcurrentCalls = maxConcurrentCalls,
                    MaxConcurrentSessions = maxConcurrentSessions,
                    MaxConcurrentInstances = maxConcurrentInstances
                };
            }
                
            // No base addresses; each endpoint below gets a full URI from the bindings factory.
            _readerHost = new ServiceHost(typeof (ReviewApiReader), new Uri[] { });
            _importerHost = new ServiceHost(typeof (ralvaTra.Signum.Server.Recorder.Recorder3), new Uri[] { });
            _importerHost.Opened += _importerHost_Opened;
            _importerHost.Faulted += _importerHost_Faulted;
            _importerHost.Closed += _importerHost_Closed;

            var errorBehaviorReader = new ReaderErrorHandlingBehavior();

            var serviceCredentialReader = new ServiceCredentials();
            // Reader clients are checked by ReaderUserValidator, which requires the Review access
            // level.
            serviceCredentialReader.UserNameAuthentication.UserNamePasswordValidationMode = System.ServiceModel.Security.UserNamePasswordValidationMode.Custom;
            serviceCredentialReader.UserNameAuthentication.CustomUserNamePasswordValidator = new ReaderUserValidator();
            serviceCredentialReader.ServiceCertificate.Certificate = CertificateHelper.GetCertificate(sslCertificateSubject);
            _readerHost.Description.Behaviors.Add(serviceCredentialReader);

            _readerHost.Description.Behaviors.Add(errorBehaviorReader);
            if (throttling != null)
                _readerHost.Description.Behaviors.Add(throttling);

            var serviceCredentialRecorder = new ServiceCredentials();
            serviceCredentialRecorder.UserNameAuthentication.UserNamePasswordValidationMode =
                System.ServiceModel.Security.UserNamePasswordValidationMode.Custom;
            // Recorder clients need FullAccess through RecorderUserValidator.
            serviceCredentialRecorder.UserNameAuthentication.CustomUserNamePasswordValidator =
                new RecorderUserValidator();
            serviceCredentialRecorder.ServiceCertificate.Certificate =
                CertificateHelper.GetCertificate(sslCertificateSubject);
            _importerHost.Description.Behaviors.Add(serviceCredentialRecorder);

            var errorBehaviorRecorder = new ReaderErrorHandlingBehavior();
            _importerHost.Description.Behaviors.Add(errorBehaviorRecorder);
            // ServiceHost adds a ServiceDebugBehavior by default, so Find returns it here; full
            // exception details go into faults for the importer only.
            _importerHost.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;

            if (throttling != null)
                _importerHost.Description.Behaviors.Add(throttling);

            var databaseSettings = DatabaseSettings.Current;
            var factory = new BindingsFactory(BindingsFactory.Schemes.NetTcp);
            var httpsFactory = new BindingsFactory(BindingsFactory.Schemes.Http);
            // The reader's net.tcp endpoint is always added, using the internet port from the
            // database settings.
            _readerHost.AddServiceEndpoint(typeof (IReader), factory.CreateReaderBinding(),
                factory.CreateReaderEndpointUri(databaseSettings.ReaderServerInternetPortNumber));
            
            _logger.InfoFormat("Disable Https? {0}", disableHttps.ToString());
            if (!disableHttps)
            {
                _readerHost.AddServiceEndpoint(typeof (IReader), httpsFactory.CreateReaderBinding(),
                    httpsFactory.CreateReaderEndpointUri(443)); //Use Port 443 for HTTPS
            }

            // The recorder gets a net.tcp endpoint only when a positive port is configured.
            if (databaseSettings.RecorderServerInternetPortNumber > 0)
            {
                _importerHost.AddServiceEndpoint(typeof(IRecorder), factory.CreateRecorderBinding(),
                    factory.CreateRecorderEndpointUri(databaseSettings.RecorderServerInternetPortNumber));
            }

            if (!disableHttps)
            {
                _importerHost.AddServiceEndpoint(typeof(IRecorder), httpsFactory.CreateRecorderBinding(),
                    httpsFactory.CreateRecorderEndpointUri(443)); //Use Port 443 for HTTPS
            }
            
            var waitTimeInMilliseconds = 3000;
            // With 100 tries and 3000 ms waits, the service keeps trying for about five minutes.
            var maxRetries = 100; // total time is maxRetries * waitTimeInMilliseconds

            int i;
            // i counts the attempts started; a success on the first try leaves i at 1, and if
            // every try fails the loop ends with i at 101.
            for (i = 0; i++ < maxRetries; )
            {
                try
                {
                    using (var pst = new CommunicationObjectHelper<IPatientServiceInfo>(
                        ralvaTra.Server.PatientServiceInfo.ConnectToPatientService()))
                    {
                        pst.Service.SetPorts(databaseSettings.ReaderServerIntranetPortNumber,
                            databaseSettings.ReaderServerInternetPortNumber,
                            databaseSettings.RecorderServerIntranetPortNumber,
                            databaseSettings.RecorderServerInternetPortNumber);
                        // Leaving through break disposes the helper and skips the wait below.
                        break;
                    }
                }
                catch (Exception e)
                {
                    _logger.Info("Patient Server SetPorts() Failed ...");
                }

                // The wait follows each failed attempt before the next one.
                Thread.Sleep(waitTimeInMilliseconds);
            }

            if (i >= maxRetries)
            {
                _logger.Error("Could not connect to patient service");
                // The server ends in Error without opening any endpoint.
                Status = ServerStatus.Error;
                return;
            }
            else
            {
                _logger.Info("Connected to Patient Serivice");
            }
            _logger.Debug("Opening Endpoints ...");
            _SendToolTipMessageReady("Opening Endpoints ...");
            // Hosts open only after the patient service has accepted the ports.
            _readerHost.Open();
            _importerHost.Open();
            foreach (var endpoint in _readerHost.Description.Endpoints)
                _logger.Info("Listening @ " + endpoint.Name + " on " + endpoint.Address);
            foreach (var endpoint in _importerHost.Description.Endpoints)
                _logger.Info("Listening @ " + endpoint.Name + " on " + endpoint.Address);
            _logger.Debug("Endpoints Opened!");

            // Errors while opening the video host are logged inside the method and do not stop the
            // reader and importer.
            _OpenVideoStreamHost(factory, httpsFactory, databaseSettings.ReaderServerInternetPortNumber,
                disableHttps, throttling, sslCertificateSubject);

            _logger.Debug("Connecting to Patient Service!");
            _SendToolTipMessageReady("Connecting to patient server ...");
            _SendToolTipMessageReady("Ready");
        }

        private void _importerHost_Closed(object sender, EventArgs e)
        {
            _logger.Info("ImporterHost Closed");
        }

        private void _importerHost_Opened(object sender, EventArgs e)
        {
            _logger.Info("ImporterHost Opened");
        }

        private void _importerHost_Faulted(object sender, EventArgs e)
        {
            _logger.Error(" The ONLINE IMPORTER WCF service has faulted:");
            if (e != null)
                _logger.Error(e.ToString());
        }
        
        /// <summary>
        /// Adds a net.tcp video endpoint when the port is positive and an HTTPS one on 443 unless
        /// disabled, checks clients with RemoteUserValidator and then opens the host. Any exception
        /// is logged and swallowed.
        /// </summary>
        protected virtual void _OpenVideoStreamHost(BindingsFactory factory, BindingsFactory httpsFactory, int portNumber,
            bool disableHttps, ServiceThrottlingBehavior throttling, string sslCertificateSubject)
        {
            try
            {
                _videoInstanceProviderLogics = new ralvaTra.Signum.Server.Video.VideoInstanceProviderLogics();
                _videoHost = new ralvaTra.Signum.Server.Video.VideoStreamHost(_videoInstanceProviderLogics);
                if (throttling != null)
                    _videoHost.Description.Behaviors.Add(throttling);

                if (portNumber > 0)
                {
                    _videoHost.AddServiceEndpoint(
                        typeof(Toolbox.VideoService.IVideoPlayService),
                        factory.CreateVideoSourceBinding(),
                        factory.CreateVideoSourceEndpointUri(portNumber)
                        );
                }
                
                if (!disableHttps)
                {
                    _videoHost.AddServiceEndpoint(
                        typeof(Toolbox.VideoService.IVideoPlayService),
                        httpsFactory.CreateVideoSourceBinding(),
                        httpsFactory.CreateVideoSourceEndpointUri(443)); //Use Port 443 for HTTPS
                }
                var serviceCredential = new ServiceCredentials();
                serviceCredential.UserNameAuthentication.UserNamePasswordValidationMode =
                    System.ServiceModel.Security.UserNamePasswordValidationMode.Custom;
                serviceCredential.UserNameAuthentication.CustomUserNamePasswordValidator =
                    new ralvaTra.Signum.Server.RemoteControl.RemoteUserValidator();
                serviceCredential.ServiceCertificate.Certificate =
                    CertificateHelper.GetCertificate(sslCertificateSubject);
                _videoHost.Description.Behaviors.Add(serviceCredential);

                _videoHost.Open();
                foreach (var endpoint in _videoHost.Description.Endpoints)
                    _logger.Info("Listening @ " + endpoint.Name + " on " + endpoint.Address);
                // Published only after Open succeeds, so Reader sees the provider only while the
                // host is open.
                ralvaTra.Signum.Server.Reader.Reader.VideoProviderLogics = _videoInstanceProviderLogics;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        protected virtual void _CloseVideoStreamHost()
        {
            try
            {
                // Null when the video host was never created.
                if (_videoHost == null)
                    return;
                _videoHost.CleanupAndClose();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// The reader, importer and video hosts are closed here; a Close failure falls back to Abort so
        /// the host is not left half-open.
        /// </summary>
        protected override void _Stop()
        {
            _readerHost.CloseCommunicationObject();
            _importerHost.CloseCommunicationObject();
            _CloseVideoStreamHost();
        }

        /// <summary>
        /// Name this server reports through ServerLogicsBase.
        /// </summary>
        public override string ServerName => "Signum.Reader.Server";

        #endregion
    }
    /// <summary>
    /// Clients must hold at least the Review access level.
    /// </summary>
    class ReaderUserValidator : UserValidatorBase
    {
        protected override AccessLevel _RequiredAccessLevel => AccessLevel.Review;
    }
    /// <summary>
    /// Clients must hold FullAccess.
    /// </summary>
    class RecorderUserValidator : UserValidatorBase
    {
        protected override AccessLevel _RequiredAccessLevel => AccessLevel.FullAccess;
    }
    /// <summary>
    /// Treats the WCF user name as an access code, which must be a GUID that the patient service
    /// knows. The password must be empty.
    /// </summary>
    class UserValidatorBase : System.IdentityModel.Selectors.UserNamePasswordValidator
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(UserValidatorBase));
        protected virtual AccessLevel _RequiredAccessLevel => AccessLevel.Review;

        public override void Validate(string accesscode, string password)
        {
            try
            {
                // A blank access code or any non-empty password is rejected at once; the outer
                // catch turns this into a validation failure.
                if ((String.IsNullOrWhiteSpace(accesscode)) || (!String.IsNullOrEmpty(password)))
                {
                    throw new Exception("Access not granted");
                }

                _logger.Debug(String.Format("Validating access code @ {0:f}", DateTime.Now));
                // Connects to the patient service with a 30-second limit; the lambda's return
                // value is not used, and only its exceptions matter.
                var dummy =
                    ralvaTra.Server.PatientServiceInfo.ConnectToPatientService(30.0)
                        .PerformServiceActionAndClose(
                            commObject =>
                            {
                                // A code that is not a GUID makes Guid.Parse throw, which ends as
                                // a SecurityTokenValidationException.
                                var serviceInfo = (commObject as IPatientServiceInfo).ServiceRequestExamInfo(Guid.Parse(accesscode));
                                if (serviceInfo == null)
                                {
                                    throw new Exception("Access not granted");
                                }

                                // Every bit of the required level must be granted: if the required
                                // value were 2, granted 3 passes because 3 & 2 = 2, while granted
                                // 1 fails.
                                if ((serviceInfo.AccessLevelGranted & (int)_RequiredAccessLevel) != (int)_RequiredAccessLevel)
                                {
                                    throw new Exception(String.Format("Insufficient privileges ({0})", (AccessLevel)serviceInfo.AccessLevelGranted));
                                }

                                return true;
                            }
                                           );
            }
            #region catch clause(s)

            catch (System.TimeoutException te)
            {
                // A patient-service timeout becomes a FaultException with a retry message rather
                // than an invalid-code error; this catch must stay ahead of the general one.
                _logger.Warn(
                    "Validating access code failed: The server was unable to contact the patient server within the given timeout.");
                throw new FaultException("The system was unable to authenticate the request. Please try again later. If the problem persists, please contact your administrator.");
            }
            catch (Exception e)
            {
                _logger.Error("Validating access code failed: " + e.Message);
                // Any other failure is reported as an invalid access code, which WCF treats as
                // failed authentication.
                throw new System.IdentityModel.Tokens.SecurityTokenValidationException("Invalid access code: " + e.Message);
            }

            #endregion
        }
    }
}
