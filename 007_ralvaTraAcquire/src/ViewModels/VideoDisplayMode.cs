namespace ralvaTra.Acquire.ViewModels
{
    [System.Flags]
    public enum VideoDisplayMode
    {
        NoVideo = 0,
        Video1 = 1, 
        Video2 = 2,
        /// <summary>
        /// Video1And2 is 3; VideoAndFENVEZA (4) can be combined with either video flag.
        /// </summary>
        Video1And2 = Video1 | Video2,
        VideoAndFENVEZA = 4,
        /// <summary>
        /// The names the video view uses for its layouts: the first video, the second video, both.
        /// </summary>
        Fullscreen = Video1,
        FullscreenLock = Video2,
        FullscreenFloat = Video1And2
    }
}
