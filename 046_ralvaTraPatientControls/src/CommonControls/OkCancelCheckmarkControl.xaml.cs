/*
 * Code-behind for an OK/cancel control with a checkmark, where clicking either wired button ends
 * the hosting dialog with a result.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.CommonControls
{
    /// <summary>
    /// Interaction logic for OkCancelCheckmarkControl.xaml
    /// </summary>
    public partial class OkCancelCheckmarkControl : UserControl
    {
        public OkCancelCheckmarkControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Expects to be the direct content of a Window, since Parent is cast to Window; a cancel
        /// button gives false and any other button, such as OK, gives true.
        /// </summary>
        private void _ButtonClicked(object sender, RoutedEventArgs e)
        {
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
