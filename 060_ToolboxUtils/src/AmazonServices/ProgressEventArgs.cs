/*
 * Event data carrying an integer progress value; S3Transfer fills it with the percentage done.
 */
using System;

namespace Toolbox.Utils.AmazonServices
{
    public class ProgressEventArgs : EventArgs
    {
        public int Progress { get; private set; }

        public ProgressEventArgs(int progress)
        {
            Progress = progress;
        }
    }
}
