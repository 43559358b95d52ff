/*
 * Toolbar for report editing; its code-behind marks the current report as needing a save when the
 * justify-alignment part is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ralvaTra.Patient.ViewModels.Admin.Report;

namespace ralvaTra.Patient.Controls.CommonControls
{
    /// <summary>
    /// Interaction logic for ReportToolbar.xaml
    /// </summary>
    public partial class ReportToolbar : UserControl
    {
		#region Constructor
		public ReportToolbar()
        {
            this.InitializeComponent();
        }
        #endregion


        #region Private Methods
        private void PART_AlignJustify_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _NeedSave();
        }

        /// <summary>
        /// Sets NeedSave on whichever report view model is the DataContext, checking
        /// ReportEditViewModel before ReportResultViewModel; any other DataContext is left
        /// untouched.
        /// </summary>
        private void _NeedSave()
        {
            if(this.DataContext is ReportEditViewModel reportEditViewModel)
            {
                reportEditViewModel.NeedSave = true;
            }
            else if (this.DataContext is ViewModels.ReportResultViewModel reportResultViewModel)
            {
                reportResultViewModel.NeedSave = true;
            }
        }
        #endregion
    }
}
