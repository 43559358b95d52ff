/*
 * Hosts opened exams in a tab control and acts as the registered paging and exam-container
 * service, forwarding most operations to an ExamContainerServiceImpl built around PART_Exams. The
 * constructor registers the view in ServiceContainer. It also wires PART_Exams selection and the
 * helper's selection event into one public ContainerItemSelectionChanged event. The exam tabs and
 * the exam list take turns being visible: ChangeExamsVisibility, the preview mouse handler and the
 * visibility-changed handlers collapse one and show the other. Tab index 0 is never kept selected;
 * selection returns to the last other tab.
 */
using ralvaTra.Patient.CommonUI;
using ralvaTra.Patient.Controls;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Localization;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using log4net;
using log4net.Config;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using ralvaTra.Patient.Controls.PatientViewControls.PatientListControls;

namespace ralvaTra.Signum.Controls
{
    public partial class TabbedReaderView : UserControl, IPagingService, IExamContainerService
    {
        // log4net stuff
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TabbedReaderView));

        /// <summary>
        /// Raised with this view as sender when the helper reports a selection change and on every
        /// PART_Exams SelectionChanged, including the one caused by redirecting away from index 0.
        /// </summary>
        public event EventHandler<ContainerItemSelectionChangedEventArgs> ContainerItemSelectionChanged;

        /// <summary>
        /// Does the real tab management; created once in the constructor and used by every
        /// forwarding member below.
        /// </summary>
        private ExamContainerServiceImpl _container;
        /// <summary>
        /// Last selected PART_Exams index other than 0; it starts at 0 until another tab is chosen.
        /// </summary>
        private int _currentSelectedIndex;

        public TabbedReaderView()
        {
            InitializeComponent();
            IsImportViewSelected = false;

            // Other components look up this view through ServiceContainer under both interfaces it
            // implements.
            ServiceContainer.Current.AddService<IPagingService>(this);

            ServiceContainer.Current.AddService<IExamContainerService>(this);

            PART_Exams.SelectionChanged += _TabSelectionChanged;

            // The helper receives the tab control, the tab it must treat as fixed (the exam list
            // tab) and this view's resources.
            _container = new ExamContainerServiceImpl(
                this,
                PART_Exams,
                new TabItem[] { PART_ExamListTabItem },
                Resources);

            _container.ContainerItemSelectionChanged += _ContainerItemSelectionChanged;

        }

        private void _ContainerItemSelectionChanged(object sender, ContainerItemSelectionChangedEventArgs e)
        {
            // The helper's item id is copied into a new args object so subscribers see this view,
            // not the helper, as the sender.
            if (ContainerItemSelectionChanged != null) ContainerItemSelectionChanged.Invoke(this, new ContainerItemSelectionChangedEventArgs(e.ItemId));
        }

        private void _TabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ContainerItemSelectionChanged != null) ContainerItemSelectionChanged.Invoke(this, new ContainerItemSelectionChangedEventArgs(_container.SelectedInstanceId));

            // Example: at tab 2, clicking tab 0 sets the index back to 2; that raises
            // SelectionChanged again with index 2, which equals _currentSelectedIndex, so nothing
            // more happens.
            if (PART_Exams.SelectedIndex == 0) // This is the patient list, never userful.
            {
                PART_Exams.SelectedIndex = _currentSelectedIndex;
            }
            else
            {
                if (_currentSelectedIndex != PART_Exams.SelectedIndex)
                {
                    // Called only when the selected tab really changes, not on the re-entrant call
                    // from the index 0 redirect.
                    Tools.DefragmentLOH();
                    _currentSelectedIndex = PART_Exams.SelectedIndex;
                }
            }
        }

        /// <summary>
        /// These selection flags always read false and ignore assignment.
        /// </summary>
        public bool IsPatientListViewSelected
        {
            get { return false; }
            set { }
        }

        public bool IsScheduleViewSelected
        {
            get { return false; }
            set { }
        }

        public bool IsImportViewSelected
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Reading gives false; assigning true queues selection of the progress tab at
        /// ApplicationIdle priority, so it runs after pending work, and any exception is shown in
        /// an error message box instead of reaching the caller.
        /// </summary>
        public bool IsProgressViewSelected
        {
            get { return false; }
            set
            {
                if (value)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            PART_ProgressTabItem.IsSelected = true;
                        }
                        catch (Exception ex)
                        {
                            ServiceContainer.Current.GetService<IMessageBoxService>().ShowErrorMessage(Strings.MessageBoxErrorCaptionString, ex.ToString(), null);
                        }
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                }
            }
        }

        public void OpenExam(object dataContext, object headerDataContext, ExamContainerService.CloseExamDelegate closeMethod)
        {
            // The wait cursor stays while the exam opens and until the exam tabs are displayed.
            using (new WaitCursor())
            {
                _container.OpenExam(dataContext, headerDataContext, closeMethod);
                ChangeExamsVisibility(true);
            }
        }

        public void ChangeExamsVisibility(bool show)
        {
            // IsVisible is also false when an ancestor is hidden, so a show request can proceed
            // while PART_Exams is already set Visible.
            if (show && PART_Exams.IsVisible )
                    return;
            if (!show && !PART_Exams.IsVisible)
                    return;
            
            if (show)
            {
                PART_ExamList.Visibility = Visibility.Collapsed;
                PART_Exams.Visibility = Visibility.Visible;

                // Showing moves off the index 0 tab to the first exam tab.
                if (PART_Exams.SelectedIndex == 0) PART_Exams.SelectedIndex = 1;
            }
            else
            {
                PART_Exams.Visibility = Visibility.Collapsed;
                PART_ExamList.Visibility = Visibility.Visible;
                // Hiding shows the exam list with its index 1 item selected.
                PART_ExamList.SelectedIndex = 1;
            }

        }

        public bool CloseAllExams()
        {
            // Without an argument the close is forced.
            return _container.CloseAllExams(true);
        }

        public bool CloseAllExams(bool force)
        {
            return _container.CloseAllExams(force);
        }

        public bool OnKeyDown(Key key)
        {
            return _container.OnKeyDown(key);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Mouse move, drop and wheel input go to the helper; these overrides do not call the
            // base implementation.
            _container.OnMouseMove(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            _container.OnDrop(e);
        }

        public Guid SelectedInstanceId { get { return _container.SelectedInstanceId; } }

        // Used to advertise the version of the system
        private void _DisplayInfo(object sender, RoutedEventArgs e)
        {
            bool isAcquire = false;
            Version serverVersion = null;
            string serial = null;
            // Version and serial stay null and isAcquire false unless the user is logged in and
            // the values are read without error.
            try
            {
                // ugh - this is gross
                PatientStateManager state = ((sender as Button).DataContext as ReaderViewModel).PatientState;
                // Server details are read only when logged in; any failure in the cast chain is
                // logged and the defaults are kept.
                if (state != null && state.LoginViewModel.IsLoggedIn)
                {
                    serverVersion = state.ServerVersion;
                    serial = state.SerialNumber;
                    isAcquire = state.IsAcquire;
                }
            }
            catch(Exception ex)
            {
                _logger.Error("Unable to Get the Information from the Server", ex);
            }

            ReaderViewModel DataContext = this.DataContext as ReaderViewModel;

            // The evaluation string comes from this view's own DataContext, not the button's.
            About dlg = new About(this, DataContext.LoginViewModel.EvaluationString, isAcquire, serverVersion, serial);
            dlg.ShowAbout();
        }

        private void _ViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            // Tests the sender's Visibility, not IsVisible, so a control set Visible inside a
            // hidden parent still collapses PART_Exams.
            if ((sender as FrameworkElement).Visibility == Visibility.Visible)
            {
                // A control is about to become visible
                // We're hiding the main container
                PART_Exams.Visibility = Visibility.Collapsed;
            }
            else
                PART_Exams.Visibility = Visibility.Visible;
        }

        public Window PopoutChild(UserControl childContent, double width, double height)
        {
            return _container.PopoutChild(childContent, width, height);
        }

        public void CloseExam(Guid instanceId)
        {
            _container.CloseExam(instanceId);
        }

        public void OnMouseWheel(MouseWheelEventArgs e)
        {
            _container.OnMouseWheel(e);
        }

        private void _SwitchViewsPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks on the exams tab, the exam list tab or the exams label switch views;
            // other sources pass through untouched.
            if (e.Source == PART_ExamsTabItem || e.Source == PART_ExamListTabItem || e.Source == PART_ExamsString)
            {
                bool showExam = (e.Source == PART_ExamsTabItem);

                ChangeExamsVisibility(showExam);

                // As soon as the ReviewExamListViewModel view is accessed for the
                // first time, populate the exam list from the database

                ReaderViewModel readerVM = this.DataContext as ReaderViewModel;

                if (!showExam)
                {
                    try
                    {
                        using (new WaitCursor("_SwitchViews"))                        
                        {
                            // test required because of horrible visibility structure
                            if (readerVM != null)
                            {
                                ReviewExamListViewModel reviewExamVM = readerVM.ReviewExamListViewModel;
                                // If Exams is null the comparison is false and no refresh happens;
                                // a refresh runs only for an existing, empty list.
                                if (reviewExamVM.Exams?.Count == 0)
                                {
                                    reviewExamVM.RefreshExamList();
                                }
                            }    
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                }


                // Stop propagation
                e.Handled = showExam;
            }
        }

        public int GetNumberOfOpenExams()
        {
            return _container.GetNumberOfOpenExams();
        }

        public bool GetAnyOpenExamHasPendingChanges()
        {
            return _container.GetAnyOpenExamHasPendingChanges();
        }


        private void PART_MainSettings_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
           
            // If sender is not a Grid the comparison is false and nothing happens; when the
            // settings grid becomes hidden, the second exam list tab is selected.
            if ((sender as Grid)?.IsVisible == false)
            {
                PART_ExamListTabItem2.IsSelected = true;
            }
        }
    }
}
