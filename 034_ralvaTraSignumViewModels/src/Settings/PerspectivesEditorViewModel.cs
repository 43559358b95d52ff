/*
 * Edits the perspectives held in the configuration cache and, for the selected one, its montages,
 * amplifier, event palettes, photic program, label system, trend template, channel display values
 * and layout. Once configuration has loaded, the value lists and collection views are built and a
 * starting perspective is chosen. From then on, the SelectedPerspective setter pushes the
 * perspective's settings into those views. The views' current-changed handlers write the user's
 * choices back into the same perspective object. Cache, login, patient-state and
 * unit-configuration events re-read the cache's editable collections so the lists stay in step.
 */
namespace ralvaTra.Signum.ViewModels.Settings
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    using ralvaTra.Patient.Data;
    using ralvaTra.Patient.ViewModels;
    using ralvaTra.Patient.Extensions;
    using ralvaTra.Signum.Data;
    using static ralvaTra.Signum.Data.ContextTypes;
    using ralvaTra.Signum.ViewModels.Logics;

    using Toolbox.Utils;
    using Toolbox.Utils.Interfaces;

    public class PerspectivesEditorViewModel : ItemActionsViewModelBase
    {
        /// <summary>
        /// Backing field for SelectedPerspective. Every current-changed handler writes into this
        /// object, and each of them does nothing while it is null.
        /// </summary>
        private Perspective _selectedPerspective;

        /// <summary>
        /// Choice lists for the all-channel sensitivity and deflection. They are recreated by
        /// _InitializeItems on every configuration load, so they stay null until the first load.
        /// </summary>
        private ValuesWithUnit _sensitivityItems;
        private ValuesWithUnit _deflectionItems;

        /// <summary>
        /// The low-cut list writes to AllChannelControl.HighPass and the high-cut list to
        /// AllChannelControl.LowPass, both in SelectedPerspective and in the
        /// SelectedLowCut/SelectedHighCut setters.
        /// </summary>
        private ValuesWithUnit _lowcutItems;
        private ValuesWithUnit _highcutItems;

        /// <summary>
        /// Only one of these two lists is active at a time. _TimebaseItems picks it from the
        /// selected perspective's timebase unit type.
        /// </summary>
        private ValuesWithUnit _paperspeedItems;
        private ValuesWithUnit _pageDurationItems;

        public UserGroupsAssociationsViewModel UserGroupsAssociationsViewModel { get; protected set; }
        public bool SupportsPhoticProgramOnPerspective => true;

        /// <summary>
        /// The constructor only subscribes to events and builds the commands. Collection views and
        /// value lists do not exist until the first ConfigLoaded event, and Dispose removes these
        /// subscriptions again.
        /// </summary>
        public PerspectivesEditorViewModel(SignumStateManager state,
                                           PatientStateManager patientState)
            : base(state, patientState)
        {
            State.ConfigLoaded += _ConfigLoaded;
            State.PropertyChanged += _StatePropertyChanged;
            _PatientState.Ready += _OnPatientStateReady;

            AddMontageToPerspectiveCommand = new Command(_CanAddMontageToPerspective, _ExecuteAddMontageToPerspective);
            RemoveMontageFromPerspectiveCommand = new Command(_CanRemoveMontageFromPerspective, _ExecuteRemoveMontageFromPerspective);

            // The user-group editor gets the two predicates below, so that its add and remove
            // actions follow the selected perspective and its current user groups.
            UserGroupsAssociationsViewModel =
                new UserGroupsAssociationsViewModel(
                                patientState,
                                _CanAddUserGroupToPerspective,
                                _CanRemoveUserGroupFromPerspective);
        }

        /// <summary>
        /// Null-conditional calls are needed because the patient state can become ready before
        /// _ConfigLoaded has created the views. Only the perspective and available-montage lists
        /// are refiltered, so the login-dependent filters are applied again.
        /// </summary>
        private void _OnPatientStateReady()
        {
            _DispatcherInvoke(() =>
            {
                PerspectivesView?.UpdateFrom(State.ConfigCache.PerspectivesEditable, updateCurrentPosition: false, refreshView: true, saveCurrentPosition:true);
                AvailableMontagesViewSource?.UpdateFrom(State.ConfigCache.MontagesEditable, updateCurrentPosition: false, refreshView: true, saveCurrentPosition: true);
                MontagesInPerspectiveViewSource?.UpdateFrom(_selectedPerspective?.Montages, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                MontagesViewSource?.UpdateFrom(_selectedPerspective?.Montages, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
            });
        }
        
        /// <summary>
        /// Runs on each configuration load. Removing each handler before adding it keeps a single
        /// subscription when the event fires more than once.
        /// </summary>
        private void _ConfigLoaded()
        {
            State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
            State.ConfigCache.ConfigCacheStatusChanged += _ConfigCacheStatusChanged;
            UserConfiguration.CurrentConfiguration.ConfigChanged -= _CurrentConfigurationConfigChanged;
            UserConfiguration.CurrentConfiguration.ConfigChanged += _CurrentConfigurationConfigChanged;

            // The value lists must exist before the perspective view is created below, because
            // moving the view's current item sets SelectedPerspective, which selects values in
            // these lists.
            _InitializeItems();

            // The lists are built with the unit string only, so the configured multiplier is
            // applied here with UpdateUnit, the same way _CurrentConfigurationConfigChanged does
            // later.
            var sensitivityUnit = UserConfiguration.CurrentConfiguration.SelectedSensitivityUnit;
            _sensitivityItems.UpdateUnit(sensitivityUnit.UnitString, sensitivityUnit.Multiplier);
            var paperspeedUnit = UserConfiguration.CurrentConfiguration.SelectedPaperspeedUnit;
            _paperspeedItems.UpdateUnit(paperspeedUnit.UnitString, paperspeedUnit.Multiplier);

            _DispatcherInvoke(() =>
            {
                // Name edits made on the list's items are copied back to the matching Perspective
                // by _OnPerspectiveConfigItemPropertyChanged.
                PerspectivesView = new ConfigCollectionViewSource(nameof(Perspective.Name),
                                                                  _PerspectiveViewSource_Filter,
                                                                  _PerspectivesView_CurrentChanged,
                                                                  typeof(Perspective), State.ConfigCache, true);
                ((ConfigItemsObservableCollection)PerspectivesView.Source).ConfigItemPropertyChanged += _OnPerspectiveConfigItemPropertyChanged; 

                AvailableMontagesViewSource = new ConfigCollectionViewSource("Index+Name",

                                                      _AvailableMontagesViewSource_Filter,
                                                      _AvailableMontagesViewSourceCurrentChanged,
                                                      typeof(Montage), State.ConfigCache, true);

                // The two per-perspective montage views have no item type or cache argument. Their
                // items come from UpdateFrom with the selected perspective's Montages, and both
                // share the same filter.
                MontagesInPerspectiveViewSource = new ConfigCollectionViewSource("Index+Name",
                                                                          _MontagesInPerspectiveViewSource_Filter,
                                                                          _MontagesInPerspectiveViewSourceCurrentChanged);

                MontagesViewSource = new ConfigCollectionViewSource("Index+Name",
                                                     _MontagesInPerspectiveViewSource_Filter,
                                                     _MontagesCurrentChanged);
                
                LabelSystemViewSource = new ConfigCollectionViewSource(nameof(LabelSystem.Name),
                                                                null,
                                                                _LabelSystemCurrentChanged,
                                                                typeof(LabelSystem), State.ConfigCache);

                EventPalettesViewSource = new ConfigCollectionViewSource(nameof(EventPalette.Name),
                                                           null,
                                                           _EventPaletteCurrentChanged,
                                                           typeof(EventPalette), State.ConfigCache);

                OperatorViewEventPalettesViewSource = new ConfigCollectionViewSource(nameof(EventPalette.Name),
                                                           null,
                                                           _OperatorViewEventPaletteCurrentChanged,
                                                           typeof(EventPalette), State.ConfigCache);
                PatientViewEventPalettesViewSource = new ConfigCollectionViewSource(nameof(EventPalette.Name),
                                                           null,
                                                           _PatientViewEventPaletteCurrentChanged,
                                                           typeof(EventPalette), State.ConfigCache);

                PhoticProgramsViewSource = new ConfigCollectionViewSource(nameof(PhoticProgram.Name),
                                                           null,
                                                           _PhoticProgramCurrentChanged,
                                                           typeof(PhoticProgram), State.ConfigCache);
                
                // The amplifier list is filtered by the cache's own predicate rather than by a
                // method of this class.
                AmplifiersViewSource = new ConfigCollectionViewSource(nameof(AmplifierDescription.Name),
                                                                          State.ConfigCache.FilterAmplifierNotForProduction,
                                                                          _AmplifiersCurrentChanged,
                                                                          typeof(AmplifierDescription), State.ConfigCache);

                TrendTemplatesViewSource = new ConfigCollectionViewSource(nameof(OverviewSetup.Name), 
                                                                                _TrendViewSource_Filter, 
                                                                                _TrendTemplateCurrentChanged,
                                                                                typeof(OverviewSetup), State.ConfigCache, false, true);

                // The starting selection is the perspective the state currently uses, or the
                // reader perspective when there is none. Moving the view fires
                // _PerspectivesView_CurrentChanged, which sets SelectedPerspective.
                if (State.Perspective != null)
                {
                    PerspectivesView.MoveCurrentTo(State.Perspective.PerspectiveId, saveCurrentPosition: false);
                }
                else
                {
                    PerspectivesView.MoveCurrentTo(Perspective.ReaderPerspectiveId, saveCurrentPosition: false);
                }
            });
        }

        #region private methods

        /// <summary>
        /// Rebuilds all six value lists from the current format items and hooks each one to
        /// _ValuesWithUnitPropertyChanged. Each list is given the names of this view model's own
        /// properties, so the events it raises can be forwarded unchanged.
        /// </summary>
        private void _InitializeItems()
        {
            _sensitivityItems = new ValuesWithUnit(FormatItems.Current.Sensitivities,
                UserConfiguration.CurrentConfiguration.SelectedSensitivityUnit.UnitString,
                nameof(SensitivityItems),
                nameof(SelectedSensitivity));
            _sensitivityItems.PropertyChanged += _ValuesWithUnitPropertyChanged;

            // The paperspeed and page-duration lists report under the same property names,
            // TimebaseItems and SelectedTimebase, because the UI shows whichever one is active
            // through those two properties.
            _paperspeedItems = new ValuesWithUnit(FormatItems.Current.Paperspeeds,
                UserConfiguration.CurrentConfiguration.SelectedPaperspeedUnit.UnitString,
                nameof(TimebaseItems),
                nameof(SelectedTimebase));
            _paperspeedItems.PropertyChanged += _ValuesWithUnitPropertyChanged;

            _pageDurationItems = new ValuesWithUnit(FormatItems.Current.PageDurations,
                FormatItems.Current.PageDurationUnit,
                nameof(TimebaseItems),
                nameof(SelectedTimebase));
            _pageDurationItems.PropertyChanged += _ValuesWithUnitPropertyChanged;

            _deflectionItems = new ValuesWithUnit(FormatItems.Current.Deflections,
                FormatItems.Current.DeflectionUnit,
                nameof(DeflectionItems),
                nameof(SelectedDeflection));
            _deflectionItems.PropertyChanged += _ValuesWithUnitPropertyChanged;

            // The low-cut list is the only one built with the extra numeric argument.
            _lowcutItems = new ValuesWithUnit(FormatItems.Current.LowCuts,
                FormatItems.Current.FilterUnit,
                3,
                nameof(LowCutItems),
                nameof(SelectedLowCut));
            _lowcutItems.PropertyChanged += _ValuesWithUnitPropertyChanged;

            _highcutItems = new ValuesWithUnit(FormatItems.Current.HighCuts,
                FormatItems.Current.FilterUnit,
                nameof(HighCutItems),
                nameof(SelectedHighCut));
            _highcutItems.PropertyChanged += _ValuesWithUnitPropertyChanged;

            // The item arrays are replaced objects, so bindings are told to read them again.
            // Otherwise they would keep the arrays from a previous load or the empty fallback
            // arrays.
            _SendPropertyChanged(nameof(SensitivityItems));
            _SendPropertyChanged(nameof(TimebaseItems)); 
            _SendPropertyChanged(nameof(DeflectionItems));
            _SendPropertyChanged(nameof(LowCutItems));
            _SendPropertyChanged(nameof(HighCutItems));
        }

        /// <summary>
        /// Reacts only to the IsLoggedIn change, and only while a user is logged in and the montage
        /// views exist. The montage filters depend on the logged-in user, so they must run again.
        /// </summary>
        private void _StatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SignumStateManager.IsLoggedIn)
                && _PatientState.LoginViewModel.IsLoggedIn
                && AvailableMontagesViewSource != null)
            {
                _DispatcherInvoke(() =>
                {
                    // State is checked again inside the dispatched action because the action may
                    // run after the check made outside it.
                    if (State == null)
                    {
                        return;
                    }
                    AvailableMontagesViewSource.UpdateFrom(State.ConfigCache.MontagesEditable, updateCurrentPosition: false, refreshView: true, saveCurrentPosition: true);
                    MontagesInPerspectiveViewSource.UpdateFrom(_selectedPerspective?.Montages, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                    MontagesViewSource.UpdateFrom(_selectedPerspective?.Montages, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                });
            }
        }

        /// <summary>
        /// Reacts only to applied cache changes. Every view is refilled from the cache's current
        /// collections while its position is saved, and errors are logged instead of rethrown.
        /// </summary>
        private void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            try
            {
                if (e.Applied)
                {
                    _DispatcherInvoke(() =>
                    {
                        PerspectivesView.UpdateFrom(State.ConfigCache.PerspectivesEditable, updateCurrentPosition: false, refreshView: true, saveCurrentPosition: true);
                        AvailableMontagesViewSource.UpdateFrom(State.ConfigCache.MontagesEditable, updateCurrentPosition: false, refreshView: true, saveCurrentPosition: true);
                        MontagesInPerspectiveViewSource.UpdateFrom(_selectedPerspective?.Montages, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                        MontagesViewSource.UpdateFrom(_selectedPerspective?.Montages, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                        LabelSystemViewSource.UpdateFrom(State.ConfigCache.LabelSystemsEditable, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                        EventPalettesViewSource.UpdateFrom(State.ConfigCache.EventPalettes, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                        OperatorViewEventPalettesViewSource.UpdateFrom(State.ConfigCache.EventPalettes, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                        PatientViewEventPalettesViewSource.UpdateFrom(State.ConfigCache.EventPalettes, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                        PhoticProgramsViewSource.UpdateFrom(State.ConfigCache.PhoticPrograms, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                        TrendTemplatesViewSource.UpdateFrom(State.ConfigCache.OverViewSetupsEditable, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);

                        // The selection is looked up again by id. If the perspective is no longer
                        // in the editable collection, FirstOrDefault returns null and the setter
                        // clears every dependent selection.
                        if (SelectedPerspective != null)
                        {
                            // make sure we still have the perspective in our cache
                            SelectedPerspective = State.ConfigCache.PerspectivesEditable.FirstOrDefault(p => p.PerspectiveId == SelectedPerspective.PerspectiveId);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"_ConfigCacheStatusChanged event handler error.", ex);
            }
        }

        /// <summary>
        /// A null argument is ignored. Only the paperspeed and sensitivity units react to
        /// configuration changes; the other lists keep the units from the last load.
        /// </summary>
        private void _CurrentConfigurationConfigChanged(object sender, BaseConfigChangedEventArgs<UserConfigPropertiesChanged> e)
        {
            if (e != null)
            {
                if (e.Changes.ContainsKey(UserConfigPropertiesChanged.SelectedPaperspeedUnit))
                {
                    var paperspeedUnit = UserConfiguration.CurrentConfiguration.SelectedPaperspeedUnit;
                    _paperspeedItems.UpdateUnit(paperspeedUnit.UnitString, paperspeedUnit.Multiplier);
                }

                if (e.Changes.ContainsKey(UserConfigPropertiesChanged.SelectedSensitivityUnit))
                {
                    var sensitivityUnit = UserConfiguration.CurrentConfiguration.SelectedSensitivityUnit;
                    _sensitivityItems.UpdateUnit(sensitivityUnit.UnitString, sensitivityUnit.Multiplier);
                }
            }
        }
        #endregion


        #region UserGroups related functions

        /// <summary>
        /// Adding is allowed only for a selected perspective that is not the reader perspective,
        /// with a user group chosen that the perspective does not contain yet.
        /// </summary>
        private bool _CanAddUserGroupToPerspective()
        {
            return (SelectedPerspective != null) && SelectedPerspective.PerspectiveId != Perspective.ReaderPerspectiveId &&
                UserGroupsAssociationsViewModel.SelectedUserGroup != null &&
                !SelectedPerspective.UserGroups.Contains(UserGroupsAssociationsViewModel.SelectedUserGroup);
        }

        /// <summary>
        /// This is the mirror of the add rule: the chosen group must already belong to the
        /// selected, non-reader perspective.
        /// </summary>
        private bool _CanRemoveUserGroupFromPerspective()
        {
            return (SelectedPerspective != null) && SelectedPerspective.PerspectiveId != Perspective.ReaderPerspectiveId &&
                UserGroupsAssociationsViewModel.SelectedUserGroup != null && SelectedPerspective.UserGroups.Contains(UserGroupsAssociationsViewModel.SelectedUserGroup);
        }
        #endregion

        #region Perspective related functions

        public ConfigCollectionViewSource PerspectivesView { get; private set; }

        /// <summary>
        /// Hides perspectives the logged-in user may not use, and items with no matching editable
        /// perspective. With nobody logged in, Accepted is left at its default, so every item stays
        /// visible.
        /// </summary>
        private void _PerspectiveViewSource_Filter(object sender, FilterEventArgs e)
        {
            if (e.Item is ConfigItem ci)
            {
                var persp = State.ConfigCache.PerspectivesEditable.FirstOrDefault(w => w.PerspectiveId == ci.Id);
                if (_PatientState?.LoginViewModel?.LoggedInUser != null)
                {
                    e.Accepted = persp != null && persp.IsUserAllowed(_PatientState.LoginViewModel.LoggedInUser);
                }
            }
        }

        /// <summary>
        /// Keeps the Perspective's Name equal to the name edited on its list item. Other property
        /// changes and unknown ids are ignored.
        /// </summary>
        private void _OnPerspectiveConfigItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ConfigItem perspectiveItem && e.PropertyName == nameof(ConfigItem.Name))
            {
                var persp = State.ConfigCache.PerspectivesEditable.FirstOrDefault(p => p.PerspectiveId == perspectiveItem.Id);
                if (persp != null)
                {
                    persp.Name = perspectiveItem.Name;
                }
            }
        }

        /// <summary>
        /// Maps the view's current item to the editable Perspective with the same id. A null
        /// current item or an unknown id gives null, which clears the selection.
        /// </summary>
        private void _PerspectivesView_CurrentChanged(object sender, EventArgs e)
        {
            var currentItem = PerspectivesView.GetCurrentItem();
            var persp = State.ConfigCache.PerspectivesEditable.FirstOrDefault(p => p.PerspectiveId == currentItem?.Id);
            SelectedPerspective = persp;
        }

        /// <summary>
        /// Setting a perspective moves the handler from the old perspective to the new one, then
        /// loads the new one's values into the value lists and views. Setting null clears all of
        /// them. The value lists must already exist, which _ConfigLoaded ensures before any view
        /// can raise a current change.
        /// </summary>
        public virtual Perspective SelectedPerspective
        {
            get => _selectedPerspective;
            set
            {
                if (_selectedPerspective != null)
                {
                    _selectedPerspective.PropertyChanged -= _SelectedPerspectivePropertyChanged;
                }

                _selectedPerspective = value;
                _SendPropertyChanged();

                if (_selectedPerspective != null)
                {
                    _selectedPerspective.PropertyChanged += _SelectedPerspectivePropertyChanged;

                    // Sensitivity, deflection and filter values are selected in their lists; the
                    // perspective's LowPass goes to the high-cut list and HighPass to the low-cut
                    // list.
                    _sensitivityItems.Select(_selectedPerspective.AllChannelControl.Sensitivity);
                    _deflectionItems.Select(_selectedPerspective.AllChannelControl.Deflection);
                    _highcutItems.Select(_selectedPerspective.AllChannelControl.LowPass);
                    _lowcutItems.Select(_selectedPerspective.AllChannelControl.HighPass);

                    _selectedPerspective.PopulateUserGroups(UserGroupsAssociationsViewModel.UserGroups);

                    _SendPropertyChanged(nameof(IsNotchFilterOn));
                    // TimebaseItems is announced before selecting because _TimebaseItems already
                    // resolves to the list matching the new perspective's unit type. The limits
                    // change with that type too.
                    _SendPropertyChanged(nameof(TimebaseItems));
                    _SendPropertyChanged(nameof(TimeBaseUpperLimit));
                    _SendPropertyChanged(nameof(TimeBaseLowerLimit));

                    _TimebaseItems.Select(_selectedPerspective.Timebase.Value);

                    _SendPropertyChanged(nameof(SelectedPerspectiveType));
                    _SendPropertyChanged(nameof(IsTimelineAtTop));
                    _SendPropertyChanged(nameof(LiveLabelBarWidth));
                    _SendPropertyChanged(nameof(LiveLabelBarWidthVisibility));

                    _DispatcherInvoke(() =>
                    {
                        // Only acquire perspectives with an amplifier setup show an amplifier. Any
                        // other perspective clears the amplifier view.
                        if (_selectedPerspective.PerspectiveTypeId == PerspectiveTypes.Acquire && _selectedPerspective.AmplifierSetup != null)
                        {
                            var ampid = _selectedPerspective.AmplifierSetup.AmplifierId;
                            AmplifiersViewSource.MoveCurrentTo(ampid, saveCurrentPosition: true);
                        }
                        else
                        {
                            AmplifiersViewSource.MoveCurrentTo(null, saveCurrentPosition: true);
                        }

                        // The available montages are refiltered because their filter hides
                        // montages already in the perspective. The perspective's own montage list
                        // is reloaded before its current montage is selected in it.
                        AvailableMontagesViewSource.UpdateFrom(State.ConfigCache.MontagesEditable, updateCurrentPosition: true, refreshView: true, saveCurrentPosition: true);
                        MontagesInPerspectiveViewSource.UpdateFrom(_selectedPerspective?.Montages, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);

                        PhoticProgramsViewSource.MoveCurrentTo(_selectedPerspective.PhoticProgramId, saveCurrentPosition: true);
                        EventPalettesViewSource.MoveCurrentTo(_selectedPerspective.EventPaletteId, saveCurrentPosition: true);
                        OperatorViewEventPalettesViewSource.MoveCurrentTo(_selectedPerspective.OperatorViewEventPaletteId, saveCurrentPosition: true);
                        PatientViewEventPalettesViewSource.MoveCurrentTo(_selectedPerspective.PatientViewEventPaletteId, saveCurrentPosition: true);
                        TrendTemplatesViewSource.MoveCurrentTo(_selectedPerspective.OverviewSetupId, saveCurrentPosition: true);
                        MontagesViewSource.UpdateFrom(_selectedPerspective.Montages, updateCurrentPosition: false, refreshView:false, saveCurrentPosition: true);
                        MontagesViewSource.MoveCurrentTo(_selectedPerspective.Montage.MontageId, saveCurrentPosition: true);
                        LabelSystemViewSource.MoveCurrentTo(_selectedPerspective.LabelSystemId, saveCurrentPosition: true);
                    });
                }
                else
                {
                    // With no perspective, both timebase lists are cleared, because either one
                    // could hold the last selection.
                    _sensitivityItems.SelectNone();
                    _deflectionItems.SelectNone();
                    _highcutItems.SelectNone();
                    _lowcutItems.SelectNone();
                    _paperspeedItems.SelectNone();
                    _pageDurationItems.SelectNone();

                    _DispatcherInvoke(() =>
                    {
                        AmplifiersViewSource.MoveCurrentTo(null, saveCurrentPosition: true);
                        AvailableMontagesViewSource.UpdateFrom(State.ConfigCache.MontagesEditable, updateCurrentPosition: true, refreshView: true, saveCurrentPosition: true);
                        // Both montage views lose their current item so that neither add nor
                        // remove remains enabled without a perspective.
                        MontagesInPerspectiveViewSource.UpdateFrom(_selectedPerspective?.Montages, updateCurrentPosition: true, refreshView: false, saveCurrentPosition: true);
                        AvailableMontagesViewSource.View.MoveCurrentTo(null);
                        MontagesInPerspectiveViewSource.View?.MoveCurrentTo(null);
                        PhoticProgramsViewSource.MoveCurrentTo(null, saveCurrentPosition: true);
                        EventPalettesViewSource.MoveCurrentTo(null, saveCurrentPosition: true);
                        OperatorViewEventPalettesViewSource.MoveCurrentTo(null, saveCurrentPosition: true);
                        PatientViewEventPalettesViewSource.MoveCurrentTo(null, saveCurrentPosition: true);
                        MontagesViewSource.MoveCurrentTo(null, saveCurrentPosition: true);
                        LabelSystemViewSource.MoveCurrentTo(null, saveCurrentPosition: true);
                        TrendTemplatesViewSource.MoveCurrentTo(null, saveCurrentPosition: true);
                    });
                }

                // Runs in both branches, so the user-group editor always follows the selection,
                // including null.
                UserGroupsAssociationsViewModel.Item = value;
            }
        }

        /// <summary>
        /// Forwards timebase changes from the perspective to the UI and refilters montages when the
        /// perspective's user groups change. For acquire perspectives it also copies a renamed
        /// perspective's name to its own amplifier setup.
        /// </summary>
        private void _SelectedPerspectivePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The perspective is expected to raise a change named TimebaseItems. Both the item
            // array and SelectedTimebase are announced because the active list may have changed.
            if (e.PropertyName == nameof(TimebaseItems))
            {
                _SendPropertyChanged(e.PropertyName);
                _SendPropertyChanged(nameof(SelectedTimebase));
            }
            else if (e.PropertyName == nameof(Perspective.UserGroups))
            {
                _DispatcherInvoke(() =>
                {
                    AvailableMontagesViewSource.UpdateFrom(State.ConfigCache.MontagesEditable, updateCurrentPosition: false, refreshView: true, saveCurrentPosition: true);
                    MontagesInPerspectiveViewSource.UpdateFrom(_selectedPerspective?.Montages, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                });
            }
            else if (e.PropertyName == nameof(Perspective.Name)
                     && _selectedPerspective.PerspectiveTypeId == PerspectiveTypes.Acquire
                     && _selectedPerspective.AmplifierSetup != null)
            {
                // We also want to keep the related AmplifierSetup.Name in sync with the perspective name
                // the perspective IS created with one-2-one relation. Do this only for AmplifierSetups with TemplateFlags == 0
                if (_selectedPerspective.AmplifierSetup.TemplateFlags == 0)
                {
                    // The matching setup is looked up by id in the editable collection, and the
                    // name is written there. A missing entry leaves everything unchanged.
                    var ma = State.ConfigCache.AmplifierSetupsEditable.FirstOrDefault(a => a.AmplifierSetupId == _selectedPerspective.AmplifierSetup.AmplifierSetupId);
                    if (ma != null)
                    {
                        ma.Name = _selectedPerspective.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Every non-acquire perspective, and the empty selection, is shown with the review string.
        /// </summary>
        public string SelectedPerspectiveType
        {
            get
            {
                if (_selectedPerspective == null || _selectedPerspective.PerspectiveTypeId != PerspectiveTypes.Acquire)
                {
                    return _LoadString("PerspectiveTypeReviewString");
                }
                return _LoadString("PerspectiveTypeAcquisitionString");
            }
        }

        public ConfigCollectionViewSource AmplifiersViewSource { get; private set; }

        /// <summary>
        /// Acts only when an amplifier is selected, the perspective already has an amplifier setup,
        /// and the setup belongs to a different amplifier. Choosing the same amplifier changes
        /// nothing.
        /// </summary>
        private void _AmplifiersCurrentChanged(object sender, EventArgs e)
        {
            var curSelection = AmplifiersViewSource.GetCurrentItem();
            if (curSelection != null)
            {
                if (SelectedPerspective?.AmplifierSetup != null && 
                    SelectedPerspective.AmplifierSetup.AmplifierId != curSelection.Id)
                {
                    //selected amplifier changed, so get a template for this one
                    var injecteAmpSetup = _GetDefaultAmplifierSetup(curSelection.Id);
                    // A setup with TemplateFlags 0 belongs to this perspective alone, so it is
                    // overwritten in place from the template. Otherwise the template-flagged setup
                    // is left untouched, and a new setup is added to the cache and assigned.
                    if (SelectedPerspective.AmplifierSetup.TemplateFlags == 0)
                    {
                        // update current AmplifierSetup
                        State.ConfigCache.AmplifierSetupsEditable.SingleOrDefault(
                            s => s.AmplifierSetupId == SelectedPerspective.AmplifierSetup.AmplifierSetupId)
                                .CopyFromTemplate(
                                    injecteAmpSetup, 
                                    SelectedPerspective.Name);
                    }
                    else
                    {
                        // create a new AmplifierSetup
                        var newAmplifierSetup = 
                            AmplifierSetup.CreateNewFromTemplate(injecteAmpSetup, SelectedPerspective.Name);
                        State.ConfigCache.AmplifierSetupsEditable.Add(newAmplifierSetup);
                        SelectedPerspective.AmplifierSetup = newAmplifierSetup;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the setup to copy from for the given amplifier: first a default template, then
        /// any template, and only then a new blank setup named "blank" built from the amplifier's
        /// description. When several setups match, the first one in the collection wins.
        /// </summary>
        private AmplifierSetup _GetDefaultAmplifierSetup(Guid amplifierId)
        {
            AmplifierSetup injecteAmpSetup = null;

            var ampSetups = State.ConfigCache.AmplifierSetupsEditable;
            if (ampSetups.Any(s => s.AmplifierId == amplifierId && s.DefaultTemplate))
            {
                injecteAmpSetup = ampSetups.FirstOrDefault(s => s.AmplifierId == amplifierId && s.DefaultTemplate);
            }
            else if (ampSetups.Any(s => s.AmplifierId == amplifierId && s.Template))
            {
                injecteAmpSetup = ampSetups.FirstOrDefault(s => s.AmplifierId == amplifierId && s.Template);
            }
            else
            {
                //create new blank amplifier setup
                injecteAmpSetup =
                    AmplifierSetup.NewBlankAmplifierSetup(
                        State.ConfigCache.Amplifiers.FirstOrDefault(a => a.AmplifierDescriptionId == amplifierId), "blank");
            }
            return injecteAmpSetup;
        }
        #endregion


        #region Montage related functions
        public ConfigCollectionViewSource AvailableMontagesViewSource { get; private set; }
        public ConfigCollectionViewSource MontagesInPerspectiveViewSource { get; private set; }
        public Command AddMontageToPerspectiveCommand { get; private set; }
        public Command RemoveMontageFromPerspectiveCommand { get; private set; }

        /// <summary>
        /// Adding needs a selected perspective and a montage selected in the available list that
        /// the perspective does not contain yet (zero matching ids).
        /// </summary>
        private bool _CanAddMontageToPerspective()
        {
            var selectedMontage = AvailableMontagesViewSource?.GetCurrentItem();
            return _selectedPerspective != null && selectedMontage != null && 
                   _selectedPerspective.Montages.Count(m => m.MontageId == selectedMontage.Id) == 0;
        }

        /// <summary>
        /// Adds the editable montage whose id matches the selected available item, then moves the
        /// available view off that item before refreshing. The refresh filters the montage out, so
        /// leaving the cursor on it would lose the position.
        /// </summary>
        private void _ExecuteAddMontageToPerspective()
        {
            var selectedMontage = AvailableMontagesViewSource.GetCurrentItem();
            var malocal = State.ConfigCache.MontagesEditable.FirstOrDefault(m => m.MontageId == selectedMontage?.Id);

            if (malocal != null)
            {
                SelectedPerspective.Montages.Add(malocal);
                _DispatcherInvoke(() =>
                {
                    // Example: with 5 items and the cursor at position 4, the last one, it moves
                    // back to 3; from any earlier position it moves forward one.
                    if (AvailableMontagesViewSource.View.CurrentPosition == AvailableMontagesViewSource.GetItemCount() - 1 )
                    {
                        AvailableMontagesViewSource.View.MoveCurrentToPrevious();
                    }
                    else
                    {
                        AvailableMontagesViewSource.View.MoveCurrentToNext();
                    }

                    AvailableMontagesViewSource.UpdateFrom(State.ConfigCache.MontagesEditable, updateCurrentPosition: false, refreshView: true, saveCurrentPosition: true);
                    MontagesInPerspectiveViewSource.UpdateFrom(_selectedPerspective?.Montages, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                    MontagesViewSource.UpdateFrom(_selectedPerspective?.Montages, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                });
            }
        }

        /// <summary>
        /// Removing needs a montage in the perspective that is not the perspective's current
        /// montage (MontageId). That montage must be changed first, through MontagesViewSource.
        /// </summary>
        private bool _CanRemoveMontageFromPerspective()
        {
            var selectedMontage = MontagesInPerspectiveViewSource?.GetCurrentItem();
            return _selectedPerspective != null && selectedMontage != null &&
                   _selectedPerspective.Montages.Count(m => m.MontageId == selectedMontage.Id) > 0 &&
                    _selectedPerspective.MontageId != selectedMontage.Id;
        }

        /// <summary>
        /// The montage to remove is looked up in the perspective's own Montages by id. The three
        /// montage views are refreshed so it appears again among the available montages.
        /// </summary>
        private void _ExecuteRemoveMontageFromPerspective()
        {
            var selectedMontage = MontagesInPerspectiveViewSource.GetCurrentItem();
            var malocal = SelectedPerspective.Montages.FirstOrDefault(m => m.MontageId == selectedMontage?.Id);
            if (malocal != null)
            {
                SelectedPerspective.Montages.Remove(malocal);
                _DispatcherInvoke(() =>
                {
                    AvailableMontagesViewSource.UpdateFrom(State.ConfigCache.MontagesEditable, updateCurrentPosition: false, refreshView: true, saveCurrentPosition: true);
                    MontagesInPerspectiveViewSource.UpdateFrom(_selectedPerspective?.Montages, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                    MontagesViewSource.UpdateFrom(_selectedPerspective?.Montages, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                });
            }
        }

        /// <summary>
        /// Used by both per-perspective montage views. It drops overview montages by TypeId, and
        /// when a user is logged in it also drops montages that the user may not use or that are
        /// not in the editable cache.
        /// </summary>
        private void _MontagesInPerspectiveViewSource_Filter(object sender, FilterEventArgs e)
        {
            var configItem = e.Item as ConfigItem;
            e.Accepted = (configItem != null && configItem.TypeId != MontageTypeId.OverviewMontage);

            if (e.Accepted)
            {
                var persp = State.ConfigCache.MontagesEditable.FirstOrDefault(m => m.MontageId == configItem.Id);
                if (_PatientState?.LoginViewModel?.LoggedInUser != null)
                {
                    e.Accepted = persp != null && persp.IsUserAllowed(_PatientState.LoginViewModel.LoggedInUser);
                }
            }
        }

        /// <summary>
        /// Shows a montage as available only if it exists in the editable cache, is not an overview
        /// montage by DisplayId, and is not already in the selected perspective. While logged in,
        /// the user must also be allowed to use it. Items not found in the cache are always hidden.
        /// </summary>
        private void _AvailableMontagesViewSource_Filter(object sender, FilterEventArgs e)
        {
            // filter the available montages: Filter only Montages with a displayId different from fullChannelHighTrendMontage
            // and not already in perspectives montage collection
            if (e.Item != null)
            {
                var montageItem = e.Item as ConfigItem;
                var montages = State.ConfigCache.MontagesEditable.FirstOrDefault(m => m.MontageId == montageItem?.Id);
                if (montages == null)
                {
                    e.Accepted = false;
                    return;
                }
                bool isMontageInPerspectiveMontages = _selectedPerspective != null &&
                    _selectedPerspective.Montages.Contains(montages);

                e.Accepted = montages.DisplayId != MontageTypeId.OverviewMontage && !isMontageInPerspectiveMontages;
                if (e.Accepted && _PatientState.LoginViewModel.IsLoggedIn && !montages.IsUserAllowed(_PatientState.LoginViewModel.LoggedInUser))
                {
                    e.Accepted = false;
                }

            }
        }

        /// <summary>
        /// Together with the next handler, this keeps at most one of the two montage lists
        /// selected. Clearing the other list gives a null current item there, so the handlers stop
        /// instead of bouncing back and forth.
        /// </summary>
        private void _AvailableMontagesViewSourceCurrentChanged(object sender, EventArgs e)
        {
            // When a montage is selected in the availableMontagesCollectionView, select nothing in the montagesInPerspectivesCollectionView
            if (AvailableMontagesViewSource.GetCurrentItem() != null)
            {
                _DispatcherInvoke(() =>
                {
                MontagesInPerspectiveViewSource.View?.MoveCurrentTo(null);
                });
            }
        }

        private void _MontagesInPerspectiveViewSourceCurrentChanged(object sender, EventArgs e)
        {
            // When a montage is selected in the montagesInPerspectivesCollectionView, select nothing in the availableMontagesCollectionView
            if (MontagesInPerspectiveViewSource.GetCurrentItem() != null)
            {
                _DispatcherInvoke(() =>
                {
                    AvailableMontagesViewSource.View.MoveCurrentTo(null);
                    });
            }
        }
        #endregion


        #region Timebase related functions

        /// <summary>
        /// Always hides the as-recorded setup. Items with an empty id pass without a user check.
        /// Other items need a matching editable setup that the logged-in user may use, but only
        /// when someone is logged in.
        /// </summary>
        private void _TrendViewSource_Filter(object sender, FilterEventArgs e)
        {
            var trendItem = e.Item as ConfigItem;
            e.Accepted = trendItem != null && trendItem.Id != OverviewSetup.AsRecordedId;

            if (e.Accepted && trendItem.Id != System.Guid.Empty)
            {
                var trend = State.ConfigCache.OverViewSetupsEditable.FirstOrDefault(m => m.OverviewSetupId == trendItem.Id);
                if (_PatientState?.LoginViewModel?.LoggedInUser != null)
                {
                    e.Accepted = trend != null && trend.IsUserAllowed(_PatientState.LoginViewModel.LoggedInUser);
                }
            }
        }

        public ConfigCollectionViewSource EventPalettesViewSource { get; private set; }
        public ConfigCollectionViewSource OperatorViewEventPalettesViewSource { get; private set; }
        public ConfigCollectionViewSource PatientViewEventPalettesViewSource { get; private set; }
        public ConfigCollectionViewSource PhoticProgramsViewSource { get; private set; }
        public ConfigCollectionViewSource TrendTemplatesViewSource { get; private set; }


        /// <summary>
        /// The main palette is stored as Guid.Empty when nothing is selected. The operator-view,
        /// patient-view and photic handlers below store null instead.
        /// </summary>
        private void _EventPaletteCurrentChanged(object sender, EventArgs e)
        {
            if (_selectedPerspective != null)
            {
                var curEventPaletteItem = EventPalettesViewSource.GetCurrentItem();
                _selectedPerspective.EventPaletteId = curEventPaletteItem != null ? curEventPaletteItem.Id : Guid.Empty;
            }
        }

        private void _OperatorViewEventPaletteCurrentChanged(object sender, EventArgs e)
        {
            if (_selectedPerspective != null)
            {
                var curEventPaletteItem = OperatorViewEventPalettesViewSource.GetCurrentItem();
                _selectedPerspective.OperatorViewEventPaletteId = curEventPaletteItem?.Id;
            }
        }

        private void _PatientViewEventPaletteCurrentChanged(object sender, EventArgs e)
        {
            if (_selectedPerspective != null)
            {
                var curEventPaletteItem = PatientViewEventPalettesViewSource.GetCurrentItem();
                _selectedPerspective.PatientViewEventPaletteId = curEventPaletteItem?.Id;
            }
        }

        private void _PhoticProgramCurrentChanged(object sender, EventArgs e)
        {
            if (_selectedPerspective != null)
            {
                var curPhoticProgram = PhoticProgramsViewSource.GetCurrentItem();
                _selectedPerspective.PhoticProgramId = curPhoticProgram?.Id;
            }
        }

        public ConfigCollectionViewSource MontagesViewSource { get; private set; }
        /// <summary>
        /// The perspective's current montage is taken from its own Montages, so a selection whose
        /// id is not there stores null.
        /// </summary>
        private void _MontagesCurrentChanged(object sender, EventArgs e)
        {
            if (_selectedPerspective != null)
            {
                var curM = MontagesViewSource.GetCurrentItem();
                _selectedPerspective.Montage = curM != null ? _selectedPerspective.Montages.FirstOrDefault(m => m.MontageId == curM.Id) : null;
            }
        }

        public ConfigCollectionViewSource LabelSystemViewSource { get; private set; }

        /// <summary>
        /// Both the label-system object and its id are written, so they stay consistent; with no
        /// selection the id becomes Guid.Empty.
        /// </summary>
        private void _LabelSystemCurrentChanged(object sender, EventArgs e)
        {
            if (_selectedPerspective != null)
            {
                var curL = LabelSystemViewSource.GetCurrentItem();
                var label = curL != null ? State.ConfigCache.LabelSystemsEditable.FirstOrDefault(ls => ls.LabelSystemId == curL.Id) : null;
                _selectedPerspective.LabelSystem = label;
                _selectedPerspective.LabelSystemId = label != null ? label.LabelSystemId : Guid.Empty;
            }
        }

        /// <summary>
        /// The overview setup is resolved from the editable cache. The id is reset to Guid.Empty
        /// only when no setup is found; otherwise the id is left as it is.
        /// </summary>
        private void _TrendTemplateCurrentChanged(object sender, EventArgs e)
        {
            if (_selectedPerspective != null)
            {
                var curT = TrendTemplatesViewSource.GetCurrentItem();
                var trend = curT != null ? State.ConfigCache.OverViewSetupsEditable.FirstOrDefault(ls => ls.OverviewSetupId == curT.Id) : null;
                _selectedPerspective.OverviewSetup = trend;
                if (trend == null)
                {
                    _selectedPerspective.OverviewSetupId = Guid.Empty;
                }
            }
        }

        #endregion

        #region EventPalettte related functions

        /// <summary>
        /// Forwards the list's property name unchanged. This works because every list was built
        /// with the names of this class's own properties.
        /// </summary>
        private void _ValuesWithUnitPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _SendPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Each item array falls back to an empty array until the first configuration load has
        /// created its list.
        /// </summary>
        public ValueWithUnit[] SensitivityItems => _sensitivityItems != null ? _sensitivityItems.Items : new ValueWithUnit[] { };

        /// <summary>
        /// Ignored while no perspective is selected. Otherwise the list selection and the
        /// perspective's all-channel value are both updated, so the getter and the stored value
        /// stay in step.
        /// </summary>
        public ValueWithUnit SelectedSensitivity
        {
            get => _sensitivityItems?.SelectedValue;
            set
            {
                if (_selectedPerspective != null)
                {
                    _sensitivityItems.Select(value.Value);
                    _selectedPerspective.AllChannelControl.Sensitivity = value.Value;
                }
            }
        }

        public ValueWithUnit[] DeflectionItems => _deflectionItems != null ? _deflectionItems.Items : new ValueWithUnit[] { };

        public ValueWithUnit SelectedDeflection
        {
            get => _deflectionItems?.SelectedValue;
            set
            {
                if (_selectedPerspective != null)
                {
                    _deflectionItems.Select(value.Value);
                    _selectedPerspective.AllChannelControl.Deflection = value.Value;
                }
            }
        }

        public ValueWithUnit[] LowCutItems => _lowcutItems != null ? _lowcutItems.Items : new ValueWithUnit[] { };

        /// <summary>
        /// A low-cut choice is stored as the perspective's HighPass value.
        /// </summary>
        public ValueWithUnit SelectedLowCut
        {
            get => _lowcutItems?.SelectedValue;
            set
            {
                if (_selectedPerspective != null)
                {
                    _lowcutItems.Select(value.Value);
                    _selectedPerspective.AllChannelControl.HighPass = value.Value;
                }
            }
        }

        public ValueWithUnit[] HighCutItems => _highcutItems != null ? _highcutItems.Items : new ValueWithUnit[] { };

        /// <summary>
        /// A high-cut choice is stored as the perspective's LowPass value.
        /// </summary>
        public ValueWithUnit SelectedHighCut
        {
            get => _highcutItems?.SelectedValue;
            set
            {
                if (_selectedPerspective != null)
                {
                    _highcutItems.Select(value.Value);
                    _selectedPerspective.AllChannelControl.LowPass = value.Value;
                }
            }
        }

        /// <summary>
        /// Paperspeed is assumed when no perspective is selected, so the timebase properties then
        /// use the paperspeed list and its limits.
        /// </summary>
        private TimeBaseUnitType _TimebaseUnitType => SelectedPerspective?.Timebase.TimebaseUnitType ?? TimeBaseUnitType.Paperspeed;

        private ValuesWithUnit _TimebaseItems
        {
            get
            {
                return _TimebaseUnitType == TimeBaseUnitType.Paperspeed ? _paperspeedItems : _pageDurationItems;
            }
        }

        public ValueWithUnit[] TimebaseItems => _TimebaseItems != null ? _TimebaseItems.Items : new ValueWithUnit[] { };

        /// <summary>
        /// Writes the chosen value into both the active list and the perspective's Timebase. For
        /// acquire perspectives, the same Timebase is also assigned to AcquireTimebase, per the
        /// existing comment, so its listeners are notified.
        /// </summary>
        public ValueWithUnit SelectedTimebase
        {
            get => _TimebaseItems?.SelectedValue;
            set
            {
                if (value != null && _selectedPerspective != null)
                {
                    _TimebaseItems.Select(value.Value);
                    _selectedPerspective.Timebase.Value = value.Value;
                    
                    // In case of the Acquire calc acquisition Timebase set accordingly, otherwise listeners will not be updated
                    if(_selectedPerspective.IsAcquirePerspectiveType)
                        _selectedPerspective.AcquireTimebase = _selectedPerspective.Timebase;
                }
            }
        }

        /// <summary>
        /// The limit is 240 in paperspeed mode and 3600 in page-duration mode. SelectedPerspective
        /// announces it again on each selection change.
        /// </summary>
        public double TimeBaseUpperLimit
        {
            get => this._TimebaseUnitType == TimeBaseUnitType.Paperspeed ? 240 : 3600;
        }

        public double TimeBaseLowerLimit
        { 
            get => this._TimebaseUnitType == TimeBaseUnitType.Paperspeed ? 1 : 1;
        }
        /// <summary>
        /// Reads false without a perspective. Setting it also stores the state's currently selected
        /// notch frequency with the flag.
        /// </summary>
        public bool IsNotchFilterOn
        {
            get => _selectedPerspective != null && _selectedPerspective.AllChannelControl.Notch;
            set
            {
                _selectedPerspective.AllChannelControl.Notch = value;
                _selectedPerspective.AllChannelControl.NotchFrequencyEnum = State.SelectedNotchFilterFrequency;
                _SendPropertyChanged(nameof(IsNotchFilterOn));
            }
        }
        #endregion

        #region Manage Perspectives
        protected override bool CanDeleteItem()
        {
            return SelectedPerspective != null;
        }

        /// <summary>
        /// Refuses to delete the only perspective of its type. Otherwise the view's cursor is moved
        /// to a neighbour first, so the selection lands there before the item is removed. The
        /// perspective's own amplifier setup (TemplateFlags 0) is deleted along with it.
        /// </summary>
        protected override void ExecuteDeleteItem()
        {
            if (State.ConfigCache.PerspectivesEditable.Count(p => p.PerspectiveTypeId == SelectedPerspective.PerspectiveTypeId) <= 1)
            {
                _GetService<IMessageBoxService>().ShowErrorMessage("Error", "It's not possible to delete the last Acquire or Review Perspective", null);
            }
            else
            {
                _DispatcherInvoke(() =>
                {
                    var loadedPersp = SelectedPerspective;

                    // Example: deleting the last of 4 listed perspectives moves the cursor to the
                    // third; deleting any other moves it to the next one.
                    if (PerspectivesView.View.CurrentPosition == PerspectivesView.GetItemCount() - 1)
                    {
                        PerspectivesView.View.MoveCurrentToPrevious();
                    }
                    else
                    {
                        PerspectivesView.View.MoveCurrentToNext();
                    }

                    State.ConfigCache.PerspectivesEditable.Remove(loadedPersp);

                    if (loadedPersp.AmplifierSetup != null
                        && loadedPersp.AmplifierSetup.TemplateFlags == 0)
                    {
                        State.ConfigCache.AmplifierSetupsEditable.Remove(loadedPersp.AmplifierSetup);
                    }
                    PerspectivesView.UpdateFrom(State.ConfigCache.PerspectivesEditable, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                });
            }
        }

        protected override bool CanAddItem()
        {
            return true; 
        }
        /// <summary>
        /// When the dialog returns a new perspective, the view is refreshed so it contains the new
        /// item, then moved to it. That move sets SelectedPerspective through the current-changed
        /// handler.
        /// </summary>
        protected override void ExecuteAddItem()
        {
            var newPerspective = _CreateNewPerspectiveDialog();

            if (newPerspective != null)
            {
                _DispatcherInvoke(() =>
                {
                    PerspectivesView.UpdateFrom(State.ConfigCache.PerspectivesEditable, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                    PerspectivesView.MoveCurrentTo(newPerspective.PerspectiveId, saveCurrentPosition: false);
                });
            }
        }

        protected override bool CanDuplicateItem()
        {
            var persp = SelectedPerspective;
            return persp != null;
        }

        /// <summary>
        /// Same flow as adding, but the dialog starts from the selected perspective.
        /// </summary>
        protected override void ExecuteDuplicateItem()
        {
            var newPerspective = _CreateNewPerspectiveDialog(SelectedPerspective);
            if (newPerspective != null)
            {
                _DispatcherInvoke(() =>
                {
                    PerspectivesView.UpdateFrom(State.ConfigCache.PerspectivesEditable, updateCurrentPosition: false, refreshView: false, saveCurrentPosition: true);
                    PerspectivesView.MoveCurrentTo(newPerspective.PerspectiveId, saveCurrentPosition: false);
                });
            }
        }

        /// <summary>
        /// Shows the add-perspective dialog modally. Only an explicit true result creates a
        /// perspective in the cache from the dialog's results; false or null returns null.
        /// </summary>
        protected Perspective _CreateNewPerspectiveDialog(Perspective sourcePerspective = null)
        {
            var vm = new AddPerspectiveDialogViewModel(State, _PatientState, sourcePerspective);
            var dialogService = _GetService<IDialogService>();
            var result = dialogService.ShowTransparentDialog("ralvaTra.Signum.Controls.Settings.Perspectives.AddPerspectiveDialog", "ralvaTra.Signum.Controls", vm, 0.9);

            if (result == true)
            {
                return State.ConfigCache.CreateNewPerspective(vm.GetResults());
            }

            return null;
        }
        #endregion

        #region Timeline at top/bottom & LiveLableBar with related functions

        public bool IsTimelineAtTop
        {
            // Reads true when there is no perspective, no layout, or no stored flag. The setter
            // does nothing without a layout or when the value is unchanged.
            get => SelectedPerspective?.Layout?.IsTimelineAtTop == null || SelectedPerspective.Layout.IsTimelineAtTop.GetValueOrDefault();
            set
            {
                if (SelectedPerspective.Layout != null && SelectedPerspective.Layout.IsTimelineAtTop != value)
                {
                    SelectedPerspective.Layout.IsTimelineAtTop = value;
                    _SendPropertyChanged();
                }
            }
        }

        public double LiveLabelBarWidth
        {
            // Reads 60 when no width is stored. The setter ignores negative values, unchanged
            // values and perspectives without a layout.
            get => SelectedPerspective?.Layout?.LiveLabelBarWidth == null ? 60d : SelectedPerspective.Layout.LiveLabelBarWidth.GetValueOrDefault();
            set
            {
                if (SelectedPerspective.Layout != null
                    && SelectedPerspective.Layout.LiveLabelBarWidth != value
                    && value >= 0)
                {
                    SelectedPerspective.Layout.LiveLabelBarWidth = value;
                    _SendPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The width setting is shown only for acquire perspectives.
        /// </summary>
        public bool LiveLabelBarWidthVisibility => _selectedPerspective?.PerspectiveTypeId == PerspectiveTypes.Acquire;

        public bool SupportsTimelineAtBottomInPerspective => true;
        #endregion

        /// <summary>
        /// Removes every subscription made in the constructor and in _ConfigLoaded. The cache and
        /// configuration are null-checked because _ConfigLoaded may never have run.
        /// </summary>
        public override void Dispose()
        {
            State.ConfigLoaded -= _ConfigLoaded;
            State.PropertyChanged -= _StatePropertyChanged;
            _PatientState.Ready -= _OnPatientStateReady;
            if (State.ConfigCache != null)
            {
                State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
            }
            if (UserConfiguration.CurrentConfiguration != null)
            {
                UserConfiguration.CurrentConfiguration.ConfigChanged -= _CurrentConfigurationConfigChanged;
            }

            UserGroupsAssociationsViewModel.Dispose();
            UserGroupsAssociationsViewModel = null;

            base.Dispose();
        }
    }
}
