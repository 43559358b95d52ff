/*
 * Backs the acquisition toolbar. It keeps pick lists for sensitivity, timebase (paperspeed or page
 * duration), low cut and high cut, plus the notch state, calibration mode and montage list, and
 * turns user choices into requests on the perspective selector or recorder proxy. The selection
 * setters do not move the lists themselves. The change comes back through PerspectiveUpdated,
 * whose handler selects the matching entries and raises the notifications. Units follow the user
 * configuration, and montage view work is marshalled through _DispatcherInvoke.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Threading;
using ralvaTra.Acquire.ViewModels.Logics;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels.Logics;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;
using Microsoft.Win32;
using ralvaTra.Signum.LittleHelper;
using System.Windows.Data;
using ralvaTra.Patient.Desktop.Logics;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.FileFormats.Signum;
using Toolbox.Utils;
using ConfigCollectionViewSource = ralvaTra.Signum.ViewModels.Logics.ConfigCollectionViewSource;


namespace ralvaTra.Acquire.ViewModels
{
    public class FENVEZAToolbarViewModel : RecorderViewModelBase
    {
        /// <summary>
        /// Reads false while there is no recorder proxy or amplifier status. The setter ignores the
        /// value it is given and flips calibration mode from the amplifier's current state, so
        /// writing the same value still toggles. Errors go to MainViewModel.Error.
        /// </summary>
        public bool IsCalibrationMode
        {
            get
            {
                if (RecorderProxy == null || RecorderProxy.AmplifierStatus == null)
                    return false;

                return RecorderProxy.AmplifierStatus.IsCalibrationMode;
            }
            set
            {
                try
                {
                    if (RecorderProxy.AmplifierStatus.IsCalibrationMode)
                    {
                        MainViewModel.RecorderProxy.ChangeAmplifierMode(AmplifierModes.CalibrationMode, false);
                    }
                    else
                    {
                        MainViewModel.RecorderProxy.ChangeAmplifierMode(AmplifierModes.CalibrationMode, true);
                    }

                    _SendPropertyChanged("IsCalibrationMode");
                }
                catch (Exception ex)
                {
                    MainViewModel.Error = ex;
                }
            }
        }

        public ConfigCollectionViewSource MontagesViewSource { get; private set; }

        /// <summary>
        /// Whichever list matches the current timebase unit type, paperspeed or page duration.
        /// </summary>
        public ValueWithUnit[] TimebaseItems
        {
            get
            {
                if (_TimebaseItems == null)
                    return null;

                return _TimebaseItems.Items;
            }
        }

        /// <summary>
        /// The getter hands out a fresh copy of the selected entry. Setting null only re-raises the
        /// notification so a binding re-reads the current selection. Any other value goes to the
        /// perspective selector with the current unit type, and the list follows once
        /// PerspectiveUpdated reports the new timebase.
        /// </summary>
        public ValueWithUnit SelectedTimebase
        {
            get
            {
                if (_TimebaseItems?.SelectedValue == null)
                    return null;

                return new ValueWithUnit(_TimebaseItems.SelectedValue.Value, _TimebaseItems.SelectedValue.Unit, _TimebaseItems.SelectedValue.Multiplier);
            }
            set
            {
                if (value == null)
                {
                    _SendPropertyChanged("SelectedTimebase");
                    return;
                }
                State.PerspectiveSelector.SetTimebase(new Timebase(_TimebaseUnitType, value.Value), true);
            }
        }

        public ValueWithUnit SelectedSensitivity
        {
            get
            {

                if (_sensitivityItems?.SelectedValue == null)
                    return null;

                return new ValueWithUnit(_sensitivityItems.SelectedValue.Value, _sensitivityItems.SelectedValue.Unit, _sensitivityItems.SelectedValue.Multiplier);
            }

            set
            {
                if (value == null)
                {
                    _SendPropertyChanged("SelectedSensitivity");
                    return;
                }

                // The sensitivity list is reselected in _PerspectiveUpdated when
                // AcquireAllChannelControl changes, not here.
                PerspectiveSelector.SetSensitivity(value.Value, true);

            }
        }

        public ValueWithUnit SelectedPaperspeed
        {
            get
            {
                // This getter and the low and high cut getters return the list's selected object
                // itself rather than a copy.
                return _paperspeedItems.SelectedValue;
            }

            set
            {
                if (value == null)
                {
                    _SendPropertyChanged("SelectedPaperspeed");
                    return;
                }

                // Always requests a paperspeed timebase, even while the timebase list shows page
                // durations.
                PerspectiveSelector.SetTimebase(new Timebase(TimeBaseUnitType.Paperspeed, value.Value), true);

            }
        }


        public ValueWithUnit SelectedLowCutFrequency
        {
            get
            {
                return _lowCutItems.SelectedValue;
            }

            set
            {
                if (value == null)
                {
                    _SendPropertyChanged("SelectedLowCutFrequency");
                    return;
                }

                PerspectiveSelector.SetLowCutFrequency(value.Value, true);
            }
        }

        public ValueWithUnit SelectedHighCutFrequency
        {
            get
            {
                return _highCutItems.SelectedValue;
            }

            set
            {
                if (value == null)
                {
                    _SendPropertyChanged("SelectedHighCutFrequency");
                    return;
                }

                PerspectiveSelector.SetHighCutFrequency(value.Value, true);
            }
        }


        /// <summary>
        /// The setter skips the request only when the flag is unchanged and the perspective's notch
        /// frequency already equals NotchFrequency, so setting true again re-applies the filter
        /// after a frequency change. With no perspective the comparison is false and the request is
        /// sent. The flag is stored without a notification; IsNotchOn is announced when
        /// _PerspectiveUpdated reads it back.
        /// </summary>
        public bool IsNotchOn
        {
            get
            {
                return _isNotchOn;
            }
            set
            {
                if (_isNotchOn == value &&
                    PerspectiveSelector?.Perspective?.AllChannelControl?.NotchFrequencyEnum == NotchFrequency)
                    return;

                _isNotchOn = value;
                PerspectiveSelector.SetNotchFilter(NotchFrequency, true, value);
            }
        }

        bool _isNotchOn;

        /// <summary>
        /// A new frequency goes to the recorder as NotchFrequencyInfo and, while the notch is on,
        /// is re-applied through IsNotchOn. Example: the notch is on at frequency A and B is set. B
        /// is stored and sent, then IsNotchOn = true finds the perspective still at A and calls
        /// SetNotchFilter with B.
        /// </summary>
        public NotchFrequency NotchFrequency
        {
            get
            {
                return _notchFrequency;
            }
            set
            {
                if (_notchFrequency == value)
                    return;

                _notchFrequency = value;
                _SendPropertyChanged("NotchFrequency");
                RecorderProxy.SetInfo(new NotchFrequencyInfo(_notchFrequency));

                if (IsNotchOn)
                    IsNotchOn = true;
            }
        }

        public ValueWithUnit[] SensitivityItems
        {
            get
            {
                return this._sensitivityItems.Items;
            }
        }

        public ValueWithUnit[] PaperspeedItems
        {
            get
            {
                return this._paperspeedItems.Items;
            }
        }

        public ValueWithUnit[] LowCutItems
        {
            get
            {
                return this._lowCutItems.Items;
            }
        }

        public ValueWithUnit[] HighCutItems
        {
            get
            {
                return this._highCutItems.Items;
            }
        }

        /// <summary>
        /// Each read builds a new Command over the same handlers. Decreasing sensitivity steps to
        /// the list's next entry and increasing steps to the previous one. The paperspeed commands
        /// step the timebase list forward to increase and back to decrease.
        /// </summary>
        public Command DecreaseSensitivityCommand
        {
            get
            {
                return new Command(_CanDecreaseSensitivity, _ExecuteDecreaseSensitivity);
            }
        }

        public Command IncreaseSensitivityCommand
        {
            get
            {
                return new Command(_CanIncreaseSensitivity, _ExecuteIncreaseSensitivity);
            }
        }

        public Command DecreasePaperspeedCommand
        {
            get
            {
                return new Command(_CanDecreasePaperspeed, _ExecuteDecreasePaperspeed);
            }
        }

        public Command IncreasePaperspeedCommand
        {
            get
            {
                return new Command(_CanIncreasePaperspeed, _ExecuteIncreasePaperspeed);
            }
        }

        /// <summary>
        /// Always enabled; it sends a DeblockCommand to the recorder as info.
        /// </summary>
        public Command DeblockCommand
        {
            get
            {
                return new Command(_CanDeblock, _ExecuteDeblock);
            }
        }

        /// <summary>
        /// Handlers are attached before _Init builds the lists, and MontagesViewSource is created
        /// last with the montage filter and current-changed handlers.
        /// </summary>
        public FENVEZAToolbarViewModel(MainViewModel main, RecorderProxy recorder)
            : base(main, recorder)
        {
            this.PerspectiveSelector.PerspectiveUpdated += _PerspectiveUpdated;
            this.RecorderProxy.PropertyChanged += _recorderProxy_PropertyChanged;
            UserConfiguration.UserSettingsLoaded += _UserConfigurationUserSettingsLoaded;
            _Init();

            MontagesViewSource = new ConfigCollectionViewSource("Index+Name", _Montages_Filter, _Montages_CurrentChanged);
        }

        private void _UserConfigurationUserSettingsLoaded()
        {
            _ApplyDefaults();
        }

        /// <summary>
        /// Only the sensitivity and paperspeed lists take their units from the user configuration;
        /// the other lists keep the units from FormatItems.
        /// </summary>
        private void _ApplyDefaults()
        {
            var sensitivity = UserConfiguration.CurrentConfiguration.SelectedSensitivityUnit;
            _sensitivityItems.UpdateUnit(sensitivity.UnitString, sensitivity.Multiplier);

            var paperspeed = UserConfiguration.CurrentConfiguration.SelectedPaperspeedUnit;
            _paperspeedItems.UpdateUnit(paperspeed.UnitString, paperspeed.Multiplier);
        }

        /// <summary>
        /// An amplifier status change only re-announces IsCalibrationMode, whose getter reads that
        /// status. A current user change refills the montage view on the dispatcher. If the
        /// refilled view has no current item, it moves to the acquire montage, or to the first
        /// entry when none is set.
        /// </summary>
        private void _recorderProxy_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RecorderProxy.AmplifierStatus))
                _SendPropertyChanged("IsCalibrationMode");

            if (e.PropertyName == nameof(RecorderProxy.CurrentUser))
            {
                _DispatcherInvoke(() =>
                {
                    try
                    {
                        if (PerspectiveSelector?.Perspective?.Montages == null)
                            return;

                        MontagesViewSource.UpdateFrom(PerspectiveSelector.Perspective.Montages, false, true, false);

                        if (MontagesViewSource.View.CurrentItem == null)
                        {
                            _Logger.Info("Need to update current montage!");
                            if (PerspectiveSelector.Perspective.AcquireMontage != null)
                                MontagesViewSource.View.MoveCurrentTo(PerspectiveSelector.Perspective.AcquireMontage.MontageId);
                            else
                                MontagesViewSource.View.MoveCurrentToFirst();
                        }
                    }
                    catch (Exception x)
                    {
                        _Logger.Error(x);
                    }
                });
            }


        }

        /// <summary>
        /// The lists must exist before the config handler is attached, because that handler calls
        /// UpdateUnit on them.
        /// </summary>
        private void _Init()
        {
            _LoadItems();
            UserConfiguration.CurrentConfiguration.ConfigChanged += _CurrentConfigurationConfigChanged;
        }

        /// <summary>
        /// Each changed key is handled on its own, so one event can update several lists, and items
        /// and selection are re-announced so bindings read the converted values. The extra
        /// NotchFrequency notification covers the case where the setter skipped an unchanged value.
        /// </summary>
        private void _CurrentConfigurationConfigChanged(object sender, BaseConfigChangedEventArgs<UserConfigPropertiesChanged> e)
        {
            if (e == null)
                return;

            if (e.Changes.ContainsKey(UserConfigPropertiesChanged.SelectedPaperspeedUnit))
            {
                var paperspeed = UserConfiguration.CurrentConfiguration.SelectedPaperspeedUnit;
                _paperspeedItems.UpdateUnit(paperspeed.UnitString, paperspeed.Multiplier);

                _SendPropertyChanged("PaperspeedItems");
                _SendPropertyChanged("SelectedPaperspeed");
            }

            if (e.Changes.ContainsKey(UserConfigPropertiesChanged.SelectedSensitivityUnit))
            {
                var sensitivity = UserConfiguration.CurrentConfiguration.SelectedSensitivityUnit;
                _sensitivityItems.UpdateUnit(sensitivity.UnitString, sensitivity.Multiplier);

                _SendPropertyChanged("SensitivityItems");
                _SendPropertyChanged("SelectedSensitivity");
            }

            if (e.Changes.ContainsKey(UserConfigPropertiesChanged.DEFAULT_NOTCH_FREQUENCY))
            {
                this.NotchFrequency = this.MainViewModel.Config.GlobalParametersEditable.NotchFrequency;
                _SendPropertyChanged("NotchFrequency");
            }
        }

        /// <summary>
        /// Both paperspeed commands act on _TimebaseItems, so in page-duration mode they step
        /// through page durations.
        /// </summary>
        private bool _CanIncreasePaperspeed()
        {
            return _TimebaseItems.HasNext;
        }

        private void _ExecuteIncreasePaperspeed()
        {
            try
            {
                SelectedTimebase = _TimebaseItems.Next;
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
        }

        private bool _CanDecreasePaperspeed()
        {
            return _TimebaseItems.HasPrevious;
        }

        private void _ExecuteDecreasePaperspeed()
        {
            try
            {
                SelectedTimebase = _TimebaseItems.Previous;
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
        }

        private bool _CanDecreaseSensitivity()
        {
            return _sensitivityItems.HasNext;
        }

        private void _ExecuteDecreaseSensitivity()
        {
            try
            {
                SelectedSensitivity = _sensitivityItems.Next;
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
        }

        private bool _CanIncreaseSensitivity()
        {
            return _sensitivityItems.HasPrevious;
        }

        private void _ExecuteIncreaseSensitivity()
        {
            try
            {
                SelectedSensitivity = _sensitivityItems.Previous;
            }
            catch (Exception ex)
            {
                MainViewModel.Error = ex;
            }
        }

        private bool _CanDeblock()
        {
            return true;
        }

        private void _ExecuteDeblock()
        {
            DeblockCommand deblock = new DeblockCommand();
            RecorderProxy.SetInfo(deblock);
        }

        /// <summary>
        /// Mirrors a perspective change into the toolbar without sending anything back. Lists move
        /// with Select, and the notch fields are written directly, bypassing setters that would
        /// call the selector or the recorder.
        /// </summary>
        private void _PerspectiveUpdated(object sender, PerspectiveUpdatedEventArgs e)
        {
            if (e.Changed.HasFlag(PerspectiveChangedProperties.AcquireAllChannelControl))
            {
                _sensitivityItems.Select(e.UpdatedPerspective.AcquireAllChannelControl.Sensitivity);
                _SendPropertyChanged("SelectedSensitivity");

                // A high-pass filter removes low frequencies, so the low cut list shows HighPass
                // and the high cut list shows LowPass.
                _lowCutItems.Select(e.UpdatedPerspective.AcquireAllChannelControl.HighPass);
                _SendPropertyChanged("SelectedLowCutFrequency");

                _highCutItems.Select(e.UpdatedPerspective.AcquireAllChannelControl.LowPass);
                _SendPropertyChanged("SelectedHighCutFrequency");

                _isNotchOn = e.UpdatedPerspective.AcquireAllChannelControl.Notch;
                _SendPropertyChanged("IsNotchOn");

                // When the perspective holds DONT_CARE, the global default frequency is used. The
                // result is also stored in the shared State.
                if (e.UpdatedPerspective.AcquireAllChannelControl.NotchFrequency == (int)NotchFrequency.DONT_CARE)
                    _notchFrequency = this.MainViewModel.Config.GlobalParametersEditable.NotchFrequency;
                else
                    _notchFrequency = (NotchFrequency)e.UpdatedPerspective.AcquireAllChannelControl.NotchFrequency;

                State.SelectedNotchFilterFrequency = _notchFrequency;
                _SendPropertyChanged("NotchFrequency");
            }

            if (e.Changed.HasFlag(PerspectiveChangedProperties.AcquireTimebase))
            {
                // Announced before Select because the unit type, and with it the list
                // _TimebaseItems returns, may have changed with the new timebase.
                _SendPropertyChanged("TimebaseItems");
                _TimebaseItems.Select(e.UpdatedPerspective.AcquireTimebase.Value);
            }
            if (e.Changed.HasFlag(PerspectiveChangedProperties.Montages))
                _DispatcherInvoke(() =>
                {
                    MontagesViewSource.UpdateFrom(e.UpdatedPerspective.Montages, false, false, true);
                    // Reads the selector's current perspective rather than e.UpdatedPerspective
                    // and only moves when an acquire montage is set.
                    if (PerspectiveSelector.Perspective.AcquireMontage != null)
                        MontagesViewSource.MoveCurrentTo(PerspectiveSelector.Perspective.AcquireMontage.MontageId, false);
                });
            // If this move raises _Montages_CurrentChanged, that handler sends nothing back
            // because the ids already match.
            if (e.Changed.HasFlag(PerspectiveChangedProperties.AcquireMontage))
            {
                _DispatcherInvoke(() =>
                {
                    MontagesViewSource.UpdateFrom(e.UpdatedPerspective.Montages, false, false, true);
                    MontagesViewSource.MoveCurrentTo(e.UpdatedPerspective.AcquireMontage.MontageId, false);
                });
            }
        }

        /// <summary>
        /// Hides anything that is not a ConfigItem, and the as-recorded montage. With a logged-in
        /// user, a montage must also be in the editable montage cache and allowed for that user.
        /// With nobody logged in, every other item passes, even one missing from the cache.
        /// </summary>
        private void _Montages_Filter(object sender, FilterEventArgs e)
        {
            var ci = e.Item as ConfigItem;
            e.Accepted = ci != null && ci.Id != Montage.AsRecordedMontageId;

            if (e.Accepted)
            {
                var montage = State.ConfigCache.MontagesEditable.FirstOrDefault(m => m.MontageId == ci.Id);
                if (this.MainViewModel?.LoginViewModel?.LoggedInUser != null)
                    e.Accepted = montage != null && montage.IsUserAllowed(this.MainViewModel.LoginViewModel.LoggedInUser);
            }
        }

        /// <summary>
        /// Only a selection that differs from the acquire montage is sent to the selector, which
        /// keeps the view and the perspective from re-setting each other. An id not found among the
        /// perspective's montages is ignored.
        /// </summary>
        private void _Montages_CurrentChanged(object sender, EventArgs e)
        {
            var ci = MontagesViewSource.GetCurrentItem();
            if (ci != null && PerspectiveSelector.Perspective.AcquireMontage?.MontageId != ci.Id)
            {
                var montage = PerspectiveSelector.Perspective.Montages.FirstOrDefault(m => m.MontageId == ci.Id);
                if (montage != null)
                    PerspectiveSelector.SetAcquireMontage(montage, true);
            }
        }

        private ValuesWithUnit _TimebaseItems
        {
            get
            {
                if (_TimebaseUnitType == TimeBaseUnitType.Paperspeed)
                    return _paperspeedItems;

                return _pageDurationItems;
            }
        }

        /// <summary>
        /// Falls back to paperspeed while State has no perspective.
        /// </summary>
        private TimeBaseUnitType _TimebaseUnitType
        {
            get
            {
                if (State.Perspective == null)
                    return TimeBaseUnitType.Paperspeed;

                return State.Perspective.Timebase.TimebaseUnitType;
            }
        }

        /// <summary>
        /// The paperspeed and page-duration lists carry the names TimebaseItems and
        /// SelectedTimebase, so their notifications surface as timebase properties and
        /// PaperspeedItems is raised by hand. Page durations get no UpdateUnit call. The notch
        /// frequency starts at the global default until a perspective update replaces it.
        /// </summary>
        private void _LoadItems()
        {
            var sensitivity = UserConfiguration.CurrentConfiguration.SelectedSensitivityUnit;
            var paperspeed = UserConfiguration.CurrentConfiguration.SelectedPaperspeedUnit;

            this._sensitivityItems = new ValuesWithUnit(FormatItems.Current.Sensitivities, sensitivity.UnitString, "SensitivityItems", "SelectedSensitivity");
            this._sensitivityItems.PropertyChanged += _ValuesWithUnitPropertyChanged;
            this._sensitivityItems.UpdateUnit(sensitivity.UnitString, sensitivity.Multiplier);
            this._SendPropertyChanged("SensitivityItems");

            this._paperspeedItems = new ValuesWithUnit(FormatItems.Current.Paperspeeds, paperspeed.UnitString, "TimebaseItems", "SelectedTimebase");
            this._paperspeedItems.PropertyChanged += _ValuesWithUnitPropertyChanged;
            this._paperspeedItems.UpdateUnit(paperspeed.UnitString, paperspeed.Multiplier);

            this._pageDurationItems = new ValuesWithUnit(FormatItems.Current.PageDurations, FormatItems.Current.PageDurationUnit, "TimebaseItems", "SelectedTimebase");
            this._pageDurationItems.PropertyChanged += _ValuesWithUnitPropertyChanged;
            this._SendPropertyChanged("TimebaseItems");

            this._SendPropertyChanged("PaperspeedItems");

            this._lowCutItems = new ValuesWithUnit(FormatItems.Current.LowCuts, FormatItems.Current.FilterUnit, 3, "LowCutItems", "SelectedLowCutFrequency");
            this._lowCutItems.PropertyChanged += _ValuesWithUnitPropertyChanged;
            this._SendPropertyChanged("LowCutItems");

            this._highCutItems = new ValuesWithUnit(FormatItems.Current.HighCuts, FormatItems.Current.FilterUnit, "HighCutItems", "SelectedHighCutFrequency");
            this._highCutItems.PropertyChanged += _ValuesWithUnitPropertyChanged;
            this._SendPropertyChanged("HighCutItems");

            _notchFrequency = this.MainViewModel.Config.GlobalParametersEditable.NotchFrequency;
        }

        ValuesWithUnit _sensitivityItems;
        ValuesWithUnit _paperspeedItems;
        ValuesWithUnit _pageDurationItems;
        ValuesWithUnit _lowCutItems;
        ValuesWithUnit _highCutItems;

        /// <summary>
        /// Re-raises each list's notification here under the property name the list was built with.
        /// </summary>
        void _ValuesWithUnitPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _SendPropertyChanged(e.PropertyName);
        }

        private NotchFrequency _notchFrequency;
    }
}
