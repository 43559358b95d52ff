/*
 * Tracks a count of completed steps against a total, plus a status text, raising a change
 * notification through the base class each time one of them is set.
 */
using System;

namespace Toolbox.Utils
{
    public class ProgressTracker : NotifyPropertyChanged
    {
        private int _range;
        private int _progress;
        private string _statusMessage;

        public ProgressTracker(int range)
        {
            Range = range;
            _progress = 0;
        }

        public int Range
        {
            get { return _range; }
            set { _range = value; _SendPropertyChanged("Range"); }
        }

        public int Progress
        {
            get { return _progress; }
            set { _progress = value; _SendPropertyChanged("Progress"); }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set { _statusMessage = value; _SendPropertyChanged("StatusMessage"); }
        }

        /// <summary>
        /// Increments through the Progress setter so listeners get the notification; nothing caps
        /// Progress at Range.
        /// </summary>
        public void Andvance()
        {
            Progress++;
        }
    }
}
