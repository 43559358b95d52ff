/*
 * A label, value and brush for one bar of a bound chart; each setter raises a change notification
 * only when it receives a different value.
 */
namespace ralvaTra.Signum.ViewModels
{
    using System.Windows.Media;

    using Toolbox.Utils;

    public class BarItem : NotifyPropertyChanged
    {
        #region Fields
        private string _label;
        private double _value;
        private Brush _color;

        #endregion

        #region Properties
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                if (value != _label)
                {
                    _label = value;
                    _SendPropertyChanged("Label");
                }
            }
        }

        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                // NaN never equals itself, so assigning NaN notifies every time.
                if (value != _value)
                {
                    _value = value;
                    _SendPropertyChanged("Value");
                }
            }
        }

        public Brush Color
        {
            get
            {
                return _color;
            }
            set
            {
                // Brushes are compared by reference, so a new brush instance that looks the same
                // still notifies.
                if (value != _color)
                {
                    _color = value;
                    _SendPropertyChanged("Color");
                }
            }
        }

        #endregion
    }
}
