/*
 * Builds WCF bindings and service URLs. CreateBinding copies a message-secured NetTcpBinding into
 * a CustomBinding and widens clock skew on the outer security element and on the
 * secure-conversation bootstrap element. CreateAlternateBinding does the same for a WSHttpBinding.
 * The URL helpers use net.tcp on Port or https on AlternatePort. A net.tcp URL needs the
 * NetTcp-based binding, and an https URL needs an HTTP one. All three bindings raise their size
 * quotas to 2147483646, one below int.MaxValue.
 */
using System;
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Security.Tokens;

namespace Customers.Data
{
    public static class LicenseBindings
    {
        /// <summary>
        /// Port used by the URL helpers when alternate is false. AlternatePort 443 is the standard
        /// HTTPS port.
        /// </summary>
        public const int Port = 22000;
        public const int AlternatePort = 443;

        #region Public methods

        /// <summary>
        /// Clock skew is reachable only on the security binding elements, not on NetTcpBinding
        /// itself, so the binding is copied into a CustomBinding whose elements can be changed.
        /// </summary>
        public static Binding CreateBinding(MessageCredentialType credentials)
        {
            var netTcpMessageBinding = new NetTcpBinding(SecurityMode.Message)
            {
                MaxBufferPoolSize = 2147483646,
                MaxBufferSize = 2147483646,
                MaxReceivedMessageSize = 2147483646,
                Security =
                {
                    Message =
                    {
                        ClientCredentialType = credentials,
                    },
                },
                ReceiveTimeout = TimeSpan.FromHours(10),
                SendTimeout = TimeSpan.FromMinutes(10),
                ReaderQuotas =
                {
                    MaxDepth = 100,
                    MaxStringContentLength = 2147483646,
                    MaxArrayLength = 2147483646,
                    MaxBytesPerRead = 2147483646,
                    MaxNameTableCharCount = 2147483646,
                },
            };
            // Allows twelve hours of clock difference instead of the default five minutes. It is
            // set on the outer element and on the bootstrap element used during the
            // secure-conversation handshake; either one left at the default would still reject
            // skewed messages.
            var tolerance = TimeSpan.FromHours(12);
            var netTcpClientServerBinding = new CustomBinding(netTcpMessageBinding);
            var symmTcpBinding = netTcpClientServerBinding.Elements.Find<SymmetricSecurityBindingElement>();
            symmTcpBinding.LocalClientSettings.MaxClockSkew = tolerance;
            symmTcpBinding.LocalServiceSettings.MaxClockSkew = tolerance;
            // The cast relies on EstablishSecurityContext keeping its default of true, which makes
            // the protection token a secure-conversation token.
            var secureConvertionTokenTcpParams = (SecureConversationSecurityTokenParameters)symmTcpBinding.ProtectionTokenParameters;
            var tokenTcp = secureConvertionTokenTcpParams.BootstrapSecurityBindingElement;
            tokenTcp.LocalClientSettings.MaxClockSkew = tolerance;
            tokenTcp.LocalServiceSettings.MaxClockSkew = tolerance;
            return netTcpClientServerBinding;
        }

        public static Binding CreateAlternateBinding(MessageCredentialType credentials)
        {
            var wsHttpMessageBinding = new WSHttpBinding(SecurityMode.TransportWithMessageCredential)
            {
                MaxBufferPoolSize = 2147483646, 
                MaxReceivedMessageSize = 2147483646,
                Security =
                {
                    Message =
                    {
                        ClientCredentialType = credentials
                    }
                },
                ReceiveTimeout = TimeSpan.FromHours(10),
                SendTimeout = TimeSpan.FromMinutes(10),
                ReaderQuotas =
                {
                    MaxDepth = 100,
                    MaxStringContentLength = 2147483646,
                    MaxArrayLength = 2147483646,
                    MaxBytesPerRead = 2147483646,
                    MaxNameTableCharCount = 2147483646,
                
                },
            };
            var tolerance = TimeSpan.FromHours(12);
            var wsClientServerHttpBinding = new CustomBinding(wsHttpMessageBinding);
            var securityExt = wsClientServerHttpBinding.Elements.Find<TransportSecurityBindingElement>();
            // With transport security, the secure-conversation token is an endorsing supporting
            // token rather than the protection token, so it is looked up there. FirstOrDefault
            // returns null if no such token exists.
            var symmBinding = securityExt.EndpointSupportingTokenParameters.Endorsing.OfType<SecureConversationSecurityTokenParameters>().FirstOrDefault();
            securityExt.LocalClientSettings.MaxClockSkew = tolerance;
            securityExt.LocalServiceSettings.MaxClockSkew = tolerance;
            var secureConversationToken = symmBinding.BootstrapSecurityBindingElement;
            secureConversationToken.LocalClientSettings.MaxClockSkew = tolerance;
            secureConversationToken.LocalServiceSettings.MaxClockSkew = tolerance;
            return wsClientServerHttpBinding;
        }

        /// <summary>
        /// HTTPS with no client credential and no clock-skew change, so no CustomBinding is needed.
        /// </summary>
        public static Binding CreateBasicHttpBinding()
        {
            var basicHttpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport)
            {
                MaxBufferPoolSize = 2147483646,
                MaxReceivedMessageSize = 2147483646,
                Security =
                {
                    Transport =
                    {
                        ClientCredentialType = HttpClientCredentialType.None,
                    },
                },
                ReceiveTimeout = TimeSpan.FromHours(10),
                SendTimeout = TimeSpan.FromMinutes(10),
                ReaderQuotas =
                {
                    MaxDepth = 100,
                    MaxStringContentLength = 2147483646,
                    MaxArrayLength = 2147483646,
                    MaxBytesPerRead = 2147483646,
                    MaxNameTableCharCount = 2147483646,
                },
            };
            
            return basicHttpBinding;
        }

        public static string CreateLicenseServiceUrl(bool alternate, string serverAddress)
        {
            return _GenerateUrl(alternate ? "https" : "net.tcp", serverAddress, alternate ? AlternatePort : Port, "LicenseService");
        }

        public static string CreateCustomerServiceUrl(bool alternate, string serverAddress)
        {
            return _GenerateUrl(alternate ? "https" : "net.tcp", serverAddress, alternate ? AlternatePort : Port, "CustomerService");
        }

        /// <summary>
        /// Always https on port 443, whichever binding the caller otherwise uses.
        /// </summary>
        public static string CreateValidationServiceUrl(string serverAddress)
        {
            return _GenerateUrl("https", serverAddress, AlternatePort, "ValidationService");
        }

        #endregion


        #region Private methods

        /// <summary>
        /// serverAddress is inserted verbatim between the scheme and the port, with no escaping or
        /// check.
        /// </summary>
        private static string _GenerateUrl(string schema, string serverAddress, int port, string urlEndsWith)
        {
            return string.Format("{0}://{1}:{2}/{3}", schema, serverAddress, port, urlEndsWith);
        }
        #endregion
    }
}
