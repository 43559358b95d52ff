using System;
using System.Collections.Concurrent;
using log4net;

namespace ralvaTra.Signum.Server.Video
{
    /// <summary>
    /// Keeps the video stream proxies of the open readers by their unique endpoint id, so a video
    /// request carrying that id (header "UniqueEndpointId") reaches the reader's proxy.
    /// </summary>
    public class VideoInstanceProviderLogics
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(VideoInstanceProviderLogics));
        private readonly ConcurrentDictionary<Guid, VideoStreamProxy> _instances = new ConcurrentDictionary<Guid, VideoStreamProxy>();

        public void AddInstance(VideoStreamProxy proxy)
        {
            _instances[proxy.UniqueStreamId] = proxy;
        }

        /// <summary>An unknown id gets a new proxy, registered under its own id.</summary>
        public VideoStreamProxy GetInstance(Guid uniqueEndpointId)
        {
            VideoStreamProxy proxy;
            if (_instances.TryGetValue(uniqueEndpointId, out proxy))
                return proxy;
            proxy = new VideoStreamProxy();
            AddInstance(proxy);
            return proxy;
        }

        public void ReleaseInstance(VideoStreamProxy proxy)
        {
            if (proxy == null)
                return;
            VideoStreamProxy removed;
            if (_instances.TryRemove(proxy.UniqueStreamId, out removed))
            {
                _logger.Info("Video stream released: " + proxy.UniqueStreamId);
                removed.Cleanup();
            }
        }

        public void CleanupAll()
        {
            foreach (var proxy in _instances.Values)
                ReleaseInstance(proxy);
        }
    }
}
