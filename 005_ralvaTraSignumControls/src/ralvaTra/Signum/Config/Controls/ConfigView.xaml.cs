/*
 * Code-behind that creates a fresh ConfigViewModel as its DataContext and forwards control events
 * to it. When the server combo box loses focus, a server name typed into it is added to the view
 * model's server list and selected. Opening the database drop-down runs that same step first, so a
 * typed server is used before databases are listed. The password box pushes its value into the
 * view model on every change and is filled from it when loaded, because PasswordBox.Password is
 * set by hand here rather than bound.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Config.Controls
{
    /// <summary>
    /// Interaction logic for ConfigView.xaml
    /// </summary>
    public partial class ConfigView : UserControl
    {
        /// <summary>
        /// Constructor for applying settings
        /// </summary>
        public ConfigView()
        {
            InitializeComponent();
            DataContext = new ConfigViewModel();
        }

        void ComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ConfigViewModel vm = DataContext as ConfigViewModel;
            if (vm == null) return;

            string selectedServer = (sender as ComboBox).Text;

            // A whitespace-only entry is removed from the list rather than added, and an empty one
            // is handled the same way.
            if (selectedServer.Trim().Length == 0)
            {
                vm.Servers.Remove(selectedServer);
                return;
            }

            // A name that is already listed is not re-selected here.
            if (!vm.Servers.Contains(selectedServer))
            {
                vm.Servers.Add(selectedServer);
                vm.SelectedDBServer = selectedServer;
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ConfigViewModel vm = DataContext as ConfigViewModel;

            if (vm == null) return;

            vm.DBPassword = (sender as PasswordBox).Password;
        }

        private void ComboBox_DropDownOpened(object sender, System.EventArgs e)
        {
            ConfigViewModel vm = DataContext as ConfigViewModel;
            if (vm == null) return;

            vm.ExecuteRefreshServerList();
        }

        private void PART_DBList_DropDownOpened(object sender, System.EventArgs e)
        {
            // Passes the server combo box as sender with null event args, which works because that
            // handler reads only the sender's Text.
            ComboBox_LostFocus(this.PART_ServerList, null);

            ConfigViewModel vm = DataContext as ConfigViewModel;
            if (vm == null) return;

            // With no server chosen there is nothing to connect to, so no database query is made.
            if (vm.SelectedDBServer == null || string.IsNullOrWhiteSpace(vm.SelectedDBServer) || string.IsNullOrEmpty(vm.SelectedDBServer)) return;

            vm.ExecuteRefreshDatabaseList();
        }

        private void PasswordBox_Loaded(object sender, RoutedEventArgs e)
        {
            ConfigViewModel vm = DataContext as ConfigViewModel;
            if (vm == null) return;

            (sender as PasswordBox).Password = vm.DBPassword;
        }
    }
}
