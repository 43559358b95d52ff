/*
 * Code-behind for a visit panel bound to a VisitsViewModel. It returns its tab control to the
 * first tab after each login. When the report list tab is selected, it builds the report list view
 * models and assigns them directly as DataContexts of two report list elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;
using log4net;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    public partial class VisitControl
    {
        private ILog _logger = LogManager.GetLogger(typeof(VisitControl));

        public VisitControl()
        {
            InitializeComponent();
            DataContextChanged += _DataContextChanged;
        }

        private void _DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each change to a VisitsViewModel context adds another LoggedIn handler.
            if (DataContext != null && DataContext is VisitsViewModel)
                (DataContext as VisitsViewModel).State.LoginViewModel.LoggedIn += _LoginViewModelLoggedIn;
        }

        private void _LoginViewModelLoggedIn(object sender, EventArgs e)
        {
            // Invoke marshals the tab reset onto the UI thread in case login is raised elsewhere.
            Dispatcher.Invoke(new Action(() =>
            {
                PART_VisitTab.SelectedIndex = 0;
            }));
        }

        private void _ReportListSelected(object sender, RoutedEventArgs e)
        {
            try
            {
                var visitsVm = DataContext as VisitsViewModel;
                // The view models must be created first, so that both lists below bind to the
                // freshly built instances.
                visitsVm.VisitViewModel.CreateReportListVMs();
                PART_ExamReportList2.DataContext = visitsVm.VisitViewModel.ReportsListViewModel;
                PART_ExamReportList.DataContext = visitsVm.VisitViewModel.VisitReportsListViewModel;
            }
            catch (Exception ex)
            {
                // Any failure while building or assigning the lists is logged and swallowed.
                _logger.Error(ex);
            }
        }
    }
}
