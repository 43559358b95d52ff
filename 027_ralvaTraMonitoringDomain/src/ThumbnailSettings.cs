/*
 * Settings object returned by GetThumbnailSettings and sent by SetThumbnailSettings across the
 * named pipes.
 */
namespace ralvaTra.Monitoring.Domain
{
    public class ThumbnailSettings
    {
        public bool ShowFenveza { get; set; }

        public bool ShowVideo { get; set; }

        public bool ShowTrends { get; set; }

        public bool ShowMinimizeButton { get; set; }

        public RCViewMode ViewMode { get; set; }
    }
}
