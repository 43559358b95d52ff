/*
 * Event data that carries the exception behind a video stream error.
 */
using System;

namespace Toolbox.VideoService
{
    public class VideoStreamErrorEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }
}
