namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Which video control the selector shows: a tab index (0, 1, ...) or Remote, under which every
    /// tab is shown (SelectedTabItemToVisibilityConverter).
    /// </summary>
    public static class VideoControlSelector
    {
        public enum CONTROL_STATUS
        {
            Remote = -1
        }
    }
}
