/*
 * Exposes an upgrade command for the client. CheckForUpdate runs ClientUpdateLogics synchronously
 * on the caller's thread. When that logic reports a newer version, the handler resets everything
 * if the user is logged out. Otherwise it marshals to the UI dispatcher to store the version info
 * and enable the command. Executing the command asks the user for confirmation. It then copies the
 * updater executable and two libraries to the temp folder and starts the updater with the download
 * link and the current executable path. Failures in that step are stored in the shared state's
 * Error property.
 */
using System;
using System.ComponentModel;
using ralvaTra.Localization;
using ralvaTra.Patient.Extensions;
using log4net;
using System.IO;
using System.Reflection;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using System.Windows;
using System.Windows.Input;
using MessageBoxResult = Toolbox.Utils.Interfaces.MessageBoxResult;

namespace ralvaTra.Patient.ViewModels
{
    public class ClientUpdateViewModel : INotifyPropertyChanged
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof (ClientUpdateViewModel));
        /// <summary>
        /// Shared patient state, read for login status and written with launch errors.
        /// </summary>
        private PatientStateManager _state = null;
        private ClientUpdateLogics _logics = null;
        /// <summary>
        /// Backing field for IsClientUpdateAvailable; _CanUpdateClient reads it directly, so it
        /// decides whether the command is enabled.
        /// </summary>
        private bool isClientUpdateAvailable;
        private string _info;
        /// <summary>
        /// Holds the last reported version; its DownloadLink is passed to the updater, and Reset
        /// clears it.
        /// </summary>
        private VersionInfoEventArgs _versionInfo;
        
        public Command UpgradeClientCommand { get; private set; }

        public ClientUpdateViewModel(PatientStateManager state)
        {
            _logics = new ClientUpdateLogics();
            _logics.ClientUpdateAvailable += _ClientUpdateAvailable;

            _state = state;

            UpgradeClientCommand = new Command(_CanUpdateClient, _ExecuteUpdateClient);
        }
        
        /// <summary>
        /// calls when user click on updateProgramButton
        /// </summary>
        private void _ExecuteUpdateClient()
        {
            // Only a Yes answer continues; No, Cancel or a closed dialog leaves the installation
            // untouched.
            if (ServiceContainer.Current.GetService<IMessageBoxService>().ShowYesNoQuestion(Strings.UpdateIsAvailableString,
                    Strings.DoYouWantToDownloadAndInstallString, System.Windows.Application.Current.MainWindow) ==
                MessageBoxResult.Yes)
            {
                try
                {
                    Assembly assembly = Assembly.GetEntryAssembly();

                    var path = new FileInfo(assembly.Location).DirectoryName;
                    // The "yyyyMMddHHmmss" stamp gives each launch its own file name, so the
                    // non-overwriting copy below does not clash with earlier runs. Two launches in
                    // the same second would clash, and that error lands in _state.Error.
                    string clientUpdate = @"ClientUpdate_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".exe";
                    var tempPath = Path.Combine(Path.GetTempPath(), clientUpdate);

                    // Runs the updater from a temp copy rather than from the install folder it is
                    // about to be pointed at.
                    File.Copy(Path.Combine(path.ToString(), "ClientUpdate.exe"), tempPath);

                    try
                    {
                        // Places these libraries beside the temp executable and overwrites older
                        // copies. A failure is only logged, and the updater is still started.
                        File.Copy(Path.Combine(path.ToString(), "Toolbox.Utils.dll"), Path.Combine(Path.GetTempPath(), "Toolbox.Utils.dll"), true);
                        File.Copy(Path.Combine(path.ToString(), "log4net.dll"), Path.Combine(Path.GetTempPath(), "log4net.dll"), true);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }

                    // Both arguments are wrapped in quotes so paths or links containing spaces
                    // stay single arguments.
                    System.Diagnostics.Process.Start(tempPath,
                        "\"" + _versionInfo.DownloadLink + "\" \"" + assembly.Location + "\"");
                }
                catch (Exception ex)
                {
                    _state.Error = ex;
                }
            }
        }

        private bool _CanUpdateClient()
        {
            return isClientUpdateAvailable;
        }

        private void _ClientUpdateAvailable(object sender, VersionInfoEventArgs e)
        {
            // Any exception here, including one from the dispatcher call, is swallowed silently.
            try
            {
                // Runs on the thread that raised the event, which is whichever thread called
                // CheckForUpdate.
                if (!_state.LoginViewModel.IsLoggedIn)
                {
                    Reset();
                    return;
                }

                // Invoke waits until _Update has run on the UI thread, so the property change and
                // the command requery happen there.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _Update(e);
                });
            }
            catch
            {
            }
        }

        private void _Update(VersionInfoEventArgs versionInfo)
        {
            _versionInfo = versionInfo;
            // An empty or null link keeps the command disabled even though a newer version was
            // reported.
            IsClientUpdateAvailable =  !string.IsNullOrEmpty(_versionInfo.DownloadLink);
            // Asks WPF's CommandManager to re-query CanExecute so bound buttons pick up the new
            // availability.
            CommandManager.InvalidateRequerySuggested();
        }

        public void CheckForUpdate(string hostname)
        {
            // Blocks at least five seconds plus the download time, and any exception from the
            // check propagates to this caller.
            _logics.CheckforClientUpdate(hostname);
        }

        /// <summary>
        /// Clears availability and the stored version, which disables the command on its next
        /// CanExecute evaluation.
        /// </summary>
        public void Reset()
        {
            IsClientUpdateAvailable = false;
            _versionInfo = null;
        }

        #region PropertyChanged event handling

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsClientUpdateAvailable 
        {
            get
            {
                return isClientUpdateAvailable;
            }
            set
            {
                isClientUpdateAvailable = value;
                // Checking for null avoids an exception when nothing is subscribed yet.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsClientUpdateAvailable"));
                }
            }
        }
    
        public string Info
        {
            get
            {
                return _info;
            }
            set
            {
                _info = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Info"));
                }
            }
        }

        #endregion
    }
}
