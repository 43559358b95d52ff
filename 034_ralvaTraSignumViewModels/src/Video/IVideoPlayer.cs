/*
 * A caller opens a url, then drives playback and reads position, duration and progress back from
 * the player. Events carry the player's buffering, media state and error reports back to the
 * caller.
 */
using System;
using System.Windows;
using ralvaTra.Signum.Data;
using Toolbox.Utils.CustomEventArgs;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// A video player that SimpleVideoController drives (WPFVideoPlayer and FenmerioVideoPlayer in
    /// ralvaTra.Signum.Controls create one).
    /// </summary>
    public interface IVideoPlayer : IDisposable
    {
        bool IsPlaying { get; }
        string CurrentUrl { get; set; }
        TimeSpan Position { get; set; }
        TimeSpan Duration { get; }
        TimeSpan StepSize { get; set; }
        double Speed { get; set; }
        double Volume { get; set; }
        double BufferingProgress { get; }
        double DownloadProgress { get; }
        Size? VideoSizeXY { get; }
        bool IsVisible { get; }

        bool Open(string url);
        void Play(TimeSpan? pos);
        void Pause();
        void Stop();
        bool Step(StepDirection direction);

        /// <summary>
        /// These four events and MediaFailed have the same signatures as those of WPF's
        /// MediaElement.
        /// </summary>
        event RoutedEventHandler BufferingEnded;
        event RoutedEventHandler BufferingStarted;
        event RoutedEventHandler MediaEnded;
        event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        event RoutedEventHandler MediaOpened;
        event EventHandler IsVisibleChanged;
        event EventHandler<MessageEventArgs> PlayerError;
        event EventHandler PlaybackStarted;
    }
}
