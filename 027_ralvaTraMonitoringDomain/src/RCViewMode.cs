/*
 * View modes carried across both pipe contracts, alone or inside ThumbnailSettings.
 */
namespace ralvaTra.Monitoring.Domain
{
    public enum RCViewMode
    {
        Thumbnail,

        Full,

        StatusBar,

        Normal,

        Intermittent,

        OneMonitor,

        MainMonitor,

        StatusIndicatorsOnly,

        Split,
    }
}
