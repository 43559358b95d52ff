/*
 * Code-behind for an OK/cancel control that closes its hosting Window with a result chosen by
 * which button was clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.CommonControls
{
    public partial class OkCancelControl : UserControl
    {
        public OkCancelControl()
        {
            InitializeComponent();
        }

        private void _ButtonClicked(object sender, RoutedEventArgs e)
        {
			// IsCancel tells the buttons apart: cancel gives false, any other gives true.
			if ((sender as Button).IsCancel)
			{
                (Parent as Window).DialogResult = false;
                (Parent as Window).Close();
			}
			else
			{
                (Parent as Window).DialogResult = true;
                (Parent as Window).Close();
            }
        }
    }
}
