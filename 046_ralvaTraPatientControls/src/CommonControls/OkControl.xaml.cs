/*
 * Code-behind for a single-button control that confirms and closes the window hosting it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.CommonControls
{
    public partial class OkControl : UserControl
    {
        public OkControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Always reports success, because DialogResult is set to true.
        /// </summary>
        private void _ButtonClicked(object sender, RoutedEventArgs e)
        {
            (Parent as Window).DialogResult = true;
            (Parent as Window).Close();
        }
    }
}
