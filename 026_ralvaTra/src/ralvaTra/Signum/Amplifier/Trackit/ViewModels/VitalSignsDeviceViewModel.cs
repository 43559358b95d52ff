/*
 * Presents one vital-signs device's amplifier inputs as a list of channel view models and keeps
 * that list in step with a selected amplifier setup, the config cache and the recorder. Assigning
 * SelectedSetup builds the list from the amplifier's inputs of this device type and copies the
 * setup's channel state into each row. Edits to a row's label or On flag go back into the setup
 * through _UpdateSetup, which then raises VitalSignsChannelChanged. Label changes in the config
 * cache, visibility toggles and parameter updates from the recorder each refresh the affected
 * rows. Dispose detaches the handlers that the constructor and the SelectedSetup setter attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

using log4net;

using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.VitalSignsHelpers;
using ralvaTra.Signum.ViewModels.Logics;

using ralvaTra.Acquire.ViewModels.Logics;
using VitalSignsCommon;

namespace ralvaTra.Signum.Amplifier.Trackit.ViewModels
{
    public class VitalSignsDeviceViewModel : ViewModelBase
    {
        #region PrivateMembers
        /// <summary>
        /// Source of labels and of the per-device channel visibility collection; the constructor
        /// uses it without a null check, so it is required.
        /// </summary>
        private ConfigCacheProxy _configCacheProxy;
        /// <summary>
        /// Optional recorder link; every use is null-checked, and without it rows never receive
        /// live parameter values.
        /// </summary>
        private RecorderProxy _recorderProxy;
        /// <summary>
        /// Current setup; the setter keeps this field and the RecordingMode subscription in step,
        /// and the Dispose method and handlers treat null as "no setup".
        /// </summary>
        protected AmplifierSetup _selectedSetup;

        private ILog _logger = LogManager.GetLogger(typeof(VitalSignsDeviceViewModel));

        #endregion PrivateMembers

        #region Constructor

        /// <summary>
        /// The collection and its CollectionChanged handler are created before any row is added, so
        /// every row added later gets its PropertyChanged handler. The inputs view is sorted by
        /// AmplifierInputOrder, and registering ChannelVisibleItem_PropertyChanged with the
        /// visibility collection is undone by Unsubscribe in Dispose.
        /// </summary>
        public VitalSignsDeviceViewModel(VitalSignsDeviceSlot deviceSlot, VitalSignsDeviceType deviceType, ConfigCacheProxy configCache, RecorderProxy recorderProxy)
        {
            _configCacheProxy = configCache;
            _configCacheProxy.ConfigCacheStatusChanged += _ConfigCacheStatusChanged;

            _recorderProxy = recorderProxy;
            if (_recorderProxy != null)
            {
                _recorderProxy.VitalSignsParameterUpdated += _VitalSignsParameterUpdatedEventHandler;
            }

            VitalSignsChannelViewModels = new ObservableCollection<SetupVitalSignsChannelViewModel>();
            VitalSignsChannelViewModels.CollectionChanged += _VitalSignsChannelViewModels_CollectionChanged;

            VitalSignsInputsViewSource = UITools.CreateSortedViewSource("AmplifierInputOrder", null, VitalSignsChannelViewModels);

            DeviceChannelsVisibleViewSource = configCache.VitalSignsChannelsVisibleCollection.GetDeviceChannelsVisibleViewSource(deviceType, this.ChannelVisibleItem_PropertyChanged);

            DeviceSlot = deviceSlot;
            DeviceType = deviceType;
            // Display title derived only from the device type.
            DeviceTypeTitle = VShelper.GetDeviceTypeChannelsGUItitle(DeviceType);
        }

        #endregion Constructor

        #region CleanUp

        /// <summary>
        /// Removes the handlers attached in the constructor and the SelectedSetup setter, so the
        /// longer-lived proxies and setup no longer hold references to this instance through their
        /// events.
        /// </summary>
        public override void Dispose()
        {
            VitalSignsChannelViewModels.CollectionChanged -= _VitalSignsChannelViewModels_CollectionChanged;

            _configCacheProxy.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;

            if (_recorderProxy != null)
            {
                _recorderProxy.VitalSignsParameterUpdated -= _VitalSignsParameterUpdatedEventHandler;
            }

            if (_selectedSetup != null)
            {
                _selectedSetup.PropertyChanged -= _SelectedSetupPropertyChanged;
            }

            _selectedSetup = null;

            _configCacheProxy.VitalSignsChannelsVisibleCollection.Unsubscribe(DeviceType, ChannelVisibleItem_PropertyChanged);

            base.Dispose();
        }

        #endregion CleanUp, ConfigCacheEvents

        /// <summary>
        /// Refreshes rows only for applied cache changes whose added, modified or deleted items
        /// include at least one LabelInfo entry; any failure is logged and not rethrown.
        /// </summary>
        private void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            try
            {
                if (e.Applied && (e.Added.Union(e.Modified).Union(e.Deleted).Any(l => l.InfoType == InfoTypes.LabelInfo)))
                {
                    _UpdateVitalSignsInputs();
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("_ConfigCacheStatusChanged event handler error.", ex);
            }
        }

        /// <summary>
        /// Setting a setup moves the RecordingMode handler to it and fills the inputs from it; null clears nothing.
        /// </summary>
        public AmplifierSetup SelectedSetup
        {
            get { return _selectedSetup; }
            set
            {
                // Assigning the same reference does nothing, which prevents attaching the handler
                // twice.
                if (_selectedSetup == value)
                    return;
                if (_selectedSetup != null)
                    _selectedSetup.PropertyChanged -= _SelectedSetupPropertyChanged;
                _selectedSetup = value;
                if (_selectedSetup != null)
                {
                    _selectedSetup.PropertyChanged += _SelectedSetupPropertyChanged;
                    // Only a non-null setup fills the rows, so _SetPossibleInputs can dereference
                    // _selectedSetup safely here.
                    _SetPossibleInputs();
                }
            }
        }
        #region INPUTS

        protected void _SetPossibleInputs()
        {
            try
            {
                // Only amplifier inputs whose type id matches this device type are considered.
                Guid deviceInputTypeId = VShelper.GetDeviceInputTypeId(DeviceType);

                CacheItemsCollection<Label> labels = _configCacheProxy.Labels;

                foreach (var input in _selectedSetup.Amplifier.AmplifierInputs.Where(i => i.Type.AmplifierInputTypeId == deviceInputTypeId)) // for all inputs
                {
                    // The setup channel is matched by hardware channel; an input is listed if its
                    // channel is marked visible or the setup already gives it a label, so labelled
                    // channels stay listed even when hidden.
                    ChannelDescription ch = _selectedSetup?.Channels.FirstOrDefault(ch => ch.HardwareChannel == input.HardwareChannel);

                    bool hasLabel = ch != null && (!string.IsNullOrEmpty(ch.LabelName));
                    if ((_configCacheProxy.VitalSignsChannelsVisibleCollection.IsChannelVisible(DeviceType, input.HardwareChannel)) || hasLabel)
                    {
                        _AddVitalSignsChannelViewModel(input);
                    }
                }
                // After the rows exist, their values and parameter status are copied from the
                // setup's channels.
                _UpdateVitalSignsInputs();
            }
            catch (Exception ex)
            {
                _logger.Error("Error in SetPossibleInputs.", ex);
            }
        }

        /// <summary>
        /// A null input is ignored; this happens when ChannelVisibleItem_PropertyChanged runs
        /// without a setup or finds no matching input.
        /// </summary>
        protected void _AddVitalSignsChannelViewModel(AmplifierInput input)
        {
            if (input != null)
            {
                // Each row gets its own label list filtered by its hardware channel, with an empty
                // first entry for "no label".
                SetupVitalSignsChannelViewModel vm = new SetupVitalSignsChannelViewModel()
                {
                    AmplifierInputId = input.AmplifierInputId,
                    HardwareChannel = input.HardwareChannel,
                    AmplifierInputIndex = input.AmplifierInputIndex,
                    InputName = input.AmplifierInputName,
                    AmplifierInputOrder = input.AmplifierInputOrder,
                    Labels = _GetPossibleLabels(_configCacheProxy.Labels, input.HardwareChannel),
                    SamplingRates = null
                };
                VitalSignsChannelViewModels.Add(vm);
            }
        }

        /// <summary>
        /// Only RecordingMode changes matter; when the new mode includes the ForSignvue flag, every
        /// labelled row is cleared, and other modes leave rows unchanged.
        /// </summary>
        private void _SelectedSetupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RecordingMode")
            {
                AmplifierSetup setup = SelectedSetup;
                if (setup.RecordingMode.HasFlag(RecordingModes.ForSignvue))
                {
                    _ClearAllInputs();
                }
            }
        }
        #endregion

        #region ChannelsOperations
        /// <summary>
        /// Keeps exactly the rows currently in the collection wired to
        /// _VitalSignsChannelViewModel_PropertyChanged, detaching removed rows and attaching added
        /// ones.
        /// </summary>
        private void _VitalSignsChannelViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged -= _VitalSignsChannelViewModel_PropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    (item as INotifyPropertyChanged).PropertyChanged += _VitalSignsChannelViewModel_PropertyChanged;
                }
            }
        }
        /// <summary>
        /// Senders that are not channel view models are ignored.
        /// </summary>
        private void _VitalSignsChannelViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is SetupVitalSignsChannelViewModel vsChViewModel))
            {
                return;
            }
            try
            {
                // An empty label skips validation and is written to the setup as-is. A non-empty
                // label must match, case-insensitively, one of the labels allowed for the row's
                // hardware channel; otherwise a warning is shown, the row reverts to OldLabelName
                // (or empty), and nothing is written.
                if (e.PropertyName == nameof(SetupVitalSignsChannelViewModel.LabelName))
                {
                    if (!vsChViewModel.LabelName.Equals(string.Empty))
                    {
                        IEnumerable<string> possibleLabels = _GetPossibleLabels(_configCacheProxy.Labels, vsChViewModel.HardwareChannel);
                        // FirstOrDefault yields null when nothing matches, and IsNullOrWhiteSpace
                        // treats that null as "not found".
                        if (string.IsNullOrWhiteSpace(possibleLabels.FirstOrDefault((string l) => l.Equals(vsChViewModel.LabelName, StringComparison.OrdinalIgnoreCase))))
                        {
                            _GetService<IMessageBoxService>().ShowWarningMessage(_LoadString("InvalidLabelNameHeaderString"), string.Format(_LoadString("TheSelectedLabelNameIsNotValidString"), vsChViewModel.LabelName));
                            vsChViewModel.LabelName = vsChViewModel.OldLabelName ?? string.Empty;
                            return;
                        }
                    }
                    _UpdateSetup(vsChViewModel);
                }
                if (e.PropertyName == nameof(SetupVitalSignsChannelViewModel.On))
                {
                    _UpdateSetup(vsChViewModel);
                }


                // This part runs for every property change of the row, not only for LabelName and
                // On. A labelled row gets fresh parameter status from the recorder, and an
                // unlabelled one has its status cleared.
                bool isChannelSelected = !string.IsNullOrWhiteSpace(vsChViewModel.LabelName);

                if (isChannelSelected)
                {
                    if (_selectedSetup != null)
                    {
                        ChannelDescription vsCh = _selectedSetup.Channels.FirstOrDefault((ch) => ch.HardwareChannel == vsChViewModel.HardwareChannel);
                        _UpdateVitalSignsChannelParameterStatus(vsCh, vsChViewModel);
                    }
                }
                else
                {
                    vsChViewModel.ClearVitalSignsParameterStatus();
                }

                // A row with a label has its visibility checkbox disabled, so a channel in use
                // cannot be hidden; this matches ChannelVisibleItem_PropertyChanged, which keeps
                // labelled channels.
                _configCacheProxy.VitalSignsChannelsVisibleCollection.SetChannelCheckBoxEnabled(DeviceType, vsChViewModel.HardwareChannel, !isChannelSelected);
            }
            catch (Exception ex)
            {
                _GetService<IErrorHandler>().Error = ex;
            }
        }

        /// <summary>
        /// A labelled input with no channel description yet gets one built from the amplifier
        /// input, using the setup's DC filter value or 0. The channel list is then replaced by a
        /// new collection ordered by ChannelIndex. Single throws if no input, or more than one, has
        /// the id; the exception is logged and the setup is left unchanged.
        /// </summary>
        protected void _UpdateSetup(SetupVitalSignsChannelViewModel item)
        {
            try
            {
                CacheItemsCollection<Label> labels = _configCacheProxy.Labels;
                if (_selectedSetup.Channels.Count((i) => i.AmplifierInputId == item.AmplifierInputId) == 0 && (!string.IsNullOrEmpty(item.LabelName)))
                {
                    List<ChannelDescription> channels = _selectedSetup.Channels.ToList();
                    ChannelDescription ch = _selectedSetup.Amplifier.AmplifierInputs.Single(i => i.AmplifierInputId == item.AmplifierInputId)
                                                            .GetChannelDescription(_selectedSetup.AmplifierId, _selectedSetup.DCFilterValue ?? 0);
                    channels.Add(ch);
                    _selectedSetup.Channels = new ChannelDescriptions(channels.OrderBy((i) => i.ChannelIndex));
                }

                int channelIndex = -1;

#pragma warning disable CS0612
                // inputIndex parameter was re-introduced because the hardwareChannel is the physical channel from the amplifier
                // and the inputIndex is the index returned by the 'virtual' amplifier. Conversion functions are needed here
                _selectedSetup.UpdateInput(item.AmplifierInputId, item.LabelName, item.ReferenceName, channelIndex/*unused*/, item.On, labels);
#pragma warning restore CS0612

                // Subscribers are notified only after UpdateInput returned without throwing.
                _NotifyChangedChannel(item);
            }
            catch (Exception ex)
            {
                _logger.Error("Error in _UpdateSetup.", ex);
            }
        }
        /// <summary>
        /// Raised after a row's label or On flag has been written into the selected setup.
        /// </summary>
        public event EventHandler<VitalSignsChannelChangedArgs> VitalSignsChannelChanged;
        /// <summary>
        /// Subscriber exceptions are caught and logged, so a failing listener cannot abort
        /// _UpdateSetup. A throwing handler does stop any later handlers in the invocation list.
        /// </summary>
        private void _NotifyChangedChannel(SetupVitalSignsChannelViewModel changedChannel)
        {
            try
            {
                VitalSignsChannelChanged?.Invoke(this, new VitalSignsChannelChangedArgs(changedChannel));
            }
            catch (Exception ex)
            {
                _logger.Error("Unhandled Exception in VitalSignsChannelChanged handler", ex);
            }
        }

        /// <summary>
        /// Lets one label be used by only one channel. The first other row (different
        /// AmplifierInputId) with exactly the same label, compared case-sensitively, loses its
        /// label and parameter status. An empty label on the given item does nothing, and only one
        /// matching row is cleared.
        /// </summary>
        public void RemoveVitalSignsChannelUsingSameLabel(SetupChannelViewModel item)
        {
            if (string.IsNullOrEmpty(item.LabelName))
            {
                return;
            }

            SetupVitalSignsChannelViewModel repeatedChannel = VitalSignsChannelViewModels.FirstOrDefault((ch) => ch.LabelName == item.LabelName && ch.AmplifierInputId != item.AmplifierInputId);
            if (repeatedChannel != null)
            {
                repeatedChannel.LabelName = string.Empty;
                repeatedChannel.ClearVitalSignsParameterStatus();
            }
        }
        #endregion

        #region PARAMETERS AND BUFFERS

        /// <summary>
        /// For each setup channel of this device's input type, the row with the same hardware
        /// channel is updated from it, and parameter status is refreshed only for rows that are On.
        /// Setup channels without a row are skipped. SingleOrDefault throws if two rows share a
        /// hardware channel; that is logged and stops the remaining updates.
        /// </summary>
        private void _UpdateVitalSignsInputs()
        {
            if (_selectedSetup == null)
            {
                return;
            }

            try
            {
                foreach (var vsCh in _selectedSetup.GetChannelsOfInputType(VShelper.GetDeviceInputTypeId(DeviceType)))
                {
                    SetupVitalSignsChannelViewModel chVM = VitalSignsChannelViewModels.SingleOrDefault((i) => i.HardwareChannel == vsCh.HardwareChannel);
                    if (chVM != null)
                    {
                        chVM.Update(vsCh);
                        if (chVM.On)
                        {
                            _UpdateVitalSignsChannelParameterStatus(vsCh, chVM);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in _UpdateVitalSignsInputs.", ex);
            }
        }

        /// <summary>
        /// The row always receives a value: the recorder's parameter for the channel, or null when
        /// there is no channel description or no recorder.
        /// </summary>
        private void _UpdateVitalSignsChannelParameterStatus(ChannelDescription vsCh, SetupVitalSignsChannelViewModel chVM)
        {
            try
            {
                SpiNumericData spiNU = null; // start fresh
                if ((vsCh != null) && (_recorderProxy != null))
                {
                    spiNU = _recorderProxy.FindVitalSignsParameter(vsCh.HardwareChannel);
                }
                chVM.UpdateVitalSignsParameterStatus(spiNU);
            }
            catch (Exception ex)
            {
                _logger.Error("Error in _UpdateVitalSignsChannelParameterStatus.", ex);
            }
        }

        /// <summary>
        /// With a null payload, every On channel of this device type in the setup is queried
        /// directly; rows are matched here by AmplifierInputId rather than by hardware channel.
        /// </summary>
        private void _VitalSignsParameterUpdatedEventHandler(object sender, SpiNumericData spiNU)
        {
            try
            {
                if (_selectedSetup == null)
                {
                    return;
                }

                if (spiNU == null)
                {
                    //// iterar sobre todos los canales que están configurados en el setup que pertenecen a ese equipo de VS y marcarlos haciendo un GET directo

                    foreach (var vsCh in _selectedSetup.GetOnChannelsOfInputType(VShelper.GetDeviceInputTypeId(DeviceType)))
                    {
                        SetupVitalSignsChannelViewModel chVM = VitalSignsChannelViewModels.SingleOrDefault((i) => i.AmplifierInputId == vsCh.AmplifierInputId);
                        if (chVM != null)
                        {
                            _UpdateVitalSignsChannelParameterStatus(vsCh, chVM);
                        }
                    }
                    return;
                }

                // The pressure types NBP, ABP, PAP and ICP fan out to every row whose hardware
                // channel the matching VShelper predicate accepts. For example, one ABP reading
                // updates all ABP rows, and then the method returns.
                switch (spiNU.DataType)
                {
                    case SpiDataCode.NBP:
                        foreach (var chVM in VitalSignsChannelViewModels.Where((ch) => VShelper.IsNBPchannel(ch.HardwareChannel)))
                        {
                            chVM.UpdateVitalSignsParameterStatus(spiNU);
                        }
                        return;
                    case SpiDataCode.ABP:
                        foreach (var chVM in VitalSignsChannelViewModels.Where((ch) => VShelper.IsABPchannel(ch.HardwareChannel)))
                        {
                            chVM.UpdateVitalSignsParameterStatus(spiNU);
                        }
                        return;
                    case SpiDataCode.PAP:
                        foreach (var chVM in VitalSignsChannelViewModels.Where((ch) => VShelper.IsPAPchannel(ch.HardwareChannel)))
                        {
                            chVM.UpdateVitalSignsParameterStatus(spiNU);
                        }
                        return;
                    case SpiDataCode.ICP:
                        foreach (var chVM in VitalSignsChannelViewModels.Where((ch) => VShelper.IsICPchannel(ch.HardwareChannel)))
                        {
                            chVM.UpdateVitalSignsParameterStatus(spiNU);
                        }
                        return;
                }

                // Any other data type maps to a single hardware channel from the payload's device
                // type and data type; only the first row on that channel is updated, and readings
                // with no matching row are dropped.
                int hardwareChannel = VShelper.GetHardwareChannelForDataCode(spiNU.DeviceType, spiNU.DataType);
                SetupVitalSignsChannelViewModel channelVieModel = VitalSignsChannelViewModels.FirstOrDefault((i) => i.HardwareChannel == hardwareChannel);
                if (channelVieModel != null)
                {
                    channelVieModel.UpdateVitalSignsParameterStatus(spiNU);
                }

            }
            catch (Exception ex)
            {
                _logger.Error("Error in _VitalSignsParameterUpdatedEventHandler.", ex);
            }
        }
        #endregion

        /// <summary>
        /// Label names are offered if their series description id matches the one derived from the
        /// hardware channel; they are sorted by name with an empty entry first. Union also drops
        /// repeated names, so labels named "B", "A" and "A" give "", "A", "B".
        /// </summary>
        private ObservableCollection<string> _GetPossibleLabels(CacheItemsCollection<Label> labels, int hardwareChannel)
        {

            Guid channelSeriesDescriptionId = VShelper.GetSeriesDescriptionId(hardwareChannel);

            var sortedPossibleLabels = labels
                .Where((l) => l.SeriesDescriptionId == channelSeriesDescriptionId)
                .OrderBy((l) => l.Name);

            return new ObservableCollection<string>(new[] { string.Empty }.Union(sortedPossibleLabels.Select(l => l.Name)));
        }

        #region ClearAllInputs
        /// <summary>
        /// Only rows with a non-blank label are touched: label emptied, On set to false, parameter
        /// status cleared. Rows without a label are left as they are.
        /// </summary>
        protected void _ClearAllInputs()
        {
            try
            {
                foreach (var item in VitalSignsChannelViewModels)
                {
                    if (!string.IsNullOrWhiteSpace(item.LabelName))
                    {
                        item.LabelName = string.Empty;
                        item.On = false;
                        item.ClearVitalSignsParameterStatus();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("ClearAllInputs failed.", ex);
            }
        }
        #endregion ClearAllInputs

        /// <summary>
        /// Reacts only to IsVisible changes from this device's visibility items. Showing a channel
        /// adds a row if none exists, using the selected setup's input with that hardware channel.
        /// Hiding removes the row only when the setup's channel for it has no label.
        /// </summary>
        private void ChannelVisibleItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is VS_DeviceChannelVisible chItem && e.PropertyName == nameof(VS_DeviceChannelVisible.IsVisible))
            {
                SetupVitalSignsChannelViewModel ch = VitalSignsChannelViewModels.FirstOrDefault((SetupVitalSignsChannelViewModel ch) => ch.HardwareChannel == chItem.HardwareChannel);
                if (chItem.IsVisible)
                {
                    if (ch == null)
                    {
                        //get the AmplifierInput from selectedsetup
                        AmplifierInput input = _selectedSetup?.Amplifier.AmplifierInputs.FirstOrDefault(i=>i.HardwareChannel == chItem.HardwareChannel);
                        _AddVitalSignsChannelViewModel(input);
                    }
                }
                else // not visible
                {
                    if (ch != null)
                    {
                        ChannelDescription vsCh = _selectedSetup?.Channels.FirstOrDefault((ch) => ch.HardwareChannel == chItem.HardwareChannel);
                        // The label is read from the setup's channel description, not from the
                        // row.
                        bool hasLabel = vsCh != null && (!string.IsNullOrEmpty(vsCh.LabelName));
                        if (!hasLabel)
                        {
                            VitalSignsChannelViewModels.Remove(ch);
                        }
                    }
                }
            }
        }
        #region ToString
        /// <summary>
        /// Produces slot and device type joined by ", ", with ", SelSetup: " and the setup's text
        /// appended only when a setup is selected.
        /// </summary>
        public override string ToString()
        {
            return DeviceSlot.ToString() + ", " + DeviceType.ToString() + (SelectedSetup != null ? ", SelSetup: " + SelectedSetup.ToString() : "");
        }
        #endregion ToString
        #region Properties

        /// <summary>
        /// Identifies which device position this view model represents; set once in the
        /// constructor.
        /// </summary>
        public VitalSignsDeviceSlot DeviceSlot { get; protected set; }

        /// <summary>
        /// Drives the input type id, label filtering and visibility lookups used throughout.
        /// </summary>
        public VitalSignsDeviceType DeviceType { get; protected set; }

        public string DeviceTypeTitle { get; protected set; }

        #region INPUTS
        /// <summary>
        /// Sorted view over VitalSignsChannelViewModels, used for display.
        /// </summary>
        public CollectionViewSource VitalSignsInputsViewSource { get; protected set; }

        /// <summary>
        /// Rows for this device; adding to or removing from it attaches or detaches the row's
        /// PropertyChanged handler through CollectionChanged.
        /// </summary>
        public ObservableCollection<SetupVitalSignsChannelViewModel> VitalSignsChannelViewModels { get; protected set; }
        #endregion

        #region Channels
        /// <summary>
        /// View over this device type's channel visibility items; its item changes reach
        /// ChannelVisibleItem_PropertyChanged.
        /// </summary>
        public CollectionViewSource DeviceChannelsVisibleViewSource { get; protected set; }
        #endregion Channels

        #endregion Properties
    }

    /// <summary>
    /// Carries the row whose label or On flag was just written to the setup when
    /// VitalSignsChannelChanged is raised.
    /// </summary>
    public class VitalSignsChannelChangedArgs : EventArgs
    {
        public VitalSignsChannelChangedArgs(SetupVitalSignsChannelViewModel changedChannel)
        {
            ChangedChannel = changedChannel;
        }

        public SetupVitalSignsChannelViewModel ChangedChannel { get; set; }
    }
}
