/*
 * Builds a client channel to the remote reader service and prepares it for use. The address
 * carries a DNS identity from the given string, except for "local", named-pipe localhost or
 * "desktop" connections, which use the plain address. The access code is sent as the user name
 * with an empty password. The service certificate is checked by a custom validator, and a shared
 * TLS callback accepts server certificates that have no policy errors or pass that same validator.
 * Before the channel is returned it is pinged once with a client version header, and a failure
 * there is only logged.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels.Logics;
using ralvaTra.Signum.Data;
using log4net;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    public class ReaderConnectionHelper
    {
        #region Static field .................................................................
        protected static ILog _logger = LogManager.GetLogger(typeof(ReaderConnectionHelper));
        #endregion Static field ..............................................................

        #region Constructor ..................................................................

        /// <summary>
        /// Task service constructor.
        /// </summary>
        public ReaderConnectionHelper()
        {
        }
        #endregion Constructor ...............................................................

        #region Static methods ...............................................................
        /// <summary>
        /// Create a new IReader identity.
        /// </summary>
        /// <param name="url">The url.</param>
        /// <param name="accesscode">The accesscode of the client.</param>
        /// <param name="identity">The server identity (from certificate or remote machine name).</param>
        /// <returns>A new IReader.</returns>
        public static IReader CreateReaderConnection(string url, Guid accesscode, string identity)
        {
            var address = new EndpointAddress(new Uri(url), new DnsEndpointIdentity(identity));
            // The binding factory is given the address scheme, so the same method serves different
            // transports.
            var binder = new BindingsFactory(address.Uri.Scheme, true);

            ChannelFactory<IReader> channelFactory;
            if (url.Equals("local", StringComparison.OrdinalIgnoreCase) ||
                url.StartsWith("net.pipe://localhost", StringComparison.OrdinalIgnoreCase) ||
                identity.Equals("desktop", StringComparison.OrdinalIgnoreCase))
            {
                address = new EndpointAddress(new Uri(url));

                channelFactory = new ChannelFactory<IReader>(binder.CreateReaderBinding(), address);
            }
            else
            {
                channelFactory = new ChannelFactory<IReader>(binder.CreateReaderBinding(), address);
            }

            // Configure the certificate atuhentication.
            channelFactory.Credentials.UserName.UserName = accesscode.ToString("d");
            // The password is empty, so only the access code in the user name identifies the
            // client.
            channelFactory.Credentials.UserName.Password = string.Empty;
            channelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode =
                X509CertificateValidationMode.Custom;
            channelFactory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator =
                new FenmerioClientCertificateValidator();
            // ServicePointManager is static, so this callback applies to every HTTPS connection in
            // the application domain, not just this channel.
            ServicePointManager.ServerCertificateValidationCallback +=
                (sender, cert, chain, sslerror) => sslerror == SslPolicyErrors.None || _IsTrustedServerCertificate(cert);

            // Change MaxItemsInObjectGraph to a much bigger number.
            foreach (var operation in channelFactory.Endpoint.Contract.Operations)
            {
                var behavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                // The DataContractSerializer's default limit on items per object graph is far
                // lower. Raising it on every operation lets large replies deserialize instead of
                // failing.
                behavior.MaxItemsInObjectGraph = int.MaxValue - 1;
            }

            var readerConnection = channelFactory.CreateChannel();

            //To make server version check available on wcf calls from average/recorder.
            //Only tested for desktop but should work for services as well.
            try
            {
                // The scope makes the outgoing header apply only to calls made inside it, which
                // here is the single Ping that carries the build number to the server.
                using (new OperationContextScope(readerConnection as IContextChannel))
                {
                    var messageHeader = MessageHeader.CreateHeader("ClientVersion", "http://ieeg.fenmerio.com", Tools.BuildNumber);
                    OperationContext.Current.OutgoingMessageHeaders.Add(messageHeader);
                    readerConnection.Ping();
                }
            }
            catch (Exception e)
            {
                // The channel is still returned after a failed ping, so the caller gets a channel
                // that has not been checked.
                _logger.Error("CreateReaderConnection - Adding ClientVersionMessageHeader failed.", e);
            }

            return readerConnection;
        }

        /// <summary>
        /// Checks a server certificate with the same validator as the service channel.
        /// </summary>
        private static bool _IsTrustedServerCertificate(X509Certificate cert)
        {
            // A missing certificate is rejected outright.
            if (cert == null)
                return false;

            try
            {
                // The validator takes an X509Certificate2 and signals rejection by throwing. Any
                // exception is logged as a warning and turned into false.
                new FenmerioClientCertificateValidator().Validate(new X509Certificate2(cert));
                return true;
            }
            catch (Exception e)
            {
                _logger.Warn("Server certificate rejected.", e);
                return false;
            }
        }

        #endregion Static methods ............................................................
    }
}
