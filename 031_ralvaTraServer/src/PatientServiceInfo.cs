/*
 * Builds WCF client channels to the patient service over a local named pipe, either directly or by
 * retrying until a ping succeeds. Every channel comes from one shared static factory guarded by a
 * lock. That factory is reused while it is open and aimed at the same pipe. Otherwise it is
 * rebuilt with a transport-secured binding whose size quotas and timeouts are raised.
 */
using System;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Server
{
    public static class PatientServiceInfo
    {
        const string NamedPipeBaseAddress = "net.pipe://localhost/ieeg/";
        const string NamedPipeName = "PatientServiceInfo";

        static Uri _PatientServiceAddress
        {
            get
            {
                return new Uri(NamedPipeBaseAddress + NamedPipeName);
            }
        }
        
        static readonly object _factoryLock = new object();
        
        /// <summary>
        /// Shared by all callers; it is read and replaced only inside _factoryLock.
        /// </summary>
        static ChannelFactory<IPatientServiceInfo> _channelFactory;
        
        /// <summary>
        /// A null name connects to the default pipe; the channel is returned without a ping, so an
        /// unreachable service shows up only on the first call.
        /// </summary>
        public static IPatientServiceInfo ConnectToPatientService(string namedPipeName=null)
        {
            return _CreateChannel(namedPipeName);
        }
        
        public static IPatientServiceInfo ConnectToPatientService(double timeout)
        {
            // Counts attempts, not seconds: with timeout 3 the loop tries four times (retries 1 to
            // 4), sleeping one second after each failure, and a timeout of 0 or less still tries
            // once.
            double retries = 0;
            Exception lastConnectException = null;
            
            do
            {
                try
                {
                    retries++;
                    IPatientServiceInfo channel = _CreateChannel(null);
                    // test namedpipe connection
                    channel.Ping();
                    return channel;
                }
                catch(Exception e)
                {
                    lastConnectException = e;
                    Thread.Sleep(1000);
                }
            } while(retries <= timeout);
            // The last connection failure is kept as the inner exception.
            throw new TimeoutException(
                "Could not connect to patient service within the specified timeout", lastConnectException);
        }
        
        private static IPatientServiceInfo _CreateChannel(string namedPipeName=null)
        {
            return _GetChannelFactory(namedPipeName).CreateChannel();
        }
        static ChannelFactory<IPatientServiceInfo> _GetChannelFactory(string namedPipeName=null)
        {
            lock(_factoryLock)
            {
                // Only an opened factory is reused; one that is faulted or closed is replaced.
                // A cached factory is reused only while it points at the requested pipe.
                Uri uri = namedPipeName != null ? new Uri(NamedPipeBaseAddress+namedPipeName) : _PatientServiceAddress;
                if(_channelFactory != null && _channelFactory.State == CommunicationState.Opened
                    && _channelFactory.Endpoint.Address.Uri == uri)
                    return _channelFactory;
                    
                // These raised quotas and ten-minute timeouts let very large messages and slow
                // calls pass.
                var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
                binding.MaxReceivedMessageSize = int.MaxValue - 1;
                binding.MaxBufferPoolSize = int.MaxValue - 1;
                binding.ReceiveTimeout = TimeSpan.FromMinutes(10);
                binding.SendTimeout = TimeSpan.FromMinutes(10);
                binding.ReaderQuotas.MaxArrayLength = int.MaxValue - 1;
                binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue - 1;
                binding.ReaderQuotas.MaxStringContentLength = int.MaxValue - 1;
                binding.ReaderQuotas.MaxDepth = int.MaxValue - 1;
                var address = new EndpointAddress(uri);
                return _channelFactory = new ChannelFactory<IPatientServiceInfo>(binding, address);
            }
        }
    }
}
