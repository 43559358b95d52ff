/*
 * Combo box with its own default style key. Each time it loads, it replaces its ItemsSource with a
 * fixed two-element int array, discarding any source set earlier.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.CommonUI.CustomControls
{
    public class TimePicker : ComboBox
    {
        static TimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePicker), new FrameworkPropertyMetadata(typeof(TimePicker)));
        }

        public TimePicker()
        {
            this.Loaded += new RoutedEventHandler(TimePicker_Loaded);
        }

        void TimePicker_Loaded(object sender, RoutedEventArgs e)
        {
            this.ItemsSource = new [] {1,2};
        }
    }
}
