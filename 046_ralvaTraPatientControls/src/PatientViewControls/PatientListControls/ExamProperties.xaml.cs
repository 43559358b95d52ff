/*
 * Code-behind for an exam editing panel that passes Save and Cancel clicks to an EditExamViewModel
 * found in the DataContext, and switches its tab control when that view model raises events. Once
 * the DataContext becomes an EditExamViewModel, the control listens for the state's login event,
 * which selects the first tab, and its report-run event, which selects the third tab. Both
 * switches are marshalled onto the UI thread. Selecting the reports tab asks the view model to
 * build its report list. Three dependency properties expose orientation, a reports-tab flag and
 * the Cancel button's enabled state to XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ralvaTra.Patient.ViewModels;
using log4net;

namespace ralvaTra.Patient.Controls.PatientViewControls.PatientListControls
{
    public partial class ExamProperties
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(ExamProperties));

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
            typeof(Orientation), typeof(ExamProperties));

        /// <summary>
        /// Defaults to false, so the flag is off unless a binding or setter changes it.
        /// </summary>
        public static readonly DependencyProperty HideReportsAndDocsTabProperty =
            DependencyProperty.Register("HideReportsAndDocsTab",
                typeof(bool), typeof(ExamProperties), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to true, so Cancel starts enabled.
        /// </summary>
        public static readonly DependencyProperty IsCancelButtonEnabledProperty
            = DependencyProperty.Register("IsCancelButtonEnabled",
                typeof(bool), typeof(ExamProperties), new PropertyMetadata(true));

        public ExamProperties()
        {
            InitializeComponent();
            DataContextChanged += _DataContextChanged;
        }

        /// <summary>
        /// The null-conditional call makes the click do nothing when the DataContext is absent or
        /// of another type.
        /// </summary>
        private void _SaveClick(object sender, RoutedEventArgs e)
        {
            (DataContext as EditExamViewModel)?.ExecuteSave();
        }

        private void _CancelClick(object sender, RoutedEventArgs e)
        {
            (DataContext as EditExamViewModel)?.ExecuteCancel();
        }

        private void _DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This runs on every DataContext change, adding the handlers each time the new context
            // is an EditExamViewModel. The type check alone already rejects null.
            if (DataContext != null && DataContext is EditExamViewModel)
            {
                (DataContext as EditExamViewModel).State.LoginViewModel.LoggedIn += _LoginViewModelLoggedIn;
                (DataContext as EditExamViewModel).State.RunReport += _StateRunReport;
            }
        }

        private void _StateRunReport(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs the selection on the UI thread even when the event comes from
            // another thread, and it blocks the caller until the selection is done.
            Dispatcher.Invoke(new Action(() =>
            {
                PART_ExamPropertiesTab.SelectedIndex = 2;
            }));
        }

        private void _LoginViewModelLoggedIn(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                PART_ExamPropertiesTab.SelectedIndex = 0;
            }));
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public bool HideReportsAndDocsTab
        {
            get => (bool)GetValue(HideReportsAndDocsTabProperty);
            set => SetValue(HideReportsAndDocsTabProperty, value);
        }

        public bool IsCancelButtonEnabled
        {
            get => (bool)GetValue(IsCancelButtonEnabledProperty);
            set => SetValue(IsCancelButtonEnabledProperty, value);
        }

        private void TabControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Exceptions from building the report list are logged instead of propagated, so a failure
        /// leaves the tab selected without crashing the UI.
        /// </summary>
        private void _ReportsSelected(object sender, RoutedEventArgs e)
        {
            try
            {
                var evm = DataContext as EditExamViewModel;
                if (evm == null)
                    return;

                evm.CreateReportListViewModel();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
