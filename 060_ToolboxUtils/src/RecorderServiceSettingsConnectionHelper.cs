using System;
using System.ServiceModel;

namespace Toolbox.Utils
{
    /// <summary>
    /// The recorder service's settings service (IRecorderServiceSettings) on a local pipe: hosted by the
    /// recorder service, used by the settings screens.
    /// </summary>
    public static class RecorderServiceSettingsConnectionHelper
    {
        private const string Address = "net.pipe://localhost/ieeg/RecorderServiceSettings";

        private static NetNamedPipeBinding _CreateBinding()
        {
            return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max,
            };
        }

        /// <summary>
        /// Hosts the settings service of type T on the local pipe and opens it.
        /// </summary>
        public static ServiceHost CreateRecorderServiceSettingsPipe<T>() where T : IRecorderServiceSettings
        {
            var host = new ServiceHost(typeof(T));
            host.AddServiceEndpoint(typeof(IRecorderServiceSettings), _CreateBinding(), Address);
            host.Open();
            return host;
        }

        public static IRecorderServiceSettings Connect()
        {
            var factory = new ChannelFactory<IRecorderServiceSettings>(_CreateBinding(), new EndpointAddress(Address));
            var channel = factory.CreateChannel();
            ((IClientChannel)channel).Open();
            return channel;
        }

        public static void Close(IRecorderServiceSettings settings)
        {
            var channel = settings as IClientChannel;
            if (channel == null)
                return;
            try { channel.Close(); }
            catch { channel.Abort(); }
        }
    }
}
