/*
 * Opens a WCF channel to the desktop patient server and acts as its patient data source, checking
 * both the user's credentials and the workstation's licence before the object is usable. The
 * constructor builds the binding and endpoint from the desktop connection and sets certificate and
 * user-name credentials. It then creates the channel, makes a first Connected call that carries
 * the session headers, and compares the licence product code with the list from the derived class.
 * Any failure in that part aborts the channel factory and rethrows, so a failed login leaves no
 * channel behind; Logout aborts the factory as well.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using log4net;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Data.License;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Patient.ViewModels.Logics;
using Toolbox.Utils;

namespace ralvaTra.Patient.Desktop.Logics
{
    /// <summary>
    /// The patient data of the desktop patient server that runs on this workstation: a channel to it
    /// (ConnectionsViewModel.DesktopConnection, the default patient port when it names none), opened
    /// with the user's credentials. The workstation's licence (in its patient database) must be for
    /// one of this program's products.
    /// </summary>
    public abstract class DesktopPatientData : PatientDataSource
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DesktopPatientData));
        private readonly ChannelFactory<IPatientData> _channelFactory;

        protected DesktopPatientData(Guid sessionId, string username, string password)
        {
            IConnection connection = ConnectionsViewModel.DesktopConnection;
            var factory = new BindingsFactory(connection.ConnectionScheme, true, false);
            // A port of 0 means none is configured, so the endpoint uses the default TCP port on
            // the connection's host.
            var address = new EndpointAddress(
                factory.CreatePatientEndpointUri(connection.Port == 0 ? BindingsFactory.DefaultTcpPort : connection.Port, connection.Host),
                new DnsEndpointIdentity(connection.Identity));
            _channelFactory = new ChannelFactory<IPatientData>(factory.CreatePatientBinding(), address);
            // Server certificates are checked by a custom validator instead of the default
            // validation.
            _channelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
            _channelFactory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = new FenmerioClientCertificateValidator();
            _channelFactory.Credentials.UserName.UserName = username;
            _channelFactory.Credentials.UserName.Password = password;
            // Raises the object-graph limit on every contract operation, so large patient data
            // results are not rejected because of their item count.
            foreach (OperationDescription op in _channelFactory.Endpoint.Contract.Operations)
                op.Behaviors.Find<DataContractSerializerOperationBehavior>().MaxItemsInObjectGraph = int.MaxValue - 1;
            DataSource = _channelFactory.CreateChannel();

            try
            {
                // The session id and client version travel with the session's first call.
                using (new OperationContextScope((IContextChannel)DataSource))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader("ClientId", "http://client-headers.example", sessionId.ToString("d")));
                    OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader("ClientVersion", "http://ieeg.fenmerio.com", Tools.BuildNumber));
                    // When Connected returns false, the credentials are taken as rejected and the
                    // failure is raised as a login fault.
                    if (!DataSource.Connected())
                        throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.InvalidUserNameOrPassword, null, "InvalidUserNameOrPassword", null, null));
                }
                // The licence is checked only after the server has accepted the user.
                _CheckProductCode();
            }
            catch
            {
                _channelFactory.Abort();
                throw;
            }
        }

        /// <summary>
        /// The licence product codes (system variants) this program runs with.
        /// </summary>
        protected abstract string[] _GetValidProductCodes();

        private void _CheckProductCode()
        {
            string schema, signature;
            NoEFdbPatman.GetLicense(out schema, out signature);
            var license = new LicenseHelper();
            license.LoadLicense(schema, signature);
            string productCode = license.GetSystemVariantProductCode();
            // A null code, which is logged as no product, fails this check unless the valid list
            // contains null.
            if (!_GetValidProductCodes().Contains(productCode))
            {
                _logger.Warn("The desktop server's licence is for " + (productCode ?? "no product"));
                throw new FaultException<LoginFault>(new LoginFault(LoginFaultTypes.UnknownFault, "The licence of this workstation is not valid for this program", null, null, null));
            }
        }

        public override void Logout()
        {
            try
            {
                base.Logout();
            }
            finally
            {
                // Abort sits in finally, so the factory is closed even when the base logout
                // throws.
                _channelFactory.Abort();
            }
        }
    }
}
