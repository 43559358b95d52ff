/*
 * Holds the view models for the channel rows of an amplifier setup screen. Each one tracks an
 * input's label, on/off state, sampling rate and reference name, and raises change notifications
 * for bound UI. The base class builds DisplayName by pairing a virtual format string with a
 * virtual argument array, and subclasses override both together. Setting a label switches the
 * channel on or off, while Update copies a ChannelDescription's label and on state into the fields
 * without raising events. The AC/DC variants hold several physical inputs and choose which input
 * id and hardware channel to report by looking the label up in label lists the caller assigns. The
 * vital signs variant turns a parameter status into an error flag, a warning flag and a tooltip,
 * with at most one flag set.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using EBNeuro.Hardware.MachDevice;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.CommonTypes;
using ralvaTra.Patient.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using static ralvaTra.Signum.Data.LabelType;
using ralvaTra.Localization;
using VitalSignsCommon;

namespace ralvaTra.Signum.Amplifier.Trackit.ViewModels
{
    public class SetupChannelViewModel : ViewModelBase
    {
        /// <summary>
        /// View name passed to the dialog service by _ShowSetupDialog; SetupPolyChannelViewModel
        /// overrides it to open a different view.
        /// </summary>
        virtual public string DialogName { get { return "ralvaTra.Signum.Amplifier.Trackit.Controls.SetLabelAndSamplingRateView"; } }

        private Guid _amplifierInputId;
        /// <summary>
        /// Virtual so that multi-input subclasses can compute the id from the label type; those
        /// overrides throw on set.
        /// </summary>
        virtual public Guid AmplifierInputId
        {
            get { return _amplifierInputId; }
            set { _amplifierInputId = value; _SendPropertyChanged("AmplifierInputId"); }
        }

        private string _inputName;
        public string InputName
        {
            get { return _inputName; }
            // DisplayInputName is derived from this field, so its change is raised here as well.
            set { _inputName = value; _SendPropertyChanged("InputName"); _SendPropertyChanged("DisplayInputName"); }
        }

        private int _amplifierInputIndex;
        public int AmplifierInputIndex
        {
            get { return _amplifierInputIndex; }
            // DisplayAmplifierInputIndex and ModuleNumber are both computed from this index, so
            // they are notified along with it.
            set { _amplifierInputIndex = value; _SendPropertyChanged("AmplifierInputIndex"); _SendPropertyChanged("DisplayAmplifierInputIndex"); _SendPropertyChanged("ModuleNumber"); }
        }

        public string DisplayInputName
        {
            get
            {
                int amplifierInputId;
                // Numeric names are reduced modulo 52, e.g. "60" gives "8" and "104" gives "0"; a
                // name that does not parse, or null, is returned unchanged.
                if (int.TryParse(_inputName, out amplifierInputId))
                {
                    return (amplifierInputId % 52).ToString();
                }

                return _inputName;
            }
        }

        public int DisplayAmplifierInputIndex
        {
            get
            {
                // Only positive indices are reduced, e.g. 60 gives 8; zero and negative values
                // pass through as they are.
                if (_amplifierInputIndex > 0)
                {
                    return _amplifierInputIndex % 52;
                }
                return _amplifierInputIndex;
            }
        }

        public string ModuleNumber
        {
            get
            {
                // Integer division groups indices by 52: 0 to 51 give "Module 1" and 60 gives
                // "Module 2".
                int moduleNumber = (_amplifierInputIndex / 52) + 1;
                return "Module " + moduleNumber.ToString();
            }
        }

        private int _hardwareChannel;
        virtual public int HardwareChannel
        {
            get { return _hardwareChannel; }
            set { _hardwareChannel = value; _SendPropertyChanged("HardwareChannel"); }
        }

        private int _amplifierInputOrder;
        public int AmplifierInputOrder
        {
            get { return _amplifierInputOrder; }
            set { _amplifierInputOrder = value; _SendPropertyChanged("AmplifierInputOrder"); }
        }

        private string _labelName;
        virtual public string LabelName
        {
            get { return _labelName; }
            // Acts only on a real change. It first saves the previous label into OldLabelName,
            // then refreshes DisplayName, and through _LabelNameChanged turns On on for a
            // non-empty label or off for an empty one.
            set { if (_labelName != value) { OldLabelName = _labelName; _labelName = value; _SendPropertyChanged("LabelName"); _SendPropertyChanged("DisplayName"); _LabelNameChanged(); } }
        }

        private string _oldLabelName;
        /// <summary>
        /// Apart from its public setter, this is written only by the LabelName setter, so it keeps
        /// the label from just before the most recent change.
        /// </summary>
        virtual public string OldLabelName
        {
            get { return _oldLabelName; }
            set { if (_oldLabelName != value) { _oldLabelName = value; _SendPropertyChanged("OldLabelName"); } }
        }

        private string _referenceName;
        virtual public string ReferenceName
        {
            get { return _referenceName; }
            set { _referenceName = value; _SendPropertyChanged("ReferenceName"); }
        }

        private SamplingRateViewModel _samplingRate;
        public SamplingRateViewModel SamplingRate
        {
            get { return _samplingRate; }
            set
            {
                // A new instance with the same Value as the current one is ignored, so the old
                // instance (and its Name, which decides whether DisplayName shows Hz) stays in
                // place. Assigning null always goes through.
                if ((_samplingRate != null) && (value != null) && (_samplingRate.Value == value.Value))
                    return;

                _samplingRate = value;
                _SendPropertyChanged("SamplingRate");
                _SendPropertyChanged("DisplayName");
            }
        }
        private bool _on;
        public bool On
        {
            get { return _on; }
            set { _on = value; _SendPropertyChanged("On"); }
        }

        private bool _popupOpen;
        public bool PopupOpen
        {
            get { return _popupOpen; }
            set { _popupOpen = value; _SendPropertyChanged("PopupOpen"); }
        }

        private ObservableCollection<string> _labels;
        public ObservableCollection<string> Labels
        {
            get { return _labels; }
            set { _labels = value; _SendPropertyChanged("Labels"); }
        }

        private ObservableCollection<SamplingRateViewModel> _samplingRates;
        public ObservableCollection<SamplingRateViewModel> SamplingRates
        {
            get { return _samplingRates; }
            set
            {
                _samplingRates = value;
                _SendPropertyChanged("SamplingRates");
                // When a rate list arrives and no rate is chosen yet, its first entry becomes the
                // default; an empty list leaves SamplingRate null.
                if ((this.SamplingRates != null) && (this.SamplingRate == null))
                {
                    this.SamplingRate = this.SamplingRates.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Loads stored settings without notifications. Because it writes the label field directly,
        /// _LabelNameChanged does not run and On comes only from the channel. A channel-specific
        /// rate must match exactly one non-"common" entry in SamplingRates, otherwise Single
        /// throws; SamplingRates must therefore be set when UseCommonSamplingRate is false.
        /// </summary>
        virtual internal void Update(ChannelDescription channel)
        {
            _labelName = channel.LabelName; //Do not send property change event here
            _on = channel.On; //Do not send property change event here

            if (!channel.UseCommonSamplingRate)
            {
                this.SamplingRate = this.SamplingRates.Single(s => !s.Name.Equals("common", StringComparison.OrdinalIgnoreCase) && s.Value == channel.SamplingRate);
            }
        }

        /// <summary>
        /// Must stay in step with _ToStringParams: each placeholder here needs an entry in that
        /// array, or string.Format throws.
        /// </summary>
        virtual protected string _FormatString
        {
            get
            {
                if (string.IsNullOrEmpty(_labelName))
                {
                    return string.Empty;
                }
                else if ((_samplingRate == null) || _samplingRate.Name.Equals("common", StringComparison.OrdinalIgnoreCase))
                {
                    return "{0}";
                }
                else
                {
                    return "{0} ({1} Hz)";
                }
            }
        }

        virtual protected string _FormatStringNoSamplingRate
        {
            get
            {
                if (string.IsNullOrEmpty(_labelName))
                {
                    return string.Empty;
                }
                else
                {
                    return "{0}";
                }
            }
        }

        /// <summary>
        /// Returns an empty array for an empty label, just the label for no rate or a "common"
        /// rate, and otherwise the label and the rate value.
        /// </summary>
        virtual protected object[] _ToStringParams
        {
            get
            {
                if (string.IsNullOrEmpty(_labelName))
                {
                    return new object[] { };
                }
                else if ((_samplingRate == null) || _samplingRate.Name.Equals("common", StringComparison.OrdinalIgnoreCase))
                {
                    return new object[] { _labelName };
                }
                else
                {
                    return new object[] { _labelName, _samplingRate.Value };
                }
            }
        }

        virtual protected object[] _ToStringParamsNoSamplingRate
        {
            get
            {
                if (string.IsNullOrEmpty(_labelName))
                {
                    return new object[] { };
                }
                else
                {
                    return new object[] { _labelName };
                }
            }
        }

        /// <summary>
        /// For example, label "Fp1" with a non-common 256 rate gives "Fp1 (256 Hz)", with the
        /// "common" rate gives "Fp1", and an empty label gives an empty string.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return string.Format(_FormatString, _ToStringParams);
            }
        }

        /// <summary>
        /// Same as DisplayName without the rate. Its change event is raised only after the setup
        /// dialog call, not by the LabelName setter.
        /// </summary>
        public string DisplayNameNoSamplingRate
        {
            get
            {
                return string.Format(_FormatStringNoSamplingRate, _ToStringParamsNoSamplingRate);
            }
        }

        /// <summary>
        /// Opens the setup dialog for a channel switched on without a label, and switches it back
        /// off if the label is still empty once the dialog call returns.
        /// </summary>
        protected virtual void _ChanelOnOffStatusChanged()
        {
            //NOTE: This code should be executed only in case when the channel was switched
            //      either way from ui (not from code).
            if (string.IsNullOrEmpty(this.LabelName) && this.On)
            {
                _ShowSetupDialog();
                _SendPropertyChanged("DisplayNameNoSamplingRate");

                if (string.IsNullOrEmpty(_labelName))
                {
                    this.On = false;
                }
            }
        }

        private void _LabelNameChanged()
        {
            if (string.IsNullOrEmpty(_labelName))
            {
                // Goes through the On setter, so "On" is notified even when the value does not
                // change.
                this.On = false;
                return;
            }
            else
            {
                this.On = true;
            }
        }

        private void _ShowSetupDialog()
        {
            // Resolves the dialog service from the global container on each call. It passes the
            // view name, the assembly of the runtime type, this view model and 0.9.
            var dlgService = ServiceContainer.Current.GetService<IDialogService>();
            dlgService.ShowTransparentDialog(this.DialogName, this.GetType().Assembly.FullName, this, 0.9);
        }

        public Command ShowSetupChannelViewCommand
        {
            // A new Command object is built on every read, and it can always execute.
            get { return new Command(_CanShowSetupChannelView, _ExecuteShowSetupChannelView); }
        }

        private bool _CanShowSetupChannelView()
        {
            return true;
        }

        private void _ExecuteShowSetupChannelView()
        {
            try
            {
                // Snapshots the state before the dialog, so afterwards the code can tell that a
                // label was newly set on a channel that was off.
                var onStateIsOff = !this.On;
                var prevLabel = this.LabelName;
                _ShowSetupDialog();
                _SendPropertyChanged("DisplayNameNoSamplingRate");

                if (onStateIsOff && (!this.On) && string.IsNullOrEmpty(prevLabel) && (!string.IsNullOrEmpty(this.LabelName)))
                {
                    //NOTE: This code should be executed only in case when the channel was switched
                    //      (from off to on) from ui (not from code).
                    this.On = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one raised by the dialog, goes to the error handler
                // service instead of propagating to the UI.
                _GetService<IErrorHandler>().Error = ex;                
            }
        }
        
        private void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            try
            {
                // Labels are refreshed only when the event reports the configuration as applied;
                // other notifications are ignored.
                if (e.Applied)
                {
                    _UpdateLabels();
                }
            }
            catch (Exception ex)
            {
                _GetService<IErrorHandler>().Error = ex;
            }
        }

        /// <summary>
        /// Empty in the base class; a hook that subclasses may override to rebuild their label
        /// lists.
        /// </summary>
        virtual protected void _UpdateLabels()
        {
        }
    }



    /// <summary>
    /// A DC channel whose reference is always "Gnd"; assigning ReferenceName throws
    /// NotSupportedException.
    /// </summary>
    internal class SetupDCChannelViewModel : SetupChannelViewModel
    {
        override public string ReferenceName
        {
            get
            {
                return "Gnd";
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }
    }


    /// <summary>
    /// An ECG channel whose reference is always "Ref"; assigning ReferenceName throws
    /// NotSupportedException.
    /// </summary>
    class SetupECGChannelViewModel : SetupChannelViewModel
    {
        override public string ReferenceName
        {
            get
            {
                return "Ref";
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }
    }


    /// <summary>
    /// One channel slot backed by three physical inputs (FENVEZA, AC, DC); the label decides which
    /// input id and hardware channel are reported.
    /// </summary>
    class SetupFENVEZAAndPolyChannelViewModel : SetupChannelViewModel
    {
        /// <summary>
        /// Caller-assigned lists used by _GetACDCType_fromName to classify a label; ACLabels is not
        /// consulted there.
        /// </summary>
        public ObservableCollection<string> FENVEZALabels { get; set; }
        public ObservableCollection<string> DCLabels { get; set; }
        public ObservableCollection<string> ACLabels { get; set; }
        public ObservableCollection<string> TriggerLabels { get; set; }

        /// <summary>
        /// The current input type, which decides the reported input id, hardware channel and
        /// display format. It is set from each label before the base class sees it.
        /// </summary>
        private ACDCType _acdc_type;

        private Guid _fenvezaInputId;
        private Guid _acInputId;
        private Guid _dcInputId;
        private int _fenvezaHWChannel;
        private int _acHWChannel;
        private int _dcHWChannel;

        /// <summary>
        /// Each of the three inputs keeps its own id and hardware channel. Until a label is
        /// classified the FENVEZA input is the one reported.
        /// </summary>
        public SetupFENVEZAAndPolyChannelViewModel(Guid fenvezaInputId,
                                                int fenvezaHWChannel,
                                                Guid acInputId,
                                                int acHWChannel,
                                                Guid dcInputId,
                                                int dcHWChannel)
        {
            _fenvezaInputId = fenvezaInputId;
            _fenvezaHWChannel = fenvezaHWChannel;

            _acInputId = acInputId;
            _acHWChannel = acHWChannel;

            _dcInputId = dcInputId;
            _dcHWChannel = dcHWChannel;

            //Default:
            _acdc_type = ACDCType.FENVEZA;
        }

        override public Guid AmplifierInputId
        {
            get
            {
                if (_acdc_type == ACDCType.FENVEZA)
                {
                    return _fenvezaInputId;
                }
                else if (_acdc_type == ACDCType.AC)
                {
                    return _acInputId;
                }
                else
                {
                    // The DC and Trigger types both report the DC input id.
                    return _dcInputId;
                }
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// True if the id belongs to any of the three inputs, whichever type is currently selected.
        /// </summary>
        public bool HasInputId(Guid amplifierInputId)
        {
            return (_dcInputId == amplifierInputId) || (_acInputId == amplifierInputId) || (_fenvezaInputId == amplifierInputId);
        }

        override public int HardwareChannel
        {
            get
            {
                if (_acdc_type == ACDCType.FENVEZA)
                {
                    return _fenvezaHWChannel;
                }
                else if (_acdc_type == ACDCType.AC)
                {
                    return _acHWChannel;
                }
                else
                {
                    // The DC and Trigger types both report the DC hardware channel.
                    return _dcHWChannel;
                }
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        override public string LabelName
        {
            get
            {
                return base.LabelName;
            }
            set
            {
                // The type is classified before the base setter runs, so the DisplayName change it
                // raises already reflects the new type. Classification happens even when the label
                // is unchanged and the base setter does nothing.
                _acdc_type = _GetACDCType_fromName(value);
                base.LabelName = value;
            }
        }

        override public string ReferenceName
        {
            get
            {
                return "Ref";
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        ACDCType _GetACDCType_fromName(string labelName)
        {
            // Checked in order FENVEZA, DC, Trigger with exact case-sensitive matching; any label not
            // in these lists, including null, counts as AC. All three lists must be set or this
            // throws.
            if (this.FENVEZALabels.FirstOrDefault(l => l == labelName) != null)
            {
                return ACDCType.FENVEZA;
            }

            if (this.DCLabels.FirstOrDefault(l => l == labelName) != null)
            {
                return ACDCType.DC;
            }

            if (this.TriggerLabels.FirstOrDefault(l => l == labelName) != null)
            {
                return ACDCType.Trigger;
            }

            return ACDCType.AC;
        }

        override internal void Update(ChannelDescription channel)
        {
            // The type is classified first so that the base Update, which writes the label field
            // directly, leaves the type consistent with the loaded label.
            _acdc_type = _GetACDCType_fromName(channel.LabelName);
            base.Update(channel);
        }

        override protected string _FormatString
        {
            get
            {
                if (string.IsNullOrEmpty(this.LabelName))
                {
                    return string.Empty;
                }

                if (_acdc_type == ACDCType.FENVEZA)
                {
                    if ((this.SamplingRate == null) || this.SamplingRate.Name.Equals("common", StringComparison.OrdinalIgnoreCase))
                    {
                        return "{0}";
                    }
                    else
                    {
                        return "{0} ({1} Hz)";
                    }
                }
                else
                {
                    // Non-FENVEZA types add the type name to the display, e.g. "Resp (AC, 256 Hz)";
                    // FENVEZA shows only "Fp1 (256 Hz)".
                    if ((this.SamplingRate == null) || this.SamplingRate.Name.Equals("common", StringComparison.OrdinalIgnoreCase))
                    {
                        return "{0} ({1})";
                    }
                    else
                    {
                        return "{0} ({1}, {2} Hz)";
                    }
                }
            }
        }

        /// <summary>
        /// Text shown for the type in non-FENVEZA display names. Any type other than FENVEZA, AC or
        /// Trigger shows as "DC".
        /// </summary>
        private string _AcDcString
        {
            get
            {
                if (_acdc_type == ACDCType.FENVEZA)
                {
                    return "FENVEZA";
                }
                else if(_acdc_type == ACDCType.AC)
                {
                    return "AC";
                }
                    else if(_acdc_type == ACDCType.Trigger)
                {
                    return "Trigger";
                }

                return "DC";
            }
        }

        override protected object[] _ToStringParams
        {
            get
            {
                if (string.IsNullOrEmpty(this.LabelName))
                {
                    return new object[] { };
                }

                if (_acdc_type == ACDCType.FENVEZA)
                {
                    if ((this.SamplingRate == null) || this.SamplingRate.Name.Equals("common", StringComparison.OrdinalIgnoreCase))
                    {
                        return new object[] { this.LabelName };
                    }
                    else
                    {
                        return new object[] { this.LabelName, this.SamplingRate.Value };
                    }
                }
                else
                {
                    if ((this.SamplingRate == null) || this.SamplingRate.Name.Equals("common", StringComparison.OrdinalIgnoreCase))
                    {
                        return new object[] { this.LabelName, _AcDcString };
                    }
                    else
                    {
                        // Three entries to match "{0} ({1}, {2} Hz)", e.g. "Resp", "AC", 256 gives
                        // "Resp (AC, 256 Hz)".
                        return new object[] { this.LabelName, _AcDcString, this.SamplingRate.Value };
                    }
                }
            }
        }
    }


    /// <summary>
    /// A FENVEZA channel whose reference is always "Ref"; assigning ReferenceName throws
    /// NotSupportedException.
    /// </summary>
    public class SetupFENVEZAChannelViewModel : SetupChannelViewModel
    {
        override public string DialogName { get { return "ralvaTra.Signum.Amplifier.Trackit.Controls.SetLabelAndSamplingRateView"; } }

        override public string ReferenceName
        {
            get
            {
                return "Ref";
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }
    }


    /// <summary>
    /// A poly channel whose reference is always "Gnd"; assigning ReferenceName throws
    /// NotSupportedException.
    /// </summary>
    public class SetupPolyAcDcChannelViewModel : SetupChannelViewModel
    {
        override public string ReferenceName
        {
            get
            {
                return "Gnd";
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }
    }


    /// <summary>
    /// One channel slot backed by an AC input and a DC input. The label's type picks which one is
    /// reported, and the channel opens the dialog view that includes the DC setting.
    /// </summary>
    public class SetupPolyChannelViewModel : SetupChannelViewModel
    {
        private ACDCType _acdc_type;
        private Guid _acInputId;
        private Guid _dcInputId;
        private int _acHWChannel;
        private int _dcHWChannel;

        override public string DialogName
        {
            get
            {
                return "ralvaTra.Signum.Amplifier.Trackit.Controls.SetLabelAndSamplingRateAndDcView";
            }
        }

        /// <summary>
        /// Only the AC type reports the AC id; DC and Trigger both report the DC id.
        /// </summary>
        override public Guid AmplifierInputId
        {
            get
            {
                if (_acdc_type == ACDCType.AC)
                {
                    return _acInputId;
                }
                else
                {
                    return _dcInputId;
                }
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// True if the id is either the AC or the DC input, regardless of the current type.
        /// </summary>
        public bool HasInputId(Guid amplifierInputId)
        {
            return (_dcInputId == amplifierInputId) || (_acInputId == amplifierInputId);
        }

        override public int HardwareChannel
        {
            get
            {
                if (_acdc_type == ACDCType.AC)
                {
                    return _acHWChannel;
                }
                else
                {
                    return _dcHWChannel;
                }
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        override public string ReferenceName
        {
            get
            {
                return "Gnd";
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public ObservableCollection<string> DCLabels { get; set; }
        public ObservableCollection<string> ACLabels { get; set; }
        public ObservableCollection<string> TriggerLabels { get; set; }

        override public string LabelName
        {
            get
            {
                return base.LabelName;
            }
            set
            {
                // A null, empty or whitespace label keeps the previous type, so clearing a label
                // does not move the reported input back to AC.
                if (!string.IsNullOrWhiteSpace(value)) //This should always be the case but never mind
                {
                    _acdc_type = _GetACDCType_fromName(value);
                }

                base.LabelName = value;
            }
        }

        /// <summary>
        /// The AC input is reported until a label classifies the channel otherwise.
        /// </summary>
        public SetupPolyChannelViewModel(Guid acInputId,
                                            int acHWChannel,
                                            Guid dcInputId,
                                            int dcHWChannel)
        {
            _acInputId = acInputId;
            _acHWChannel = acHWChannel;

            _dcInputId = dcInputId;
            _dcHWChannel = dcHWChannel;

            //Default:
            _acdc_type = ACDCType.AC;
        }

        private ACDCType _GetACDCType_fromName(string labelName)
        {
            // Matching ignores case, and DC is checked before Trigger. A null DCLabels is skipped,
            // but TriggerLabels is dereferenced directly and must be set unless the label matches
            // a DC label. An unmatched or null label means AC.
            if (this.DCLabels?.FirstOrDefault(l => l.Equals(labelName, StringComparison.OrdinalIgnoreCase)) != null)
            {
                return ACDCType.DC;
            }
            else if (this.TriggerLabels.FirstOrDefault(l => l.Equals(labelName, StringComparison.OrdinalIgnoreCase)) != null)
            {
                return ACDCType.Trigger;
            }

            return ACDCType.AC;
        }

        override internal void Update(ChannelDescription channel)
        {
            // Unlike the LabelName setter, this classifies even a blank label, which gives AC.
            _acdc_type = _GetACDCType_fromName(channel.LabelName);
            base.Update(channel);
        }

        override protected string _FormatString
        {
            get
            {
                if (string.IsNullOrEmpty(this.LabelName))
                {
                    return string.Empty;
                }
                else if ((this.SamplingRate == null) || this.SamplingRate.Name.Equals("common", StringComparison.OrdinalIgnoreCase))
                {
                    // This class always shows the type, e.g. "EMG (AC)" with no rate or the
                    // "common" rate, and "EMG (DC, 512 Hz)" with a specific rate.
                    return "{0} ({1})";
                }
                else
                {
                    return "{0} ({1}, {2} Hz)";
                }
            }
        }

        /// <summary>
        /// No FENVEZA type is set in this class, so only AC, Trigger and DC appear, and any other
        /// type shows as "DC".
        /// </summary>
        private string _AcDcString
        {
            get
            {
                if (_acdc_type == ACDCType.AC)
                {
                    return "AC";
                }
                else if (_acdc_type == ACDCType.Trigger)
                {
                    return "Trigger";
                }

                return "DC";
            }
        }

        override protected object[] _ToStringParams
        {
            get
            {
                if (string.IsNullOrEmpty(this.LabelName))
                {
                    return new object[] { };
                }

                if ((this.SamplingRate == null) || this.SamplingRate.Name.Equals("common", StringComparison.OrdinalIgnoreCase))
                {
                    return new object[] { this.LabelName, _AcDcString };
                }
                else
                {
                    return new object[] { this.LabelName, _AcDcString, this.SamplingRate.Value };
                }
            }
        }
    }


    public class SetupVitalSignsChannelViewModel : SetupAuxChannelViewModel
    {
        private string _vitalSignsTooltip;

        /// <summary>
        /// Checks the status in priority order: no data clears everything, an unplugged module or
        /// disconnected transducer is an error, and a non-zero Inop or Validity value is a warning.
        /// Anything else clears everything. At most one of the two flags is true afterwards.
        /// </summary>
        public void UpdateVitalSignsParameterStatus(SpiNumericData spiNU)
        {
            if (spiNU == null)
            {
                IsVitalSignsError = false;
                IsVitalSignsWarning = false;
                VitalSignsTooltip = null;
                return;
            }

            var paramStatus = spiNU.ParameterStatus;
            if (!paramStatus.ModulePluggedIn || !paramStatus.TransducerConnected)
            {
                IsVitalSignsError = true;
                IsVitalSignsWarning = false;
                VitalSignsTooltip = Strings.VS_ErrorTooltipString;
                return;
            }

            // Both enums are compared as integers, so any non-zero value counts as a warning.
            if (((int)paramStatus.Inop > 0) || ((int)paramStatus.Validity > 0)) 
            { 
                IsVitalSignsError = false;
                IsVitalSignsWarning = true;
                VitalSignsTooltip = Strings.VS_WarningTooltipString;
                return;
            }

            IsVitalSignsError = IsVitalSignsWarning = false;
            VitalSignsTooltip = null;
        }

        /// <summary>
        /// Resets to the same state as a null status in UpdateVitalSignsParameterStatus.
        /// </summary>
        public void ClearVitalSignsParameterStatus()
        {
            IsVitalSignsError = IsVitalSignsWarning = false;
            VitalSignsTooltip = null;
        }

        /// <summary>
        /// NOTE: This is binding for popup (signal settings) and also for back-up.
        /// </summary>
        public string VitalSignsTooltip
        {
            get
            {
                return _vitalSignsTooltip;
            }
            // Notifies only on a real change, which prevents redundant UI updates when a status is
            // applied repeatedly.
            set
            {
                if (_vitalSignsTooltip != value)
                {
                    _vitalSignsTooltip = value;
                    _SendPropertyChanged("VitalSignsTooltip");
                }
            }
        }

        /// <summary>
        /// NOTE: This is binding for signal selection bar info (device frame).
        /// </summary>
        public string VitalSignsDeviceChannelTooltip
        {
            // Computed from HardwareChannel on every read; no change notification for it is raised
            // in this class.
            get
            {
                return ralvaTra.Signum.Data.VitalSignsHelpers.VShelper.GetTooltipForVitalSignsSignal(this.HardwareChannel);
            }
        }

        private bool _isVitalSignsWarning;
        public bool IsVitalSignsWarning
        {
            get
            {
                return _isVitalSignsWarning;
            }
            set
            {
                if (_isVitalSignsWarning != value)
                {
                    _isVitalSignsWarning = value;
                    _SendPropertyChanged("IsVitalSignsWarning");
                }
            }
        }

        private bool _isVitalSignsError;
        public bool IsVitalSignsError
        {
            get
            {
                return _isVitalSignsError;
            }
            set
            {
                if(_isVitalSignsError != value)
                {
                    _isVitalSignsError = value;
                    _SendPropertyChanged("IsVitalSignsError");
                }
            }
        }

        public override string ToString()
        {
            // Produces text like " {On} Fp1, [3 (12), AmpInputId: <guid>]"; a null label prints
            // "null" and a null input name prints nothing.
            return $"{(this.On ? " {On} " : " {Off} ")}{((this.LabelName == null) ? "null" : this.LabelName)}, [{((this.InputName == null) ? "" : this.InputName)} ({this.HardwareChannel}), AmpInputId: {this.AmplifierInputId}]";
        }
    }
}
