/*
 * Exposes incoming remote-control calls as events for this process to handle.
 */
using System;

namespace ralvaTra.Monitoring.Domain.RC
{
    public interface IRemoteControlReceiveBus
    {
        event EventHandler<ThumbnailSettings> SetThumbnailSettings;

        event EventHandler<RCViewMode> SetViewMode;
    }
}
