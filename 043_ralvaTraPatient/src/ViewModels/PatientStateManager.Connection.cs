using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows.Media;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// Connecting to and disconnecting from the local patient client, the licence client, the exit
    /// check and the application's template colour.
    /// </summary>
    public partial class PatientStateManager
    {
        // a Color; typed object so that the class loads where WPF is missing (Mono)
        private object _mainTemplateColor;

        /// <summary>
        /// The application's main template colour (set by the application at start).
        /// </summary>
        public Color MainTemplateColor
        {
            get { return _mainTemplateColor == null ? default(Color) : (Color)_mainTemplateColor; }
            set { _mainTemplateColor = value; }
        }

        /// <summary>
        /// Connects to the local patient client; a failure is reported through Error.
        /// </summary>
        public void InitializeConnection()
        {
            try
            {
                _ConnectToPatientClient();
            }
            catch (Exception ex)
            {
                Error = ex;
            }
        }

        /// <summary>
        /// Logs out (when logged in) and drops the channel to the local patient client.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (LoginViewModel != null && LoginViewModel.IsLoggedIn)
                    LoginViewModel.ExecuteLogout();
            }
            finally
            {
                var channel = _PatientClient as ICommunicationObject;
                if (channel != null)
                {
                    channel.Abort();
                    _PatientClient = null;
                }
            }
        }

        // set once the application has started to close (SetClosing, called on exit)
        private bool _isClosing;

        public void SetClosing()
        {
            _isClosing = true;
        }

        public bool CanExit
        {
            get { return PreventFromExiting.Length == 0; }
        }

        /// <summary>
        /// The messages of what keeps the application from exiting, one a line.
        /// </summary>
        public string PreventFromExitingMessage
        {
            get { return string.Join(Environment.NewLine, PreventFromExiting.Select(p => p.Message)); }
        }

        private LicenseClient _licenseClient;
        /// <summary>
        /// The licensed features; read from the server at each login.
        /// </summary>
        public LicenseClient LicenseClient
        {
            get { return _licenseClient ?? (_licenseClient = _CreateLicenseClient(_PatientData)); }
        }

        protected virtual LicenseClient _CreateLicenseClient(IPatientData source)
        {
            return new LicenseClient(source);
        }

        /// <summary>
        /// The hints the reader's state managers test for.
        /// </summary>
        public static class RefreshHints
        {
            public const RefreshHint Patient = RefreshHint.Patient;
            public const RefreshHint Exam = RefreshHint.Exams;
        }

        /// <summary>
        /// Raised each time the state becomes ready (IsReady set to true).
        /// </summary>
        public event Action Ready;

        /// <summary>
        /// All user groups (the loaded static data).
        /// </summary>
        public IEnumerable<UserGroup> GetUserGroups()
        {
            return UserGroups;
        }

        /// <summary>
        /// The address (and identity) of the remote server the local patient client syncs with.
        /// </summary>
        public string GetRemoteServerUrl(out string identity)
        {
            return _PatientClient.GetRemoteServerUrl(out identity);
        }

        /// <summary>
        /// An access code to the remote server's configuration cache.
        /// </summary>
        public Guid RequestRemoteCacheAccess()
        {
            return _PatientClient.RequestRemoteConfigCacheAccess();
        }

        /// <summary>
        /// Raised by OpenReport: the views of the current exam switch to its reports.
        /// </summary>
        public event EventHandler RunReport;

        public void OpenReport()
        {
            RunReport?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The server's licence serial number.
        /// </summary>
        public string SerialNumber
        {
            get { return _PatientData.GetSerialNumber(); }
        }

        /// <summary>
        /// As GetCurrentComputerBed, but never null: without a bed of its own this computer is
        /// named by its host name (empty bed id).
        /// </summary>
        public Bed GetCurrentComputerBed2()
        {
            return GetCurrentComputerBed() ?? new Bed { BedId = Guid.Empty, BedName = Tools.GetLocalhostFQDN() };
        }
    }
}
