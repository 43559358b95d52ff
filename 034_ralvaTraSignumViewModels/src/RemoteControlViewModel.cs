/*
 * Connects the view model to a remote reader session and lets the user switch the remote
 * amplifier's mode. Connect builds the connection on a task and keeps it only if Ping and
 * StartPushPull both succeed. From then on, AmplifierStatus changes on the remote control drive
 * IsImpedanceMode, and a RemoteSessionEnded event tears the connection down again. The toggle
 * command only sends a request; the shown mode changes when the remote reports a new amplifier
 * status. Dispose detaches and disposes any live connection.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;
using Toolbox.Utils;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ralvaTra.Signum.ViewModels
{
    public class RemoteControlViewModel : SignumViewModelBase, IDisposable
    {
        private static ILog _logger = LogManager.GetLogger(typeof(RemoteControlViewModel));

        /// <summary>
        /// Null while not connected; Connect sets it after a successful start, and session end or
        /// Dispose clears it again.
        /// </summary>
        private ReaderRemoteControl _remoteControl;

        private DispatcherTimer _timer;

        private OnlineImpedanceViewModel _impedanceViewModel;

        public OnlineImpedanceViewModel ImpedanceViewModel
        {
            get { return _impedanceViewModel; }
            set
            {
                _impedanceViewModel = value;
                _SendPropertyChanged("ImpedanceViewModel");
            }
        }

        public Command ImpedanceModeCommand { get; private set; }

        public RemoteControlViewModel(ReaderStateManager state, PatientStateManagerProxy proxy)
        : base(state, proxy)
        {
            ImpedanceModeCommand = new Command(_CanToggleImpedanceMode, _ExecuteToggleImpedanceMode);
            ImpedanceViewModel = new OnlineImpedanceViewModel(state, proxy);
        }

        private bool _CanToggleImpedanceMode()
        {
            return true;
        }

        private void _ExecuteToggleImpedanceMode()
        {
            // Works on a local copy, so the field being cleared by session end after the null
            // check cannot lead to a call on null.
            var remoteControl = _remoteControl;
            if (remoteControl == null)
                return;
            // Asks for the opposite of the reported mode: in impedance mode it sends StartLECA,
            // otherwise StartImpedance. The push is not awaited, and IsImpedanceMode is not
            // changed here.
            if (IsImpedanceMode)
                remoteControl.PushCommandAsync(new RemoteCommand
                {
                    CommandTypeId = RemoteCommandTypes.StartLECA,
                    CommandTimestamp = DateTime.Now,
                    CommandData = new byte[0]
                });
            else
                remoteControl.PushCommandAsync(new RemoteCommand
                {
                    CommandTypeId = RemoteCommandTypes.StartImpedance,
                    CommandTimestamp = DateTime.Now,
                    CommandData = new byte[0]
                });
        }

        private bool _isOnlineViewVisible;
        public bool IsOnlineViewVisible
        {
            get
            {
                // Without a connection the view is reported hidden, whatever the stored flag
                // holds.
                if (_remoteControl == null)
                    return false;
                return _isOnlineViewVisible;
            }
            set
            {
                _isOnlineViewVisible = value;
                _SendPropertyChanged("IsOnlineViewVisible");
            }
        }

        private bool _isImpedanceMode;
        public bool IsImpedanceMode
        {
            get { return _isImpedanceMode; }
            private set
            {
                // Equal values are skipped, so repeated status reports with the same mode raise no
                // notification.
                if (_isImpedanceMode == value)
                    return;
                _isImpedanceMode = value;
                _SendPropertyChanged("IsImpedanceMode");
            }
        }

        public void Connect(Guid examId)
        {
            // The connection attempt runs on a task, so Connect returns before it finishes. A call
            // while already connected only repeats the notifications below.
            Task.Factory.StartNew(() =>
            {
                if (_remoteControl == null)
                {
                    var r = new ReaderRemoteControl(this, examId, _PatientState as PatientStateManagerProxy);
                    try
                    {
                        r.Ping();
                        r.StartPushPull();
                        // The field is assigned only after both calls succeed, so a failed attempt
                        // leaves the view model unconnected and without handlers attached.
                        _remoteControl = r;
                        _remoteControl.PropertyChanged += _RemoteControlPropertyChanged;
                        _remoteControl.RemoteSessionEnded += _RemoteSessionEnded;
                    }
                    catch (Exception ex)
                    {
                        r.Dispose();
                        r = null;
                        _logger.Error("RemoteControl connection failed!", ex);
                        // After a failure the task waits five seconds before raising the
                        // notifications below.
                        Thread.Sleep(5000);
                    }
                }

                // Raised on both success and failure, so bindings re-read IsRemoteControl and
                // IsOnlineViewVisible.
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    _SendPropertyChanged("IsRemoteControl");
                    _SendPropertyChanged("IsOnlineViewVisible");
                });
            });

        }

        private void _RemoteSessionEnded(object sender, EventArgs e)
        {
            // A second end notice after the connection is already cleared does nothing.
            if (_remoteControl == null)
                return;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Handlers are detached before disposing, so the disposed connection no longer
                    // calls back into this view model.
                    _remoteControl.PropertyChanged -= _RemoteControlPropertyChanged;
                    _remoteControl.RemoteSessionEnded -= _RemoteSessionEnded;
                    _remoteControl.Dispose();
                    _remoteControl = null;
                    Dispatcher.CurrentDispatcher.Invoke(() =>
                    {
                        _SendPropertyChanged("IsRemoteControl");
                        _SendPropertyChanged("IsOnlineViewVisible");
                    });
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            });



        }

        private void _RemoteControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only AmplifierStatus changes matter; IsImpedanceMode becomes true exactly when the
            // reported mode is Impedance.
            if (e.PropertyName == "AmplifierStatus")
                IsImpedanceMode = _remoteControl.AmplifierStatus.Mode == AmplifierModes.Impedance;
        }


        public void Dispose()
        {
            if (_remoteControl != null)
            {
                _remoteControl.PropertyChanged -= _RemoteControlPropertyChanged;
                _remoteControl.Dispose();
                _remoteControl = null;
            }
        }

        public bool IsRemoteControl
        {
            // Returns false whatever the connection state.
            get { return false; }
        }
    }
}
