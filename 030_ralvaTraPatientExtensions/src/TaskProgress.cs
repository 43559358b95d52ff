/*
 * Stores a task's progress as a fraction from 0 to 1 plus an error message, raising change
 * notifications for both and for the derived percentage.
 */
using System;
using Toolbox.Utils;

namespace ralvaTra.Patient.Extensions
{
    public class TaskProgress : NotifyPropertyChanged
    {
        #region Attribute

        private double _progress;

        private string _message;

        #endregion

        #region Properties

        public double Progress
        {
            get { return _progress; }
            set
            {
                // Out-of-range values throw before the field changes, so the previous progress is
                // kept.
                if (value < 0 || value > 1) throw new NotSupportedException("The progress value cannot be less than 0 or greater than 1!"); 
                _progress = value;
                _SendPropertyChanged("Progress");
                // ProgressPercentage has no setter of its own, so its change is announced here.
                _SendPropertyChanged("ProgressPercentage");
            }
        }

        public int ProgressPercentage
        {
            // Example: 0.456 gives 45.6, which rounds to 46.
            get { return (int)Math.Round(100 * Progress); }
        }

        public string ErrorMessage
        {
            get { return _message; }
            set
            {
                _message = value;
                _SendPropertyChanged("ErrorMessage");
            }
        }

        #endregion
    }
}
