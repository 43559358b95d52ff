/*
 * Edits one AmplifierSetup through a WPF view. Assigning SelectedSetup rebuilds the common and
 * per-input sampling-rate lists, one channel view model per amplifier input (grouped by input
 * type), and the vital-signs device panels, and then copies the setup's channels into those view
 * models. Edits travel back the other way: each input collection hooks its items' PropertyChanged,
 * and changes to label, On, sampling rate or DC are checked and written into SelectedSetup through
 * _UpdateSetup, which also clears the same label on other channels. A rejected sampling-rate or
 * recording-mode choice is shown briefly, then restored on the dispatcher; subclasses supply the
 * limit messages, the supported rates, amplifier search and the view, and Dispose unhooks the
 * proxies and device view models.
 */
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Amplifier.Trackit.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.VitalSignsHelpers;
using ralvaTra.Signum.FileFormats.EDF;
using ralvaTra.Signum.ViewModels.Logics;
using VitalSignsCommon;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Toolbox.PellaNix;
using Toolbox.Utils;
using ralvaTra.Patient.Data;
using Toolbox.Utils.Interfaces;
using Label = ralvaTra.Signum.Data.Label;

namespace ralvaTra.Signum.Amplifier
{
    /// <summary>
    /// Subclasses fill in the amplifier-specific parts through the abstract members and the empty
    /// virtual hooks. The base class keeps the view collections and the SelectedSetup in step with
    /// each other.
    /// </summary>
    public abstract class AmplifierSetupViewModel : ViewModelBase, IAmplifierSetupViewModel
    {
        /// <summary>
        /// Abstract capabilities that each concrete amplifier reports for the connection and search
        /// part of the setup.
        /// </summary>
        public abstract AmplifierConnectionType SupportedConnectionTypes { get; }
        public abstract bool IsSearchingSupported { get; }
        public abstract AmplifierConnectionType DefaultConnectionType { get; }

        /// <summary>
        /// Leaves every collection, both proxies and the perspective selector unset. Only the other
        /// constructor creates the collections and hooks the events that the rest of the class
        /// relies on.
        /// </summary>
        protected AmplifierSetupViewModel()
        {
        }

        /// <summary>
        /// Keeps the config cache, perspective selector and recorder proxy (any may be null), creates the input,
        /// label, sampling-rate and vital-signs collections, and hooks the handlers that Dispose unhooks.
        /// </summary>
        protected AmplifierSetupViewModel(ConfigCacheProxy configCache, PerspectiveSelector perspectiveSelector, RecorderProxy proxy)
        {
            _configCacheProxy = configCache;
            PerspectiveSelector = perspectiveSelector;
            _recorderProxy = proxy;

            FENVEZAInputs = new ObservableCollection<SetupFENVEZAChannelViewModel>();
            PolyInputs = new ObservableCollection<SetupPolyChannelViewModel>();
            PolyAcDcInputs = new ObservableCollection<SetupPolyAcDcChannelViewModel>();
            AuxInputs = new ObservableCollection<SetupChannelViewModel>();
            XpodInputs = new ObservableCollection<SetupChannelViewModel>();
            // The handlers are hooked before any input is added. As a result, every channel view
            // model added later by _SetPossibleInputs gets its PropertyChanged routed to
            // _InputPropertyChanged.
            FENVEZAInputs.CollectionChanged += _InputsCollectionChanged;
            PolyInputs.CollectionChanged += _InputsCollectionChanged;
            PolyAcDcInputs.CollectionChanged += _InputsCollectionChanged;
            AuxInputs.CollectionChanged += _InputsCollectionChanged;
            XpodInputs.CollectionChanged += _InputsCollectionChanged;

            FENVEZALabels = new ObservableCollection<string>();
            OtherLabels = new ObservableCollection<string>();
            SamplingRates = new ObservableCollection<SamplingRateViewModel>();
            SamplingRatesForInputs = new ObservableCollection<SamplingRateViewModel>();
            VitalSignsDevicesViewModels = new ObservableCollection<VitalSignsDeviceViewModel>();
            // The view binds to the device panels through this source, not to the collection
            // directly.
            VitalSignsDevicesViewSource = new CollectionViewSource { Source = VitalSignsDevicesViewModels };

            // The recorder proxy is optional. Without it, the SelectedSetup setter builds the
            // vital-signs panels from the setup itself, and _SetOnlineToggleBehavior does nothing.
            if (_recorderProxy != null)
            {
                _recorderProxy.PropertyChanged += _OnRecorderProxyPropertyChanged;
                _recorderProxy.VS_AmpSetupGUIchangedEvent += _VS_AmpSetupGUIchangedEvent;
            }
            if (_configCacheProxy != null)
                _configCacheProxy.ConfigCacheStatusChanged += _ConfigCacheStatusChanged;
        }

        /// <summary>
        /// Implemented per amplifier; returns the connections found for the requested connection
        /// type.
        /// </summary>
        public abstract AmplifierConnection[] SearchForAmplifier(AmplifierConnectionType type);

        /// <summary>
        /// Backing fields for the public input collections. A collection assigned later through a
        /// property setter does not get _InputsCollectionChanged hooked, because only the
        /// constructor hooks it.
        /// </summary>
        ObservableCollection<SetupFENVEZAChannelViewModel> _fenvezaInputs;
        ObservableCollection<SetupPolyChannelViewModel> _polyInputs;
        ObservableCollection<SetupPolyAcDcChannelViewModel> _polyAcDcInputs;
        ObservableCollection<SetupChannelViewModel> _auxInputs;
        ObservableCollection<SetupChannelViewModel> _xpodInputs;
        private ConfigCacheProxy _configCacheProxy;

        private readonly RecorderProxy _recorderProxy;

        /// <summary>
        /// The candidate modes for the recording-mode list. The filter in RecordingModesViewSource
        /// narrows them to the ones the selected amplifier supports.
        /// </summary>
        private readonly RecordingModes[] _recordingModes = { RecordingModes.Amplifier, RecordingModes.Amplifier_With_Video, RecordingModes.Video };
        private CollectionViewSource _recordingModesViewSource;


        /// <summary>
        /// Filter handler for a CollectionViewSource. It accepts only a SetupAuxChannelViewModel
        /// whose InputName equals shortName, ignoring case. For that input it also trims Labels to
        /// the entries whose label description name is longName. The loop runs from the last index
        /// down to 1, so removals never shift indexes it has yet to visit, and index 0 is kept.
        /// Example: Labels ["", "A", "B"], where only A's description is named longName, becomes
        /// ["", "A"]. Labels.Single throws if a listed name is missing from the configured labels
        /// or appears there twice.
        /// </summary>
        protected virtual void _AcceptInputAndRemoveLabels(FilterEventArgs e, string shortName, string longName)
        {
            e.Accepted = false;
            var input = e.Item as SetupAuxChannelViewModel;
            if (input != null && input.InputName.Equals(shortName,StringComparison.OrdinalIgnoreCase)) //input short name
            {
                e.Accepted = true;
                var count = input.Labels.Count();
                for (int i = count -1 ; i > 0; i--)
                {
                    var label = Labels.Single(l => l.Name.Equals(input.Labels[i],StringComparison.OrdinalIgnoreCase));
                    var description = label.Description;
                    if (!description.Name.Equals(longName,StringComparison.OrdinalIgnoreCase))
                    {
                        input.Labels.RemoveAt(i);
                    }
                        
                }


            }
        }

        /// <summary>
        /// Keeps the PropertyChanged subscriptions in step with the items the collection event
        /// reports as removed or added.
        /// </summary>
        protected virtual void _InputsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (INotifyPropertyChanged item in e.OldItems)
                    item.PropertyChanged -= _InputPropertyChanged;
            if (e.NewItems != null)
                foreach (INotifyPropertyChanged item in e.NewItems)
                    item.PropertyChanged += _InputPropertyChanged;
        }

        /// <summary>
        /// Central validation point for every channel edit in the view. It handles three things:
        /// the FENVEZA "On" guard, label-name validation per channel type, and forwarding of
        /// sampling-rate, On and DC changes to _UpdateSetup. Exceptions of any kind go to
        /// IErrorHandler.
        /// </summary>
        protected virtual void _InputPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The type test is exact, so a subclass of SetupFENVEZAChannelViewModel does not
                // pass it.
                if (e.PropertyName == "On" && sender.GetType() == typeof(SetupFENVEZAChannelViewModel))
                {
                    var input = sender as SetupFENVEZAChannelViewModel;
                    // Switching off the last FENVEZA channel is undone at once. The count is taken
                    // after the change, so it is zero only when this was the only channel still
                    // on.
                    if (!input.On)
                    {
                        int fenvezaChannelOn = FENVEZAInputs.Count(inp => inp.On == true);
                        if (fenvezaChannelOn == 0)
                        {
                            // If the channel raises PropertyChanged for this assignment, the
                            // handler runs again with On true, skips this guard and reaches
                            // _UpdateSetup at the end. The throw that follows then skips the outer
                            // _UpdateSetup call for the rejected change.
                            input.On = true;
                            throw new FenmerioException("At least one FENVEZA channel needs to be ON.");
                        }
                    }
                }
                if (e.PropertyName == "LabelName")
                {
                    bool isNameValid = true;
                    var item = sender as SetupChannelViewModel;
                    // Dispatch is done by the exact runtime type name, so the string comparisons
                    // below must match the class names character for character.
                    string senderTypeName = sender.GetType().Name;
                    if (senderTypeName.Equals("SetupFENVEZAChannelViewModel")) //FENVEZA channel
                    {
                        // FENVEZA inputs accept only non-bipolar labels. An empty name is allowed and
                        // means the channel has no label; a null name is always rejected.
                        var label = Labels.Where(l => l.Name.Equals(item.LabelName, StringComparison.OrdinalIgnoreCase)
                                                                            && !l.Description.Bipolar); 
                        if ((item.LabelName == null) ||
                            (label.Count() == 0 && !item.LabelName.Equals("")))
                            isNameValid = false;
                    }
                    else if (senderTypeName.Equals("SetupPolyChannelViewModel") ||
                             senderTypeName.Equals("SetupPolyAcDcChannelViewModel") ||
                             senderTypeName.Equals("SetupAuxChannelViewModel")||
                             senderTypeName.Equals("SetupDCChannelViewModel")) //Poly channel
                    {
                        // Poly, PolyAcDc, Aux and DC channels accept only bipolar labels. Only the
                        // first bipolar match is used for the sensor checks below.
                        var label = Labels.Where(l => l.Name.Equals(item.LabelName, StringComparison.OrdinalIgnoreCase) && l.Description.Bipolar);
                        int count = label.Count();
                        if ((item.LabelName == null) ||
                            (count == 0 && !item.LabelName.Equals("")))
                            isNameValid = false;
                        
                        else if (item.InputName.Equals("SpO2",StringComparison.OrdinalIgnoreCase) && count > 0 && !label.First().Description.Name.Equals("SaO2",StringComparison.OrdinalIgnoreCase))
                        {
                            isNameValid = false;
                        }
                        else if (item.InputName.Equals("Pulse",StringComparison.OrdinalIgnoreCase) && count > 0 && !label.First().Description.Name.Equals("Pulse",StringComparison.OrdinalIgnoreCase))
                        {
                            isNameValid = false;
                        }
                        else if (item.InputName.Equals("Pleth",StringComparison.OrdinalIgnoreCase) && count > 0 && !label.First().Description.Name.Equals("Plethysmograph",StringComparison.OrdinalIgnoreCase))
                        {
                            isNameValid = false;
                        }
                        // Aux and DC inputs must also avoid AC-type descriptions. Example: a
                        // bipolar AC label passes the poly check above but fails here. BASE or DC
                        // labels pass both checks.
                        if (senderTypeName.Equals("SetupAuxChannelViewModel") || senderTypeName.Equals("SetupDCChannelViewModel")) //Aux and Dc channel
                        {
                            var count2 = Labels.Where(l => l.Name.Equals(item.LabelName, StringComparison.OrdinalIgnoreCase) && l.Description.Bipolar && l.Description.TypeACDC != SeriesDescription.ACDCType.AC);
                            if (count2.Count() == 0 && !item.LabelName.Equals(""))
                                isNameValid = false;
                        }

                    }
                    // The combined FENVEZA-and-poly type accepts any configured label, whether bipolar
                    // or not.
                    if (senderTypeName.Equals("SetupFENVEZAAndPolyChannelViewModel")) //FENVEZA and Poly channel
                    {

                        var label = Labels.Where(l => l.Name.Equals(item.LabelName, StringComparison.OrdinalIgnoreCase));
                        if (label.Count() == 0 && !item.LabelName.Equals(""))
                            isNameValid = false;
                    }
                    // These display names reject every label change, including clearing the label.
                    // The value is therefore always reset to OldLabelName.
                    if (item.DisplayName.Equals("Event", StringComparison.OrdinalIgnoreCase))
                        isNameValid = false;
                    else if (item.DisplayName.Equals("SampleCounter", StringComparison.OrdinalIgnoreCase) || 
                        item.DisplayName.Equals("DevUSC0", StringComparison.OrdinalIgnoreCase) || 
                        item.DisplayName.Equals("DevUSC1", StringComparison.OrdinalIgnoreCase))
                        isNameValid = false;

                    if (!isNameValid)
                    {
                        // reset LabelName
                        _GetService<IMessageBoxService>().ShowWarningMessage(_LoadString("InvalidLabelNameHeaderString"), string.Format(_LoadString("TheSelectedLabelNameIsNotValidString"), item.LabelName), null);
                        // Writing LabelName back raises another LabelName change, if the channel
                        // raises one. That restored value is then validated again. A null
                        // OldLabelName becomes the empty "no label" entry.
                        item.LabelName = item.OldLabelName ?? "";

                        // Returning here keeps a rejected name out of SelectedSetup.
                        return;
                    }
                    // A valid name is written into the setup. The same call then clears the name
                    // from any other channel that uses it.
                    _UpdateSetup(item);


                }
                // A valid LabelName change has already been applied above and does not match this
                // condition, so it is not applied twice. An "On" change runs here whether or not
                // the FENVEZA check above changed anything.
                if (e.PropertyName == "SamplingRate" || e.PropertyName == "On" || e.PropertyName == "DC")
                    _UpdateSetup(sender as SetupChannelViewModel);
            }
            catch (Exception ex)
            {
                // Any failure, including the deliberate "at least one FENVEZA channel" exception, is
                // passed to the error handler instead of escaping the binding that raised it.
                _GetService<IErrorHandler>().Error = ex;
            }
        }

        /// <summary>
        /// Writes one channel view model into SelectedSetup. If the setup has no channel for the
        /// input yet and a label is chosen, a ChannelDescription is built from the amplifier input
        /// first. For that, the setup's DC filter value is used, or 0 when there is none. The
        /// subclass then removes channels that share its physical input, and the list is re-sorted
        /// by ChannelIndex. After that, the subclass hooks run, then UpdateInput stores label,
        /// reference, rate and On.
        /// </summary>
        protected virtual void _UpdateSetup(SetupChannelViewModel item)
        {
            if (SelectedSetup.Channels.Count(i => i.AmplifierInputId == item.AmplifierInputId) == 0
                && !String.IsNullOrEmpty(item.LabelName))
            {
                var newList = SelectedSetup.Channels.ToList();
                // Single throws unless the amplifier lists exactly one input with this id.
                var amplifierInput = SelectedSetup.Amplifier.AmplifierInputs.Single(i => i.AmplifierInputId == item.AmplifierInputId);
                var ch = amplifierInput.GetChannelDescription(SelectedSetup.AmplifierId, SelectedSetup.DCFilterValue.HasValue ? SelectedSetup.DCFilterValue.Value : 0) ;
                newList.Add(ch);
                _RemoveOtherChannelFromSamePhysicalInput(newList, ch);

                // A new ChannelDescriptions is assigned instead of editing the existing one, so
                // the setup sees a whole new channel list.
                SelectedSetup.Channels = new ChannelDescriptions(newList.OrderBy(i => i.ChannelIndex));
            }

            // sr stays at -1. That value is what both the subclass hook and UpdateInput receive,
            // not the channel's own SamplingRate.
            var sr = -1;


            _RemoveOtherChannelFromSamePhysicalInput(item, sr);

            // The limit check runs before UpdateInput, so a subclass can act on the channel before
            // the setup is changed.
            _CheckChannelLimits(item);

            SelectedSetup.UpdateInput(item.AmplifierInputId, item.LabelName, item.ReferenceName, sr, item.On, Labels);

            // An empty label stops here. Clearing a label therefore never clears the label on
            // other channels.
            if (String.IsNullOrEmpty(item.LabelName))
                return;
            _RemoveAmplifierChannelUsingSameLabel(item);
        }

        /// <summary>
        /// Empty hooks in the base class. Subclasses override them to enforce channel limits and to
        /// drop channels that share one physical input.
        /// </summary>
        protected virtual void _CheckChannelLimits(SetupChannelViewModel item) { }

        protected virtual void _RemoveOtherChannelFromSamePhysicalInput(List<ChannelDescription> channels, ChannelDescription channel) { }

        protected virtual void _RemoveOtherChannelFromSamePhysicalInput(SetupChannelViewModel item, int sr) { }

        public ConfigCacheProxy ConfigCacheProxy
        {
            get { return _configCacheProxy; }
        }

        public PerspectiveSelector PerspectiveSelector { get; private set; }

        public RecorderProxy RecorderProxy
        {
            get { return _recorderProxy; }
        }

        protected virtual void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Created on first access and reused afterwards. The filter keeps a mode only when all of
        /// its flag bits are present in the amplifier's SupportedRecordingModes. With no setup, the
        /// list is empty. The filter result is recomputed only on a refresh, which
        /// _ChangeSelectedSetup triggers after each setup change.
        /// </summary>
        public CollectionViewSource RecordingModesViewSource
        {
            get
            {
                if (_recordingModesViewSource == null)
                {
                    _recordingModesViewSource = new CollectionViewSource { Source = _recordingModes };
                    _recordingModesViewSource.Filter +=
                        (sender, e) =>
                        {
                            if (SelectedSetup == null)
                            {
                                e.Accepted = false;
                                return;
                            }
                            e.Accepted = ((RecordingModes)e.Item & SelectedSetup.Amplifier.SupportedRecordingModes)
                                         == (RecordingModes)e.Item;
                        };
                }
                return _recordingModesViewSource;
            }

        }

        protected bool _changingSetup;

        protected AmplifierSetup _selectedSetup;
        /// <summary>
        /// The setter works in this order: unhook the old setup, store the new one, build the
        /// vital-signs panels if needed, pass the setup to each device view model, hook the new
        /// setup and set the online toggle, validate, notify, and finally rebuild everything in
        /// _ChangeSelectedSetup. Assigning the same instance again does nothing. An exception is
        /// logged and not rethrown, and the steps after it do not run.
        /// </summary>
        public AmplifierSetup SelectedSetup
        {
            get { return _selectedSetup; }
            set
            {
                if (_selectedSetup == value)
                    return;

                try
                {
                    if (_selectedSetup != null)
                        _selectedSetup.PropertyChanged -= _SelectedSetupPropertyChanged;

                    _selectedSetup = value;

                    //Enable VS panels from _SelectedSetup
                    if (_selectedSetup != null && _recorderProxy == null && VitalSignsDevicesViewModels.Count == 0)
                        _ShowVitalSignsDevicePanels();

                    foreach (VitalSignsDeviceViewModel viewModel in VitalSignsDevicesViewModels)
                        viewModel.SelectedSetup = value;

                    if (_selectedSetup != null)
                    {
                        _selectedSetup.PropertyChanged += _SelectedSetupPropertyChanged;

                        _SetOnlineToggleBehavior();
                    }

                    _ValidateSelectedSetup();
                    
                    _SendPropertyChanged("SelectedSetup");

                    _ChangeSelectedSetup();
                }
                catch (Exception ex)
                {
                    _logger.Error("Faild setting SelectedSetup", ex);
                }
            }
        }

        /// <summary>
        /// Only acts when a recorder proxy exists. Amplifier-only and Video-only modes disable
        /// online transfer, select no import, and set a tooltip matching the mode. Every other mode
        /// enables the transfer and clears the tooltip. OnlineTransferBehavior is left as it was in
        /// that case.
        /// </summary>
        private void _SetOnlineToggleBehavior()
        {
            if (_recorderProxy == null)
                return;//we just do it when recroderProxy is present, otherwise just inherit recorderProxy settings

            if (SelectedSetup.RecordingMode == RecordingModes.Amplifier ||
                SelectedSetup.RecordingMode == RecordingModes.Video)
            {
                _recorderProxy.OnlineTransferBehavior = ImportBehavior.SelectedNone;
                _recorderProxy.OnlineTransferEnabled = false;
                _recorderProxy.OnlineTransferEnabledTooltip =
                    SelectedSetup.RecordingMode == RecordingModes.Amplifier
                        ? ralvaTra.Localization.Strings.OnlineUploadDisabledForAmplifierRecording
                        : ralvaTra.Localization.Strings.OnlineUploadDisabledForAmplifierNoVideoRecording;
            }
            else
            {
                _recorderProxy.OnlineTransferEnabled = true;
                _recorderProxy.OnlineTransferEnabledTooltip = null;
            }
        }

        /// <summary>
        /// Places one panel per supported device type that has at least one vital-signs channel in
        /// its hardware range. A type whose range starts at 40 with 8 channels, for example, counts
        /// channels 40 to 47. Vital-signs devices take Slot1, then Slot2, in the order that
        /// GetSupportedDeviceTypes returns them. A third such device gets no slot. Only the first
        /// NIRS device gets SlotNirs, and types of neither kind are skipped.
        /// </summary>
        private void _ShowVitalSignsDevicePanels()
        {
            var vsChannels = _selectedSetup.GetVitalSignsChannels();
            if (vsChannels.Count > 0)
            {
                int hwChCount;
                bool isMSTSlotUsed = false;
                bool isFTSlotUsed = false;
                bool isNirsSlotUsed = false;
                foreach (VitalSignsDeviceType deviceType in VShelper.GetSupportedDeviceTypes())
                {
                    int hwCh1 = VShelper.GetVSDeviceHardwareChannels(deviceType, out hwChCount);
                    int dCount = vsChannels.Count(ch => ch.HardwareChannel >= hwCh1 && ch.HardwareChannel < hwCh1 + hwChCount);
                    if (dCount > 0)
                    {
                        var slot = VitalSignsDeviceSlot.Unset;
                        if (VShelper.IsVitalSignsTypeDevice(deviceType))
                        {
                            if (!isMSTSlotUsed)
                            {
                                slot = VitalSignsDeviceSlot.Slot1;
                                isMSTSlotUsed = true;
                            }
                            else if (!isFTSlotUsed)
                            {
                                slot = VitalSignsDeviceSlot.Slot2;
                                isFTSlotUsed = true;
                            }
                        }
                        else if (VShelper.IsNirsTypeDevice(deviceType))
                        {
                            if (!isNirsSlotUsed)
                            {
                                slot = VitalSignsDeviceSlot.SlotNirs;
                                isNirsSlotUsed = true;
                            }
                        }
                        if (slot != VitalSignsDeviceSlot.Unset)
                            _Update_VS_GUIslot(slot, deviceType);
                    }
                }
            }
        }

        /// <summary>
        /// A RecordingMode change on the setup reapplies the online-transfer toggle and switches
        /// the event channel to match the new mode.
        /// </summary>
        private void _SelectedSetupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RecordingMode")
            {
                _SetOnlineToggleBehavior();
                AmplifierSetup amplifierSetup = sender as AmplifierSetup;
                if (amplifierSetup != null)
                {
                    _TurnEventChannelOnOff(amplifierSetup.RecordingMode);
                }
            }
        }

        virtual protected void _ValidateSelectedSetup()
        {
        }

        /// <summary>
        /// Does nothing when there is no setup. The recording-mode list is refreshed after the
        /// rebuild, so its filter sees the new amplifier. Signal config info is set only when a
        /// recorder proxy exists and is local. Errors go to IErrorHandler.
        /// </summary>
        private void _ChangeSelectedSetup()
        {
            try
            {
                if (_selectedSetup == null)
                    return;
                _SelectedSetupChanged();
                RecordingModesViewSource.View.Refresh();
                if (RecorderProxy != null && RecorderProxy.IsRemoteProxy == false)
                    _SetSignalConfigInfo();
            }
            catch (Exception ex)
            {
                _GetService<IErrorHandler>().Error = ex;
            }
        }

        /// <summary>
        /// The common rates are rebuilt first, because the selection below searches them. The
        /// setup's rate is chosen if it is offered; otherwise the first offered rate is used, and
        /// First throws if none is offered. The choice passes through the reduce hook and is then
        /// assigned through the property, so its warnings and the per-input rate list both run. The
        /// input collections are rebuilt after that, and the recording mode is applied last through
        /// its checked setter.
        /// </summary>
        private void _SelectedSetupChanged()
        {
            _SetPossibleCommonSamplingRates();

            var selectedRate = SamplingRates.FirstOrDefault(x => x.Value == _selectedSetup.CommonSamplingRate) ??
                             SamplingRates.First();
            SelectedCommonSamplingRate = _ReduceSamplingRateDueToPerformanceLimits(selectedRate);

            _OnClearCollections();
            _OnSelectedSetupChanged();

            SelectedRecordingMode = _selectedSetup.RecordingMode;
        }

        /// <summary>
        /// Subclasses can lower the proposed rate. The base class returns it unchanged.
        /// </summary>
        virtual protected SamplingRateViewModel _ReduceSamplingRateDueToPerformanceLimits(SamplingRateViewModel targetSamplingRate)
        {
            return targetSamplingRate;
        }

        /// <summary>
        /// Hooks for subclasses. Each _Get...String method returns a warning message that blocks
        /// the change, or null to allow it.
        /// </summary>
        virtual protected void _SetSignalConfigInfo()
        {
        }

        /// <summary>
        /// This method checks if there the limits in the amplifier configuration allow for record mode.
        /// </summary>
        /// <returns>If so a limitation message is returned; otherwise null.</returns>
        virtual protected string _GetAmplifierRecordLimitsString(SamplingRate sampleRate, RecordingModes recMode, bool isAddingChannel = false)
        {
            return null;
        }

        virtual protected string _GetDualWithDC_NotSupportedString(double? dcValue, RecordingModes recMode)
        {
            return null;
        }

        /// <summary>
        /// The base check rejects continuous impedance only above 2000. Example: 4000 with
        /// impedance on returns the message, while 2000 or impedance off returns null. The mode and
        /// the DC value are not used here.
        /// </summary>
        virtual protected string _GetContinousImpedance_NotSupportedString(RecordingModes recMode, double? dcValue, SamplingRate samplingRate, bool continuousImpedance)
        {
            if (continuousImpedance && samplingRate > 2000)
                return ralvaTra.Localization.Strings.ContinuousImpedanceNotSupportedSamplingRateString;
            
            return null;
        }

        private ObservableCollection<SamplingRateViewModel> _samplingRates;
        public ObservableCollection<SamplingRateViewModel> SamplingRates
        {
            get { return _samplingRates; }
            set
            {
                _samplingRates = value;
                _SendPropertyChanged("SamplingRates");
            }
        }

        private SamplingRateViewModel _commonSamplingRate;

        /// <summary>
        /// Setting the same instance returns at once. A null value skips both checks. The
        /// record-limit message is checked first, and the impedance check runs only when that
        /// message is null.
        /// </summary>
        public SamplingRateViewModel SelectedCommonSamplingRate
        {
            get { return _commonSamplingRate; }
            set
            {
                if (_commonSamplingRate == value)
                    return;

                var warnings = value == null ? 
                    null : 
                    _GetAmplifierRecordLimitsString(value.Value, _selectedSetup.RecordingMode) ??
                    _GetContinousImpedance_NotSupportedString(_selectedSetup.RecordingMode, _selectedSetup.DCFilterValue,value.Value, _selectedSetup.ContinuousImpedanceOn);
                // Rejection path: the new value is stored for a moment and the dialog is shown.
                // The old value is then put back at ContextIdle priority, after the binding that
                // made the change has finished, and the change notification makes the view show it
                // again. SelectedSetup is never changed on this path.
                if (warnings != null)
                {
                    var origValue = _commonSamplingRate;
                    _commonSamplingRate = value;
                    _ShowWarningDialog(warnings, 160, 450);
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _commonSamplingRate = origValue;
                        _SendPropertyChanged("SelectedCommonSamplingRate");
                    }), DispatcherPriority.ContextIdle, null);
                }
                else
                {
                    // Accepted path: notify the view, write the rate into the setup, then rebuild
                    // the per-input rates that show the new common value. A null value is only
                    // notified.
                    _commonSamplingRate = value;
                    _SendPropertyChanged("SelectedCommonSamplingRate");
                    if (value == null)
                        return;
                    SelectedSetup.CommonSamplingRate = value.Value;
                    _OnCommonSamplingRateChanged();
                }
            }
        }

        virtual protected void _OnCommonSamplingRateChanged()
        {
            _SetPossibleSamplingRatesForInputs();
        }

        /// <summary>
        /// Both flags raise a change notification only when the value really changes.
        /// </summary>
        private bool _canChangeCommonSamplingRatio;
        public bool CanChangeCommonSamplingRatio
        {
            get { return _canChangeCommonSamplingRatio; }
            set
            {
                if (value != _canChangeCommonSamplingRatio)
                {
                    _canChangeCommonSamplingRatio = value; _SendPropertyChanged("CanChangeCommonSamplingRatio");
                }
            }
        }
        private bool _canChangeAmplifierChannels;
        public bool CanChangeAmplifierChannels
        {
            get { return _canChangeAmplifierChannels; }
            set
            {
                if (value != _canChangeAmplifierChannels)
                {
                    _canChangeAmplifierChannels = value; _SendPropertyChanged("CanChangeAmplifierChannels");
                }
            }
        }

        private ObservableCollection<SamplingRateViewModel> _samplingRatesForInputs;

        public ObservableCollection<SamplingRateViewModel> SamplingRatesForInputs
        {
            get { return _samplingRatesForInputs; }
            set
            {
                _samplingRatesForInputs = value;
                _SendPropertyChanged("SamplingRatesForInputs");
            }
        }

        /// <summary>
        /// Finds the "Common" entry that _SetPossibleSamplingRatesForInputs always adds first; the
        /// name match ignores case. Single throws if that list has not been built.
        /// </summary>
        protected SamplingRateViewModel _GetCommonSamplingRageForInput()
        {
            return SamplingRatesForInputs.Single(s => s.Name.Equals("common",StringComparison.OrdinalIgnoreCase));
        }

        private RecordingModes _selectedRecordingMode;
        /// <summary>
        /// Same value returns at once. Three checks run in order: record limits with the setup's
        /// common rate, DC support for the mode, then continuous impedance with the current common
        /// rate and impedance setting. The first message found rejects the change, and rejection
        /// uses the same show-then-restore pattern as SelectedCommonSamplingRate. Only the accepted
        /// path writes the setup's RecordingMode.
        /// </summary>
        public RecordingModes SelectedRecordingMode
        {
            get { return _selectedRecordingMode; }
            set
            {
                if (_selectedRecordingMode == value)
                    return;

                String warnings = _GetAmplifierRecordLimitsString(_selectedSetup.CommonSamplingRate, value);
                if (warnings != null)
                {
                    var origValue = _selectedRecordingMode;
                    _selectedRecordingMode = value;
                    _ShowWarningDialog(warnings, 160, 450);
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _selectedRecordingMode = origValue;
                        _SendPropertyChanged("SelectedRecordingMode");
                    }), DispatcherPriority.ContextIdle, null);
                }
                else
                {
                    var warning_DC = _GetDualWithDC_NotSupportedString(_selectedSetup.DCFilterValue, value);
                    if (warning_DC != null)
                    {
                        var origValue = _selectedRecordingMode;
                        _selectedRecordingMode = value;
                        _ShowWarningDialog(warning_DC, 160, 450);
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            _selectedRecordingMode = origValue;
                            _SendPropertyChanged("SelectedRecordingMode");
                        }), DispatcherPriority.ContextIdle, null);
                    }
                    else
                    {
                        var warning_Imp = _GetContinousImpedance_NotSupportedString(value, _selectedSetup.DCFilterValue, SelectedCommonSamplingRate.Value, ContinuousImpedanceEnabled);
                        if (warning_Imp != null)
                        {
                            var origValue = _selectedRecordingMode;
                            _selectedRecordingMode = value;
                            _ShowWarningDialog(warning_Imp, 160, 450);
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                _selectedRecordingMode = origValue;
                                _SendPropertyChanged("SelectedRecordingMode");
                            }), DispatcherPriority.ContextIdle, null);
                        }
                        else
                        {
                            _selectedRecordingMode = value;
                            _SendPropertyChanged("SelectedRecordingMode");
                            // If the setup raises PropertyChanged for this,
                            // _SelectedSetupPropertyChanged updates the online toggle and the
                            // event channel.
                            _selectedSetup.RecordingMode = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies only to amplifiers that AmplifierConstants reports as Trackit-or-newer. The
        /// first channel on hardware channel 3 is switched on when the mode lacks the Amplifier
        /// flag and off when it has it. Label and reference are kept, and null is passed for the
        /// labels.
        /// </summary>
        private void _TurnEventChannelOnOff(RecordingModes value)
        {
            if (SelectedSetup != null && AmplifierConstants.IsLifelinesAmplifier_TrackitOrNewer(SelectedSetup.AmplifierId))
            {
                bool isInRecordingMode = !value.HasFlag(RecordingModes.Amplifier);
                const int one = -1;
                var eventCh =
                    SelectedSetup.Channels.FirstOrDefault(c => c.HardwareChannel == 3);
                if (eventCh != null)
                    SelectedSetup.UpdateInput(eventCh.AmplifierInputId, eventCh.LabelName, eventCh.InputReference, one,
                        isInRecordingMode, null);
            }
        }

        private ObservableCollection<string> _fenvezaLabels;
        public ObservableCollection<string> FENVEZALabels
        {
            get { return _fenvezaLabels; }
            set
            {
                _fenvezaLabels = value;
                _SendPropertyChanged("FENVEZALabels");
            }
        }

        private ObservableCollection<string> _otherLabels;
        public ObservableCollection<string> OtherLabels
        {
            get { return _otherLabels; }
            set
            {
                _otherLabels = value;
                _SendPropertyChanged("OtherLabels");
            }
        }

        public CollectionViewSource VitalSignsDevicesViewSource { get; private set; }

        public ObservableCollection<VitalSignsDeviceViewModel> VitalSignsDevicesViewModels { get; private set; }

        /// <summary>
        /// No setup gives false, and a Stratus amplifier always gives true. Other amplifiers give
        /// true only when the recording mode lacks the Amplifier flag. The getter sends no change
        /// notification of its own.
        /// </summary>
        public bool IsVitalSignsControlGridEnabled
        {
            get
            {
                if (SelectedSetup != null)
                {
                    if (AmplifierConstants.IsStratusAmplifier(SelectedSetup.AmplifierId))
                        return true;
                    return SelectedSetup.RecordingMode.HasFlag(RecordingModes.Amplifier) == false;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Kept equal to "at least one device panel is shown" by _Update_VS_GUIslot.
        /// </summary>
        private bool _hasVitalSignsChannels;
        public bool HasVitalSignsChannels
        {
            get { return _hasVitalSignsChannels; }
            set
            {
                if (_hasVitalSignsChannels != value)
                {
                    _hasVitalSignsChannels = value;
                    _SendPropertyChanged("HasVitalSignsChannels");
                }
            }
        }

        /// <summary>
        /// The recorder proxy reports the device for each of the three slots. An Unknown device
        /// empties its slot, and an unchanged device leaves it as it is.
        /// </summary>
        private void _VS_AmpSetupGUIchangedEvent(object sender, VS_AmpSetupSlotsChangedEventArgs e)
        {
            _Update_VS_GUIslot(VitalSignsDeviceSlot.Slot1, e.VS_slot1_device);
            _Update_VS_GUIslot(VitalSignsDeviceSlot.Slot2, e.VS_slot2_device);
            _Update_VS_GUIslot(VitalSignsDeviceSlot.SlotNirs, e.VS_slotNirs_device);
        }

        /// <summary>
        /// Puts one device panel in a slot. If the slot already shows the requested type, or it is
        /// empty and Unknown is requested, nothing happens. An existing panel is emptied, removed,
        /// unhooked and disposed; errors during removal are ignored. A new panel is then created
        /// for any type other than Unknown. SingleOrDefault throws if two panels share a slot, and
        /// the remove-before-insert order keeps one panel per slot.
        /// </summary>
        protected void _Update_VS_GUIslot(VitalSignsDeviceSlot slot, VitalSignsDeviceType deviceType)
        {
            try
            {
                var model = VitalSignsDevicesViewModels.SingleOrDefault(d => d.DeviceSlot == slot);
                if (model != null && model.DeviceType == deviceType)
                    return;
                if (deviceType == VitalSignsDeviceType.Unknown && model == null)
                    return;

                if (model != null)
                {
                    try
                    {
                        while (model.VitalSignsChannelViewModels.Count > 0)
                            model.VitalSignsChannelViewModels.RemoveAt(0);
                        VitalSignsDevicesViewModels.Remove(model);
                        HasVitalSignsChannels = VitalSignsDevicesViewModels.Count > 0;
                    }
                    catch (Exception) { }
                    model.VitalSignsChannelChanged -= _VitalSignsDeviceChannelChanged;
                    model.Dispose();
                    model = null;
                }
                if (model == null && deviceType != VitalSignsDeviceType.Unknown)
                {
                    model = new VitalSignsDeviceViewModel(slot, deviceType, _configCacheProxy, _recorderProxy);
                    model.VitalSignsChannelChanged += _VitalSignsDeviceChannelChanged;

                    // The new panel is inserted before the first panel whose slot compares
                    // greater. If the list holds slots A and C, with A < B < C, a new B goes at
                    // index 1, so the panels stay ordered by slot.
                    int i = 0;
                    foreach (VitalSignsDeviceViewModel vm in VitalSignsDevicesViewModels)
                    {
                        if (slot < vm.DeviceSlot)
                            break;
                        i++;
                    }
                    VitalSignsDevicesViewModels.Insert(i, model);
                    HasVitalSignsChannels = VitalSignsDevicesViewModels.Count > 0;

                    // The setup is passed on only after the panel is in the list and hooked.
                    model.SelectedSetup = SelectedSetup;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_Update_VS_GUIslot (" + slot.ToString() + ", " + deviceType.ToString() + ")", ex);
            }
        }

        /// <summary>
        /// A label chosen on a vital-signs channel is removed from all other amplifier inputs and
        /// device panels. An event without a changed channel is ignored.
        /// </summary>
        private void _VitalSignsDeviceChannelChanged(object sender, VitalSignsChannelChangedArgs e)
        {
            try
            {
                var hardwChannel = e?.ChangedChannel;
                if (hardwChannel != null)
                    _RemoveAmplifierChannelUsingSameLabel(hardwChannel);
            }
            catch (Exception ex)
            {
                _logger.Error("_VitalSignsDeviceChannelChanged event handler failed.", ex);
            }
        }

        /// <summary>
        /// Subclasses can add further input groups. Union drops items that the default equality
        /// comparer treats as equal. The result is lazy, so every enumeration reads the collections
        /// as they are at that moment.
        /// </summary>
        protected virtual IEnumerable<SetupChannelViewModel> _UnionOfInputs()
        {
            return FENVEZAInputs.Cast<SetupChannelViewModel>().Union(PolyInputs).Union(PolyAcDcInputs).Union(AuxInputs).Union(XpodInputs);
        }

        /// <summary>
        /// Enforces the rule that a label is used by only one channel. Every other amplifier input
        /// with the same label, matched ignoring case, has its label set to empty. If those inputs
        /// raise LabelName changes, the empty name passes validation and _UpdateSetup writes it
        /// without starting another removal. An empty item label matches nothing here.
        /// </summary>
        protected void _RemoveAmplifierChannelUsingSameLabel(SetupChannelViewModel item)
        {
            //Remove item.LabelName from amplifier channels
            var allInputs = _UnionOfInputs();
            foreach (var i in allInputs.Where(i => (i.AmplifierInputId != item.AmplifierInputId && !String.IsNullOrEmpty(i.LabelName) && i.LabelName.Equals(item.LabelName,StringComparison.OrdinalIgnoreCase))))
                i.LabelName = String.Empty;
            // Then every visible device panel drops the label, while the hardware channels those
            // panels cover are collected. Failures in this part are logged and not rethrown.
            try
            {
                //Remove item.LabelName from VS channels
                var hwChannelsListForVisibleDevices = new List<int>();
                foreach (VitalSignsDeviceViewModel d in VitalSignsDevicesViewModels)
                {
                    d.RemoveVitalSignsChannelUsingSameLabel(item);
                    hwChannelsListForVisibleDevices.AddRange(VShelper.GetVSDeviceHardwareChannelsList(d.DeviceType));
                }

                //Remove item.LabelName from invisible VS channels, otherwise selecting to show an invisible device GUI may result in double labeled channels!
                if (!String.IsNullOrEmpty(item.LabelName))
                {
                    // Vital-signs channels outside the visible panels are switched off when their
                    // label equals item's label. This test uses ==, so case matters, unlike the
                    // amplifier-input match above.
                    var vsChannels =
                        SelectedSetup.GetVitalSignsChannels().Where(vsCh => !hwChannelsListForVisibleDevices.Any(hwCh => hwCh == vsCh.HardwareChannel));
                    foreach (var channel in vsChannels)
                    {
                        if (channel.LabelName == item.LabelName)
                            channel.On = false;
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.Error("_RemoveAmplifierChannelUsingSameLabel failed.", ex);
            }
        }

        /// <summary>
        /// Builds a new Command on every read. It can run only while the config cache reports a
        /// change, and running it passes the setup to the perspective selector.
        /// </summary>
        public Command ApplyAmplifierSetupCommand
        {
            get { return new Command(_CanApplyAmplifierSetup, _ExecuteApplyAmplifierSetup); }
        }

        virtual protected void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
        }

        /// <summary>
        /// Without an amplifier, the current list is kept. Otherwise the same collection is cleared
        /// and refilled, so views bound to it keep the same instance.
        /// </summary>
        private void _SetPossibleCommonSamplingRates()
        {
            if (_selectedSetup.Amplifier == null) //Can not continue if amplifier is null
                return;
            
            SamplingRates.Clear();

            var possibleRates = _GetSupportedCommonSamplingRates();
            foreach (var r in possibleRates)
                SamplingRates.Add(r);
        }

        /// <summary>
        /// Order: "Common" with the current common value, each supported rate named by its value,
        /// then "0" with rate 0. Example: common 256 and supported 128 and 512 give Common(256),
        /// 128, 512, 0. Every channel view model shares this collection instance, so one refill
        /// updates them all. SelectedCommonSamplingRate must not be null when this runs.
        /// </summary>
        protected void _SetPossibleSamplingRatesForInputs()
        {
            SamplingRatesForInputs.Clear();
            SamplingRatesForInputs.Add(new SamplingRateViewModel("Common", SelectedCommonSamplingRate.Value));
            var possibleInputsRates = _GetSupportedSamplingRates();
            foreach (var r in possibleInputsRates)
                SamplingRatesForInputs.Add(new SamplingRateViewModel(r.Value.ToString(), r.Value));

            SamplingRatesForInputs.Add(new SamplingRateViewModel("0", new SamplingRate(0)));
        }

        private bool _CanApplyAmplifierSetup()
        {
            return ConfigCacheProxy.IsChanged;
        }

        private void _ExecuteApplyAmplifierSetup()
        {
            try
            {
                _ApplySetup();
            }
            catch (Exception ex)
            {
                _GetService<IErrorHandler>().Error = ex;
            }
        }

        /// <summary>
        /// Nothing happens without a perspective selector. Otherwise the selected setup is handed
        /// over with the second argument true.
        /// </summary>
        private void _ApplySetup()
        {
            if (PerspectiveSelector == null)
                return;

            PerspectiveSelector.SetAmplifierSetup(_selectedSetup,true);
        }

        protected abstract SamplingRateViewModel[] _GetSupportedSamplingRates();

        protected abstract IEnumerable<SamplingRateViewModel> _GetSupportedCommonSamplingRates();

        virtual public Orientation SamplingRateAndDCViewOrientation
        {
            get { return Orientation.Vertical; }
        }

        /// <summary>
        /// Read live from the config cache on each access. Every label check and label list in this
        /// class uses it, so it fails once the cache is gone.
        /// </summary>
        public IEnumerable<Label> Labels
        {
            get { return ConfigCacheProxy.Labels; }
        }

        #region IAmplifierSetupViewModel

        /// <summary>
        /// Exposes the selected setup through the interface under the name Setup.
        /// </summary>
        AmplifierSetup IAmplifierSetupViewModel.Setup
        {
            get { return this.SelectedSetup; }
        }

        

        #endregion

        #region Trackit plus

        public ObservableCollection<SetupFENVEZAChannelViewModel> FENVEZAInputs
        {
            get { return _fenvezaInputs; }
            set
            {
                _fenvezaInputs = value;
                _SendPropertyChanged("FENVEZAInputs");
            }
        }

        public ObservableCollection<SetupPolyChannelViewModel> PolyInputs
        {
            get { return _polyInputs; }
            set
            {
                _polyInputs = value;
                _SendPropertyChanged("PolyInputs");
            }
        }

        public ObservableCollection<SetupPolyAcDcChannelViewModel> PolyAcDcInputs
        {
            get { return _polyAcDcInputs; }
            set
            {
                _polyAcDcInputs = value;
                _SendPropertyChanged("PolyAcDcInputs");
            }
        }

        /// <summary>
        /// These Has... properties are computed on each read and raise no notification when the
        /// collections change.
        /// </summary>
        public Boolean HasPolyInputs
        {
            get
            {
                return (PolyInputs.Count > 0) || (PolyAcDcInputs.Count > 0);
            }
        }

        public ObservableCollection<SetupChannelViewModel> AuxInputs
        {
            get { return _auxInputs; }
            set
            {
                _auxInputs = value;
                _SendPropertyChanged("AuxInputs");
            }
        }

        public Boolean HasAuxInputs
        {
            get
            {
                return AuxInputs.Count > 0;
            }
        }

        public ObservableCollection<SetupChannelViewModel> XpodInputs
        {
            get { return _xpodInputs; }
            set
            {
                _xpodInputs = value;
                _SendPropertyChanged("XpodInputs");
            }
        }

        public Boolean HasXpodInputs
        {
            get
            {
                return XpodInputs.Count > 0;
            }
        }

        virtual protected ObservableCollection<KeyValuePair<string, double>> _PrepareDCFilterValues()
        {
            return new ObservableCollection<KeyValuePair<string, double>>();
        }

        /// <summary>
        /// Each Clear raises a CollectionChanged event on that collection. Subclasses can clear
        /// more collections here.
        /// </summary>
        virtual protected void _OnClearCollections()
        {
            FENVEZAInputs.Clear();
            PolyInputs.Clear();
            PolyAcDcInputs.Clear();
            AuxInputs.Clear();
            XpodInputs.Clear();
        }

        /// <summary>
        /// The perspective tied to this setup supplies the label system, which may be null and then
        /// falls back to the configured FENVEZA labels. Inputs are built in this order: FENVEZA;
        /// poly AC/DC pairs grouped by AmplifierInputIndex; pure PolyAcDc; Aux; Xpod. Each added
        /// view model shares SamplingRatesForInputs and is hooked through CollectionChanged as it
        /// is added.
        /// </summary>
        protected virtual void _SetPossibleInputs()
        {
            var selectedPerspective =
                ConfigCacheProxy.PerspectivesEditable.FirstOrDefault(p => p?.AmplifierSetupId == SelectedSetup.AmplifierSetupId);

            LabelSystem targetLabelSystem = selectedPerspective?.LabelSystem;

            //FENVEZA inputs
            foreach (var input in SelectedSetup.Amplifier.AmplifierInputs.Where(i => i.Type.AmplifierInputTypeId == AmplifierInputTypes.FENVEZA))
            {
                var fenvezaChannel = new SetupFENVEZAChannelViewModel
                {
                    AmplifierInputId = input.AmplifierInputId,
                    HardwareChannel = input.HardwareChannel,
                    AmplifierInputIndex = input.AmplifierInputIndex,
                    InputName = input.AmplifierInputName,
                    AmplifierInputOrder = input.AmplifierInputOrder,
                    Labels = _PrepareFENVEZAChannelLabels(targetLabelSystem),
                    SamplingRates = SamplingRatesForInputs
                };
                FENVEZAInputs.Add(fenvezaChannel);
            }
            //Poly inputs, poly AcDc type
            foreach (var input in SelectedSetup.Amplifier.AmplifierInputs.Where(i => i.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyAc ||
                                                                                     i.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyDc).GroupBy(i => i.AmplifierInputIndex))
                _AddPoly(input);
            //Pure PolyAcDc inputs
            foreach (var input in SelectedSetup.Amplifier.AmplifierInputs.Where(i => i.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyAcDc))
                _AddPolyAcDcChannelVM(input);
            //Aux inputs
            foreach(var input in SelectedSetup.Amplifier.AmplifierInputs.Where(i => i.Type.AmplifierInputTypeId == AmplifierInputTypes.Aux))
            {
                var auxInput = new SetupAuxChannelViewModel
                {
                    AmplifierInputId = input.AmplifierInputId,
                    HardwareChannel = input.HardwareChannel,
                    AmplifierInputIndex = input.AmplifierInputIndex,
                    Labels = _PrepareAuxChannelLabels(),
                    SamplingRates = SamplingRatesForInputs,
                    AmplifierInputOrder = input.AmplifierInputOrder,
                    InputName = input.AmplifierInputName
                };
                AuxInputs.Add(auxInput);
            }
            //Xpod input
            foreach (var input in SelectedSetup.Amplifier.AmplifierInputs.Where(i => i.Type.AmplifierInputTypeId == AmplifierInputTypes.Xpod))
            {
                // Xpod inputs reuse the aux view model type but get oxygen-saturation labels.
                var xpodInput = new SetupAuxChannelViewModel
                {
                    AmplifierInputId = input.AmplifierInputId,
                    HardwareChannel = input.HardwareChannel,
                    AmplifierInputIndex = input.AmplifierInputIndex,
                    Labels = _PrepareXpodChannelLabels(),
                    SamplingRates = SamplingRatesForInputs,
                    InputName = input.AmplifierInputName
                };
                XpodInputs.Add(xpodInput);
            }
        }

        /// <summary>
        /// Merges the AC and DC inputs that share one index into a single poly view model.
        /// SingleOrDefault throws if a group holds two inputs of the same kind. The first id and
        /// hardware channel come from AC, falling back to DC, and the second pair from DC, falling
        /// back to AC. With only a DC input, both pairs are the DC input's. Trigger labels are
        /// checked against the AC input, which is null when there is none.
        /// </summary>
        protected void _AddPoly(IGrouping<int, AmplifierInput> input)
        {
            if (input == null)
                return;
            var ac = input.SingleOrDefault(i => i.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyAc);
            var dc = input.SingleOrDefault(i => i.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyDc);
            if (ac == null && dc == null)
                return;
            var acLabels = _PreparePolyChannelAClLabels(ac);
            var dcLabels = _PreparePolyChannelDCLabels(dc);
            var triggerLabels = _PreparePolyChannelTriggerLabels(ac);
            // Union keeps the AC, DC, trigger order and removes repeated names, so only one empty
            // entry remains.
            var allLabels = new ObservableCollection<string>(acLabels.Union(dcLabels).Union(triggerLabels));
            PolyInputs.Add(new SetupPolyChannelViewModel(ac?.AmplifierInputId ?? dc.AmplifierInputId, ac?.HardwareChannel ?? dc.HardwareChannel,
                dc?.AmplifierInputId ?? ac.AmplifierInputId, dc?.HardwareChannel ?? ac.HardwareChannel)
            {
                AmplifierInputIndex = input.Key,
                ACLabels = acLabels,
                DCLabels = dcLabels,
                TriggerLabels = triggerLabels,
                Labels = allLabels,
                SamplingRates = SamplingRatesForInputs,
                AmplifierInputOrder = ac?.AmplifierInputOrder ?? dc.AmplifierInputOrder,
                InputName = ac?.AmplifierInputName ?? dc?.AmplifierInputName
            });
        }

        /// <summary>
        /// Each setup channel is matched to a view model by input id. The lookup tries the union of
        /// inputs, then either id of a poly pair, then the subclass's combined type. A channel with
        /// no match is logged and skipped. This must run after _SetPossibleInputs. SingleOrDefault
        /// throws if two inputs share an id.
        /// </summary>
        private void _SetChannelConfigs()
        {
            IEnumerable<SetupChannelViewModel> allInputs = _UnionOfInputs();
            foreach (var channel in SelectedSetup.Channels)
            {
                SetupChannelViewModel model = allInputs.SingleOrDefault(i => i.AmplifierInputId == channel.AmplifierInputId);
                if (model == null)
                    model = _FindPolyChannelViewModel(channel.AmplifierInputId);
                if (model == null)
                    model = _FindFENVEZAAndPolyChannelViewModel(channel.AmplifierInputId);
                if (model == null)
                    _logger.Debug("TestTrackitAmplifierSetupViewModel _SetChannelConfigs: model is null for channel: " + channel?.Name);

                model?.Update(channel);
            }
        }

        /// <summary>
        /// Builds the input view models first and fills them from the setup second; the second step
        /// needs the first.
        /// </summary>
        protected virtual void _OnSelectedSetupChanged()
        {
            _SetPossibleInputs();
            _SetChannelConfigs();
        }

        /// <summary>
        /// A poly pair matches on either its AC or its DC id. PolyAcDc inputs match only their own
        /// id.
        /// </summary>
        private SetupChannelViewModel _FindPolyChannelViewModel(Guid amplifierInputId)
        {
            foreach (var vm in PolyInputs)
            {
                if (vm.HasInputId(amplifierInputId))
                    return vm;
            }
            foreach (var vm in PolyAcDcInputs)
            {
                if (vm.AmplifierInputId == amplifierInputId)
                    return vm;
            }
            return null;
        }

        /// <summary>
        /// Base class has no combined FENVEZA-and-poly inputs, so nothing is found here.
        /// </summary>
        virtual protected SetupChannelViewModel _FindFENVEZAAndPolyChannelViewModel(Guid amplifierInputId)
        {
            return null;
        }

        virtual protected ObservableCollection<string> _PrepareFENVEZAChannelLabels(LabelSystem labelSystem)
        {
            //FENVEZA channels default behaviours (trackit and plus)
            if (labelSystem != null)
            {
                // Every list starts with the empty "no label" entry. This is the entry
                // _AcceptInputAndRemoveLabels never removes. When a label system is given, its FENVEZA
                // labels replace the FENVEZA series labels and are followed by the non-bipolar "other"
                // labels.
                return new ObservableCollection<string>(new string[] { string.Empty }
                    .Union(labelSystem.FENVEZALabels.OrderBy(l => l.Name).Select(l => l.Name))
                    .Union(Labels.Where(l => SeriesDescriptions.IsOther(l.SeriesDescriptionId) && (!l.Description.Bipolar)).OrderBy(l => l.Name).Select(l => l.Name))
                    );
            }
            else
            {
                // Without a label system, FENVEZA-series labels and non-bipolar other labels are
                // sorted together by name. Union removes names that appear twice.
                return new ObservableCollection<string>(new string[] { string.Empty }
                    .Union(Labels.Where(l => l.SeriesDescriptionId == SeriesDescriptions.FENVEZA || (SeriesDescriptions.IsOther(l.SeriesDescriptionId) && !l.Description.Bipolar)).
                    OrderBy(l => l.Name).Select(l => l.Name)));
            }
        }

        /// <summary>
        /// AC list: other-series, bipolar, AC-type labels that the subclass accepts for this input,
        /// sorted by name after a leading empty entry.
        /// </summary>
        protected ObservableCollection<String> _PreparePolyChannelAClLabels(AmplifierInput input)
        {
            return new ObservableCollection<String>(new String[] { String.Empty }
                .Union(Labels.Where(l => SeriesDescriptions.IsOther(l.SeriesDescriptionId) && l.Description.Bipolar && l.Description.TypeACDC == SeriesDescription.ACDCType.AC && _IsDescriptionValidForPolyChannel(l.Description,input))
                    .OrderBy(l => l.Name).Select(l => l.Name)));
        }

        /// <summary>
        /// DC list: built the same way as the AC list, but with DC-type descriptions.
        /// </summary>
        protected ObservableCollection<String> _PreparePolyChannelDCLabels(AmplifierInput input)
        {
            return new ObservableCollection<String>(new String[] { String.Empty }
                .Union(Labels.Where(l => SeriesDescriptions.IsOther(l.SeriesDescriptionId) && l.Description.Bipolar && l.Description.TypeACDC == SeriesDescription.ACDCType.DC && _IsDescriptionValidForPolyChannel(l.Description,input))
                    .OrderBy(l => l.Name).Select(l => l.Name)));
        }

        /// <summary>
        /// Trigger list: built the same way, but with BASE-type descriptions.
        /// </summary>
        protected ObservableCollection<String> _PreparePolyChannelTriggerLabels(AmplifierInput input)
        {
            return new ObservableCollection<String>(new String[] { String.Empty }
                .Union(Labels.Where(l => SeriesDescriptions.IsOther(l.SeriesDescriptionId) && l.Description.Bipolar && l.Description.TypeACDC == SeriesDescription.ACDCType.BASE && _IsDescriptionValidForPolyChannel(l.Description,input))
                    .OrderBy(l => l.Name).Select(l => l.Name)));
         }

        /// <summary>
        /// Subclasses can restrict labels per input. The base class accepts every description.
        /// </summary>
        virtual protected Boolean _IsDescriptionValidForPolyChannel(SeriesDescription description,AmplifierInput input)
        {
            return true;
        }

        protected void _AddPolyAcDcChannelVM(AmplifierInput input)
        {
            PolyAcDcInputs.Add(new SetupPolyAcDcChannelViewModel
            {
                AmplifierInputId = input.AmplifierInputId,
                HardwareChannel = input.HardwareChannel,
                AmplifierInputIndex = input.AmplifierInputIndex,
                Labels = _PreparePolyAcDcChannelLabels(input),
                SamplingRates = SamplingRatesForInputs,
                AmplifierInputOrder = input.AmplifierInputOrder,
                InputName = input.AmplifierInputName
            });
        }

        /// <summary>
        /// One PolyAcDc input offers its AC, DC and trigger labels in that order, with repeated
        /// names removed.
        /// </summary>
        private ObservableCollection<String> _PreparePolyAcDcChannelLabels(AmplifierInput input)
        {
            var acLabels = _PreparePolyChannelAClLabels(input);
            var dcLabels = _PreparePolyChannelDCLabels(input);
            var triggerLabels = _PreparePolyChannelTriggerLabels(input);
            var allLabels = new ObservableCollection<String>(acLabels.Union(dcLabels).Union(triggerLabels));

            return allLabels;
        }

        /// <summary>
        /// Aux inputs list other-series labels of DC or BASE type, bipolar or not.
        /// </summary>
        private ObservableCollection<String> _PrepareAuxChannelLabels()
        {
            return new ObservableCollection<String>(new String[] { String.Empty }
                .Union(Labels.Where(l => SeriesDescriptions.IsOther(l.SeriesDescriptionId) && (l.Description.TypeACDC == SeriesDescription.ACDCType.DC || l.Description.TypeACDC == SeriesDescription.ACDCType.BASE))
                    .OrderBy(l => l.Name).Select(l => l.Name)));
        }

        /// <summary>
        /// Xpod inputs list only labels from oxygen-saturation series.
        /// </summary>
        private ObservableCollection<String> _PrepareXpodChannelLabels()
        {
            return new ObservableCollection<String>(new String[] { String.Empty }
                .Union(Labels.Where(l => SeriesDescriptions.IsOxygenSat(l.SeriesDescriptionId)).OrderBy(l => l.Name).Select(l => l.Name)));
        }



        #endregion

        #region devicespecific
        UserControl _amplifierSetupView;
        /// <summary>
        /// The view is created once, on first access, with this view model as its DataContext.
        /// Later reads return the same control.
        /// </summary>
        public UserControl SetupViewControl
        {
            get
            {
                if (_amplifierSetupView != null)
                    return _amplifierSetupView;
                _amplifierSetupView = _CreateSetupViewControl();
                _amplifierSetupView.DataContext = this;
                return _amplifierSetupView;
            }
        }

        protected abstract UserControl _CreateSetupViewControl();
        #endregion

        #region dispose

        /// <summary>
        /// Order: device panels are unhooked and disposed but left in their collection. Then the
        /// setup is unhooked and cleared, the proxy events are unhooked, and the config cache
        /// reference is dropped. The base class is disposed last. Members that read Labels or
        /// ConfigCacheProxy fail after this.
        /// </summary>
        public override void Dispose()
        {
            foreach (VitalSignsDeviceViewModel viewModel in VitalSignsDevicesViewModels)
            {
                viewModel.VitalSignsChannelChanged -= _VitalSignsDeviceChannelChanged;
                viewModel.Dispose();
            }

            if (_selectedSetup != null)
                _selectedSetup.PropertyChanged -= _SelectedSetupPropertyChanged;
            _selectedSetup = null;

            if (_recorderProxy != null)
            {
                _recorderProxy.PropertyChanged -= _OnRecorderProxyPropertyChanged;
                _recorderProxy.VS_AmpSetupGUIchangedEvent -= _VS_AmpSetupGUIchangedEvent;
            }
            if (_configCacheProxy != null)
                _configCacheProxy.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
            _configCacheProxy = null;
            base.Dispose();
        }
        #endregion


        #region Recording

        #region Max channel nr alarm popup


        /// <summary>
        /// For subclasses adding or checking channels. It uses the setup's current rate and mode,
        /// shows the warning and returns true when the limits are exceeded. With no setup, it
        /// returns false.
        /// </summary>
        protected Boolean _IsChannelsLimitsExceeded(Boolean isAddingChannel = false)
        {
            if (_selectedSetup != null)
            {
                String warnings = _GetAmplifierRecordLimitsString(_selectedSetup.CommonSamplingRate, _selectedSetup.RecordingMode, isAddingChannel);
                if (warnings != null)
                {
                    _ShowWarningDialog(warnings, 160, 450);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Always logs the message. The dialog appears only when a recorder proxy exists and allows
        /// message boxes, so without a proxy the warning is only logged.
        /// </summary>
        protected void _ShowWarningDialog(string warningMessage, double height = Double.NaN, double width = Double.NaN)
        {
            _Logger.Warn(warningMessage);
            if (_recorderProxy != null && _recorderProxy.CanShowMessageBox == true)
            {
                var warningModel = new OkControlViewModel(warningMessage, height, width);
                ServiceContainer.Current.GetService<IDialogService>().ShowTransparentDialog(
                    "ralvaTra.Patient.Controls.CommonControls.OkControl",
                    "ralvaTra.Patient.Controls", warningModel, 1d);

            }
        }

        #endregion
        #endregion

        /// <summary>
        /// G2 keeps two significant digits: 0.16 gives "0.16 Hz", while 160 gives "1.6E+02 Hz".
        /// </summary>
        virtual protected KeyValuePair<string, double> _GetKeyValuePair(double value)
        {
            return new KeyValuePair<string, double>($"{value:G2} Hz", value);
        }

        /// <summary>
        /// Same G2 formatting: every value offered below is under 100, so each shows as a plain
        /// number, for example "50 kOhm".
        /// </summary>
        protected KeyValuePair<string, int> _GetImpedanceKeyValuePair(int value)
        {
            return new KeyValuePair<string, int>($"{value:G2} kOhm", value);
        }

        virtual public Boolean ShowRecordingModeView
        {
            get { return true; }
        }

        /// <summary>
        /// Both combos are disabled when there is no recorder proxy, or once recording has started.
        /// </summary>
        public Boolean IsDCFilterComboEnabled
        {
            get
            {
                if (RecorderProxy == null)
                    return false;
                return !RecorderProxy.HasStartedRecording;
            }
        }

        public Boolean IsGainComboEnabled
        {
            get
            {
                if (RecorderProxy == null)
                    return false;
                return !RecorderProxy.HasStartedRecording;
            }
        }


        /// <summary>
        /// False when there is no setup; otherwise taken from the selected amplifier.
        /// </summary>
        public Boolean ContinuousImpedanceSupport
        {
            get { return SelectedSetup != null ? SelectedSetup.Amplifier.ContinuousImpedanceSupport : false; }
        }

        /// <summary>
        /// Reads true only when the amplifier supports continuous impedance and the setup has it
        /// on. Only turning it on is checked. A rejected change shows the warning and returns
        /// without writing the setup or raising a notification. Turning it off is always written.
        /// </summary>
        public Boolean ContinuousImpedanceEnabled
        {
            get { return this.ContinuousImpedanceSupport && SelectedSetup.ContinuousImpedanceOn; }
            set
            {
                if (SelectedSetup.ContinuousImpedanceOn != value)
                {
                    if (value == true)
                    {
                        var checkContinousImp = _GetContinousImpedance_NotSupportedString(SelectedRecordingMode, this.SelectedSetup.DCFilterValue, this.SelectedCommonSamplingRate.Value,value);
                        if (checkContinousImp != null)
                        {
                            _ShowWarningDialog(checkContinousImp, 160, 450);
                            return;
                        }
                    }

                    SelectedSetup.ContinuousImpedanceOn = value;
                    _SendPropertyChanged("ContinuousImpedanceEnabled");
                }
            }

        }

        /// <summary>
        /// Offered thresholds in kOhm; subclasses can replace the list. A new collection is built
        /// on every read of ImpedanceThresholdValues.
        /// </summary>
        virtual protected ObservableCollection<KeyValuePair<string, int>> _PrepareImpedanceThresholdValues()
        {
            return new ObservableCollection<KeyValuePair<string, int>>()
            {
                _GetImpedanceKeyValuePair(1),
                _GetImpedanceKeyValuePair(2),
                _GetImpedanceKeyValuePair(5),
                _GetImpedanceKeyValuePair(10),
                _GetImpedanceKeyValuePair(20),
                _GetImpedanceKeyValuePair(50)
            };
        }
        public ObservableCollection<KeyValuePair<string, int>> ImpedanceThresholdValues
        {
            get
            {
                return _PrepareImpedanceThresholdValues();
            }
        }

        /// <summary>
        /// 5 when there is no setup. The setter writes the value without a range check.
        /// </summary>
        public int ImpedanceThreshold
        {
            get
            {
                return SelectedSetup == null ? 5 : SelectedSetup.ImpedanceThreshold;
            }
            set
            {
                SelectedSetup.ImpedanceThreshold = value;
                _SendPropertyChanged("ImpedanceThreshold");
            }
        }

        /// <summary>
        /// The getter gives 0 with no setup, and 50 when the setup holds no value. The setter
        /// clamps to 0..100: 150 is stored as 100 and -3 as 0.
        /// </summary>
        public int HighImpedanceThreshold
        {
            get
            {
                if (SelectedSetup == null)
                    return 0;
                return SelectedSetup.HighImpedanceThreshold == null ? 50 : SelectedSetup.HighImpedanceThreshold.Value;
            }
            set
            {
                if (value > 100)
                    SelectedSetup.HighImpedanceThreshold = 100;
                else if (value < 0)
                    SelectedSetup.HighImpedanceThreshold = 0;
                else
                    SelectedSetup.HighImpedanceThreshold = value;

                _SendPropertyChanged("HighImpedanceThreshold");
            }
        }

        /// <summary>
        /// Error reports only the HighImpedanceThreshold check. The indexer returns a message only
        /// when the stored value lies outside 0..100; the setter cannot produce such a value.
        /// </summary>
        public string Error
        {
            get
            {
                return this["HighImpedanceThreshold"];
            }
        }

        public string this[string name]
        {
            get
            {
                string result = null;

                if (name == "HighImpedanceThreshold")
                {
                    if ((this.HighImpedanceThreshold < 0) ||
                        (this.HighImpedanceThreshold > 100))
                    {
                        result = "ImpedanceThreshold must not be less than 0 or greater than 100.";
                    }
                }

                return result;
            }
        }

        virtual public bool GainComboVisibility
        {
            get { return false; }
        }

        virtual public bool DCFilterTypeVisibility
        {
            get { return false; }
        }
        /// <summary>
        /// DCFilterTypes and GainValues build a new collection from their hook on each read. Both
        /// hooks are empty in the base class.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, int>> DCFilterTypes
        {
            get { return _PrepareDCFilterTypeValues(); }
        }

        virtual protected ObservableCollection<KeyValuePair<string, int>> _PrepareDCFilterTypeValues()
        {
            return new ObservableCollection<KeyValuePair<string, int>>();
        }
        public ObservableCollection<int> GainValues
        {
            get { return _GetGainValues(); }

        }

        virtual protected ObservableCollection<int> _GetGainValues()
        {
            return new ObservableCollection<int>();

        }

        /// <summary>
        /// Once recording has started, the change is refused without touching the setup. Raising
        /// IsDCFilterComboEnabled makes the view read the combo state again. An unchanged value
        /// returns without a notification.
        /// </summary>
        public int? DCFilterType
        {
            get { return SelectedSetup?.DCFilterType; }
            set
            {
                if (RecorderProxy != null && RecorderProxy.HasStartedRecording == true)
                {
                    _SendPropertyChanged("IsDCFilterComboEnabled");
                    return;
                }

                if (DCFilterType == value)
                    return;

                SelectedSetup.DCFilterType = value;
                _SendPropertyChanged("DCFilterType");
            }
        }

        /// <summary>
        /// Follows the same rules as DCFilterType: refused after recording starts, and ignored when
        /// unchanged.
        /// </summary>
        public int? Gain
        {
            get { return SelectedSetup?.Gain; }
            set
            {
                if (RecorderProxy != null && RecorderProxy.HasStartedRecording == true)
                {
                    _SendPropertyChanged("IsGainComboEnabled");
                    return;
                }

                if (Gain == value)
                    return;

                
                SelectedSetup.Gain = value;
                _SendPropertyChanged("Gain");
            }
        }


        /// <summary>
        /// Built fresh from _PrepareDCFilterValues on each read; empty in the base class.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, double>> DCFilterValues
        {
            get { return _PrepareDCFilterValues(); }
        }

        /// <summary>
        /// A single logger shared by every instance and subclass.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(AmplifierSetupViewModel));
    }
}
