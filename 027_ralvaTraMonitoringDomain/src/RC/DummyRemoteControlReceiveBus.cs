/*
 * Declares both events but never raises them, so subscribers receive no settings.
 */
using System;

namespace ralvaTra.Monitoring.Domain.RC
{
    public class DummyRemoteControlReceiveBus : IRemoteControlReceiveBus
    {
        public event EventHandler<ThumbnailSettings> SetThumbnailSettings;
        public event EventHandler<RCViewMode> SetViewMode;
    }
}
