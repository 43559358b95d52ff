/*
 * Supplies the named-pipe binding and the local endpoint address for the PatientNervusWrapper
 * service, so client and service build matching settings from one place.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ralvaTra.Patient.Extensions
{
    public static class PatientNervusWrapperPipeHelper
    {
        public static Binding CreateBinding(bool client)
        {
            // Security mode None applies no transport signing, encryption or Windows
            // authentication on the pipe.
            NetNamedPipeBinding netPipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            netPipeBinding.Name = "PatientNervusWrapperBinding";
            // Buffer and message size caps are set to Int32.MaxValue - 1, effectively lifting them
            // for large payloads.
            netPipeBinding.MaxBufferPoolSize = Int32.MaxValue - 1;
            netPipeBinding.MaxBufferSize = Int32.MaxValue - 1;
            netPipeBinding.MaxReceivedMessageSize = Int32.MaxValue - 1;
            netPipeBinding.ReceiveTimeout = TimeSpan.FromHours(24); 

			// Only clients get a 15-second send timeout; the service side keeps the binding
			// default.
			if (client)
			{
				netPipeBinding.SendTimeout = TimeSpan.FromSeconds(15);
			}

			// Graphs nested deeper than 11 levels are rejected on read, while the string, array
			// and byte quotas are near unlimited.
			netPipeBinding.ReaderQuotas.MaxDepth = 11;
			netPipeBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue - 1;
			netPipeBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue - 1;
			netPipeBinding.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue - 1;
			netPipeBinding.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue - 1;

            return netPipeBinding;
        }

        public static EndpointAddress GetEndpoint()
        {
            return new EndpointAddress("net.pipe://localhost/PatientNervusWrapper");
        }
    }
}
