/*
 * Backs a settings editor for event palettes, event types and the enumeration values of an
 * enumeration-type event, all edited in place in the editable collections of State.ConfigCache.
 * Palettes are shown through EventPalettesView, and its current item drives SelectedEventPalette,
 * which in turn drives the list of event types that can still be added to that palette. When the
 * config is loaded, the handlers and the view are set up, and RefreshUI reads config data, so
 * config loading has to come first. Cache status changes rebuild the view while keeping the
 * palette and type selection by id. Palette additions and removals are mirrored into the current
 * perspective, and edits to the selected event type are copied into each palette that holds the
 * same type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using ralvaTra.Signum.Data;
using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.Interfaces;
using ralvaTra.Signum.ViewModels.Logics;

namespace ralvaTra.Signum.ViewModels.Settings
{
    #region interface IDataErrorInfo
    public class EventEditorViewModel : ItemActionsViewModelBase, IDataErrorInfo 
    #endregion
    {
        /// <summary>
        /// Creates the child event-type editor with this instance as its owner and subscribes to
        /// the state's config and exam events. Each enumeration command pairs a can-execute check
        /// with its action.
        /// </summary>
        public EventEditorViewModel(SignumStateManager state)
            : base(state)
        {
            EventTypesEditorViewModel = new EventTypesEditorViewModel(state, this);

            // The palette view and the cache subscriptions are only built in _ConfigLoaded, so
            // members that use EventPalettesView need a loaded config.
            State.ConfigLoaded += _ConfigLoaded;
            State.ExamOpened += _StateExamOpened;
            State.ExamClosing += _ExamClosing;

            AddEnumerationCommand = new Command(_CanAddEnumeration, _ExecuteAddEnumeration);
            DeleteEnumerationCommand = new Command(_CanDeleteEnumeration, _ExecuteDeleteSelectedEnumeration);
            UpdateEnumerationCommand = new Command(_CanUpdateEnum, _ExecuteUpdateEnumeration);
        }

        /// <summary>
        /// Runs on each ConfigLoaded. It subscribes to cache status changes, builds the palette
        /// view over the ConfigCache, and watches its items for renames and the editable palette
        /// list for additions and removals.
        /// </summary>
        private void _ConfigLoaded()
        {
            State.ConfigCache.ConfigCacheStatusChanged += _ConfigCacheStatusChanged;

            EventPalettesView = new ConfigCollectionViewSource(@"Name", null, _EventPalettesView_CurrentChanged, typeof(EventPalette), State.ConfigCache);
            ((ConfigItemsObservableCollection)EventPalettesView.Source).ConfigItemPropertyChanged += _OnEventPaletteConfigItemPropertyChanged;
            // Called directly once so SelectedEventPalette matches the view's initial current item
            // before any user navigation.
            _EventPalettesView_CurrentChanged(null,null);

            State.ConfigCache.EventPalettesEditable.CollectionChanged += _EventPalettesCollectionChanged;

            RefreshUI();
        }

        /// <summary>
        /// Removes the handlers added in the constructor. The cache handler is removed only when a
        /// cache exists, because ConfigCache may still be null if no config was ever loaded.
        /// </summary>
        public override void Dispose()
        {
            State.ConfigLoaded -= _ConfigLoaded;
            State.ExamOpened -= _StateExamOpened;
            State.ExamClosing -= _ExamClosing;
            if (State.ConfigCache != null)
            {
                State.ConfigCache.ConfigCacheStatusChanged -= _ConfigCacheStatusChanged;
            }
            base.Dispose();
        }

        /// <summary>
        /// Rebuilds the palette view after a cache update has been applied. Exceptions are stored
        /// in State.Error and logged instead of being passed on to the raiser of the event.
        /// </summary>
        private void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            try
            {
                // Only update UI if the scan config is actually applied.
                if (e.Applied)
                {
                    _DispatcherInvoke(() =>
                    {
                        // The selected type and the current palette are remembered by id before
                        // the view is rebuilt, because after the update the collections may hold
                        // different instances.
                        var currentTypeId = Guid.Empty;
                        if (SelectedEventType != null)
                        {
                            currentTypeId = SelectedEventType.EventTypeId;
                        }

                        var currentEventPalette = EventPalettesView.GetCurrentItem();

                        // The view is updated with forceCurrentChanged false, and
                        // SelectedEventPalette is then set here by matching id. If the palette no
                        // longer exists, FirstOrDefault yields null and nothing is selected.
                        EventPalettesView.UpdateFrom(State.ConfigCache.EventPalettesEditable, forceCurrentChanged: false);
                        SelectedEventPalette = State.ConfigCache.EventPalettesEditable.FirstOrDefault(p => p.EventPaletteId == currentEventPalette?.Id);
                        
                        // The type selection is restored only if one existed. If the type is gone,
                        // FirstOrDefault gives null and the setter clears the selection.
                        if( currentTypeId != Guid.Empty )
                        {
                            SelectedEventType = EventTypes.FirstOrDefault(t => t.EventTypeId == currentTypeId);
                        }

                        _UpdateAvailableEventTypes();
                    });
                }
            }
            catch( Exception ex )
            {
                State.Error = ex;
                _Logger.Error(@"_ConfigCacheStatusChanged event handler error.", ex );
            }
        }

        /// <summary>
        /// Only Add and Remove are mirrored into the current perspective. Replace, Move and Reset
        /// actions leave the perspective unchanged.
        /// </summary>
        private void _EventPalettesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    _AddEventPaletteToCurrentPerspective(e.NewItems.Cast<EventPalette>());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    _RemoveEventPaletteFromCurrentPerspective(e.OldItems.Cast<EventPalette>());
                    break;
            }
        }

        private void _RemoveEventPaletteFromCurrentPerspective(IEnumerable<EventPalette> oldEventPalettes)
        {
            foreach (var eventPalette in oldEventPalettes)
            {
                // If the perspective has no EventPalettes list, the null-conditional call skips
                // the removal.
                _CurrentPerspective.EventPalettes?.Remove(eventPalette);
            }
        }

        private void _AddEventPaletteToCurrentPerspective(IEnumerable<EventPalette> newEventPalettes)
        {
            foreach (var eventPalette in newEventPalettes)
            {
                // As with removal, a perspective without an EventPalettes list is left alone.
                _CurrentPerspective.EventPalettes?.Add(eventPalette);
            }
        }

        /// <summary>
        /// Prefers the editable copy of the active perspective, matched by PerspectiveId, so
        /// palette changes land in the set that is being edited. It falls back to State.Perspective
        /// itself when no editable copy exists.
        /// </summary>
        private Perspective _CurrentPerspective =>
            State.ConfigCache.PerspectivesEditable.FirstOrDefault(p => p.PerspectiveId == State.Perspective.PerspectiveId) ?? State.Perspective;

        private void _StateExamOpened()
        {
            RefreshUI();
        }

        /// <summary>
        /// Clears all three selections so nothing keeps pointing at data from the closing exam. A
        /// failure here is only logged.
        /// </summary>
        private void _ExamClosing()
        {
            try
            {
                SelectedEnumeration = null;
                SelectedEventType = null;
                SelectedEventPalette = null;
            }
            catch (Exception exc)
            {
                _Logger.Error(exc);
            }
        }

        /// <summary>
        /// Only the view update is dispatched. The available-type list and the change notifications
        /// for categories, priorities and "EventPalettes" run on the calling thread.
        /// </summary>
        public void RefreshUI()
        {
            _DispatcherInvoke(() =>
            {
                EventPalettesView.UpdateFrom(State.ConfigCache.EventPalettesEditable, forceCurrentChanged: true);
            });

            _UpdateAvailableEventTypes();

            _SendPropertyChanged(() => EventCategories);
            _SendPropertyChanged(() => EventPriorities);
            _SendPropertyChanged(@"EventPalettes");
        }

        public ConfigCollectionViewSource EventPalettesView { get; private set; }
        /// <summary>
        /// Maps the view's current ConfigItem to the matching editable palette by id. A null
        /// current item gives a null selection.
        /// </summary>
        private void _EventPalettesView_CurrentChanged(object sender, EventArgs e)
        {
            var current = EventPalettesView.GetCurrentItem();
            var currentEventPalette = State.ConfigCache.EventPalettesEditable.FirstOrDefault(ep => ep.EventPaletteId == current?.Id);
            SelectedEventPalette = currentEventPalette;
        }

        /// <summary>
        /// Reacts only to Name changes on ConfigItems in the palette view. Other properties, and
        /// senders that are not ConfigItems, are ignored.
        /// </summary>
        private void _OnEventPaletteConfigItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is ConfigItem configItem) || e.PropertyName != @"Name")
                return;

            var eventPalette = State.ConfigCache.EventPalettesEditable.FirstOrDefault(ep => ep.EventPaletteId == configItem.Id);

            if (eventPalette == null)
                return;

            // Check if all other event palette names are unique, if not UNDO
            if (State.ConfigCache.EventPalettesEditable.Where(x => !x.Equals(eventPalette)).Any(x => x.Name == configItem.Name))
            {
                configItem.Name = eventPalette.Name;

                var msgboxservice = ServiceContainer.Current.GetService<IMessageBoxService>();
                msgboxservice?.ShowErrorMessage(_LoadString(@"EventPaletteDuplicateNameCaptionString"),
                    _LoadString(@"EventPaletteDuplicateNameString"), null);
            } 
            else
                eventPalette.Name = configItem.Name;
        }

        /// <summary>
        /// Deleting requires a loaded cache and a selected palette.
        /// </summary>
        protected override bool CanDeleteItem()
        {
            if (State == null || State.ConfigCache == null)
                return false;
            else return SelectedEventPalette != null;
        }
        /// <summary>
        /// The current item is moved to a neighbour before the palette is removed, so the view
        /// never keeps the removed palette as current.
        /// </summary>
        protected override void ExecuteDeleteItem()
        {
            _DispatcherInvoke(() =>
            {
                var eventPaletteToRemove = SelectedEventPalette;

                EventPalettesView.MoveCurrentToNextOrPrev(false);

                State.ConfigCache.EventPalettesEditable.Remove(eventPaletteToRemove);

                EventPalettesView.UpdateFrom(State.ConfigCache.EventPalettesEditable, forceCurrentChanged: true);
                
                // Closes the gap in Order. Example: orders 0, 1, 2, 3 with the palette at 1
                // removed leave the former 2 and 3 as 1 and 2.
                var removedOrder = eventPaletteToRemove.Order;
                foreach (var item in State.ConfigCache.EventPalettesEditable.Where(p => p.Order > removedOrder))
                {
                    item.Order -= 1;
                }

            });
        }

        /// <summary>
        /// Blocks deletion while any editable perspective refers to the selected palette as its
        /// main, patient-view or operator-view palette. The user gets an error naming the palette
        /// and the quoted perspective names. If no message box service is registered, the deletion
        /// is still stopped, without a message. Otherwise the work passes to the base
        /// implementation.
        /// </summary>
        protected override void _ExecuteDeleteItem()
        {
            var filteredList = State.ConfigCache.PerspectivesEditable
                .Where(p => p.EventPaletteId == SelectedEventPalette?.EventPaletteId
                            || p?.PatientViewEventPaletteId == SelectedEventPalette?.EventPaletteId
                            || p?.OperatorViewEventPaletteId == SelectedEventPalette?.EventPaletteId).ToList();
            if(filteredList.Count > 0)
            {
                var msg = ServiceContainer.Current.GetService<IMessageBoxService>();
                if (msg != null)
                {
                    var errormsg = _LoadString("EventPaletteIsUsedByPerspectivesString");

                    string list = filteredList.Select(p => p.Name)
                                              .ToArray()
                                              .GetQuotedList();
                    string message = string.Format(errormsg, SelectedEventPalette.Name, list);
                    msg.ShowErrorMessage(_LoadString("ErrorString"), message, null);
                }
                return;
            }
            base._ExecuteDeleteItem();
        }

        protected override void ExecuteAddItem()
        {
            _DispatcherInvoke(() =>
            {
                // With no palettes the new palette gets order 0. If the highest order is already
                // int.MaxValue, the new palette wraps to order 0 instead of overflowing.
                var orderMax = State.ConfigCache.EventPalettesEditable.Select(p => p.Order).DefaultIfEmpty(-1).Max();
                var newOrderInt = orderMax < int.MaxValue ? orderMax + 1 : 0;

                var newEventPalette = new EventPalette
                                          {
                                              Name = "New palette",
                                              EventPaletteId = Guid.NewGuid(),
                                              Order = newOrderInt
                                          };

                // A unique name is derived from "New palette" against the existing palette names,
                // so the same-name rule in the rename handler holds from the start.
                newEventPalette.Name = NamingHelper.CreateUniqueName( newEventPalette.Name,
                    State.ConfigCache.EventPalettesEditable.Select(m => m.Name));
                newEventPalette.SubscribeToChange();
                State.ConfigCache.EventPalettesEditable.Add(newEventPalette);

                EventPalettesView.UpdateFrom(State.ConfigCache.EventPalettesEditable, forceCurrentChanged: true);
                // Makes the new palette the current item of the view, which also makes it the
                // selected palette.
                EventPalettesView.MoveCurrentTo(newEventPalette.EventPaletteId);

                base.ExecuteAddItem();
            });
        }

        protected override bool CanDuplicateItem()
        {
            return SelectedEventPalette != null;
        }
        protected override void ExecuteDuplicateItem()
        {
            _DispatcherInvoke(() =>
            {
                // Every palette ordered after the selected one moves up by one. Example: with the
                // selected palette at 2, orders 3 and 4 become 4 and 5.
                var removedOrder = SelectedEventPalette.Order;
                foreach (var item in State.ConfigCache.EventPalettesEditable.Where(p => p.Order > removedOrder))
                {
                    item.Order += 1;
                }

                EventPalette newEventPalette = SelectedEventPalette.Duplicate() as EventPalette;
                // The duplicate's name is made unique against all existing palette names before it
                // is added.
                newEventPalette.Name = NamingHelper.CreateUniqueName( newEventPalette.Name,
                    State.ConfigCache.EventPalettesEditable.Select(p => p.Name));
                State.ConfigCache.EventPalettesEditable.Add(newEventPalette);

                EventPalettesView.UpdateFrom(State.ConfigCache.EventPalettesEditable, forceCurrentChanged: true);
                EventPalettesView.MoveCurrentTo(newEventPalette.EventPaletteId);
            });
        }

        private EventPalette _selectedEventPalette;
        public EventPalette SelectedEventPalette
        {
            get { return _selectedEventPalette; }
            set
            {
                // Reassigning the same palette does nothing, so the handlers are not subscribed
                // twice.
                if (_selectedEventPalette == value) return;

                if (_selectedEventPalette != null)
                {
                    // The handler moves from the old palette's EventTypes to the new one's, so
                    // only the selected palette's membership changes update the available-type
                    // list.
                    _selectedEventPalette.EventTypes.CollectionChanged -= _SelectedEventPaletteEventTypesCollectionChanged;
                }

                _selectedEventPalette = value;

                if (_selectedEventPalette != null)
                {
                    _selectedEventPalette.EventTypes.CollectionChanged += _SelectedEventPaletteEventTypesCollectionChanged;
                }

                _SendPropertyChanged(() => SelectedEventPalette);

                // The cached list is cleared directly, without notification, before it is rebuilt
                // from the new selection.
                _availableEventTypesForSelectedPalette = null;
                _UpdateAvailableEventTypes();

                // This call is made only while State.IsOpen.
                if (State.IsOpen)
                {
                    System.Windows.Application.Current.InvalidateRequerySuggested();
                }
            }
        }

        private void _SelectedEventPaletteEventTypesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _UpdateAvailableEventTypes();
        }

        public ObservableCollection<EventType> EventTypes
        {
            get
            {
                // With no loaded cache, a new empty collection comes back on every read. Items
                // added to that fallback are not kept.
                return (State?.ConfigCache?.EventTypesEditable == null) ? new ObservableCollection<EventType>() : State?.ConfigCache?.EventTypesEditable;
            }
        }

        private ObservableCollection<EventType> _availableEventTypesForSelectedPalette;
        public ObservableCollection<EventType> AvailableEventTypesForSelectedPalette
        {
            get
            {
                return _availableEventTypesForSelectedPalette;
            }
            set
            {
                if (_availableEventTypesForSelectedPalette == value)
                    return;

                _availableEventTypesForSelectedPalette = value;
                _SendPropertyChanged(() => AvailableEventTypesForSelectedPalette);
            }
        }
        /// <summary>
        /// With a palette selected, the list holds the palettable types whose ids are not in the
        /// palette yet. Example: types A, B and C, all palettable, with palette holding B give A
        /// and C. Without a palette, or if the palette has no EventTypes list, every type is
        /// listed, including non-palettable ones. A new collection is assigned each time, so the
        /// setter always raises a change.
        /// </summary>
        private void _UpdateAvailableEventTypes()
        {
            if (SelectedEventPalette != null && SelectedEventPalette.EventTypes != null)
            {
                AvailableEventTypesForSelectedPalette = new ObservableCollection<EventType>(
                    EventTypes.Where(e => e.IsEventTypePalettable && !SelectedEventPalette.EventTypes.Select(t => t.EventTypeId)
                    .Contains(e.EventTypeId)));
            }
            else
                AvailableEventTypesForSelectedPalette = new ObservableCollection<EventType>(EventTypes);
        }

        private EventType _selectedEventType;
        public EventType SelectedEventType
        {
            get
            {
                return _selectedEventType;
            }
            set
            {
                // Equality is checked against the stored instance before the value is mapped to
                // the editable list.
                if (_selectedEventType == value)
                    return;

                if (_selectedEventType != null)
                {
                    _selectedEventType.PropertyChanged -= _SelectedEventTypePropertyChanged;
                }

                if (value != null)
                {
                    // The given value is replaced by the instance in EventTypes with the same id,
                    // so edits go to the editable type and not to a palette's copy. First throws
                    // if no such type exists.
                    _selectedEventType = EventTypes.First(t => t.EventTypeId == value.EventTypeId);

                    // Removing before adding keeps the handler from being attached twice to the
                    // same instance.
                    _selectedEventType.PropertyChanged -= _SelectedEventTypePropertyChanged;
                    _selectedEventType.PropertyChanged += _SelectedEventTypePropertyChanged;
                }
                else
                {
                    _selectedEventType = null;
                }

                _SendPropertyChanged(() => SelectedEventType);

                // Clears the cached duration text so the next read of QuickDuration_str derives it
                // from the newly selected type.
                _quickDuration_str = null;
                _SendPropertyChanged("QuickDuration_str");
                
                if (State.IsOpen)
                {
                    System.Windows.Application.Current.InvalidateRequerySuggested();
                }
            }
        }
        /// <summary>
        /// Palettes hold their own EventType instances. Any property change on the selected type is
        /// copied into the instance with the same id in each palette that contains it.
        /// </summary>
        private void _SelectedEventTypePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Update any event palette instances if they match selected type
            foreach (var palette in State.ConfigCache.EventPalettesEditable.Where(p => p.EventTypes.Select(t=>t.EventTypeId).Contains(SelectedEventType.EventTypeId)))
            {
                palette.EventTypes.First(t => t.EventTypeId == SelectedEventType.EventTypeId).CopyFrom(SelectedEventType);
            }
        }

        public EventTypesEditorViewModel EventTypesEditorViewModel { get; private set; }

        /// <summary>
        /// Closes the child editor first, then runs the base closing logic.
        /// </summary>
        public override void OnSettingsEditorClosing()
        {
            EventTypesEditorViewModel.OnSettingsEditorClosing();
            base.OnSettingsEditorClosing();
        }

        internal bool CanCopyEventType()
        {
            return SelectedEventType != null;
        }
        internal void ExecuteCopySelectedEventType()
        {
            try
            {
                // The clone gets a fresh id and the localized copy prefix on its abbreviation,
                // then it is selected. A failure is stored in State.Error.
                var newEventType = SelectedEventType.Clone() as EventType;
                newEventType.EventTypeId = Guid.NewGuid();
                newEventType.Abbrevation = _LoadString(@"CopyOfString") + newEventType.Abbrevation;

                EventTypes.Add(newEventType);
                _UpdateAvailableEventTypes();
                SelectedEventType = newEventType;
            }
            catch( Exception err )
            {
                State.Error = err;
            }
        }
        /// <summary>
        /// A type can be deleted only if it is not predefined and no event in the current exam uses
        /// it. If State or State.Events is null, the comparison is null == 0, which is false, so
        /// deletion is refused.
        /// </summary>
        internal bool CanDeleteEventType()
        {
            return SelectedEventType != null && SelectedEventType.IsPredefined == false &&
                   State?.Events?.Count(e => e.EventTypeId == SelectedEventType.EventTypeId) == 0;
        }
        /// <summary>
        /// Checks the same rules as CanDeleteEventType again and throws when called for a type that
        /// must not be deleted.
        /// </summary>
        internal void ExecuteDeleteSelectedEventType()
        {
            if (SelectedEventType.IsPredefined)
                throw new InvalidOperationException("Cannot delete predefined event types!");

            if( State.Events.Count( e => e.EventTypeId == SelectedEventType.EventTypeId ) > 0 )
            {
                throw new InvalidOperationException( "The selected event type is in use in the current exam" );
            }

            foreach( var eventPalette in State.ConfigCache.EventPalettesEditable )
            {
                // The type's entry is removed from every palette, together with its EventTypeOrder
                // entry. SingleOrDefault throws if a palette holds the id more than once.
                var eventTypeToRemove = eventPalette.EventTypes.SingleOrDefault( t => t.EventTypeId == SelectedEventType.EventTypeId );
                if( eventTypeToRemove != null )
                {
                    var eto = eventPalette.EventTypeOrder.SingleOrDefault( eto_ => eto_.EventTypeId == SelectedEventType.EventTypeId );
                    if( eto != null )
                    {
                        eventPalette.EventTypeOrder.Remove( eto );
                    }
                    eventPalette.EventTypes.Remove( eventTypeToRemove );
                }
            }
            // The selection is cleared after the type is removed from the editable list, so the
            // setter's lookup never runs for a removed id.
            EventTypes.Remove( SelectedEventType );
            SelectedEventType = null;
            _UpdateAvailableEventTypes();
        }

        internal void ExecuteAddEventType()
        {
            // A type without duration and colour 0, with every edit mode enabled.
            var newEventType = new EventType( Guid.NewGuid(), @"New event", @"New event type",
                false, 0L, EventType.EventEditType.All );
            EventTypes.Add( newEventType );
            _UpdateAvailableEventTypes();
            SelectedEventType = newEventType;
        }

        /// <summary>
        /// Exposes the shared brush array from SignumColors.
        /// </summary>
        public SolidColorBrush[] Colors
        {
            get
            {
                return SignumColors.EventBrushes;
            }
        }

        /// <summary>
        /// Falls back to a new empty collection when the cache has no categories.
        /// </summary>
        public ObservableCollection<EventCategory> EventCategories
        {
            get
            {
                return (State.ConfigCache.EventCategories == null) ? new ObservableCollection<EventCategory>() : State.ConfigCache.EventCategories;
            }
        }

        /// <summary>
        /// Falls back to a new empty collection when the cache has no priorities.
        /// </summary>
        public ObservableCollection<EventPriority> EventPriorities
        {
            get
            {
                return (State.ConfigCache.EventPriorities == null) ? new ObservableCollection<EventPriority>() : State.ConfigCache.EventPriorities;
            }
        }

        private NumericalType[] _numericalTypes;
        public NumericalType[] NumericalTypes
        {
            get
            {
                // Built once on first read with ids 0 to 3, then the same array is returned.
                if (_numericalTypes == null)
                {
                    var list = new List<NumericalType>(new[]
                    {
                        new NumericalType() {NumericalTypeId = 0},
                        new NumericalType() {NumericalTypeId = 1},
                        new NumericalType() {NumericalTypeId = 2},
                        new NumericalType() {NumericalTypeId = 3}
                    });
                    _numericalTypes = list.ToArray();
                }
                return _numericalTypes;
            }
        }

        /// <summary>
        /// Object-level IDataErrorInfo error, which only gathers the QuickDuration_str message. An
        /// empty string means no error.
        /// </summary>
        public string Error
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (this["QuickDuration_str"].Length > 0)
                    sb.AppendLine(this["QuickDuration_str"]);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Per-property IDataErrorInfo validation. Any column other than QuickDuration_str gives an
        /// empty string.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return _GetErrorMessage(columnName);
            }
        }

        /// <summary>
        /// Get the error message for the given column name
        /// </summary>
        /// <param name="columnName">The property name</param>
        /// <returns>The error message</returns>
        private string _GetErrorMessage(string columnName)
        {
            string errMsg = String.Empty;
            if (columnName == "QuickDuration_str")
            {
                // Text that is still null, meaning not yet derived from a type, counts as valid.
                if (_quickDuration_str != null && !_isQuickDurationValid(_quickDuration_str))
                {
                    errMsg = _LoadString("NotAValidDefaultDurationString");
                }
            }

            return errMsg;
        }

        private string _quickDuration_str = null;
        public string QuickDuration_str
        {
            get
            {
                // Derived lazily from the selected type. A negative QuickDuration is shown as
                // EventMarker.DefaultDuration in seconds, otherwise the stored value is shown as
                // text. With no selected type this stays null.
                if (_quickDuration_str == null && SelectedEventType != null)
                {
                    if (SelectedEventType.QuickDuration < 0)
                        _quickDuration_str = EventMarker.DefaultDuration.TotalSeconds.ToString();
                    else
                        _quickDuration_str = SelectedEventType.QuickDuration.ToString();
                }
                return _quickDuration_str;
            }
            set
            {
                // The raw text is always kept so validation can report on it. The type is updated
                // only for valid text: "2.5" stores 2.5, while "-1" or "abc" leave the type
                // unchanged and show an error.
                _quickDuration_str = value;
                if (_isQuickDurationValid(_quickDuration_str))
                    SelectedEventType.QuickDuration = Convert.ToDouble(_quickDuration_str);
            }
        }

        private bool _isQuickDurationValid(string durationText)
        {
            double duration;
            var success = Double.TryParse(durationText, out duration);
            // Text must parse as a double and must not be negative. Zero is allowed.
            if (!success || Convert.ToDouble(durationText) < 0) return false;

            return true;
        }

        private EventTypeEnumeration _selectedEnumeration;
        public EventTypeEnumeration SelectedEnumeration
        {
            get
            {
                return _selectedEnumeration;
            }
            set
            {
                _selectedEnumeration = value;
                // Any non-null selection enables UpdateEnumerationCommand. Clearing the selection
                // disables it again.
                _needsToUpdateEnumeration = value != null;
                _SendPropertyChanged(() => SelectedEnumeration);

                if (State.IsOpen)
                {
                    System.Windows.Application.Current.InvalidateRequerySuggested();
                }
            }
        }

        public Command AddEnumerationCommand { get; protected set; }
        public Command DeleteEnumerationCommand { get; protected set; }
        public Command UpdateEnumerationCommand { get; protected set; }

        protected bool _CanDeleteEnumeration()
        {
            return SelectedEnumeration != null;
        }

        protected void _ExecuteDeleteSelectedEnumeration()
        {
            try
            {
                // After removal, the type's Enumeration string is rebuilt from the remaining
                // entries. The selection is then cleared. Errors go to State.Error.
                SelectedEventType.Enumerations.Remove(SelectedEnumeration);

                SelectedEventType.Enumeration = Data.EventTypeEnumeration.ToString(SelectedEventType.Enumerations);

                SelectedEnumeration = null;
            }
            catch (Exception exc)
            {
                State.Error = exc;
            }
        }

        protected bool _needsToUpdateEnumeration = false;
        protected string _enumerationString = null;

        protected bool _CanUpdateEnum()
        {
            return _needsToUpdateEnumeration;
        }

        /// <summary>
        /// Writes the current Enumerations list back into the type's Enumeration string. Clearing
        /// the selection afterwards turns the update command off.
        /// </summary>
        protected void _ExecuteUpdateEnumeration()
        {
            try
            {
                SelectedEventType.Enumeration = Data.EventTypeEnumeration.ToString(SelectedEventType.Enumerations);

                SelectedEnumeration = null;
            }
            catch (Exception exc)
            {
                State.Error = exc;
            }
        }

        /// <summary>
        /// Adding is allowed only for a selected type marked IsEnumeration.
        /// </summary>
        protected bool _CanAddEnumeration()
        {
            return SelectedEventType != null && SelectedEventType.IsEnumeration;
        }

        protected void _ExecuteAddEnumeration()
        {
            try
            {
                var enumeration = new EventTypeEnumeration();
                enumeration.Name = "New enumeration";
                
                
                
                // The new entry only goes into the Enumerations list. The Enumeration string is
                // not rebuilt until UpdateEnumerationCommand or a delete runs.
                SelectedEventType.Enumerations.Add(enumeration);

                SelectedEnumeration = enumeration;

                _needsToUpdateEnumeration = true;
            }
            catch (Exception exc)
            {
                State.Error = exc;
            }
        }
    }
}
