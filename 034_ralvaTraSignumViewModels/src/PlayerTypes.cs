using System;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Player ids of the players the player manager runs (IPlayer.PlayerId), so a player can be
    /// recognised by kind. Only compared at run time, never stored.
    /// </summary>
    public static class PlayerTypes
    {
        public static readonly Guid ReviewFENVEZAPlayerId = new Guid("dfa3f6b3-080e-40ad-a93d-226bd6d3098e");
        public static readonly Guid VideoPlayerId = new Guid("5ca5dfea-0764-4a1b-896c-7e6f4bd6363f");
        public static readonly Guid MapPlayerId = new Guid("bc6ff675-13fd-4928-bd29-57453deeff86");
    }

    /// <summary>
    /// The overviews whose visibility the misc toolbar keeps.
    /// </summary>
    public enum Overviews
    {
        ZoomOverview,
        TimeScaleOverview,
        EventsOverview,
        PVCEventsOverview,
        VideoOverview
    }

    /// <summary>
    /// The panels that can be pinned or popped up.
    /// </summary>
    public enum PinnableControls
    {
        EventPalette,
        EventList,
        MeasurementTools
    }
}
