/*
 * Lets a double click on the exam space grid set the view model's selected exam space to the
 * grid's current selection, or to null when nothing is selected or the selection is not an
 * ExamSpace.
 */
using System.Windows.Controls;
using System.Windows.Input;
using ralvaTra.Monitoring.CentralMonitor.ViewModels.Settings;

namespace ralvaTra.Monitoring.CentralMonitor.Controls.SettingsView
{
    public partial class ExamSpacesCollection
    {
        public ExamSpacesCollection()
        {
            InitializeComponent();
        }

        private void Control_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is ExamSpaceViewModel)
            {
                var context = (ExamSpaceViewModel)DataContext;
                context.SelectedExamSpace = AssingExamSpacesGrid.SelectedItem as ExamSpace;
            }
        }
    }
}
