/*
 * Lists connections and lets a click on an item's button make that item the LoginViewModel's
 * selected connection. The AddingConnection and AddConnectionVisibility dependency properties are
 * exposed for binding. Toggling AddingConnection clears the list's selection and raises
 * PropertyChanged. When the control loads, or its DataContext changes after loading, it may
 * auto-select the first connection flagged AutoLogin. It skips this when the view model already
 * reports a login, and it stops trying once a selection has been made.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.LoginViewControls
{
    /// <summary>
    /// Interaction logic for ConnectionList.xaml
    /// </summary>
    public partial class ConnectionList : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Once false, auto-login is never attempted again by this instance. It stays true while no
        /// connection has AutoLogin set, so each later call retries.
        /// </summary>
        private bool _tryAutoLogin = true;
        public ConnectionList()
        {
            InitializeComponent();
            this.AddingConnection = false;
        }
        public static readonly DependencyProperty AddingConnectionProperty = DependencyProperty.Register(nameof(AddingConnection), typeof(bool), typeof(ConnectionList));
        public bool AddingConnection
        {
            get { return (bool)GetValue(AddingConnectionProperty); }
            set { SetValue(AddingConnectionProperty, value); }
        }

        /// <summary>
        /// Null whenever DataContext is not a LoginViewModel, which is why the auto-login paths
        /// check it first.
        /// </summary>
        LoginViewModel ViewModel { get { return this.DataContext as LoginViewModel; } }

        void _ButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each generated button's DataContext is the list item it represents, so this picks
            // the clicked connection.
            IConnection conn = (sender as Button).DataContext as IConnection;
            ViewModel.SelectedConnection = conn;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The selection is cleared and the notification raised only when some handler is
            // subscribed to PropertyChanged.
            if (e.Property == AddingConnectionProperty && PropertyChanged != null)
            {
                PART_List.SelectedItem = null;
                PropertyChanged(this, new PropertyChangedEventArgs("AddingConnection"));
            }
            base.OnPropertyChanged(e);
        }
        void _NewDatabaseClick(object sender, RoutedEventArgs e)
        {
            AddingConnection = !AddingConnection;
        }

        private void _DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Before loading, _Loaded handles the first attempt, so changes that arrive early are
            // ignored here.
            if (this.IsLoaded)
                _TryAutoLogin();
        }
        private void _Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                _TryAutoLogin();
        }
        void _TryAutoLogin()
        {
            // An existing login disables auto-login permanently, so a later DataContext change
            // cannot switch the connection.
            if (ViewModel != null && ViewModel.IsLoggedIn)
            {
                _tryAutoLogin = false;
                return;
            }
            if (ViewModel != null )
            {
                if (_tryAutoLogin )
                {
                    // The first connection in list order with AutoLogin set wins, and the rest are
                    // not examined.
                    foreach (var conn in ViewModel.ConnectionsViewModel.Connections)
                    {
                        if (conn.AutoLogin)
                        {
                            ViewModel.SelectedConnection = conn;
                            _tryAutoLogin = false;
                            break;
                        }
                    }
                        
                    
                }
            }
        }
        public Visibility AddConnectionVisibility
        {
            get { return (Visibility)GetValue(AddConnectionVisibilityProperty); }
            set { SetValue(AddConnectionVisibilityProperty, value); }
        }
        public static readonly DependencyProperty AddConnectionVisibilityProperty = DependencyProperty.Register(nameof(AddConnectionVisibility), typeof(Visibility), typeof(ConnectionList));

        public new event PropertyChangedEventHandler PropertyChanged;
    }
}
