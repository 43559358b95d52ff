/*
 * Configures the R40 variant of the Trackit amplifier setup screen on top of
 * TrackitAmplifierSetupViewModel: it supplies the device search strings, FTDI connection, sampling
 * rates and DC filter choices, and builds three filtered views over the Xpod inputs. DC filter
 * edits go through DCFilterValue, which snaps stored values onto the listed choices and reverts,
 * after a warning, combinations that the recording mode or continuous impedance cannot use.
 * Channel limits come from static per-rate tables picked by recording mode and connection type.
 * When a Bluetooth connection appears after none or Off, or when a performance check runs, too
 * many channels lower the sampling rate and a warning is posted through the dispatcher. Turning on
 * a channel that shares hardware with AUX1 or AUX2 switches off the other active channel of that
 * group.
 */
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Localization;
using ralvaTra.Signum.Amplifier.Trackit.Controls;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;


namespace ralvaTra.Signum.Amplifier.Trackit.ViewModels
{
    class R40AmplifierSetupViewModel : TrackitAmplifierSetupViewModel
    {
        private static ILog _logger = LogManager.GetLogger(typeof(R40AmplifierSetupViewModel));
        /// <summary>
        /// Hardware channels that share a physical input with AUX1; at most one of them is kept on
        /// by _UpdateThePairThatSharesWithAUX1and2_R40_T4.
        /// </summary>
        private readonly int[] commonHWchannelsWithAUX1 = { 4, 14, 22 };
        /// <summary>
        /// Same rule for the channels sharing AUX2.
        /// </summary>
        private readonly int[] commonHWchannelsWithAUX2 = { 5, 15, 23 };

        /// <summary>
        /// Maximum channel counts indexed by sampling rate as mapped in _CalculateChannelLimits: 0
        /// = 250 Hz, 1 = 500 Hz, 2 = 1000 Hz, 3 = any other rate (2000 Hz in the supported list).
        /// </summary>
        static int[] _pcRecordingLimits = new int[] { 192, 96, 72, 36 };
        static int[] _amplifierRecordingLimits = new int[] { 136, 68, 72, 36 };
        /// <summary>
        /// Bluetooth limits, applied when PC recording is active over Bluetooth;
        /// _ReducedSamplingRate also uses them as thresholds for stepping the rate down.
        /// </summary>
        static int[] _bluetoothRecordingLimits = new int[] { 100, 50, 25, 11 };
        /// <summary>
        /// Connection type seen on the previous AmplifierConnection change, so a switch to
        /// Bluetooth can be told apart from a repeated Bluetooth notification.
        /// </summary>
        AmplifierConnectionType? _previousAmpConnectionType;
        #region InputFilteredCollections

        private CollectionViewSource _Xpod_SpO2_Inputs;

        private CollectionViewSource _Xpod_Pulse_Inputs;

        private CollectionViewSource _Xpod_Pleth_Inputs;

        /// <summary>
        /// Creates three independent views over the same XpodInputs source, each with its own
        /// filter, so the view can bind separate SpO2, pulse and pleth selectors without copying
        /// the collection.
        /// </summary>
        public R40AmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
        {

            _Xpod_SpO2_Inputs = new CollectionViewSource
            {
                Source = XpodInputs
            };
            _Xpod_SpO2_Inputs.Filter += new FilterEventHandler(_onlySpO2);

            _Xpod_Pulse_Inputs = new CollectionViewSource
            {
                Source = XpodInputs
            };
            _Xpod_Pulse_Inputs.Filter += new FilterEventHandler(_onlyPulse);

            _Xpod_Pleth_Inputs = new CollectionViewSource
            {
                Source = XpodInputs
            };
            _Xpod_Pleth_Inputs.Filter += new FilterEventHandler(_onlyPleth);

        }
        #region InputFilteredCollectionProperties

        public CollectionViewSource Xpod_SpO2_Inputs
        {
            get { return _Xpod_SpO2_Inputs; }
            set { _Xpod_SpO2_Inputs = value; }

        }

        public CollectionViewSource Xpod_Pulse_Inputs
        {
            get { return _Xpod_Pulse_Inputs; }
            set { _Xpod_Pulse_Inputs = value; }

        }

        public CollectionViewSource Xpod_Pleth_Inputs
        {
            get { return _Xpod_Pleth_Inputs; }
            set { _Xpod_Pleth_Inputs = value; }

        }
        #endregion

        /// <summary>
        /// Each filter hands the event and a pair of label strings to _AcceptInputAndRemoveLabels,
        /// which decides acceptance for that view.
        /// </summary>
        private void _onlySpO2(object sender, FilterEventArgs e)
        {
            _AcceptInputAndRemoveLabels(e, "SpO2", "SaO2");
        }
        private void _onlyPleth(object sender, FilterEventArgs e)
        {
            _AcceptInputAndRemoveLabels(e, "Pleth", "Plethysmograph");
        }

        private void _onlyPulse(object sender, FilterEventArgs e)
        {
            _AcceptInputAndRemoveLabels(e, "Pulse", "Pulse");
        }

        #endregion
        protected override String _GetAmplifierSearchString() => "LifeLines";


        protected override TrackIt.FTDIConnection _GetFTDIConnetion() => new TrackIt.R40FTDIConnection();

        protected override IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates() => _GetSupportedSamplingRates();


        /// <summary>
        /// Each call returns new view model instances; the same list also serves as the common
        /// rates through _GetSupportedCommonSamplingRates.
        /// </summary>
        protected override SamplingRateViewModel[] _GetSupportedSamplingRates()
        {
            return new SamplingRateViewModel[] {
                    new SamplingRateViewModel(new SamplingRate(250)),
                    new SamplingRateViewModel(new SamplingRate(500)),
                    new SamplingRateViewModel(new SamplingRate(1000)),
                    new SamplingRateViewModel(new SamplingRate(2000))
                            };
        }

        #region DCFilterCombo
        // Bug79817, DC filter can be different in R40
        public double? DCFilterValue
        {
            // Returns the matching entry of DCFilterValues when the stored value lies within 1e-6
            // of one, so the combo box finds an exact item despite floating-point drift; otherwise
            // returns the stored value unchanged.
            get
            {
                if (SelectedSetup == null)
                    return null;

                if (SelectedSetup.DCFilterValue.HasValue)
                {
                    double epsilon = 0.000001;
                    // If no entry matches, SingleOrDefault yields 0, and the following comparison
                    // then fails unless the stored value is itself near 0.
                    double DCFvalue = DCFilterValues.Select(f => f.Value).SingleOrDefault(f => Math.Abs(f - SelectedSetup.DCFilterValue.Value) < epsilon);

                    if (Math.Abs(SelectedSetup.DCFilterValue.Value - DCFvalue) < epsilon)
                        return DCFvalue;
                }

                return SelectedSetup.DCFilterValue;
            }
            set
            {
                // While recording, the value is not changed; re-raising IsDCFilterComboEnabled
                // lets the bound control refresh its state.
                if (RecorderProxy != null && RecorderProxy.HasStartedRecording)
                {
                    _SendPropertyChanged(nameof(IsDCFilterComboEnabled));
                    return;
                }
                if (SelectedSetup == null || DCFilterValue == value)
                    return;

                // The dual-mode warning is checked first; the continuous impedance check runs only
                // when it returns null.
                string warningString = _GetDualWithDC_NotSupportedString(value, _selectedSetup.RecordingMode) ??
                                       _GetContinousImpedance_NotSupportedString(_selectedSetup.RecordingMode, value, SelectedCommonSamplingRate.Value, _selectedSetup.ContinuousImpedanceOn);
                if (warningString != null)
                {
                    var origValue = SelectedSetup.DCFilterValue;

                    // The rejected value is written briefly so the binding completes, then the
                    // original is restored at ContextIdle priority, after the current binding
                    // update has finished, and the change notification moves the combo back.
                    SelectedSetup.DCFilterValue = value;
                    _ShowWarningDialog(warningString, 160, 450);
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        SelectedSetup.DCFilterValue = origValue;
                        _SendPropertyChanged(nameof(DCFilterValue));
                    }), DispatcherPriority.ContextIdle);

                    return;
                }

                SelectedSetup.DCFilterValue = value;
                _SendPropertyChanged(nameof(DCFilterValue));
            }
        }
        #endregion DCFilter Combo

        /// <summary>
        /// Masks the recording mode down to the flags the amplifier supports and falls back to PC
        /// when nothing is left; for example PC | Amplifier on a PC-only amplifier becomes PC.
        /// </summary>
        protected override void _ValidateSelectedSetup()
        {
            SelectedSetup.RecordingMode = SelectedSetup.RecordingMode & SelectedSetup.Amplifier.SupportedRecordingModes;

            if (SelectedSetup.RecordingMode == 0)
                SelectedSetup.RecordingMode = RecordingModes.PC;
        }

        /// <summary>
        /// HasFlag with a combined value is true only when the amplifier supports both Amplifier
        /// and TestSignal.
        /// </summary>
        public override bool ShowRecordingModeView
            => SelectedSetup != null
               && SelectedSetup.Amplifier.SupportedRecordingModes.HasFlag(RecordingModes.Amplifier | RecordingModes.TestSignal);


        /// <summary>
        /// Labels are formatted to two significant digits: 0.5 Hz, 0.32 Hz (1/π), 0.16 Hz (1/2π),
        /// 0.05 Hz and 0.016 Hz (1/20π); "Off" maps to 0.
        /// </summary>
        protected override ObservableCollection<KeyValuePair<String, Double>> _PrepareDCFilterValues()
        {
            return new ObservableCollection<KeyValuePair<String, Double>>()
            {
                new KeyValuePair<String, Double>("Off", 0),
                _GetKeyValuePair(0.5),
                _GetKeyValuePair(1 / Math.PI),
                _GetKeyValuePair(1 / (2 * Math.PI)),
                _GetKeyValuePair(0.05),
                _GetKeyValuePair(1 / (20 * Math.PI))
            };
        }

        protected override KeyValuePair<String, Double> _GetKeyValuePair(Double value) => new KeyValuePair<String, Double>((value.ToString("G2")) + " Hz", value);

        protected override UserControl _CreateSetupViewControl() => new R40AmplifierSetupView();


        /// <summary>
        /// After the base handling, a stored DC value that matches no listed entry is replaced by
        /// the SingleOrDefault fallback 0; a missing setup or a null value also requests 0. Both go
        /// through the DCFilterValue setter with its recording and warning checks.
        /// </summary>
        protected override void _OnSelectedSetupChanged()
        {
            base._OnSelectedSetupChanged();

            // Bug79817, DC filter can be different in R40
            if (SelectedSetup != null && SelectedSetup.DCFilterValue.HasValue)
            {
                double epsilon = 0.000001;
                double DCFvalue = DCFilterValues.Select(f => f.Value).SingleOrDefault(f => Math.Abs(f - SelectedSetup.DCFilterValue.Value) < epsilon);

                if (Math.Abs(SelectedSetup.DCFilterValue.Value - DCFvalue) > epsilon)
                {
                    DCFilterValue = DCFvalue;
                }
            }
            else
            {
                DCFilterValue = 0;
            }
        }

        protected override string _AmplifierSearchName => "R40";

        /// <summary>
        /// Bluetooth rate reduction runs only when the previous connection type was null or Off, so
        /// repeated Bluetooth notifications do not reduce the rate again. The previous type is
        /// updated on every connection change, and the base handler always runs afterwards.
        /// </summary>
        protected override void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RecorderProxy.HasStartedRecording))
            {
                _SendPropertyChanged(nameof(IsDCFilterComboEnabled));
            }
            else if (e.PropertyName == nameof(RecorderProxy.AmplifierConnection))
            {
                // If BT connection is detected and limits are breached, automatic sample rate reduction is needed.
                // Only change sampling rate if previous connection was OFF and USBS or none, i.e. user triggered connection change. Bug84292

                if (RecorderProxy?.AmplifierConnection?.ConnectionType == AmplifierConnectionType.Bluetooth)
                {
                    if (_previousAmpConnectionType == null || _previousAmpConnectionType == AmplifierConnectionType.Off)
                    {
                        if (_selectedSetup != null)
                            _CheckLimitsAndReduceSampleRate(_selectedSetup.CommonSamplingRate);
                    }
                }
                _previousAmpConnectionType = RecorderProxy?.AmplifierConnection?.ConnectionType;
            }

            base._OnRecorderProxyPropertyChanged(sender, e);
        }

        /// <summary>
        /// After the base update, enforces the AUX1/AUX2 sharing rule for the changed channel,
        /// passing -1 as the sampling rate argument.
        /// </summary>
        protected override void _UpdateSetup(SetupChannelViewModel item)
        {
            base._UpdateSetup(item);

            int sampleRate = -1;
            _UpdateThePairThatSharesWithAUX1and2_R40_T4(item, sampleRate);
        }

        /// <summary>
        /// When a channel in a shared group is turned on, finds another channel of that group that
        /// is also on and turns it off both in the setup and in the matching input view model.
        /// SingleOrDefault expects at most one such channel and throws if there are more; this
        /// method keeps that invariant by switching off the previous one each time.
        /// </summary>
        private void _UpdateThePairThatSharesWithAUX1and2_R40_T4(SetupChannelViewModel item, int sr)
        {
            ChannelDescription turnOffCandidate = null;
            if (commonHWchannelsWithAUX1.Contains(item.HardwareChannel) && item.On)
            {
                turnOffCandidate = SelectedSetup.Channels.SingleOrDefault(i => commonHWchannelsWithAUX1.Contains(i.HardwareChannel) && i.On && i.HardwareChannel != item.HardwareChannel);
            }
            else if (commonHWchannelsWithAUX2.Contains(item.HardwareChannel) && item.On)
            {
                turnOffCandidate = SelectedSetup.Channels.SingleOrDefault(i => commonHWchannelsWithAUX2.Contains(i.HardwareChannel) && i.On && i.HardwareChannel != item.HardwareChannel);
            }
            if (turnOffCandidate != null)
            {
                SelectedSetup.UpdateInput(turnOffCandidate.AmplifierInputId, turnOffCandidate.LabelName, turnOffCandidate.InputReference, sr, false, Labels);
                var superItem = _UnionOfInputs().SingleOrDefault(i => i.AmplifierInputId == turnOffCandidate.AmplifierInputId);
                if (superItem != null)
                {
                    superItem.On = false;
                }
            }
        }


        /// <summary>
        /// Returns a warning only for dual recording (exactly PC | Amplifier) with a DC filter
        /// above 0; a null value returns null immediately, and a failure while loading the string
        /// is logged and also yields null.
        /// </summary>
        protected override String _GetDualWithDC_NotSupportedString(Double? dcValue, RecordingModes recMode)
        {
            if (!dcValue.HasValue) return null;
            var warningList = new List<String>();
            try
            {
                if (recMode == (RecordingModes.PC | RecordingModes.Amplifier) && dcValue > 0)
                    warningList.Add(_LoadString("NoT4DualAndDCTogetherString"));
            }
            catch (Exception e)
            {
                _logger.Error("_GetDualWithDC_NotSupportedString failed.", e);
            }
            return warningList.Count > 0 ? String.Join("\n", warningList) : null;
        }

        /// <summary>
        /// Only applies while continuous impedance is on: it collects the non-PC mode warning, the
        /// DC filter warning and the base class warning, joined with newlines. For example PC |
        /// Amplifier with DC 0.5 gives both R40 messages followed by the base one.
        /// </summary>
        protected override String _GetContinousImpedance_NotSupportedString(RecordingModes recMode, Double? dcValue, SamplingRate samplingRate, Boolean continuousImpedance)
        {
            String warning = null;

            if (continuousImpedance)
            {
                if (recMode != RecordingModes.PC)
                    warning = Strings.ContinuousImpedanceNotSupportedRecModeString;
                if (dcValue > 0)
                    warning = warning == null
                        ? Strings.ContinuousImpedanceNotSupportedDCString
                        : warning + "\n" + Strings.ContinuousImpedanceNotSupportedDCString;

                String baseWarning = base._GetContinousImpedance_NotSupportedString(recMode, dcValue, samplingRate, continuousImpedance);
                warning = warning == null ? baseWarning : warning + "\n" + baseWarning;
            }

            return warning;
        }

        /// <summary>
        /// Picks the table index from the rate, starts from the PC limit, and uses the amplifier
        /// table when the Amplifier flag is set. PC recording over Bluetooth then caps the value
        /// with the Bluetooth table. Examples: 500 Hz PC over Bluetooth gives 50; 1000 Hz PC |
        /// Amplifier over Bluetooth gives Math.Min(72, 25) = 25.
        /// </summary>
        protected static int _CalculateChannelLimits(SamplingRate samplingRate, RecordingModes recordMode, AmplifierConnectionType? connectionType)
        {
            int sampleRateIndex = samplingRate.Numerator == 1000 ? 2 : samplingRate.Numerator == 500 ? 1 : samplingRate.Numerator == 250 ? 0 : 3;
            int maxChannelCount = _pcRecordingLimits[sampleRateIndex];
            if (recordMode.HasFlag(RecordingModes.Amplifier))
                maxChannelCount = _amplifierRecordingLimits[sampleRateIndex];
            if (recordMode.HasFlag(RecordingModes.PC) && connectionType == AmplifierConnectionType.Bluetooth)
            {
                if (recordMode.HasFlag(RecordingModes.Amplifier))
                    maxChannelCount = Math.Min(_amplifierRecordingLimits[sampleRateIndex], _bluetoothRecordingLimits[sampleRateIndex]);
                else
                    maxChannelCount = _bluetoothRecordingLimits[sampleRateIndex];
            }
            return maxChannelCount;
        }

        /// <summary>
        /// Counts on channels excluding vital signs, plus one when a channel is about to be added,
        /// and returns a message only when the count exceeds the limit. The displayed counts leave
        /// out the sample counter and event channels; for example 60 channels against a limit of 50
        /// in PC mode show as 59 and 49.
        /// </summary>
        protected override string _GetAmplifierRecordLimitsString(SamplingRate sampleRate, RecordingModes recMode, Boolean isAddingChannel = false)
        {
            try
            {
                int channelCount = _selectedSetup.OnChannels.Count - _selectedSetup.GetVitalSignsOnChannels().Count + (isAddingChannel ? 1 : 0);
                var connectionType = RecorderProxy?.AmplifierConnection?.ConnectionType;
                int maxChannelCount = _CalculateChannelLimits(sampleRate, recMode, connectionType);

                if (channelCount > maxChannelCount)
                {
                    int sampleCounterAndEventChannels = SampleCounterAndEventChannels(recMode);

                    string feedbackTarget = recMode.HasFlag(RecordingModes.Amplifier) ? "Amplifier" : "PC";
                    // Bluetooth PC recording gets its own message; otherwise the message names
                    // "Amplifier" or "PC" as the limiting side.
                    if (recMode.HasFlag(RecordingModes.PC) && connectionType == AmplifierConnectionType.Bluetooth)
                        return string.Format(_LoadString("BluetoothPCLimitString"), channelCount - sampleCounterAndEventChannels, sampleRate.Numerator, maxChannelCount - sampleCounterAndEventChannels);
                    return string.Format(_LoadString("AmplifierRecordLimitsString"), channelCount - sampleCounterAndEventChannels, sampleRate.Numerator, maxChannelCount - sampleCounterAndEventChannels, feedbackTarget);
                }
            }
            catch (Exception e)
            {
                _logger.Error("GetAmplifierLimitsWarningString failed.", e);
            }

            return null;
        }

        /// <summary>
        /// Returns 0 to 2: one for the sample counter when not recording on the amplifier, one for
        /// an event channel when hardware channel 65 exists in the setup and the amplifier is a T4
        /// or T4A.
        /// </summary>
        private int SampleCounterAndEventChannels(RecordingModes recMode)
        {
            bool sampleCounter = !recMode.HasFlag(RecordingModes.Amplifier);
            bool events = _selectedSetup.Channels.FirstOrDefault(c => c.HardwareChannel == 65) != null
                          && ((AmplifierConstants.IsT4_Amplifier(_selectedSetup.AmplifierId)) || AmplifierConstants.T4A_AmplifierId == _selectedSetup.AmplifierId);
            int sampleCounterAndEventChannels = (sampleCounter ? 1 : 0) + (events ? 1 : 0);
            return sampleCounterAndEventChannels;
        }

        /// <summary>
        /// Computes the reduction now but defers the dialog and the rate change to the dispatcher;
        /// exceptions are logged and no change is made.
        /// </summary>
        private void _CheckLimitsAndReduceSampleRate(SamplingRate samplingRate)
        {
            string warningString;
            try
            {
                warningString = _ReducedSamplingRateDueToChannelLimitsString(samplingRate, out int newSamplingRateValue);
                if (warningString != null)
                {
                    _DispatcherBeginInvoke(
                        () =>
                        {
                            _ShowWarningAndChangeSamplingRate(warningString, newSamplingRateValue);
                        }, false);
                }
            }
            catch (Exception e)
            {
                _logger.Error("CheckLimitsAndReduceSamplingRate failed.", e);
            }
        }

        /// <summary>
        /// Skips everything if no setup is selected. A reduced rate missing from SamplingRates
        /// falls back to the first listed rate, and the result is applied to the config cache
        /// without notifying.
        /// </summary>
        private void _ShowWarningAndChangeSamplingRate(String warningString, int newSamplingRateValue)
        {
            if (_selectedSetup != null)
            {
                _ShowWarningDialog(warningString, 190, 450);
                var newSamplingRate = SamplingRates.FirstOrDefault(x => (Double)x.Value == newSamplingRateValue);
                SelectedCommonSamplingRate = newSamplingRate ?? SamplingRates.First();
                ConfigCacheProxy.ApplyWithoutNotify();
            }
        }

        /// <summary>
        /// Returns the reduced rate view model right away while the dialog is only queued; with no
        /// overrun or on an exception the requested rate comes back unchanged.
        /// </summary>
        protected override SamplingRateViewModel _ReduceSamplingRateDueToPerformanceLimits(SamplingRateViewModel targetSamplingRate)
        {
            string warningString;
            try
            {
                warningString = _ReducedSamplingRateDueToChannelLimitsString(targetSamplingRate.Value, out int newSamplingRateValue);
                if (warningString != null)
                {
                    _DispatcherBeginInvoke(
                        () =>
                        {
                            _ShowWarningDialog(warningString, 190, 450);
                        }, false);
                    return SamplingRates.FirstOrDefault(x => (Double)x.Value == newSamplingRateValue);
                }
            }
            catch (Exception e)
            {
                _logger.Error("_ReduceSamplingRateDueToPerformanceLimits failed.", e);
            }

            return targetSamplingRate;
        }

        /// <summary>
        /// Uses the selected setup's recording mode and the current connection. On an overrun it
        /// outputs the reduced rate and a formatted message; otherwise the out value is the
        /// unchanged rate and the result is null.
        /// </summary>
        private String _ReducedSamplingRateDueToChannelLimitsString(SamplingRate samplingRate, out int newSamplingRateValue)
        {
            int channelCount = _selectedSetup.OnChannels.Count - _selectedSetup.GetVitalSignsOnChannels().Count;
            var connectionType = RecorderProxy?.AmplifierConnection?.ConnectionType;
            int maxChannelCount = _CalculateChannelLimits(samplingRate, _selectedSetup.RecordingMode, connectionType);

            if (channelCount > maxChannelCount)
            {
                int sampleCounterAndEventChannels = SampleCounterAndEventChannels(_selectedSetup.RecordingMode);
                newSamplingRateValue = _ReducedSamplingRate(samplingRate.Numerator, channelCount);
                return string.Format(
                    _LoadString("ReducedSamplingRateDueToBluetoothPCLimitString"),
                    channelCount - sampleCounterAndEventChannels,
                    samplingRate.Numerator,
                    maxChannelCount - sampleCounterAndEventChannels,
                    newSamplingRateValue);
            }

            newSamplingRateValue = samplingRate.Numerator;
            return null;
        }


        /// <summary>
        /// Steps down using the Bluetooth table as thresholds, never raising the rate: above 50
        /// channels gives 250 Hz, above 25 gives 500 Hz when the target is at least 500, above 11
        /// gives 1000 Hz when the target is at least 1000. For example 30 channels at 2000 Hz give
        /// 500 Hz, and 20 channels give 1000 Hz.
        /// </summary>
        private static int _ReducedSamplingRate(int targetSamplingRate, int channelCount)
        {
            int newSamplingRateValue = targetSamplingRate;

            if (channelCount > _bluetoothRecordingLimits[1])
            {
                newSamplingRateValue = 250;
            }
            else if (channelCount > _bluetoothRecordingLimits[2] && targetSamplingRate >= 500)
            {
                newSamplingRateValue = 500;
            }
            else if (channelCount > _bluetoothRecordingLimits[3] && targetSamplingRate >= 1000)
            {
                newSamplingRateValue = 1000;
            }

            return newSamplingRateValue;
        }
    }
}
