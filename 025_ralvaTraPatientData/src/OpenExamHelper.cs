using System;
using System.ServiceModel;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// The IOpenExam named pipe of a running reader, one per Windows user.
    /// </summary>
    public static class OpenExamHelper
    {
        private static Uri _Address
        {
            get { return new Uri("net.pipe://localhost/ieeg/openexam/" + Environment.UserName); }
        }

        /// <summary>
        /// A channel to the reader of this user, or null when no reader listens.
        /// </summary>
        public static IOpenExam Connect()
        {
            var factory = new ChannelFactory<IOpenExam>(new NetNamedPipeBinding(), new EndpointAddress(_Address));
            try
            {
                var channel = factory.CreateChannel();
                if (channel.IsAlive())
                {
                    return channel;
                }
            }
            catch (CommunicationException) { }
            catch (TimeoutException) { }
            factory.Abort();
            return null;
        }

        /// <summary>
        /// Hosts T (the reader's IOpenExam) on this user's pipe and opens it.
        /// </summary>
        public static ServiceHost CreateOpenExamPipe<T>() where T : IOpenExam
        {
            var host = new ServiceHost(typeof(T));
            host.AddServiceEndpoint(typeof(IOpenExam), new NetNamedPipeBinding(), _Address);
            host.Open();
            return host;
        }
    }
}
