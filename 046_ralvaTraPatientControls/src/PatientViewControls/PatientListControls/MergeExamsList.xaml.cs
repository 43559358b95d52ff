/*
 * Supplies the body of an exam-merge dialog. A left click on an editable grid cell is passed to
 * DataGridHelper.SetEditMode, and the merge and cancel buttons close the parent window with
 * DialogResult true or false.
 */
using ralvaTra.Patient.CommonUI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    public partial class MergeExamsList : UserControl
    {
        public MergeExamsList()
        {
            InitializeComponent();
        }

        protected void _PARTDataGridCellPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            // This handler runs in the preview phase, before the cell handles the click itself.
            // Cells that are already editing or are read-only are left alone.
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                DataGridHelper.SetEditMode(cell);
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
        }

        private void _MergeClick(object sender, RoutedEventArgs e)
        {
            // Any exception raised while setting the result or closing is swallowed, and the click
            // then has no effect.
            try
            {
                (this.Parent as Window).DialogResult = true;
                (this.Parent as Window).Close();
            }
            catch
            {
            }
        }

        private void _CancelClick(object sender, RoutedEventArgs e)
        {
            // This mirrors the merge click with false, so the caller's ShowDialog returns false.
            try
            {
                (this.Parent as Window).DialogResult = false;
                (this.Parent as Window).Close();
            }
            catch
            {

            }
        }
    }
}
