/*
 * Debounces patient searches. A PatientChanged event from the EditPatientViewModel in the data
 * context only raises a flag. A one-second timer checks that flag and runs the view model's search
 * command on the UI thread. The timer stops while it handles each tick and restarts afterwards, so
 * several changes within one second lead to a single search. The control also exposes a
 * HeaderVisibility property, which is visible by default.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.Controls.PatientViewControls.NewPatientControls
{
    /// <summary>
    /// Interaction logic for PatientList.xaml
    /// </summary>
    public partial class PatientList : UserControl
    {
        /// <summary>
        /// Set by the patient-changed handler. Cleared once a search is dispatched, or when there
        /// is no application dispatcher.
        /// </summary>
        private bool _sendSearchRequest;
        private Timer _searchTimer;

        private EditPatientViewModel _ViewModel
        {
            get { return this.DataContext as EditPatientViewModel; }
        }

        public PatientList()
        {
            this.InitializeComponent();
            this.DataContextChanged += PatientList_DataContextChanged;
            _sendSearchRequest = false;
            _searchTimer = new Timer(1000); // 1 second.
            _searchTimer.Elapsed += _OnSearchTimerElapsed;
            _searchTimer.Start();
        }

        /// <summary>
        /// Subscribes to PatientChanged only when the new data context is an EditPatientViewModel.
        /// Any other data context is ignored.
        /// </summary>
        private void PatientList_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null && _ViewModel != null)
            {
                _ViewModel.PatientChanged += _OnPatientChanged;
            }
        }

        private void _OnSearchTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first means a slow search cannot let the next tick start while this one is
            // still running.
            _searchTimer.Stop();
            if (_sendSearchRequest)
            {
                using (new WaitCursor(false))
                {
                    Action action = () =>
                    {
                        if (_ViewModel.SearchPatientCommand.CanExecute(null))
                        {
                            _ViewModel.SearchPatientCommand.Execute(null);
                        }
                    };
                    // System.Timers raises Elapsed on a thread-pool thread, so the command has to
                    // run through the application dispatcher. With no application, the pending
                    // request is dropped.
                    var application = Application.Current;
                    if (application == null || application.Dispatcher == null)
                    {
                        _sendSearchRequest = false;
                        return;
                    }

                    application.Dispatcher.Invoke(action);
                    _sendSearchRequest = false;
                }
            }
            _searchTimer.Start();
        }

        private void _OnPatientChanged(object sender, EventArgs e)
        {
            _sendSearchRequest = true;
        }







        /// <summary>
        /// Dependency Property for keeping track of the visibility of the header. 
        /// </summary>
        public static readonly DependencyProperty HeaderVisibilityProperty =
            DependencyProperty.Register("HeaderVisibility", typeof(Visibility), typeof(PatientList), 
            new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Set/Get  HeaderVisibility property.
        /// </summary>
        public Visibility HeaderVisibility
        {
            get { return (Visibility)GetValue(HeaderVisibilityProperty); }
            set { SetValue(HeaderVisibilityProperty, value); }
        }

    }
}
