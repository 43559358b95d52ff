/*
 * Hosts the video stream proxy service: before opening, it gives every endpoint an instance
 * provider backed by the shared logics, and it releases all registered proxies before closing.
 */
using System;
using System.ServiceModel;
using log4net;

namespace ralvaTra.Signum.Server.Video
{
    /// <summary>
    /// Service host of the video stream proxies: every endpoint gets its instance from
    /// VideoInstanceProviderLogics through VideoStreamInstanceProvider.
    /// </summary>
    public class VideoStreamHost : ServiceHost
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(VideoStreamHost));
        private readonly VideoInstanceProviderLogics _logics;

        public VideoStreamHost(VideoInstanceProviderLogics logics, params Uri[] baseAddresses)
            : base(typeof(VideoStreamProxy), baseAddresses)
        {
            _logics = logics;
        }

        protected override void OnOpening()
        {
            // Added before base.OnOpening, so the behaviors are already on each contract when the
            // host builds its runtime on open.
            foreach (var endpoint in Description.Endpoints)
                endpoint.Contract.Behaviors.Add(new VideoStreamInstanceProvider(_logics));
            base.OnOpening();
        }

        public void CleanupAndClose()
        {
            // A failed cleanup is only logged, so Close still runs; null logics skips the cleanup.
            try
            {
                _logics?.CleanupAll();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            Close();
        }
    }
}
