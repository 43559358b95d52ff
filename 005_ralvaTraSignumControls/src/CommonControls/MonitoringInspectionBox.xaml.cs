/*
 * Code-behind for an inspection box shown as the direct content of a Window. Save and Cancel set
 * that window's DialogResult to true or false and close it, and the save button starts hidden.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.CommonControls
{
    /// <summary>
    /// Interaction logic for MonitoringInspectionBox.xaml
    /// </summary>
    public partial class MonitoringInspectionBox : UserControl
    {
        public MonitoringInspectionBox(bool canModify = false)
        {
            InitializeComponent();

            PART_AnnotationSaveButton.Visibility = Visibility.Hidden;
        }


        private void _SaveButtonClick(object sender, RoutedEventArgs e)
        {
            (this.Parent as Window).DialogResult = true;
            (this.Parent as Window).Close();
        }

        private void _CancelButtonClick(object sender, RoutedEventArgs e)
        {
            (this.Parent as Window).DialogResult = false;
            (this.Parent as Window).Close();
        }
    }
}
