/*
 * Holds a progress header, a maximum and a current value for binding, and raises a
 * property-changed notification on every assignment, even when the new value equals the old one.
 */
namespace ralvaTra.Signum.ViewModels
{
    public class ProgressViewModel : Toolbox.Utils.NotifyPropertyChanged
    {
        private string _header;
        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                _SendPropertyChanged("Header");
            }
        }

        private int _maximumValue;
        public int MaximumValue
        {
            get { return _maximumValue; }
            set
            {
                _maximumValue = value;
                _SendPropertyChanged("MaximumValue");
            }
        }

        private int _currentValue;
        /// <summary>
        /// Nothing here keeps CurrentValue between zero and MaximumValue; callers set both.
        /// </summary>
        public int CurrentValue
        {
            get { return _currentValue; }
            set
            {
                _currentValue = value;
                _SendPropertyChanged("CurrentValue");
            }
        }
    }
}
