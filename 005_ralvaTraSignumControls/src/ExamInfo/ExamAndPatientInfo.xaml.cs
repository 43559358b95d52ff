/*
 * Code-behind for a user control with a tab control. Selecting the close tab item switches back to
 * the tab at index 1 and runs the view model's close-demographics command, and becoming visible
 * also selects index 1.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.ExamInfo
{
    /// <summary>
    /// Interaction logic for ExamAndPatientInfo.xaml
    /// </summary>
    public partial class ExamAndPatientInfo : UserControl
    {
        #region Construction

        public ExamAndPatientInfo()
        {
            InitializeComponent();
        }

        void _CloseTabItemSelected(object sender, RoutedEventArgs e)
        {
            PART_CloseTabItem.IsSelected = false;
            PART_ExamInfoTabControl.SelectedIndex = 1;
            (DataContext as ralvaTra.Signum.ViewModels.ExamInfoViewModel).CloseDemographicsViewCommand.Execute(null);
            // Marks the routed event handled so that ancestor elements do not process it.
            e.Handled = true;
        }

        void _IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Visibility == Visibility.Visible)
            {
                PART_ExamInfoTabControl.SelectedIndex = 1;
            }
        }
    }

    #endregion
}
