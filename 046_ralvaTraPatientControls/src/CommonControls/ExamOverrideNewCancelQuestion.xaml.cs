/*
 * Code-behind for a dialog question control: its button handler turns the clicked button into the
 * hosting window's dialog result, then closes that window.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.CommonControls
{
    public partial class ExamOverrideNewCancelQuestion : UserControl
    {
        public ExamOverrideNewCancelQuestion()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A cancel button yields a false result and any other button yields true.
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
