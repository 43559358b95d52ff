/*
 * Connects impedance checking on the recorder to the UI. The class registers itself as a
 * post-processor on the recorder proxy. In _Process it pushes impedance results into the wrapped
 * ImpedanceViewModel, mirrors threshold changes, and watches amplifier status to clear or reset
 * electrode labels and to update the reference/active switch state. Property changes on the proxy
 * (amplifier setup, software version, threshold) decide whether the manual reference switch is
 * offered. The switch command sends an ImpedanceTypeInfo packet, then blocks for up to about five
 * seconds until _Process sees the amplifier's impedance type change.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Localization;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.ViewModels;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.UITools;

namespace ralvaTra.Acquire.ViewModels
{
    public class AcquireImpedanceViewModel : AcquireProcessorViewModelBase
    {
        /// <summary>
        /// Shared by all instances and also handed to the base class through _GetLogger.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AcquireImpedanceViewModel));

        private RecorderProxy _recorderProxy;
        /// <summary>
        /// Volatile so each poll in the _SwitchImpedanceMode wait loop rereads the value that
        /// _Process clears when the amplifier reports a new impedance type.
        /// </summary>
        private volatile bool _isSwitchingImpedance;
        private double[] _thresholds;
        private bool _canChangeThreshold;
        private bool _canSwitchVisibility;
        private string _switchActionName;
        private ImpedanceViewType _currentImpedanceType;
        /// <summary>
        /// Holds the two middle digits of a six-character firmware version. It stays 0 until a
        /// version is parsed, so ManualImpedanceRefSwitch is false before then.
        /// </summary>
        private int _midFirmwareVersion;


        public double[] Thresholds
        {
            get { return _thresholds; }
            set
            {
                _thresholds = value;
                _SendPropertyChanged("Thresholds");
            }
        }

        /// <summary>
        /// Backed by SignumImpedanceViewModel.Threshold rather than a field. Assigning the current
        /// value does nothing, so a value echoed back by the recorder does not trigger another
        /// send.
        /// </summary>
        public double SelectedThreshold
        {
            get { return SignumImpedanceViewModel.Threshold; }
            set
            {
                try
                {
                    if (this.SignumImpedanceViewModel.Threshold != value)
                    {
                        SignumImpedanceViewModel.Threshold = value;
                        _SendPropertyChanged("SelectedThreshold");
                        ImpedanceThreshold thr = new ImpedanceThreshold();
                        // Truncated to int for the packet, e.g. 2.7 is sent as 2 while the view
                        // model keeps 2.7.
                        thr.Threshold = (int)value;
                        this.MainViewModel.RecorderProxy.SetPacket(new ralvaTra.Signum.Data.Packets.InfoPacket(thr));
                    }
                }
                catch (Exception e)
                {
                    // Send failures are reported through MainViewModel.Error instead of
                    // propagating into the binding.
                    this.MainViewModel.Error = e;
                }
            }
        }

        public ImpedanceViewModel SignumImpedanceViewModel { get; private set; }

        public bool CanChangeThreshold
        {
            get { return _canChangeThreshold; }
            internal set
            {
                _canChangeThreshold = value;
                _SendPropertyChanged("CanChangeThreshold");
            }
        }

        public bool RefSwitchVisibility
        {
            get { return _canSwitchVisibility; }
            private set
            {
                _canSwitchVisibility = value;
                _SendPropertyChanged("RefSwitchVisibility");
            }
        }

        public string SwitchActionName
        {
            get { return _switchActionName; }
            private set { _switchActionName = value; _SendPropertyChanged("SwitchActionName"); }
        }

        public ImpedanceViewType CurrentImpedanceType
        {
            get { return _currentImpedanceType; }
            // Refreshes SwitchActionName before raising the change notification, so the label and
            // the type stay in step.
            private set { _currentImpedanceType = value; _SetActionName(_currentImpedanceType); _SendPropertyChanged("CurrentImpedanceType"); }
        }

        private bool IsR40
        {
            get
            {
                // Each null-conditional step makes this false while the proxy, setup or amplifier
                // is still unknown.
                return _recorderProxy?.AmplifierSetup?.Amplifier != null && _recorderProxy.AmplifierSetup.Amplifier.AmplifierDescriptionId == AmplifierConstants.R40AmplifierId;
            }
        }

        private bool ManualImpedanceRefSwitch
        {
            // Both conditions must hold: an R40 amplifier whose parsed mid version is 50 gives
            // false, and one at 51 gives true.
            get { return IsR40 && _midFirmwareVersion >= 51; }
        }


        /// <summary>
        /// Starts as a default status and is compared with every incoming AmplifierStatusPacket, so
        /// only changes cause work. It is updated in place through UpdateFrom.
        /// </summary>
        private ralvaTra.Signum.Data.AmplifierStatus _lastKnownAmplifierStatus = new ralvaTra.Signum.Data.AmplifierStatus();

        public AcquireImpedanceViewModel(MainViewModel main, RecorderProxy recorder)
            : base(main)
        {
            // Starts with empty results, no labels and a threshold of 50, which is one of the
            // offered Thresholds.
            SignumImpedanceViewModel = new ImpedanceViewModel(new ralvaTra.Signum.Data.ImpedanceResults(), new ralvaTra.Signum.Data.Label[0], 50.0);
            Thresholds = new double[] { 1, 2, 5, 10, 20, 50 };
            _recorderProxy = recorder;
            // Registers this instance so the proxy routes packets through _Process.
            _recorderProxy.AddPostProcessor(this, true);
            _recorderProxy.PropertyChanged += _RecorderProxy_PropertyChanged;
            // The command is enabled only when ManualImpedanceRefSwitch is true.
            SwitchImpedanceModeCommand = new Command(_CanSwitch, _SwitchImpedanceMode);
        }

        private void _RecorderProxy_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_recorderProxy.AmplifierSetup))
            {
                this._SetRefSwitchState();
                return;
            }

            if (e.PropertyName == nameof(_recorderProxy.SoftwareVersionInfo))
            {
                string firmWareVersion = _recorderProxy?.SoftwareVersionInfo?.ConnectedAmplifierInfo?.FirmwareVersion;
                if (firmWareVersion != null && firmWareVersion.Length == 6)
                {
                    // For a six-character version such as "035102", Substring(2, 2) gives "51". On
                    // a parse failure TryParse leaves the field at 0, and the method returns
                    // without refreshing the switch state.
                    if (!int.TryParse(firmWareVersion.Substring(2, 2), out _midFirmwareVersion))
                    {
                        string errorMessage = "Failed to parse mid firmware version.";
                        _logger.Error(errorMessage);
                        return;
                    }

                    this._SetRefSwitchState();
                    return;
                }
            }
            else if (e.PropertyName == "ImpedanceThreshold")
            {
                if (_recorderProxy?.AmplifierSetup != null && _recorderProxy.AmplifierSetup.ImpedanceThreshold != 0)
                {
                    SelectedThreshold = _recorderProxy.AmplifierSetup.ImpedanceThreshold;
                }
            }
        }

        private void _SetRefSwitchState()
        {
            // When the switch is available it starts in Reference. Otherwise the state is None,
            // which _SetActionName still labels with CheckRefString.
            if (this.ManualImpedanceRefSwitch)
            {
                RefSwitchVisibility = true;
                CurrentImpedanceType = ImpedanceViewType.Reference;
                this._SetActionName(ImpedanceViewType.Reference);
            }
            else
            {
                RefSwitchVisibility = false;
                CurrentImpedanceType = ImpedanceViewType.None;
            }
        }

        /// <summary>
        /// Toggles the requested type: Reference requests Active, and anything else (Active or
        /// None) requests Reference.
        /// </summary>
        private void _SwitchImpedanceMode()
        {
            try
            {
                ImpedanceTypeInfo typeInfo = new ImpedanceTypeInfo();
                if (this._currentImpedanceType == ImpedanceViewType.Reference)
                {
                    typeInfo.Type = ImpedanceViewType.Active;
                }
                else
                {
                    typeInfo.Type = ImpedanceViewType.Reference;
                }
                this.MainViewModel.RecorderProxy.SetPacket(new Signum.Data.Packets.InfoPacket(typeInfo));

                // Waits on the calling thread for up to 50 × 100 ms = 5 s. The loop ends early
                // once _Process clears _isSwitchingImpedance after the amplifier reports a
                // different impedance type.
                using (var waitCursor = new WaitCursor(false))
                {
                    int counter = 0;
                    _isSwitchingImpedance = true;
                    while (counter++ < 50 && this._isSwitchingImpedance)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception e)
            {
                this.MainViewModel.Error = e;
            }
        }

        private void _SetActionName(ImpedanceViewType type)
        {
            if (type == ImpedanceViewType.Reference)
            {
                this.SwitchActionName = Strings.CheckRefString;
            }
            else if (type == ImpedanceViewType.Active)
            {
                this.SwitchActionName = Strings.OffString;
            }
            else
            {
                // None is expected when the switch is not offered, so it is logged as an error
                // only when the switch is available.
                if (this.ManualImpedanceRefSwitch)
                {
                    _logger.Error("Unknown impedance state");
                }
                this.SwitchActionName = Strings.CheckRefString;
            }
        }

        private bool _CanSwitch()
        {
            return ManualImpedanceRefSwitch;
        }

        public Command SwitchImpedanceModeCommand { get; private set; }

        /// <summary>
        /// Lets the base class produce packetsOut and then inspects each packet. It always returns
        /// true whatever the packets contain.
        /// </summary>
        protected override bool _Process(ralvaTra.Signum.Data.Packets.IPacket packetIn, out ralvaTra.Signum.Data.Packets.IPacket[] packetsOut)
        {
            base._Process(packetIn, out packetsOut);
            foreach (var p in packetsOut)
            {
                if (p is ImpedancePacket)
                {
                    ImpedancePacket packet = p as ImpedancePacket;
                    SignumImpedanceViewModel.ImpedanceResults = packet.ImpedanceResults;
                }
                else if (p.PacketType == InfoTypes.ImpedanceThreshold)
                {
                    InfoPacket info = p as InfoPacket;
                    if (info != null)
                    {
                        ImpedanceThreshold threshold = info.Info as ImpedanceThreshold;
                        // With float.Epsilon any difference counts. The update is posted
                        // asynchronously to the dispatcher; because the setter compares values
                        // first, it neither resends nor renotifies if the threshold already
                        // matches.
                        if (Math.Abs(threshold.Threshold - this.SelectedThreshold) > float.Epsilon)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    this.SelectedThreshold = threshold.Threshold;
                                }
                                catch (Exception e)
                                {
                                    this.MainViewModel.Error = e;
                                }
                            }));
                        }
                    }
                }
                else if (p.PacketType == PacketTypes.AmplifierStatusPacket)
                {
                    AmplifierStatus amplifierStatus = (p as AmplifierStatusPacket).AmplifierStatus;
                    if (!this._lastKnownAmplifierStatus.Equals(amplifierStatus))
                    {
                        // Any change of impedance type ends the wait in _SwitchImpedanceMode. The
                        // mapping is crossed: a reported Active sets Reference, and a reported
                        // Reference sets Active. Other reported types leave CurrentImpedanceType
                        // unchanged.
                        if (_lastKnownAmplifierStatus.ImpedanceType != amplifierStatus.ImpedanceType)
                        {
                            _isSwitchingImpedance = false;
                            if (this.ManualImpedanceRefSwitch)
                            {
                                if (amplifierStatus.ImpedanceType == ImpedanceType.Active)
                                {
                                    CurrentImpedanceType = ImpedanceViewType.Reference;
                                }
                                else if (amplifierStatus.ImpedanceType == ImpedanceType.Reference)
                                {
                                    CurrentImpedanceType = ImpedanceViewType.Active;
                                }
                            }
                            else
                            {
                                CurrentImpedanceType = ImpedanceViewType.None;
                            }
                        }

                        // Labels are cleared when the amplifier leaves ImpedanceCheck or the
                        // connection drops from Ok. They are reset when it enters ImpedanceCheck,
                        // or when the connection returns to Ok during a check. Clearing wins if
                        // both apply.
                        if ((_lastKnownAmplifierStatus.Mode == AmplifierModes.ImpedanceCheck && amplifierStatus.Mode != AmplifierModes.ImpedanceCheck) ||
                            (_lastKnownAmplifierStatus.ConnectionStatus == AmplifierConnectionStatuses.Ok && amplifierStatus.ConnectionStatus != AmplifierConnectionStatuses.Ok))
                        {
                            // Invoke is synchronous, so packet processing waits until the UI
                            // thread has cleared the labels.
                            Application.Current.Dispatcher.Invoke(() => { this.SignumImpedanceViewModel.ClearLabels(); });
                        }
                        else if ((_lastKnownAmplifierStatus.Mode != AmplifierModes.ImpedanceCheck && amplifierStatus.Mode == AmplifierModes.ImpedanceCheck) ||
                            (amplifierStatus.Mode == AmplifierModes.ImpedanceCheck && _lastKnownAmplifierStatus.ConnectionStatus != AmplifierConnectionStatuses.Ok &&
                             amplifierStatus.ConnectionStatus == AmplifierConnectionStatuses.Ok))
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                try
                                {
                                    this.SignumImpedanceViewModel.ResetLabels(null);
                                }
                                catch (Exception e)
                                {
                                    _logger.Error(e);
                                }
                            });
                        }
                        // Applied last so that every comparison above sees the previous status.
                        this._lastKnownAmplifierStatus.UpdateFrom(amplifierStatus);
                    }
                }
            }
            return true;
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        /// <summary>
        /// Keeps no per-run state, so there is nothing to reset.
        /// </summary>
        public override void Reset() { }

        /// <summary>
        /// Only LabelInfo is handled. The info is passed as LabelCollection, so it becomes null if
        /// it is of another type.
        /// </summary>
        protected override void _OnNewInfo(ralvaTra.Patient.Extensions.IInfoBase info)
        {
            if (info.InfoType == InfoTypes.LabelInfo)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        SignumImpedanceViewModel.ResetLabels(info as LabelCollection);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                });
                return;
            }
        }
    }
}
