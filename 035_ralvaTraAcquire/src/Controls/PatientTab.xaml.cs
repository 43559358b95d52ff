/*
 * Fills the patient ID auto-complete list by running the view model's patient search with the text
 * being populated.
 */
using System.Windows;
using System.Windows.Controls;

using ralvaTra.Acquire.ViewModels;

namespace ralvaTra.Acquire.Controls
    {
    /// <summary>
    /// PatientTab.xaml の相互作用ロジック
    /// </summary>
    public partial class PatientTab : UserControl
        {
        public PatientTab()
            {
            InitializeComponent();
            }

        private void _PatientIdPopulating(object sender, PopulatingEventArgs e)
            {
            // Get vm and use it to populate via it's search command
            var vm = (SelectPatientViewModel)DataContext;

            if (vm.SearchPatientCommand.CanExecute(e.Parameter))
                {
                vm.SearchPatientCommand.Execute(e.Parameter);
                }

            // Assigned even when the search could not execute, so the list falls back to whatever
            // the view model already held.
            PART_PatientId.ItemsSource = vm.EnterPatientAvailablePatients;
            PART_PatientId.PopulateComplete();
            }
        }
    }
