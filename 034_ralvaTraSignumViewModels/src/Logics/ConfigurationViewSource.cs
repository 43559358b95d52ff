/*
 * Builds the sorted, filtered WPF collection views that fill configuration comboboxes from a
 * ConfigCacheProxy. ConfigCacheTypesHelper maps an object's type name to a ConfigCacheTypes value.
 * GetNewConfigItemsObservableCollection uses that value to pick the cache list that a
 * ConfigItemsObservableCollection mirrors as ConfigItem wrappers matched by Id.
 * ConfigCollectionViewSource owns that collection as its Source and routes the view's
 * CurrentChanged through one proxy, so each method here suppresses notifications to the caller's
 * handler by detaching that proxy. Later refills go through UpdateFrom, which edits the existing
 * wrappers in place and can restore the current item afterwards.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Patient.Data;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace ralvaTra.Signum.ViewModels.Logics
{
    /// <summary>
    /// This CollectionViewSource is used to build collections to fill different comboboxes in user defined Settings 
    /// or Operator Console. They are operating on ConfigCache objects. 
    /// The constructor parameters define cacheCollectionType to set the cache type, filterEventHandler to filter data,
    /// sortProperty to sort data, currentChangedEvetnHandler to catch CurrentChanged events.
    /// All parameters are optional except of the cacheCollection which should be set at least.
    /// This class contains also additional methods to operate on the underlying cache object collection. 
    /// </summary>
    public class ConfigCollectionViewSource : CollectionViewSource
    {
        /// <summary>
        /// Shared by all instances; it logs the exceptions that the proxy and UpdateFrom catch.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(ConfigCollectionViewSource));
        /// <summary>
        /// The caller's handler for current-item changes. It is never attached to the view itself;
        /// the proxy calls it, so it goes quiet whenever the proxy is detached.
        /// </summary>
        private EventHandler _CurrentChangedHandler = null;

        /// <summary>
        /// Sorting and filtering are set up before Source is assigned, and the proxy is then hooked
        /// onto the view that the new Source produces. Without both cacheCollectionType and
        /// configCache the source is an empty collection and no blank item is added, even if one
        /// was requested; UpdateFrom only wraps cache objects, so it never adds one later.
        /// </summary>
        public ConfigCollectionViewSource(string sortProperty = null, FilterEventHandler filterEventHandler = null, EventHandler currentChangedEventHandler = null, 
            Type cacheCollectionType = null, ConfigCacheProxy configCache = null, bool isEditableCollectionWanted = false, 
            bool includeBlankItem = false, bool? addNullItem = null, bool addSortdescription = true)
        {
            // addNullItem is the other name callers use for includeBlankItem.
            includeBlankItem = addNullItem ?? includeBlankItem;
            // Remembered so that later refills keep the blank item (Id Guid.Empty) instead of
            // removing it as stale.
            _blankItemIncluded = includeBlankItem;
            if (sortProperty != null && addSortdescription)
            {
                // Live sorting re-sorts the view when a sort property of an item changes, for
                // example when ConfigItem.UpdateFrom raises Name or Order.
                IsLiveSortingRequested = true;
                // A '+' names two ascending sort keys, split at its first occurrence: "Order+Name"
                // sorts by Order, then Name, while "A+B+C" gives "A" and "B+C".
                if (sortProperty.Contains('+'))
                {
                    int i = sortProperty.IndexOf("+", StringComparison.Ordinal);
                    string s1 = sortProperty.Substring(0, i);
                    string s2 = sortProperty.Substring(i + 1, sortProperty.Length - i - 1);

                    LiveSortingProperties.Add(s1);
                    SortDescriptions.Add(new SortDescription(s1, ListSortDirection.Ascending));

                    LiveSortingProperties.Add(s2);
                    SortDescriptions.Add(new SortDescription(s2, ListSortDirection.Ascending));

                }
                else
                {
                    LiveSortingProperties.Add(sortProperty);
                    SortDescriptions.Add(new SortDescription(sortProperty, ListSortDirection.Ascending));
                }
            }

            if (filterEventHandler != null)
                Filter += filterEventHandler;
            // Both are needed to pick a cache list, and the blank item is only appended on this
            // path.
            if (cacheCollectionType != null && configCache != null)
            {
                Source = GetNewConfigItemsObservableCollection(cacheCollectionType, configCache, isEditableCollectionWanted, includeBlankItem);
            }
            else
            {
                Source = new ConfigItemsObservableCollection();
            }
            // Subscribed once here; every suppression in this class removes and re-adds this same
            // proxy.
            View.CurrentChanged += _CurrentChangedProxy;
            if (currentChangedEventHandler != null)
                _CurrentChangedHandler += currentChangedEventHandler;
        }

        /// <summary>
        /// An event Proxy which swallows exceptions occuring in event handlers
        /// </summary>
        private void _CurrentChangedProxy(object sender, EventArgs e)
        {
            // Exceptions from the caller's handler are logged here, so a failing handler cannot
            // break the selection change or the refill that raised it.
            try
            {
                _CurrentChangedHandler?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Updates the ralvaTra.ViewModels.Logics.ConfigItemsObservableCollection cache data collection
        /// </summary>
        /// <typeparam name="T">type of cache object collection</typeparam>
        /// <param name="configItems">collection of cache</param>
        /// <param name="clearSelection">if true, the actual selection will be cleaed</param>
        /// <param name="callRefresh">if true, the view will be refreshed</param>
        /// <param name="refreshView">same as callRefresh</param>
        /// <param name="saveCurrentPosition">if true, the current item (or the one last moved to with
        /// saveCurrentPosition) is made current again after the refill</param>
        /// <param name="updateCurrentPosition">if true, moving back to that item raises CurrentChanged</param>
        /// <param name="forceCurrentChanged">if true, CurrentChanged is raised once after the refill</param>
        /// <param name="forceUpdate">if true, the view is refreshed</param>
        public void UpdateFrom<T>(Collection<T> configItems, bool clearSelection = false, bool callRefresh = false, bool suppressChangedEvent = true,
            bool updateCurrentPosition = false, bool refreshView = false, bool saveCurrentPosition = false, bool forceCurrentChanged = false, bool forceUpdate = false)
        {
            // Captured before the refill. A position saved through MoveCurrentTo with
            // saveCurrentPosition wins over the item that is current now, and UpdateFrom does not
            // clear it, so it keeps winning on later refills.
            Guid? position = _savedPosition ?? GetCurrentItem()?.Id;
            try
            {
                // With the proxy detached, the caller's handler stays quiet while items are
                // removed and added, even though that can move the current item several times.
                if (suppressChangedEvent)
                {
                    View.CurrentChanged -= _CurrentChangedProxy;
                }

                (Source as ConfigItemsObservableCollection).UpdateFrom(configItems, _blankItemIncluded);
                // The three flags are synonyms; any of them forces a full re-sort and re-filter.
                if (callRefresh || refreshView || forceUpdate)
                    View.Refresh();

                // Clearing the selection leaves no current item and also disables the position
                // restore below.
                if (clearSelection)
                    View.MoveCurrentTo(null);
            }
            catch (Exception e)
            {
                _logger.Error($"UpdateFrom failed. Error: {e.Message}");
            }
            finally
            {
                // Re-attached in finally so a failed refill does not leave the caller's handler
                // detached.
                if (suppressChangedEvent)
                {
                    View.CurrentChanged += _CurrentChangedProxy;
                }
            }
            // Runs after the proxy is back, so updateCurrentPosition alone decides whether the
            // restore notifies. Example: the current item has Id X, and a refill with
            // saveCurrentPosition true and updateCurrentPosition false moves back to X silently.
            // If X is gone, the view ends with no current item.
            if (!clearSelection && saveCurrentPosition && position != null)
                MoveCurrentTo(position, !updateCurrentPosition);
            // Raised directly through the proxy, with the view as sender, even when nothing
            // changed, so the handler can re-read the current item after a suppressed refill.
            if (forceCurrentChanged)
                _CurrentChangedProxy(View, EventArgs.Empty);
        }

        /// <summary>
        /// Item last moved to with saveCurrentPosition; UpdateFrom returns to it.
        /// </summary>
        private Guid? _savedPosition;

        /// <summary>
        /// Moves the ralvaTra.ViewModels.Logics.ConfigItemsObservableCollection 
        /// cache data collection's current pointer to the item with given id.
        /// </summary>
        /// <param name="configItemId">config item id</param>
        /// <returns>true if the current item was successfully moved, otherwise false</returns>
        public bool MoveCurrentTo(Guid configItemId, bool suppressChangedEvent = false, bool saveCurrentPosition = false)
        {
            // The Id is stored even if no item has it yet, so a later UpdateFrom with
            // saveCurrentPosition can select it once it appears. Passing null through the nullable
            // overload clears it.
            if (saveCurrentPosition)
                _savedPosition = configItemId;
            if (suppressChangedEvent)
            {
                View.CurrentChanged -= _CurrentChangedProxy;
            }
            // The search runs over the whole Source, not the filtered view, so true is returned
            // whenever the Id exists, even if the filter hides that item. A missing Id gives null,
            // which leaves no current item.
            var currentItem = (Source as ConfigItemsObservableCollection).FirstOrDefault(i => i.Id == configItemId);
            View.MoveCurrentTo(currentItem);
            if (suppressChangedEvent)
            {
                View.CurrentChanged += _CurrentChangedProxy;
            }
            return (currentItem != null);
        }

        /// <summary>
        /// Moves the ralvaTra.ViewModels.Logics.ConfigItemsObservableCollection 
        /// cache data collection's current pointer to the item with given id.
        /// </summary>
        /// <param name="configItemId">config item id or null</param>
        /// <returns>true if the current item was successfully moved, otherwise false</returns>
        public bool MoveCurrentTo(Guid? configItemId, bool suppressChangedEvent = false, bool saveCurrentPosition = false)
        {
            if (saveCurrentPosition)
                _savedPosition = configItemId;
            if (suppressChangedEvent)
            {
                View.CurrentChanged -= _CurrentChangedProxy;
            }
            var col = (Source as ConfigItemsObservableCollection);

            // A null Id selects nothing; UpdateFrom calls this overload with its nullable
            // position.
            var currentItem = configItemId == null ? null : col.FirstOrDefault(i => i.Id == configItemId);
            View.MoveCurrentTo(currentItem);
            if (suppressChangedEvent)
            {
                View.CurrentChanged += _CurrentChangedProxy;
            }
            return (currentItem != null);
        }

        /// <summary>
        /// Moves the ralvaTra.ViewModels.Logics.ConfigItemsObservableCollection 
        /// cache data collection's current pointer from its actual position 
        /// to the next item or to the previous if the pointer is actually at the last item.
        /// </summary>
        /// <returns>true if the current item was successfully moved, otherwise false</returns>
        public bool MoveCurrentToNextOrPrev(bool suppressChangedEvent = false)
        {
            bool ret = false;
            if (suppressChangedEvent)
            {
                View.CurrentChanged -= _CurrentChangedProxy;
            }
            // GetItemCount counts the filtered view, so "last" is judged on visible items.
            // Example: with 3 visible items, current at 2 moves back to 1, and current at 0 moves
            // to 1. With no current item (-1) the view moves to the first item, unless the view is
            // empty, where -1 equals count minus one and MoveCurrentToPrevious is tried.
            if (View.CurrentPosition == (GetItemCount() - 1))
            {
                ret = View.MoveCurrentToPrevious();
            }
            else
            {
                ret = View.MoveCurrentToNext();
            }
            if (suppressChangedEvent)
            {
                View.CurrentChanged += _CurrentChangedProxy;
            }
            return ret;
        }

        /// <summary>
        /// Returns current item of underlying ralvaTra.ViewModels.Logics.ConfigItemsObservableCollection
        /// </summary>
        public ConfigItem GetCurrentItem()
        {
            // Null when nothing is current or the current object is not a ConfigItem.
            return View.CurrentItem as ConfigItem;
        }

        /// <summary>
        /// Gets a number of ralvaTra.ViewModels.Logics.ConfigItem objects in the underlying collection.
        /// </summary>
        public int GetItemCount()
        {
            // Enumerates the view on every call, so items hidden by the filter are not counted and
            // the cost grows with the item count.
            int count = 0;
            // Get the ICollectionView object that represents the 
            // view on the ConfigItemsObservableCollection. 
            foreach (ConfigItem i in View)
            {
                count++;
            }
            return count;
        }

        private static ConfigItem _GetBlankItem()
        {
            // Its Id keeps the default Guid.Empty, which is how
            // ConfigItemsObservableCollection.UpdateFrom recognises the blank item. Order -3 sorts
            // it before any item with a non-negative Order when Order is a sort key.
            return new ConfigItem() { Name = "", Order = -3 };
        }

        /// <summary>
        /// The enum from the type selects one cache list, and isEditableCollectionWanted picks its
        /// Editable variant. For the event category, event priority and measurement tool types, the
        /// editable request passes null, so the collection stays empty. Types without a case, such
        /// as GlobalParameters_Type or Unknown_Type, also give an empty collection apart from the
        /// blank item.
        /// </summary>
        public static ConfigItemsObservableCollection GetNewConfigItemsObservableCollection(Type cacheCollectionType, 
            ConfigCacheProxy configCache, bool isEditableCollectionWanted = false, bool includeBlankItem = false)
        {
            var cacheTypeEnum = ConfigCacheTypesHelper.GetEnum(cacheCollectionType);
            var col = new ConfigItemsObservableCollection();
            switch (cacheTypeEnum)
            {
                case ConfigCacheTypes.Perspective_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? configCache.PerspectivesEditable : configCache.Perspectives);
                    break;
                case ConfigCacheTypes.Montage_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? configCache.MontagesEditable : configCache.Montages);
                    break;
                case ConfigCacheTypes.EventPalette_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? configCache.EventPalettesEditable : configCache.EventPalettes);
                    break;
                case ConfigCacheTypes.PhoticProgram_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? configCache.PhoticProgramsEditable : configCache.PhoticPrograms);
                    break;
                case ConfigCacheTypes.AmplifierDescription_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? configCache.AmplifiersEditable : configCache.Amplifiers);
                    break;
                case ConfigCacheTypes.AmplifierSetup_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? configCache.AmplifierSetupsEditable : configCache.AmplifierSetups);
                    break;
                case ConfigCacheTypes.EventType_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? configCache.EventTypesEditable : configCache.EventTypes);
                    break;
                case ConfigCacheTypes.EventCategory_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? null : configCache.EventCategories);
                    break;
                case ConfigCacheTypes.EventPriority_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? null : configCache.EventPriorities);
                    break;
                case ConfigCacheTypes.Label_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? configCache.LabelsEditable : configCache.Labels);
                    break;
                case ConfigCacheTypes.Transformation_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? configCache.TransformationsEditable : configCache.Transformations);
                    break;
                case ConfigCacheTypes.LabelSystem_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? configCache.LabelSystemsEditable : configCache.LabelSystems);
                    break;
                case ConfigCacheTypes.SeriesDescription_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? configCache.SeriesDescriptionsEditable : configCache.SeriesDescriptions);
                    break;
                case ConfigCacheTypes.MeasurementTool_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? null : configCache.MeasurementTools);
                    break;
                case ConfigCacheTypes.OverviewSetup_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? null : configCache.OverViewSetupsEditable);
                    break;
                case ConfigCacheTypes.Layout_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? configCache.LayoutsEditable : configCache.Layouts);
                    break;
                case ConfigCacheTypes.PanelItem_Type:
                    col.UpdateFrom(isEditableCollectionWanted ? configCache.PanelItemsEditable : configCache.PanelItems);
                    break;
            }

            // Appended at the end, after the refill; its place in the view comes from sorting, and
            // it is not subscribed to ConfigItemPropertyChanged.
            if (includeBlankItem)
                col.Add(_GetBlankItem());

            return col;
        }

        /// <summary>
        /// Set once in the constructor and passed to every refill through UpdateFrom.
        /// </summary>
        private bool _blankItemIncluded = false;
    }

    /// <summary>
    /// A simple ralvaTra.ViewModels.Logics.ConfigItem class wrapping an information of a ConfigCache object
    /// in order to reduce a number of properties and for a more Comfortable usage like grouping etc.
    /// </summary>
    public class ConfigItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by SetProperties from the wrapped object's type name. It decides which property
        /// feeds TypeId and takes no part in Equals.
        /// </summary>
        public ConfigCacheTypes CacheType { get; set; }

        /// <summary>
        /// The wrapped object's ISyncable.UniqueId. It matches wrappers to cache objects during
        /// refills and is the only input to GetHashCode.
        /// </summary>
        public Guid Id { get; set; }

        #region Properties

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    _SendPropertyChangedEvent("Name");
                }
            }
        }

        /// <summary>
        /// Index and Order share this field; a change raises PropertyChanged for both names so that
        /// bindings or live sorting on either one see it.
        /// </summary>
        private int _index;

        public int Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    _SendPropertyChangedEvent("Index");
                    _SendPropertyChangedEvent("Order");
                }
            }
        }

        /// <summary>
        /// Alias of Index, so a sort property named Order sorts by the same value.
        /// </summary>
        public int Order
        {
            get { return _index; }
            set { Index = value; }
        }

        /// <summary>
        /// Filled only for perspective, montage and event type items; it stays Guid.Empty for every
        /// other type.
        /// </summary>
        private Guid _typeId;

        public Guid TypeId
        {
            get { return _typeId; }
            set
            {
                if (_typeId != value)
                {
                    _typeId = value;
                    _SendPropertyChangedEvent("TypeId");
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Compares Id, Name, Index and TypeId and requires the same runtime type, while CacheType
        /// is ignored. Two wrappers with the same Id but different names are unequal yet share a
        /// hash code, which the hash contract allows.
        /// </summary>
        public override bool Equals(object obj)
        {
            var rhs = obj as ConfigItem;
            if (rhs == null)
            {
                return false;
            }
            if (ReferenceEquals(this, rhs))
            {
                return true;
            }
            if (GetType() != rhs.GetType())
            {
                return false;
            }
            return rhs.Id == Id && rhs.Name == Name && rhs.Index == Index && rhs.TypeId == TypeId;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            // Lets a combobox without a display member path show the name.
            return Name;
        }

        /// <summary>
        /// Initialises a new wrapper without raising PropertyChanged. An item whose type name
        /// ConfigCacheTypesHelper does not know is skipped and keeps Id Guid.Empty, and a known
        /// item must implement ISyncable or the cast throws.
        /// </summary>
        public void SetProperties<T>(T item)
        {
            if (item == null)
                return;

            var type = item.GetType();
            CacheType = ConfigCacheTypesHelper.GetEnum(type);

            if (CacheType == ConfigCacheTypes.Unknown_Type)
            {
                return;
            }

            Id = ((ISyncable)item).UniqueId;
            _UpdateProperties(item, false);
        }

        /// <summary>
        /// Refreshes Name, Index and TypeId from a changed cache object and raises PropertyChanged
        /// for each value that differs. It keeps the CacheType set by SetProperties, so TypeId is
        /// read by the original type's rule.
        /// </summary>
        public void UpdateFrom<T>(T item)
        {
            if (item == null)
                return;
            _UpdateProperties(item, true);
        }
        #endregion

        #region INotifyPropertyChanged realization

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifications are muted while SetProperties fills a new item.
        /// </summary>
        protected void _SendPropertyChangedEvent(string propertyName)
        {
            if (_isSendPropertyChangedEnabled)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        private void _UpdateProperties<T>(T item, bool isSendPropertyChangedEnabled)
        {
            // The flag is off during the fill and is set back to true at the end, whatever value
            // was passed.
            _isSendPropertyChangedEnabled = isSendPropertyChangedEnabled;

            var type = item.GetType();
            // Properties are read by name through reflection; a type without a Name property sets
            // Name to null.
            var name = type.GetProperty("Name");
            Name = (string)name?.GetValue(item, null);

            // Index takes precedence over Order. A non-int property of either name gives 0, and a
            // type with neither leaves Index unchanged.
            var order = type.GetProperty("Index") ?? type.GetProperty("Order");
            if (order != null)
            {
                var isIndex = order.PropertyType == typeof(int);
                Index = isIndex ? (int)order.GetValue(item, null) : 0;
            }
            string typeIdPropName = null;
            // Only these three cache types carry a type id, each under its own property name; a
            // missing property gives Guid.Empty.
            switch (CacheType)
            {
                case ConfigCacheTypes.Perspective_Type: typeIdPropName = "PerspectiveTypeId"; break;
                case ConfigCacheTypes.Montage_Type: typeIdPropName = "DisplayId"; break;
                case ConfigCacheTypes.EventType_Type: typeIdPropName = "EventTypeId"; break;
            }
            if (typeIdPropName != null)
            {
                var typeIdProp = type.GetProperty(typeIdPropName);
                TypeId = typeIdProp != null ? (Guid)typeIdProp.GetValue(item, null) : Guid.Empty;
            }
            _isSendPropertyChangedEnabled = true;
        }
        /// <summary>
        /// Starts true so that setting a property directly notifies normally.
        /// </summary>
        protected bool _isSendPropertyChangedEnabled = true;
    }

    /// <summary>
    /// A class for underlying ralvaTra.ViewModels.Logics.ConfigCollectionViewSource and represents 
    /// a collection of ralvaTra.ViewModels.Logics.ConfigItem corressponding to its names and ids 
    /// to be displayed in ralvaTra.ViewModels.Logics.ConfigCollectionViewSource and then e.g., in combobox.
    /// </summary>
    public class ConfigItemsObservableCollection : ObservableCollection<ConfigItem>
    {
        /// <summary>
        /// Synchronises this collection with cacheItems by Id: wrappers whose Id is gone are
        /// removed, matching ones are updated in place, and new cache objects get new wrappers at
        /// the end. Every cache item must implement ISyncable. A null cacheItems removes everything
        /// except a kept blank item.
        /// </summary>
        public void UpdateFrom<T>(Collection<T> cacheItems, bool blanckItemIncluded = false)
        {
            var invalidConfigItems = new List<ConfigItem>();
            // Stale items are collected first and removed afterwards, because removing items while
            // enumerating this collection would throw.
            foreach (var existingConfigItem in this)
            {
                if (cacheItems == null ||
                    cacheItems.Count(cfgitem => ((ISyncable)cfgitem).UniqueId == existingConfigItem.Id) == 0)
                {
                    // The blank item has no cache counterpart, so it is kept only when the owner
                    // built its source with one.
                    if (blanckItemIncluded && existingConfigItem.Id == Guid.Empty)
                        continue;

                    invalidConfigItems.Add(existingConfigItem);
                    // Unsubscribed so that a removed wrapper no longer forwards its changes.
                    existingConfigItem.PropertyChanged -= _OnConfigItemPropertyChanged;
                }
            }

            foreach (var invalidConfigItem in invalidConfigItems)
            {
                Remove(invalidConfigItem);
            }

            if (cacheItems == null) 
                return;

            foreach (var cacheItem in cacheItems)
            {
                // The lookup also sees wrappers added earlier in this loop, so duplicate Ids in
                // cacheItems collapse into one wrapper, which the later duplicate updates.
                var configItem = this.FirstOrDefault(ci => ci.Id == ((ISyncable)cacheItem).UniqueId);
                if (configItem != null)
                {
                    configItem.UpdateFrom(cacheItem);
                }
                else
                {
                    var cfgItem = new ConfigItem();
                    cfgItem.SetProperties(cacheItem);
                    // Each wrapper's changes are re-raised through ConfigItemPropertyChanged, so
                    // one handler on the collection sees the changes of all items.
                    cfgItem.PropertyChanged += _OnConfigItemPropertyChanged;
                    Add(cfgItem);
                }

            }
        }

        public event PropertyChangedEventHandler ConfigItemPropertyChanged;
        private void _OnConfigItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ConfigItemPropertyChanged?.Invoke(sender, e);
        }
    }


    /// <summary>
    /// Helper class for determination of a Cache collection type of an any object producing a ConfigCacheTypes
    /// </summary>
    public static class ConfigCacheTypesHelper
    {
        /// <summary>
        /// Built lazily on the first GetEnum call and reused afterwards.
        /// </summary>
        private static Dictionary<string, ConfigCacheTypes> _type2enum;

        /// <summary>
        /// Matches on Type.Name only and ignores the namespace, so any type named Montage maps to
        /// Montage_Type, and unlisted names give Unknown_Type.
        /// </summary>
        public static ConfigCacheTypes GetEnum(Type cacheCollectionType)
        {
            if (_type2enum == null)
            {
                _CreateDictionary();
            }

            ConfigCacheTypes retEnum;
            if (_type2enum.TryGetValue(cacheCollectionType.Name, out retEnum))
            {
                return retEnum;
            }
            return ConfigCacheTypes.Unknown_Type;
        }

        private static void _CreateDictionary()
        {
            // GlobalParameters has an entry here, but GetNewConfigItemsObservableCollection has no
            // case for it.
            _type2enum = new Dictionary<string, ConfigCacheTypes>
            {
                {"Perspective", ConfigCacheTypes.Perspective_Type},
                {"Montage", ConfigCacheTypes.Montage_Type},
                {"EventPalette", ConfigCacheTypes.EventPalette_Type},
                {"PhoticProgram", ConfigCacheTypes.PhoticProgram_Type},
                {"AmplifierDescription", ConfigCacheTypes.AmplifierDescription_Type},
                {"AmplifierSetup", ConfigCacheTypes.AmplifierSetup_Type},
                {"EventType", ConfigCacheTypes.EventType_Type},
                {"EventCategory", ConfigCacheTypes.EventCategory_Type},
                {"EventPriority", ConfigCacheTypes.EventPriority_Type},
                {"Label", ConfigCacheTypes.Label_Type},
                {"Transformation", ConfigCacheTypes.Transformation_Type},
                {"LabelSystem", ConfigCacheTypes.LabelSystem_Type},
                {"SeriesDescription", ConfigCacheTypes.SeriesDescription_Type},
                {"MeasurementTool", ConfigCacheTypes.MeasurementTool_Type},
                {"OverviewSetup", ConfigCacheTypes.OverviewSetup_Type},
                {"PanelItem", ConfigCacheTypes.PanelItem_Type},
                {"GlobalParameters", ConfigCacheTypes.GlobalParameters_Type},
                {"Layout", ConfigCacheTypes.Layout_Type}
            };
        }
    }
}
