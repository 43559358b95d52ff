/*
 * Configures the setup view model for an amplifier family that connects only over the network and
 * cannot be searched for. It offers one 250 sampling rate, five gain steps, two DC filter orders,
 * and an off setting plus five DC filter cutoffs. It also exposes three filtered views over the
 * base's XpodInputs, one each for SpO2, pulse and pleth. DCFilterValue maps the stored setup value
 * onto a listed entry within a small tolerance, and refuses edits once recording has started.
 * TelviTraAmplifierSetupViewModel derives from this class and overrides the rates, the filter
 * values and the recording-mode rule.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Signum.Amplifier;
using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;
using ralvaTra.Localization; 

namespace ralvaTra.Signum.Amplifiers.ViewModels
{
    public class GeneralStratusAmplifierSetupViewModel : AmplifierSetupViewModel
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(GeneralStratusAmplifierSetupViewModel));

        #region Constructor

        public GeneralStratusAmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
            : base(configCache, perspectiveSelector, proxy)
        {
            // All three views wrap the same XpodInputs source, and each gets its own filter, so
            // one collection feeds three independently filtered lists.
            _Xpod_SpO2_Inputs = new CollectionViewSource { Source = XpodInputs };
            _Xpod_SpO2_Inputs.Filter += _onlySpO2;

            _Xpod_Pulse_Inputs = new CollectionViewSource { Source = XpodInputs };
            _Xpod_Pulse_Inputs.Filter += _onlyPulse;

            _Xpod_Pleth_Inputs = new CollectionViewSource { Source = XpodInputs };
            _Xpod_Pleth_Inputs.Filter += _onlyPleth;
        }

        #endregion

        #region View binding properties


        protected CollectionViewSource _Xpod_SpO2_Inputs;
        protected CollectionViewSource _Xpod_Pulse_Inputs;
        protected CollectionViewSource _Xpod_Pleth_Inputs;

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


        void _onlySpO2(object sender, FilterEventArgs e)
        {
            // Each filter passes two label names to the shared helper that decides acceptance; the
            // pulse filter passes the same name twice.
            _AcceptInputAndRemoveLabels(e, "SpO2", "SaO2");
        }

        void _onlyPleth(object sender, FilterEventArgs e)
        {
            _AcceptInputAndRemoveLabels(e, "Pleth", "Plethysmograph");
        }

        void _onlyPulse(object sender, FilterEventArgs e)
        {
            _AcceptInputAndRemoveLabels(e, "Pulse", "Pulse");
        }

        #endregion

        /// <summary>
        /// Both rate lists hold only 250, so the common rate and the per-input rates offer the same
        /// single choice.
        /// </summary>
        protected override IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates()
        {
            return new[]
                {
                    new SamplingRateViewModel(new SamplingRate(250))
                };
        }

        protected override SamplingRateViewModel[] _GetSupportedSamplingRates()
        {
            return new[]
                {
                    new SamplingRateViewModel(new SamplingRate(250))
                };
        }


        protected override System.Windows.Controls.UserControl _CreateSetupViewControl()
        {
            return new Controls.GeneralStratusAmplifierSetupView();
        }

        public override AmplifierConnectionType DefaultConnectionType
        {
            get { return AmplifierConnectionType.Net; }
        }

        public override bool IsSearchingSupported
        {
            get { return false; }
        }

        public override AmplifierConnectionType SupportedConnectionTypes
        {
            get { return AmplifierConnectionType.Net; }
        }

        /// <summary>
        /// Searching is not supported, so nothing is found.
        /// </summary>
        public override AmplifierConnection[] SearchForAmplifier(AmplifierConnectionType type)
        {
            return new AmplifierConnection[0];
        }

        protected override ObservableCollection<int> _GetGainValues()
        {
            // Gain choices are offered in descending order, largest first.
            return new ObservableCollection<int>(new[] { 12, 6, 4, 2, 1 });
        }

        protected override ObservableCollection<KeyValuePair<string, int>> _PrepareDCFilterTypeValues()
        {
            // The stored values 1 and 2 are the filter orders; only the display text comes from
            // the localized strings.
            return new ObservableCollection<KeyValuePair<string, int>>(new[]
                                                                              {
            new KeyValuePair<string, int>(Strings.FirstOrderString, 1), 
            new KeyValuePair<string, int>(Strings.SecondOrderString, 2),
                                                                              });
        }

        protected override ObservableCollection<KeyValuePair<string, double>> _PrepareDCFilterValues()
        {
            // The 0.0 entry is the off choice, so a stored value at or near zero resolves to it in
            // the DCFilterValue getter.
            return new ObservableCollection<KeyValuePair<string, double>>(new[]
                                                                              {
                                                 new KeyValuePair<string, double>("Off", 0.0), 
                                                 _GetKeyValuePair(0.016), 
                                                 _GetKeyValuePair(0.05), 
                                                 _GetKeyValuePair(0.16), 
                                                 _GetKeyValuePair(0.5), 
                                                 _GetKeyValuePair(1.0), 
                                                                              });
        }

        public double? DCFilterValue
        {
            get
            {
                // With no selected setup there is nothing to show, so null is returned rather than
                // a default.
                if (SelectedSetup == null)
                    return null;

                // A setup with no stored value is shown as 0.0, the off entry.
                if (SelectedSetup.DCFilterValue == null)
                    return 0.0;

                const double epsilon = 0.000001;
                // Picks the listed value within epsilon of the stored one, so a stored
                // 0.0500000001 snaps to the listed 0.05. SingleOrDefault throws if two listed
                // values fall within epsilon of it, so the entries must stay further apart than
                // that. With no match it yields 0.0.
                var val = DCFilterValues.Select(f => f.Value).SingleOrDefault(f => Math.Abs(f - SelectedSetup.DCFilterValue.Value) < epsilon);
                // This handles the no-match case: there val is 0.0, so a stored 0.3 fails the test
                // and is returned as stored below.
                if (Math.Abs(SelectedSetup.DCFilterValue.Value - val) < epsilon)
                    return val;

                return SelectedSetup.DCFilterValue;
            }
            set
            {
                // While recording, the edit is dropped. Raising the enable flag makes the bound
                // view re-read its state, and the stored value stays as it was.
                if (RecorderProxy != null && RecorderProxy.HasStartedRecording)
                {
                    _SendPropertyChanged("IsDCFilterComboEnabled");
                    return;
                }

                // Compares against the normalized getter value, so setting a value within
                // tolerance of the current one changes nothing.
                if (DCFilterValue == value)
                    return;

                SelectedSetup.DCFilterValue = value;
                _SendPropertyChanged("DCFilterValue");
            }
        }


        protected override void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base handler runs first. Both enable flags are then re-announced whenever
            // HasStartedRecording changes, so bound views re-read them.
            base._OnRecorderProxyPropertyChanged(sender, e);
            if (e.PropertyName == "HasStartedRecording")
            {
                _SendPropertyChanged("IsDCFilterComboEnabled");
                _SendPropertyChanged("IsGainComboEnabled");
            }
        }

        protected override void _ValidateSelectedSetup()
        {
            // Masks the stored mode down to the flags the amplifier supports. If nothing is left,
            // or only Analog or only RandomAccess remains, the mode becomes both together; for
            // example, Analog alone turns into Analog | RandomAccess. Any other combination is
            // kept as masked.
            SelectedSetup.RecordingMode &= SelectedSetup.Amplifier.SupportedRecordingModes;
            if (SelectedSetup.RecordingMode == RecordingModes.Undefined ||
                SelectedSetup.RecordingMode == RecordingModes.RandomAccess ||
                SelectedSetup.RecordingMode == RecordingModes.Analog)
            {
                SelectedSetup.RecordingMode = RecordingModes.Analog | RecordingModes.RandomAccess;
            }
        }
    }
}
