/*
 * Describes compression progress to event subscribers: the current file's number, name and
 * progress, the overall progress, and the total file count.
 */
using System;

namespace Toolbox.Utils
{
    public class CompressProgressEventArgs : EventArgs
    {
        public int CurrentFileNumber  { get; set; }
        public string CurrentFileName { get; set; }

        public double CurrentFileCompressionProgress { get;  set; }
        public double TotalCompressionProgress { get; set; }

        public int FileCount { get; set;}
    }
}
