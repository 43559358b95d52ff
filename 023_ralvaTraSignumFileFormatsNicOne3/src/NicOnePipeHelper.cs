/*
 * Builds the WCF bindings and endpoint addresses shared by the proxy client and its server. Both
 * binding factories hand a named binding to ConfigureBinding, which raises size limits to just
 * under Int32.MaxValue, sets a 24-hour receive timeout and applies the reader quotas. When the
 * caller asks for a client binding, it also adds a 15-second send timeout. GetEndpoint forms a
 * net.pipe address from a GUID, so client and server agree on the address as long as they use the
 * same GUID.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ralvaTra.Signum.FileFormats.NicOne32
{
    public class NicOnePipeHelper
    {
        /// <summary>
        /// TCP variant with port sharing enabled. NicOne32 uses the named-pipe binding instead.
        /// </summary>
        public static Binding CreateNicOneBindingTcp(bool client = false)
        {
            var binding = new NetTcpBinding()
            {
                Name = "NicOneTcpFileformatBinding",
            };

            ConfigureBinding(binding, client);

            return binding;
        }
        
        public static Binding CreateNicOneBinding(bool client = false)
        {
            // Uses Transport security mode for the pipe.
            var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport)
            {
                Name = "NicOneFileformatBinding",
            };

            ConfigureBinding(binding, client);

            return binding;
        }

        private static void ConfigureBinding(Binding binding, bool client)
        {
            if (binding is NetTcpBinding tcpBinding)
            {
                // Large limits let big packets and info blobs cross in a single message.
                tcpBinding.MaxBufferPoolSize = Int32.MaxValue - 1;
                tcpBinding.MaxBufferSize = Int32.MaxValue - 1;
                tcpBinding.MaxReceivedMessageSize = Int32.MaxValue - 1;
                // A long receive timeout keeps idle sessions open while a file stays open.
                tcpBinding.ReceiveTimeout = TimeSpan.FromHours(24.0);
                tcpBinding.PortSharingEnabled = true;
                
                // Only clients get the short send timeout, so a proxy that does not respond fails
                // a call within 15 seconds.
                if(client) tcpBinding.SendTimeout = TimeSpan.FromSeconds(15.0);

                ConfigureReaderQuotas(tcpBinding.ReaderQuotas);
                return;
            }

            if (binding is NetNamedPipeBinding pipeBinding)
            {
                pipeBinding.MaxBufferPoolSize = Int32.MaxValue - 1;
                pipeBinding.MaxBufferSize = Int32.MaxValue - 1;
                pipeBinding.MaxReceivedMessageSize = Int32.MaxValue - 1;
                pipeBinding.ReceiveTimeout = TimeSpan.FromHours(24.0);
                if (client) pipeBinding.SendTimeout = TimeSpan.FromSeconds(15.0);

                ConfigureReaderQuotas(pipeBinding.ReaderQuotas);
            }
        }

        private static void ConfigureReaderQuotas(System.Xml.XmlDictionaryReaderQuotas quotas)
        {
            // XML nesting depth is capped at 11, while string, array, read and name-table limits
            // are effectively unlimited.
            quotas.MaxDepth = 11;
            quotas.MaxStringContentLength = Int32.MaxValue - 1;
            quotas.MaxArrayLength = Int32.MaxValue - 1;
            quotas.MaxBytesPerRead = Int32.MaxValue - 1;
            quotas.MaxNameTableCharCount = Int32.MaxValue - 1;
        }

        public static EndpointAddress GetEndpoint(Guid examId, string protocol = "net.pipe")
        {
            return new EndpointAddress($"{protocol}://localhost/NicOneProxy/{examId}");
        }
    }
}
