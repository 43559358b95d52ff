/*
 * Code-behind for a dialog placed directly in a Window. Its button sets the window's DialogResult
 * to true and closes it. It then asks the view model's shared state to refresh visit data for that
 * view model's visit id.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using log4net;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    /// <summary>
    /// Interaction logic for FetchExamDataDialog.xaml
    /// </summary>
    public partial class FetchExamDataDialog : UserControl
    {
        public FetchExamDataDialog()
        {
            this.InitializeComponent();
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
           var window = this.Parent as Window;
            window.DialogResult = true;
            window.Close();
            try
            {
                // Any exception from the refresh notification is swallowed, so the dialog result
                // stays true.
                var viewModel = this.DataContext as FetchExamDataDialogViewModel;
                if (viewModel != null)
                {
                    viewModel.State.LocalPropertyChanged(LocalServiceHint.RefreshVisitData, viewModel.VisitId);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
