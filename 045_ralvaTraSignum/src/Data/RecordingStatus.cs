/*
 * Snapshot of whether recording is ready or running and how long it has run.
 */
using System;

namespace ralvaTra.Signum.Data
{
    public class RecordingStatus
    {
        public bool IsReady { get; set; }

        public bool IsRecording { get; set; }

        public TimeSpan RecordingElapsedTime { get; set; }
    }
}
