/*
 * Keeps a client-side cache of configuration items for a config host, with one cache object per
 * info type, split into a modifiable list and a read-only list. Initialize fetches every listed
 * type in one host call, fills each cache object, and then links related items such as user
 * groups, overview montages and transformations, perspectives and amplifiers. Edits go into the
 * editable collections: Apply sends each cache object's added, modified and deleted items to the
 * host, Save also has the host persist them, and Revert rolls the cache objects back. Three flags
 * track the changed, applied and saved state, and ConfigCacheStatusChanged reports it. Initialize
 * must run before the collections hold data, and Dispose ends use of the instance.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Parameters;
using log4net;
using System;
using ralvaTra.Patient.Extensions;

using Toolbox.Utils;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.ViewModels.Logics
{
    public class ConfigCacheProxy : IConfigCacheProxy, IDisposable
    {
        #region Members

        /// <summary>
        /// The host this proxy reads from and writes to. Each Initialize call sets it, every apply,
        /// save and delete goes through it, and Dispose closes it and sets it to null.
        /// </summary>
        private IConfigCache _host;
        /// <summary>
        /// Cache objects that can be edited, applied, reverted and saved. The order of this list
        /// sets the order in which Initialize loads them and in which Apply sends their changes to
        /// the host.
        /// </summary>
        private List<ICacheObject>_modifiableCacheObjects;
        /// <summary>
        /// Cache objects that are only loaded: Initialize fills them, but Apply, Revert and the
        /// collection-changed handler never touch them.
        /// </summary>
        private List<ICacheObject>_readOnlyCacheObjects;
        /// <summary>
        /// True once an edit has been made that is not yet applied. Apply, Save and Revert set it
        /// back to false, and _SendStatus reports its inverse as Applied.
        /// </summary>
        private bool _isChanged;
        /// <summary>
        /// True when nothing is pending on the host. It starts true, any edit or Apply clears it,
        /// and only Save sets it again. Revert sets it from _appliedButNotSaved.
        /// </summary>
        private bool _isSaved;
        /// <summary>
        /// True after changes have been sent to the host but before the host has saved them. Revert
        /// reads it to decide whether IsSaved can go back to true.
        /// </summary>
        private bool _appliedButNotSaved;
        private static ILog _logger = LogManager.GetLogger(typeof(ConfigCacheProxy));
        /// <summary>
        /// Each cache field pairs a data type with the info type GUID that Initialize uses to pick
        /// out its slice of the host's reply. A field only takes part in loading and applying if
        /// one of the list builders adds it.
        /// </summary>
        private ModifiableCacheObject<Perspective> _perspectives = new ModifiableCacheObject<Perspective>(InfoTypes.PerspectiveInfo);
        private ModifiableCacheObject<Montage> _montages = new ModifiableCacheObject<Montage>(InfoTypes.MontageInfo);
        private ModifiableCacheObject<EventType> _eventTypes = new ModifiableCacheObject<EventType>(InfoTypes.EventTypeInfo);
        private ReadOnlyCacheObject<EventCategory> _eventCategories = new ReadOnlyCacheObject<EventCategory>(InfoTypes.EventCategoryInfo);
        private ReadOnlyCacheObject<EventPriority> _eventPriorities = new ReadOnlyCacheObject<EventPriority>(InfoTypes.EventPriorityInfo);
        private ModifiableCacheObject<EventPalette> _eventPalettes = new ModifiableCacheObject<EventPalette>(InfoTypes.EventPaletteInfo);
        private ModifiableCacheObject<Label> _labels = new ModifiableCacheObject<Label>(InfoTypes.LabelInfo);
        private ModifiableCacheObject<Transformation> _transformations = new ModifiableCacheObject<Transformation>(InfoTypes.TransformationInfo);
        private ModifiableCacheObject<LabelSystem> _labelSystems = new ModifiableCacheObject<LabelSystem>(InfoTypes.LabelSystemInfo);
        private ModifiableCacheObject<SeriesDescription> _seriesDescriptions = new ModifiableCacheObject<SeriesDescription>(InfoTypes.SensorTypeInfo);
        private ReadOnlyCacheObject<MeasurementTool> _measurementTools = new ReadOnlyCacheObject<MeasurementTool>(InfoTypes.MeasurementToolInfo);
        private ModifiableCacheObject<AmplifierSetup> _amplifierSetups = new ModifiableCacheObject<AmplifierSetup>(InfoTypes.AmplifierSetup);
        private ModifiableCacheObject<AmplifierDescription> _amplifiers = new ModifiableCacheObject<AmplifierDescription>(InfoTypes.AmplifierDescription);
        private ModifiableCacheObject<OverviewSetup> _overviewSetups = new ModifiableCacheObject<OverviewSetup>(InfoTypes.OverviewSetupInfo);
        private ModifiableCacheObject<Layout> _layouts = new ModifiableCacheObject<Layout>(InfoTypes.LayoutInfo);
        private ModifiableCacheObject<PhoticProgram> _photicPrograms = new ModifiableCacheObject<PhoticProgram>(InfoTypes.PhoticProgram);
        private ModifiableCacheObject<PanelItem> _panelItems = new ModifiableCacheObject<PanelItem>(InfoTypes.PanelItem);
        private ModifiableCacheObject<GlobalParameters> _globalParameters = new ModifiableCacheObject<GlobalParameters>(InfoTypes.GlobalParameters);
        private ModifiableCacheObject<ConfigMontageCollection> _configMontageCollection = new ModifiableCacheObject<ConfigMontageCollection>(InfoTypes.ConfigMontageCollection);
        private ModifiableCacheObject<AmplifierUnitInfo> _amplifierUnits = new ModifiableCacheObject<AmplifierUnitInfo>(InfoTypes.AmplifierUnitInfo);
        private ModifiableCacheObject<Overview> _overviews = new ModifiableCacheObject<Overview>(InfoTypes.OverviewInfo);

        /// <summary>
        /// The vital signs channel visibility.
        /// </summary>
        public VitalSignsChannelsVisibleCollection VitalSignsChannelsVisibleCollection { get; protected set;  } = new VitalSignsChannelsVisibleCollection();

        /// <summary>
        /// Read only by _CreateModifiableList, so it has to be set before that method runs. It
        /// decides whether the config montage collection is loaded and applied.
        /// </summary>
        private bool _isPreview { get; set; }

        /// <summary>
        /// Guards Initialize so the download happens once per instance. It is set in Initialize's
        /// finally block, so a failed download still counts as initialized, and Dispose clears it.
        /// </summary>
        private bool _hasInitializedCache = false;
        /// <summary>
        /// Called once for each membership item in _PopulateMembershipItems. Each call hands the
        /// item a freshly fetched set of user groups.
        /// </summary>
        private readonly System.Func<IEnumerable<UserGroup>> _getUserGroups;
        /// <summary>
        /// Takes a major, minor and patch number. Initialize calls it as (6, 0, 0) so that the full
        /// host refresh is requested only from servers at version 6.0.0 or later.
        /// </summary>
        private readonly System.Func<int, int, int, bool> _isServerVersionLessThan;
        /// <summary>
        /// When true, _SendStatus raises no event, so no status reaches subscribers. The flags
        /// themselves still change as usual.
        /// </summary>
        private bool _suppressConfigChangedNotify;

        #endregion

        #region Constructors

        /// <summary>
        /// The config cache proxy constructor.
        /// </summary>
        /// <param name="getUserGroups">The function to retrieve all available user groups.</param>
        /// <param name="isPreview">Indicates if the config cache is in preview mode.</param>
        public ConfigCacheProxy(Func<IEnumerable<UserGroup>> getUserGroups, Func<int, int, int, bool> isServerVersionLessThan , bool isPreview = false)
        {
            // _isPreview has to be assigned before _CreateModifiableList runs, because that method
            // reads it to decide whether the config montage collection joins the list.
            _isPreview = isPreview;
            _isServerVersionLessThan = isServerVersionLessThan;

            // Both lists have to exist before Initialize, which sizes its progress bar from their
            // counts and loads them in order.
            _CreateModifiableList();
            _CreateReadOnlyList();
            // The starting state is "nothing pending and everything saved", so IsSaved is true
            // until the first edit.
            _isChanged = false;
            _isSaved = true;
            _appliedButNotSaved = false;
            _getUserGroups = getUserGroups;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Amplifiers
        /// </summary>
        public CacheItemsCollection<AmplifierDescription> Amplifiers{ get { return _amplifiers.CacheCollection; } }

        /// <summary>
        /// AmplifiersEditable
        /// </summary>
        public CacheItemsCollection<AmplifierDescription> AmplifiersEditable { get { return _amplifiers.EditableCollection; } }

        /// <summary>
        /// AmplifierSetups
        /// </summary>
        public CacheItemsCollection<AmplifierSetup> AmplifierSetups { get { return _amplifierSetups.CacheCollection; } }

        /// <summary>
        /// AmplifierSetupsEditable
        /// </summary>
        public CacheItemsCollection<AmplifierSetup> AmplifierSetupsEditable { get { return _amplifierSetups.EditableCollection; } }

        /// <summary>
        /// Perspectives
        /// </summary>
        public CacheItemsCollection<Perspective> Perspectives { get { return _perspectives.CacheCollection; } }

        /// <summary>
        /// PerspectivesEditable
        /// </summary>
        public CacheItemsCollection<Perspective> PerspectivesEditable { get { return _perspectives.EditableCollection; } }

        /// <summary>
        /// Montages
        /// </summary>
        public CacheItemsCollection<Montage> Montages { get { return _montages.CacheCollection; } }

        /// <summary>
        /// MontagesEditable
        /// </summary>
        public CacheItemsCollection<Montage> MontagesEditable { get { return _montages.EditableCollection; } }

        /// <summary>
        /// ConfigMontages
        /// </summary>
        public CacheItemsCollection<ConfigMontageCollection> ConfigMontages { get { return _configMontageCollection.CacheCollection; } }

        /// <summary>
        /// The event types.
        /// </summary>
        public CacheItemsCollection<EventType> EventTypes { get { return _eventTypes.CacheCollection; } }
        /// <summary>
        /// EventTypesEditable
        /// </summary>
        public CacheItemsCollection<EventType> EventTypesEditable { get { return _eventTypes.EditableCollection; } }

        /// <summary>
        /// EventCategories
        /// </summary>
        public CacheItemsCollection<EventCategory> EventCategories { get { return _eventCategories.CacheCollection; } }

        /// <summary>
        /// EventPriorities
        /// </summary>
        public CacheItemsCollection<EventPriority> EventPriorities { get { return _eventPriorities.CacheCollection; } }

        /// <summary>
        /// The event palettes.
        /// </summary>
        public CacheItemsCollection<EventPalette> EventPalettes { get { return _eventPalettes.CacheCollection; } }
        /// <summary>
        /// EventPalettesEditable
        /// </summary>
        public CacheItemsCollection<EventPalette> EventPalettesEditable { get { return _eventPalettes.EditableCollection; } }

        /// <summary>
        /// The labels.
        /// </summary>
        public CacheItemsCollection<Label> Labels { get { return _labels.CacheCollection; } }
        /// <summary>
        /// LabelsEditable
        /// </summary>
        public CacheItemsCollection<Label> LabelsEditable { get { return _labels.EditableCollection; } }
        

        /// <summary>
        /// The transformations.
        /// </summary>
        public CacheItemsCollection<Transformation> Transformations
        {
            get
            {
                // A new collection is built from an array on every access. It leaves out web
                // transformations and sorts the rest by TransformationName. It is a snapshot:
                // adding to it does not reach the cache, and callers in a loop pay the filter and
                // sort each time.
                return new CacheItemsCollection<Transformation>(false,_transformations.CacheCollection.Where(w=>!w.IsWebTransformation()).OrderBy(o=>o.TransformationName).ToArray());
            }
        }
        /// <summary>
        /// TransformationsEditable
        /// </summary>
        public CacheItemsCollection<Transformation> TransformationsEditable { get { return _transformations.EditableCollection; } }

        /// <summary>
        /// The Label Systems (Ten tent, Four ten, etc.)
        /// </summary>
        public CacheItemsCollection<LabelSystem> LabelSystems
        {
            get
            {
                //for Visual Studio designer bug, need a property in all property pages
                return _labelSystems.CacheCollection;
            }
        }

        /// <summary>
        /// LabelSystemsEditable
        /// </summary>
        public CacheItemsCollection<LabelSystem> LabelSystemsEditable { get { return _labelSystems.EditableCollection; } }

        /// <summary>
        /// The sensor types.
        /// </summary>
        public CacheItemsCollection<SeriesDescription> SeriesDescriptions { get { return _seriesDescriptions.CacheCollection; } }
        /// <summary>
        /// SeriesDescriptionsEditable
        /// </summary>
        public CacheItemsCollection<SeriesDescription> SeriesDescriptionsEditable { get { return _seriesDescriptions.EditableCollection; } }

        /// <summary>
        /// The stock measurement tools.
        /// </summary>
        public CacheItemsCollection<MeasurementTool> MeasurementTools { get { return _measurementTools.CacheCollection; } }

        /// <summary>
        /// OverviewSetups collection
        /// </summary>
        public CacheItemsCollection<OverviewSetup> OverViewSetupsEditable { get { return _overviewSetups.EditableCollection; } }

        /// <summary>
        /// Layouts
        /// </summary>
        public CacheItemsCollection<Layout> Layouts { get { return _layouts.CacheCollection; } }

        /// <summary>
        /// LayoutsEditable
        /// </summary>
        public CacheItemsCollection<Layout> LayoutsEditable { get { return _layouts.EditableCollection; } }

        /// <summary>
        /// PanelItemsEditable
        /// </summary>
        public CacheItemsCollection<PanelItem> PanelItemsEditable { get { return _panelItems.EditableCollection; } }

        /// <summary>
        /// PanelItems
        /// </summary>
        public CacheItemsCollection<PanelItem> PanelItems { get { return _panelItems.CacheCollection; } }

        /// <summary>
        /// GlobalParametersEditable
        /// </summary>
        public GlobalParameters GlobalParametersEditable { get { return _globalParameters.EditableCollection.SingleOrDefault(); } }

        /// <summary>
        /// AmplifierUnitsEditable
        /// </summary>
        public CacheItemsCollection<AmplifierUnitInfo> AmplifierUnitsEditable { get { return _amplifierUnits.EditableCollection; } }

        /// <summary>
        /// AmplifierUnits
        /// </summary>
        public CacheItemsCollection<AmplifierUnitInfo> AmplifierUnits { get { return _amplifierUnits.CacheCollection; } }

        #endregion

        #region Private methods

        /// <summary>
        /// Fills the modifiable list in a fixed order. Outside preview mode the list holds 16 cache
        /// objects, and in preview mode it holds 17, with the config montage collection added
        /// before the amplifier units.
        /// </summary>
        private void _CreateModifiableList()
        {
            _modifiableCacheObjects = new List<ICacheObject>();
            _modifiableCacheObjects.Add(_montages);
            _modifiableCacheObjects.Add(_eventTypes);
            _modifiableCacheObjects.Add(_eventPalettes);
            _modifiableCacheObjects.Add(_labels);
            _modifiableCacheObjects.Add(_transformations);
            _modifiableCacheObjects.Add(_labelSystems);
            _modifiableCacheObjects.Add(_seriesDescriptions);
            _modifiableCacheObjects.Add(_perspectives);
            _modifiableCacheObjects.Add(_amplifierSetups);
            _modifiableCacheObjects.Add(_overviewSetups);
            _modifiableCacheObjects.Add(_photicPrograms);
            _modifiableCacheObjects.Add(_panelItems);
            _modifiableCacheObjects.Add(_amplifiers);
            _modifiableCacheObjects.Add(_globalParameters);
            _modifiableCacheObjects.Add(_layouts);
            // The config montage collection is loaded, applied, reverted and counted in progress
            // only in preview mode. Otherwise ConfigMontages stays empty.
            if (_isPreview)
            {
                _modifiableCacheObjects.Add(_configMontageCollection);
            }
            _modifiableCacheObjects.Add(_amplifierUnits);
        }

        /// <summary>
        /// Measurement tools, event categories and event priorities are loaded once and never sent
        /// back to the host.
        /// </summary>
        private void _CreateReadOnlyList()
        {
            _readOnlyCacheObjects = new List<ICacheObject>();
            _readOnlyCacheObjects.Add(_measurementTools);
            _readOnlyCacheObjects.Add(_eventCategories);
            _readOnlyCacheObjects.Add(_eventPriorities);
        }
        #endregion

        #region IConfigCacheProxy methods

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="host"></param>
        /// <param name="forceAll"></param>
        public void Initialize(IConfigCache host, bool forceAll = false)
        {
            _logger.Debug("Initialize");
            object w = null;
            try
            {
                // The host is replaced even when the cache is already initialized. A second call
                // therefore switches the host that later Apply and Save calls use, but does not
                // reload any data.
                _host = host;
                if(_hasInitializedCache)
                {
                    return;
                }
                
                // The progress dialog is optional: with no dialog service registered, the download
                // runs without one, and w stays null so the finally block has nothing to close.
                var dialog =ServiceContainer.Current.GetService<IDialogService>();
                // The maximum is one step for each cache object loaded. For example, 16 modifiable
                // plus 3 read-only gives 19, or 20 in preview mode. The two loops below raise
                // CurrentValue once for each object.
                var progress = new ProgressViewModel
                {
                    Header = Localization.Strings.DownloadingConfigCacheString,
                    MaximumValue = _modifiableCacheObjects.Count + _readOnlyCacheObjects.Count
                };
                if (dialog != null)
                {
                    // The dialog is opened on the UI thread. The window comes back through w so
                    // that the finally block can close it later, whether or not loading succeeds.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                   {
                       dialog.ShowTransparentDialog("ralvaTra.Signum.Controls.CommonControls.ShowProgressDialog", "ralvaTra.Signum.Controls", progress, 0.9, false, out w, true);
                   });
                }
                
                // The info type GUIDs of all cache objects, modifiable and read-only, are gathered
                // so that the host can be asked for everything in a single call.
                List<System.Guid> infoTypes = new List<System.Guid>();
                infoTypes.AddRange(_modifiableCacheObjects.Select(s => s.InfoType));
                infoTypes.AddRange(_readOnlyCacheObjects.Select(s => s.InfoType));

                _logger.Debug("Fetching config cache objects");
                // The host does a full refresh only when both conditions hold: the caller asked
                // for forceAll, and the server is at version 6.0.0 or later. Older servers just
                // return their current data.
                if (!_isServerVersionLessThan(6, 0, 0) & forceAll)
                {
                    _logger.Info("Refresh all config data");
                    _host.RefreshAll();
                }
                // One round trip returns an array of tuples, each an info type GUID paired with
                // that type's items. The loops below pick each cache object's entry out of this
                // array.
                var infoData = _host.GetConfigInfos22(infoTypes.ToArray()).ToArray();
                foreach (var cacheObject in _modifiableCacheObjects)
                {
                    // Progress is updated synchronously on the dispatcher at Send priority, and
                    // only when a WPF application with a dispatcher exists, so the loop also runs
                    // without a UI.
                    if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
                        System.Windows.Application.Current.Dispatcher.Invoke(()=> 
                        { 
                            progress.CurrentValue++; 
                        }, System.Windows.Threading.DispatcherPriority.Send);
                    _logger.Debug("Initializing ConfigCacheObject: " + cacheObject.InfoType.ToString());
                    // SingleOrDefault throws if the host returns the same info type twice. If the
                    // type is absent it yields null, and the cache object is then started with an
                    // empty array.
                    var x = infoData.SingleOrDefault(s => s.Item1 == cacheObject.InfoType);
                    if (x == null)
                    {
                        cacheObject.Initialize(new ISettingsInfo[0]);
                    }
                    else
                    {
                        ISettingsInfo[] info = x.Item2;
                        cacheObject.Initialize(info);
                    }
                    // Only modifiable cache objects are subscribed. Any change in their
                    // collections then marks the proxy as changed and unsaved through
                    // _EditableCollectionCollectionChanged.
                    cacheObject.AddCollectionChangedEventHandler(_EditableCollectionCollectionChanged);
                }

                // Same matching as above, but no collection-changed handler is attached, because
                // read-only data never makes the proxy dirty.
                foreach (var cacheObject in _readOnlyCacheObjects)
                {
                    _logger.Debug("Initializing ConfigCacheObject: " + cacheObject.InfoType.ToString());
                    if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
                        System.Windows.Application.Current.Dispatcher.Invoke(() => progress.CurrentValue++, System.Windows.Threading.DispatcherPriority.Send);
                    var x = infoData.SingleOrDefault(s => s.Item1 == cacheObject.InfoType);
                    if (x == null)
                    {
                        cacheObject.Initialize(new ISettingsInfo[0]);
                    }
                    else
                    {
                        cacheObject.Initialize(x.Item2);
                    }
                }
                // Cross-links are resolved only after every cache object is loaded, since
                // overviews, perspectives and amplifier setups refer to items of other types.
                _Populate();
                // The vital signs visibility is seeded from the inputs of the first cached
                // amplifier. If there are no amplifiers it is left untouched.
                if (Amplifiers.Count > 0)
                {
                    VitalSignsChannelsVisibleCollection.Initialize(Amplifiers.First().AmplifierInputs.ToList());
                }
            }
            finally
            {
                // Marking the cache as initialized in finally means an exception during download
                // still blocks a retry through Initialize on this instance.
                _hasInitializedCache = true;
                if(w != null)
                {
                    // The dialog service returns an object, so the window is closed only when it
                    // really is a WPF Window and is still visible, on the UI thread.
                    if (w is System.Windows.Window)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(()=> 
                        {
                            if (((System.Windows.Window)w).IsVisible)
                            {
                                ((System.Windows.Window)w).Close();
                            }
                        });
                    }
                }
            }
            _logger.Debug("Initialize Finished");
        }

        public bool IsInitialized { get { return _hasInitializedCache; } }

        /// <summary>
        /// Rebuilds links between cached items. It runs after Initialize, after each Apply, and
        /// after Revert, because those replace the item instances that the links point to. The
        /// steps run in the order membership, overview setups, perspectives, then amplifier setups.
        /// </summary>
        private void _Populate()
        {
			_PopulateMembershipItems();
			_PopulateOverviewSetups();
            _PopulatePerspectives();
            _PopulateAmplifierSetups();
        }

        /// <summary>
        /// Each overview in the editable overview setups is pointed at the editable montage and the
        /// visible transformation with the same ids. Property-changed notifications are suppressed
        /// for the swap. When no match exists, the reference becomes null, and a web transformation
        /// is not found because Transformations leaves those out.
        /// </summary>
        private void _PopulateOverviewSetups()
        {
            try
            {
                foreach (Overview overview in OverViewSetupsEditable.SelectMany(s => s.Overviews))
                {
                    using (overview.DisablePropertyChanged())
                    {
                        overview.Montage = MontagesEditable.FirstOrDefault(x => x.MontageId == overview.Montage?.MontageId);
                        // Transformations builds a new filtered and sorted collection on each
                        // access, so this lookup rebuilds it once for every overview.
                        overview.Transformation = Transformations.FirstOrDefault(x => x.TransformationId == overview?.Transformation?.TransformationId);
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure here is logged and swallowed, so one bad overview does not stop
                // Initialize, Apply or Revert from finishing.
                _logger.Error(ex);
            }
		}

        /// <summary>
        /// Both the cached and the editable amplifier setups get their Amplifier from the cached
        /// amplifier descriptions, matched by AmplifierId. Single throws unless exactly one
        /// description matches, and that exception reaches the caller of _Populate.
        /// </summary>
        private void _PopulateAmplifierSetups()
        {           
            foreach (AmplifierSetup ampSetup in AmplifierSetups)
            {
                ampSetup.Amplifier = Amplifiers.Single(a => a.AmplifierDescriptionId == ampSetup.AmplifierId);
            }
            foreach(AmplifierSetup ampSetup in AmplifierSetupsEditable)
            {
                ampSetup.Amplifier = Amplifiers.Single(a => a.AmplifierDescriptionId == ampSetup.AmplifierId);
            }
        }

       

        /// <summary>
        /// Runs first in _Populate, so the memberships are in place before the perspectives and the
        /// other items are linked.
        /// </summary>
        private void _PopulateMembershipItems()
        {
            // This covers the editable items of every modifiable type that supports memberships.
            // _getUserGroups is called once for each such item.
            foreach(var item in _modifiableCacheObjects.SelectMany(c => c).Where(c => c is IMembershipInfo))
            {
                ((IMembershipInfo)item).PopulateUserGroups(_getUserGroups());
            }
        }

        /// <summary>
        /// Perspectives in both the cached and the editable collection are populated against this
        /// proxy, which lets them resolve the items they refer to through its collections.
        /// </summary>
        private void _PopulatePerspectives()
        {
            foreach (Perspective perspective in Perspectives)
            {
                perspective.Populate(this);
            }

            foreach (Perspective perspective in PerspectivesEditable)
            {
                perspective.Populate(this);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        private void _EditableCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                _isChanged = true;
                _isSaved = false;
                _SendStatus();
            }
            catch (Exception ex)
            {
                // An exception thrown here, including one from a status subscriber that escapes
                // _SendStatus, goes to the registered error handler if there is one. Otherwise it
                // is only logged, so the collection change itself is never undone.
                var errorHandler = ServiceContainer.Current.GetService<IErrorHandler>();
                if (errorHandler != null)
                {
                    errorHandler.Error = ex;
                }
                else
                {
                    _logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Apply changes to ConfigurationShare without Notify changed event in ConfigCacheProxy
        /// !!Only used from CloningViewModel while not looking for other side-effects
        /// </summary>
        public void ApplyWithoutNotify()
        {
            // Sends the changes one by one without stamping a user, without _Populate and without
            // a status event. The flags still change: IsChanged false, IsSaved false,
            // IsAppliedButNotSaved true.
            _ApplyToHost(true, out Stopwatch watch, out _, out _, out _);
        }

        /// <summary>
        /// Apply changes to the ConfigurationShare.
        /// </summary>
        public void Apply()
        {
            // Applies every modifiable cache object one item at a time, relinks the cache, and
            // raises a status event that lists the added, modified and deleted items.
            _Apply(true);
        }

        /// <summary>
        /// Like Apply, but changed and added perspectives and montages are first stamped with this
        /// user as their last updater.
        /// </summary>
        public void Apply(Guid? userId)
        {
            _Apply(true, userId);
        }

        /// <summary>
        /// Pushes the changes to the host, then relinks the cache, because applying can replace
        /// item instances. Only then does it report the change lists, so subscribers see a cache
        /// that is already consistent.
        /// </summary>
        private void _Apply(bool applyToHostOneByOne, Guid? userId = null)
        {
            _ApplyToHost(applyToHostOneByOne, out Stopwatch watch, out List<ISettingsInfo> toBeAddedOnHost, out List<ISettingsInfo> toBeModifiedOnHost, out List<ISettingsInfo> toBeDeletedOnHost, userId);

            _Populate();
            _SendStatus(toBeAddedOnHost, toBeModifiedOnHost, toBeDeletedOnHost);

            _logger.Info("Apply, time = " + watch.Elapsed.TotalSeconds);
        }

        /// <summary>
        /// Collects the pending changes of every modifiable cache object in list order and sends
        /// them to the host. It then sets IsChanged false, IsSaved false and IsAppliedButNotSaved
        /// true. Nothing is saved on the host here: that is left to _Save.
        /// </summary>
        private void _ApplyToHost(bool applyToHostOneByOne, out Stopwatch watch, out List<ISettingsInfo> toBeAddedOnHost, out List<ISettingsInfo> toBeModifiedOnHost, out List<ISettingsInfo> toBeDeletedOnHost, Guid? userId = null)
        {
            watch = Stopwatch.StartNew();

            toBeAddedOnHost = new List<ISettingsInfo>();
            toBeModifiedOnHost = new List<ISettingsInfo>();
            toBeDeletedOnHost = new List<ISettingsInfo>();

            foreach (var cacheObject in _modifiableCacheObjects)
            {
                // The user is stamped before cacheObject.Apply, so the LastUpdatedUserId change is
                // part of what Apply reports and sends to the host.
                if (userId != null)
                {
                    if (cacheObject.InfoType == InfoTypes.PerspectiveInfo || cacheObject.InfoType == InfoTypes.MontageInfo)
                    {
                        _AddLoggedInUserToChangedItem(cacheObject, userId);
                    }
                }

                List<ISettingsInfo> toBeAddedOnHost_cacheObj = new List<ISettingsInfo>();
                List<ISettingsInfo> toBeModifiedOnHost_cacheObj = new List<ISettingsInfo>();
                List<ISettingsInfo> toBeDeletedOnHost_cacheObj = new List<ISettingsInfo>();
                // The cache object reports what it added, changed and deleted since its last
                // apply. The lists created just above are replaced by these out values.
                cacheObject.Apply(out toBeAddedOnHost_cacheObj, out toBeModifiedOnHost_cacheObj, out toBeDeletedOnHost_cacheObj);              

                toBeAddedOnHost.AddRange(toBeAddedOnHost_cacheObj);
                toBeModifiedOnHost.AddRange(toBeModifiedOnHost_cacheObj);
                toBeDeletedOnHost.AddRange(toBeDeletedOnHost_cacheObj);
            }
            _logger.Info("Apply and get changes on config ICacheObject collections, toAdd=" + toBeAddedOnHost.Count + " items, toModify=" + toBeModifiedOnHost.Count + " items, toDelete=" + toBeDeletedOnHost.Count + " items, time = " + watch.Elapsed.TotalSeconds);


            // The stopwatch is restarted, so the time this method returns covers only the host
            // calls that follow, not the collection step logged above.
            watch = Stopwatch.StartNew();
            // Union drops duplicates, so an item reported as both added and modified is sent to
            // the host once. Added items come first, then modified ones.
            var changedItems = toBeAddedOnHost.Union(toBeModifiedOnHost);
            // One-by-one sends one Apply call per item. The batch path sends them all in one
            // ApplyConfigInfos call, which SaveAfterConfigSync can choose.
            if (applyToHostOneByOne)
            {
                foreach (var toApply in changedItems)
                {
                    _host.Apply(toApply);
                }
            }
            else
            {
                _host.ApplyConfigInfos(changedItems.ToArray());
            }

            // Deletions are always sent one at a time, after the adds and changes, in whichever of
            // the two modes was used.
            foreach (var toDelete in toBeDeletedOnHost)
            {
                _host.Delete(toDelete);
            }

            _isChanged = false;
            _isSaved = false;
            _appliedButNotSaved = true;

        }

        /// <summary>
        /// Like _ApplyToHost but limited to the given info types, always in batch mode, with no
        /// user stamp and no change to the three state flags. Other types keep their pending
        /// changes.
        /// </summary>
        private void _ApplyConfigInfoesToHost(List<Guid> infoTypes, out Stopwatch watch,out List<ISettingsInfo> toBeAddedOnHost, out List<ISettingsInfo> toBeModifiedOnHost, out List<ISettingsInfo> toBeDeletedOnHost)
        {
            watch = Stopwatch.StartNew();

            toBeAddedOnHost = new List<ISettingsInfo>();
            toBeModifiedOnHost = new List<ISettingsInfo>();
            toBeDeletedOnHost = new List<ISettingsInfo>();

            foreach (var cacheObject in _modifiableCacheObjects)
            {
                if (infoTypes.Contains(cacheObject.InfoType))
                {
                    List<ISettingsInfo> toBeAddedOnHost_cacheObj = new List<ISettingsInfo>();
                    List<ISettingsInfo> toBeModifiedOnHost_cacheObj = new List<ISettingsInfo>();
                    List<ISettingsInfo> toBeDeletedOnHost_cacheObj = new List<ISettingsInfo>();
                    cacheObject.Apply(out toBeAddedOnHost_cacheObj, out toBeModifiedOnHost_cacheObj, out toBeDeletedOnHost_cacheObj);

                    toBeAddedOnHost.AddRange(toBeAddedOnHost_cacheObj);
                    toBeModifiedOnHost.AddRange(toBeModifiedOnHost_cacheObj);
                    toBeDeletedOnHost.AddRange(toBeDeletedOnHost_cacheObj);                   
                }
            }
            _logger.Info("ApplyConfigInfoesToHost and get changes on config ICacheObject collections, toAdd=" + toBeAddedOnHost.Count + " items, toModify=" + toBeModifiedOnHost.Count + " items, toDelete=" + toBeDeletedOnHost.Count + " items, time = " + watch.Elapsed.TotalSeconds);


            watch = Stopwatch.StartNew();
            var changedItems = toBeAddedOnHost.Union(toBeModifiedOnHost);
            // Item sent as a batch even when there is a single item. For example,
            // PreserveState_AddOrUpdateThenSave passes one info type.
            _host.ApplyConfigInfos(changedItems.ToArray());

            foreach (var toDelete in toBeDeletedOnHost)
            {
                _host.Delete(toDelete);
            }
        }

        /// <summary>
        /// Get the changed properties of a Perspective
        /// </summary>
        /// <returns>The changed properties.</returns>
        public PerspectiveChangedProperties GetPerspectiveChangedProperties()
        {
            // Flags are ORed across all modifiable cache objects that have any pending added,
            // changed or deleted items. For example, pending montage and event palette edits give
            // Montage, AvailableMontages, AcquireMontage, EventPalette and AcquireEventPalette
            // together. With no pending changes the result is None.
            var changedProperties = PerspectiveChangedProperties.None;

            foreach (var cacheObject in _modifiableCacheObjects)
            {
                if(cacheObject.Changed.Count() > 0 || cacheObject.Deleted.Count() > 0 || cacheObject.Added.Count() > 0)
                {
                    changedProperties |= _InfoTypeToPerspectiveChanged(cacheObject.InfoType);
                }
            }

            return changedProperties;
        }

        /// <summary>
        /// Save changes.
        /// </summary>
        public void Save(bool doNotSetLastUpdated = false)
        {
            // Saves with one-by-one applying and no user stamp. doNotSetLastUpdated is passed
            // unchanged to the host's Save.
            _Save(true, doNotSetLastUpdated);
        }

        /// <summary>
        /// Saves with one-by-one applying and stamps this user on changed and added perspectives
        /// and montages. The host's last-updated handling is left on.
        /// </summary>
        public void Save(Guid? userId)
        {
            _Save(true, false, userId);
        }

        /// <summary>
        /// Lets the caller choose batch applying with false, which sends all changes in a single
        /// ApplyConfigInfos call.
        /// </summary>
        public void SaveAfterConfigSync(bool applyToHostOneByOne)
        {
            _Save(applyToHostOneByOne, false);
        }


        /// <summary>
        /// Applies and saves only the listed info types. The three state flags and the status event
        /// are left alone, so unrelated pending edits stay pending.
        /// </summary>
        public void SaveConfigInfoes(List<Guid> infoTypes)
        {
            Stopwatch watch = Stopwatch.StartNew();

            // The out parameter replaces the stopwatch started above with the one restarted before
            // the host calls. The logged time therefore covers the host apply, the deletes and the
            // save, but not collecting the changes.
            _ApplyConfigInfoesToHost(infoTypes, out watch, out List<ISettingsInfo> toBeAddedOnHost, out List<ISettingsInfo> toBeModifiedOnHost, out List<ISettingsInfo> toBeDeletedOnHost);

            _host.SaveConfigInfoes(infoTypes);
            _logger.Info("SaveConfigInfoes, time = " + watch.Elapsed.TotalSeconds);
        }

        /// <summary>
        /// Adds or updates one item and saves only its info type at once, then puts IsChanged,
        /// IsSaved and IsAppliedButNotSaved back as they were. Returns false only for an add whose
        /// info type has no modifiable cache object, and in that case nothing is saved.
        /// </summary>
        public bool PreserveState_AddOrUpdateThenSave(ISettingsInfo item, bool isAdd)
        {
            bool beforeIsChanged = _isChanged;
            bool beforeIsSaved = _isSaved;
            bool beforeIsAppliedButNotSaved = _appliedButNotSaved;
                                  
            bool hasChanged = false;
            if (isAdd)
            {
                var collection = _modifiableCacheObjects.SingleOrDefault(c => c.InfoType == item.InfoType);
                if(collection != null)
                {
                    // Adding to the collection can fire the collection-changed handler and mark
                    // the proxy dirty. The flags are restored below to undo that.
                    collection.Add(item);
                    hasChanged = true;
                }
            }
            else
            {
                // An update always counts as a change, even when Update finds equal data or no
                // cache object for the type, so the type is saved regardless.
                Update(item);
                hasChanged = true;
            }

            if(hasChanged)
            {
                SaveConfigInfoes(new List<Guid> { item.InfoType });
            }

            //to restore config state, (the calling viewmodel will apply the changes correctly)
            _isChanged = beforeIsChanged;
            _isSaved = beforeIsSaved;
            _appliedButNotSaved = beforeIsAppliedButNotSaved;

            return hasChanged;
        }

        /// <summary>
        /// Set this to true to stop status events while doing bulk work. The caller has to reset
        /// it, because nothing here turns it back off.
        /// </summary>
        public bool SuppressConfigChangeNotify { get { return _suppressConfigChangedNotify; } set { _suppressConfigChangedNotify = value; } }

        /// <summary>
        /// Applies all changes (with relinking and a status event), then has the host persist them,
        /// then marks everything clean and sends a second status event. A subscriber therefore sees
        /// Saved false, then Saved true.
        /// </summary>
        private void _Save(bool applyToHostOneByOne, bool doNotSetLastUpdated, Guid? userId = null)
        {
            _Apply(applyToHostOneByOne, userId);
            var watch = Stopwatch.StartNew();
            // If the host's Save throws, the flags stay in the applied-but-not-saved state that
            // _Apply left, and no second event is sent.
            _host.Save(doNotSetLastUpdated);

            _isChanged = false;
            _isSaved = true;
            _appliedButNotSaved = false;
            _SendStatus();

            _logger.Info("Save, time = " + watch.Elapsed.TotalSeconds);
        }

        /// <summary>
        /// Reverts any change since last save or the initialization.
        /// </summary>
        public void Revert()
        {
            // Only modifiable cache objects are reverted. Read-only ones have nothing to undo.
            foreach (var cacheObject in _modifiableCacheObjects)
            {
                cacheObject.Revert();
            }
            // Reverting restores earlier item instances, so the links to memberships, overviews,
            // perspectives and amplifiers have to be rebuilt.
            _Populate();

            _isChanged = false;
            // Reverting drops only edits that were not yet applied. If Apply ran since the last
            // Save, the host still holds unsaved changes, so IsSaved stays false. Otherwise it
            // returns to true.
            _isSaved = !_appliedButNotSaved;
            _SendStatus();
        }

        /// <summary>
        /// Status event with empty change lists, used when only the flags changed.
        /// </summary>
        private void _SendStatus()
        {
            _SendStatus(new ISettingsInfo[0],new ISettingsInfo[0],new ISettingsInfo[0]);
        }

        private void _SendStatus(IEnumerable<ISettingsInfo> toBeAddedOnHost, IEnumerable<ISettingsInfo> toBeModifiedOnHost, IEnumerable<ISettingsInfo> toBeDeletedOnHost)
        {
            // No event is raised without subscribers or while suppressed. Applied is the inverse
            // of IsChanged, so after an edit the event reports Applied false and Saved false.
            if (ConfigCacheStatusChanged != null && !_suppressConfigChangedNotify)
            {
                var info = new ConfigCacheEventArgs();
                info.Applied = !_isChanged;
                info.Saved = _isSaved;

                info.Added = toBeAddedOnHost;
                info.Modified = toBeModifiedOnHost;
                info.Deleted = toBeDeletedOnHost;
                try
                {
                    // Subscriber exceptions are logged and swallowed here, so a failing listener
                    // does not abort Apply, Save or Revert after the host has already been
                    // changed.
                    ConfigCacheStatusChanged(this, info);
                }
                catch (Exception ex)
                {
                    _logger.Error("Exception from event (ConfigCacheStatusChanged) subscriber.", ex);
                }
            }
        }

        /// <summary>
        /// Indicates if changes has been applied or not.
        /// </summary>
        public bool IsChanged { get { return _isChanged; } }

        /// <summary>
        /// Indicates if changes has been saved or not.
        /// </summary>
        public bool IsSaved { get { return _isSaved; } }

        /// <summary>
        /// Indicates if changes has been applied but not saved.
        /// </summary>
        public bool IsAppliedButNotSaved { get { return _appliedButNotSaved; } }

        /// <summary>
        /// Event that will notify of any changes to the ConfigCache.
        /// </summary>
        public event System.EventHandler<ConfigCacheEventArgs> ConfigCacheStatusChanged;

        #endregion

        #region iDisposable

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Dropping the subscribers first means no status event can fire while the proxy is
            // being torn down.
            ConfigCacheStatusChanged = null;
            _hasInitializedCache = false;
            
            // After disposal both lists and the host are null, so the instance cannot be
            // initialized or used again. Calling Update or Initialize would dereference null.
            if (_modifiableCacheObjects != null)
            {
                foreach (var item in _modifiableCacheObjects)
                {
                    item.Dispose();
                }
                _modifiableCacheObjects.Clear();
                _modifiableCacheObjects = null;
            }

            if (_readOnlyCacheObjects != null)
            {
                foreach (var item in _readOnlyCacheObjects)
                {
                    item.Dispose();
                }
                _readOnlyCacheObjects.Clear();
                _readOnlyCacheObjects = null;
            }
            // If the host is a WCF communication object, it is closed gracefully. When Close
            // throws, it is aborted instead so the channel is still released.
            var hostAsComObject = _host as ICommunicationObject;
            try
            {
                hostAsComObject?.Close();
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to close the config host comm object", ex);
                hostAsComObject?.Abort();
            }

            // Dispose is still called on the host after Close or Abort. Any error is logged rather
            // than thrown, so the vital signs collection below still gets disposed.
            if(_host != null)
            {
                try
                {
                    _host.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to dispose the config host", ex);
                }
            }
            _host = null;

            VitalSignsChannelsVisibleCollection.Dispose();
            VitalSignsChannelsVisibleCollection = null;
        }

        /// <summary>
        /// Replaces the cached item with the same unique id when its data differs, or adds the item
        /// when no cached item has that id. Nothing happens if the data is equal or no modifiable
        /// cache object handles the info type. Only a replace with setModified marks the proxy
        /// changed.
        /// </summary>
        public void Update(ISettingsInfo info, bool setModified = true)
        {
            var collection = _modifiableCacheObjects.SingleOrDefault(c => c.InfoType == info.InfoType);
            if (collection != null)
            {
                var oldItem = collection.GetInfo(info.UniqueId);
                if (oldItem != null && !info.IsDataEqualTo(oldItem))
                {
                    collection.Replace(oldItem, info, setModified);
                    //as we work with a working copy, setModified will actually only mark the item as changed and not change to true
                    //if it is edited directly in a viewmodel
                    if (setModified)
                    {
                        _isChanged = true;
                    }
                }
                else if(oldItem == null)
                {
                    _logger.Info("The Cache object does not exist in cache: " + info.InfoType);
                    // A missing item is added rather than rejected. The add goes through the
                    // collection, so the collection-changed handler can still mark the proxy
                    // dirty.
                    collection.Add(info);
                }
            }
        }

        /// <summary>
        /// ImportSetting, either add or replace single item into config
        /// </summary>
        /// <param name="srcItem"></param>
        /// <param name="destItem"></param>
        /// <returns></returns>
        /// <summary>
        /// Imports the item over the cached one with the same unique id, or adds it.
        /// </summary>
        public bool ImportSetting(ISettingsInfo srcItem)
        {
            // The null check comes before the lookup. With srcItem null, collection is null and
            // the null-conditional below skips GetInfo, so the overload simply returns false.
            var collection = srcItem == null ? null : _modifiableCacheObjects.SingleOrDefault(c => c.InfoType == srcItem.InfoType);
            return ImportSetting(srcItem, collection?.GetInfo(srcItem.UniqueId));
        }

        /// <summary>
        /// The editable items of the given settings areas (info types); with an id given, only
        /// the item of that unique id.
        /// </summary>
        public ISettingsInfo[] ExportSettings(Tuple<Guid, Guid?>[] settings)
        {
            // Each pair is an info type plus an optional unique id. For example, (LabelInfo, null)
            // yields every editable label, while (LabelInfo, some id) yields only the label whose
            // UniqueId equals that Guid's ToString text. Unknown info types add nothing, and
            // Distinct removes items that overlapping pairs would repeat.
            return settings.SelectMany(area =>
                    (_modifiableCacheObjects.SingleOrDefault(c => c.InfoType == area.Item1)?.EditableItems ?? Enumerable.Empty<ISettingsInfo>())
                    .Where(i => area.Item2 == null || i.UniqueId == area.Item2.Value.ToString()))
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// Items are imported one after another and the results are ignored. A null or unknown item
        /// is skipped and does not stop the rest.
        /// </summary>
        public void ImportSettings(ISettingsInfo[] settings)
        {
            foreach (var item in settings)
                ImportSetting(item);
        }

        /// <summary>
        /// Overwrites destItem with a clone of srcItem, or adds a clone when destItem is null.
        /// Returns false for a null source, an info type with no modifiable cache object, a source
        /// equal to the target, or any exception, which is logged.
        /// </summary>
        public bool ImportSetting(ISettingsInfo srcItem, ISettingsInfo destItem)
        {
            if(srcItem == null)
            {
                return false;
            }
            var targetCacheObject = _modifiableCacheObjects.SingleOrDefault(s => s.InfoType == srcItem.InfoType);
            if(targetCacheObject == null)
            {
                return false;
            }

            try
            {
                //replace/update
                if (destItem != null)
                {
                    // Equality uses Equals here, while Update uses IsDataEqualTo, so whether an
                    // import is skipped depends on how each type defines Equals.
                    if (srcItem.Equals(destItem))
                    {
                        return false;
                    }
                    //handle Label rename
                    if (destItem is Label && !((Label)destItem).Name.Equals(((Label)srcItem).Name))
                    {
                        Label item = (Label)srcItem.Clone();
                        item.Name = ((Label)destItem).Name;
                        // A clone is stored, and the replace is marked as modified, so the cache
                        // never shares an instance with the caller.
                        targetCacheObject.Replace(destItem, (ISettingsInfo)item.Clone(), true);
                    }
                    else 
                    {
                        targetCacheObject.Replace(destItem, (ISettingsInfo)srcItem.Clone(), true);
                    }
                    _isChanged = true;
                    _logger.Info("ImportSetting - " + srcItem.GetType().Name + " '" + srcItem.Name + "' changed");
                }
                //add
                else
                {
                    // The added item is a clone too, so later edits to srcItem do not reach the
                    // cache.
                    targetCacheObject.Add((ISettingsInfo)srcItem.Clone());
                    _isChanged = true;
                    _logger.Info("ImportSetting - " + srcItem.GetType().Name + " '" + srcItem.Name + "' added");
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("ImportSetting error", ex);
                return false;
            }
        }

        #endregion

        public CacheItemsCollection<PhoticProgram> PhoticPrograms { get { return _photicPrograms.CacheCollection; } }

        public CacheItemsCollection<PhoticProgram> PhoticProgramsEditable { get { return _photicPrograms.EditableCollection; } }

        /// <summary>
        /// Maps an info type to the perspective properties it can affect. Perspective changes, and
        /// any type not listed (labels or transformations, for example), map to All.
        /// </summary>
        private PerspectiveChangedProperties _InfoTypeToPerspectiveChanged(Guid guid)
        {
            if (guid == InfoTypes.PerspectiveInfo)
            {
                return PerspectiveChangedProperties.All;
            }
            else if (guid == InfoTypes.MontageInfo)
            {
                return PerspectiveChangedProperties.Montage |
                PerspectiveChangedProperties.AvailableMontages |
                PerspectiveChangedProperties.AcquireMontage;
            }
            else if (guid == InfoTypes.AllChannelInfo)
            {
                return PerspectiveChangedProperties.AllChannelControl | 
                PerspectiveChangedProperties.AcquireAllChannelControl;
            }
            else if (guid == InfoTypes.AmplifierSetup)
            {
                return PerspectiveChangedProperties.AmplifierSetup;
            }
            else if (guid == InfoTypes.DisplayInfo)
            {
                return PerspectiveChangedProperties.Timebase |
                PerspectiveChangedProperties.AcquireTimebase;
            }
            else if (guid == InfoTypes.EventPaletteInfo)
            {
                return PerspectiveChangedProperties.EventPalette |
                PerspectiveChangedProperties.AcquireEventPalette;
            }
            else if (guid == InfoTypes.OverviewSetupInfo || guid == InfoTypes.OverviewInfo)
            {
                return PerspectiveChangedProperties.OverviewSetup;
            }
            else if (guid == InfoTypes.LayoutInfo)
            {
                return PerspectiveChangedProperties.Layout;
            }
            else
            {
                return PerspectiveChangedProperties.All;
            }
        }

        /// <summary>
        /// Builds a perspective, either empty or duplicated from args.SourcePerspective. It fills
        /// in a label system, layouts, an amplifier setup for acquire perspectives, and the allowed
        /// user groups. It adds the perspective and any items it needs to the editable collections
        /// and returns it, leaving them pending until Apply or Save.
        /// </summary>
        public Perspective CreateNewPerspective(CreateNewPerspectiveArgs args)
        {
            Perspective perspective = null;
            if (args.SourcePerspective == null)
            {
                //Empty
                Guid id = Guid.NewGuid();

                perspective = new Perspective(id, Enumerable.Empty<System.Guid>());
                perspective.Name = args.Name;
                perspective.PerspectiveTypeId = args.PerspectiveTypeId;
                perspective.AllChannelControl = new AllChannelControl(id);
                perspective.Timebase = new Timebase();
                // EventPalettes has to hold at least one palette, because First throws on an empty
                // collection. The palette that comes first by name becomes the default.
                System.Guid foundEventPaletteId = EventPalettes.OrderBy(x => x.Name).First().EventPaletteId;
                perspective.EventPaletteId = foundEventPaletteId;
                if (args.PerspectiveTypeId == PerspectiveTypes.Acquire)
                {
                    perspective.OperatorViewEventPaletteId = foundEventPaletteId;
                    perspective.PatientViewEventPaletteId = foundEventPaletteId;
                }
                // A new perspective always offers the input and as-recorded montages and starts on
                // the as-recorded one.
                perspective.MontageIds = perspective.MontageIds.Concat(new[] { Montage.InputMontageId, Montage.AsRecordedMontageId }).ToArray();
                perspective.MontageId = Montage.AsRecordedMontageId;               
            }
            else
            {
                // The duplicate brings its own overview setup and layouts, and they are added to
                // the editable collections as new items. Overview montages are added only when no
                // editable montage has the same id.
                perspective = args.SourcePerspective.Duplicate() as Perspective;
                perspective.Name = args.Name;
                perspective.ClearPermittedUserGroups();               
                perspective.PopulateUserGroups(args.AllowedGroups);
                if(perspective.OverviewSetup != null)
                {
                    OverViewSetupsEditable.Add(perspective.OverviewSetup);
                    foreach (Overview overview in perspective.OverviewSetup.Overviews)
                    {
                        if (overview.Montage != null)
                        {
                            var existingMontage = MontagesEditable.FirstOrDefault(x => x.MontageId == overview.Montage.MontageId);
                            if (existingMontage == null)
                            {
                                MontagesEditable.Add(overview.Montage);
                            }
                        }
                    }
                }
                if(perspective.Layout != null)
                {
                    LayoutsEditable.Add(perspective.Layout);
                }
                if(perspective.SecondLayout != null)
                {
                    LayoutsEditable.Add(perspective.SecondLayout);
                }
            }

            // With no label system set, the ten-twenty system is used if cached, and the first
            // cached label system otherwise.
            if (perspective.LabelSystemId == System.Guid.Empty)
            {
                System.Guid tenTwentyLS = ralvaTra.Signum.Data.LabelSystems.TenTwenty;
                LabelSystem originalLabelSystem = LabelSystems.FirstOrDefault(ls=>ls.LabelSystemId == tenTwentyLS);
                if(originalLabelSystem == null)
                {
                    originalLabelSystem = LabelSystems.First();
                }

                if(originalLabelSystem != null)
                {
                    perspective.LabelSystemId = originalLabelSystem.LabelSystemId;
                }
            }

            // A missing layout is made as a clone of the default layout with a fresh id, named
            // after the perspective. For a perspective named "Sleep", this gives "Sleep:Layout"
            // and, below, "Sleep:SecondLayout".
            if (perspective.LayoutId == System.Guid.Empty)
            {
                // For world backwards compatlibility (setdefaultdata creates P300 layout) - when world v6 comes this empty check can be dropped
                Layout layout = Tools.Clone(LayoutsEditable.SingleOrDefault(x => x.LayoutId == Parameters.DefaultLayoutId));
                layout.LayoutId = Guid.NewGuid();
                layout.Name = perspective.Name + ":Layout";
                LayoutsEditable.Add(layout);
                perspective.LayoutId = layout.LayoutId;
            }

            if (perspective.SecondLayoutId == System.Guid.Empty)
            {
                // For world backwards compatlibility (setdefaultdata creates P300 layout) - when world v6 comes this empty check can be dropped
                Layout secondLayout = Tools.Clone(LayoutsEditable.SingleOrDefault(x => x.LayoutId == Parameters.DefaultLayoutId));
                secondLayout.LayoutId = Guid.NewGuid();
                secondLayout.Name = perspective.Name + ":SecondLayout";
                LayoutsEditable.Add(secondLayout);
                perspective.SecondLayoutId = secondLayout.LayoutId;
            }

            // AmplifierSetup only must exist if Aqcuire perspective type
            if (perspective.IsAcquirePerspectiveType)
            {
                
                // A missing template, or one with an empty id, gives a blank setup for
                // args.Amplifier. Otherwise a new setup is built from the template. Either way it
                // is named after the perspective and added to the editable setups.
                if (args.AmplifierSetup == null || args.AmplifierSetup?.AmplifierSetupId == Guid.Empty)
                {
                    perspective.AmplifierSetup = AmplifierSetup.NewBlankAmplifierSetup(args.Amplifier, perspective.Name) ;
                }
                else
                {
                    var newAmplifierSetup = AmplifierSetup.CreateNewFromTemplate(args.AmplifierSetup, perspective.Name);
                    perspective.AmplifierSetup = newAmplifierSetup;
                }
                AmplifierSetupsEditable.Add(perspective.AmplifierSetup);
            }
            if (perspective.UserGroups != null)
            {
                // The groups are copied to an array first, so that removing from UserGroups while
                // iterating is allowed. After this loop only args.AllowedGroups remain.
                foreach (var userGroup in perspective.UserGroups.ToArray())
                {
                    perspective.UserGroups.Remove(userGroup);
                }
            }
            foreach (var userGroup in args.AllowedGroups)
            {
                perspective.UserGroups.Add(userGroup);
            }

            // Populate runs before the perspective is added, so it is already linked when it
            // appears in PerspectivesEditable.
            perspective.Populate(this);

            PerspectivesEditable.Add(perspective);

            return perspective;

        }

        /// <summary>
        /// Returns the host's last-updated records, keeping only those whose perspective is in the
        /// editable collection and copying that perspective's type onto each record. A null reply
        /// gives an empty array.
        /// </summary>
        public PerspectiveLastUpdated[] GetPerspectivesLastUpdated()
        {
            try
            {
                var data = _host.GetConfigInfo(InfoTypes.PerspectiveLastUpdatedInfo);
                var infoes = data?.Cast<PerspectiveLastUpdated>().ToArray();

                var finalResult = new List<PerspectiveLastUpdated>();

                if (infoes != null)
                {
                    foreach (var item in infoes)
                    {
                        var perspective = PerspectivesEditable.FirstOrDefault(p => p.PerspectiveId == item.PerspectiveId);
                        if (perspective != null)
                        {
                            item.PerspectiveTypeId = perspective.PerspectiveTypeId;
                            finalResult.Add(item);
                        }
                    }
                }

                return finalResult.ToArray();
            }
            catch (Exception ex)
            {
                // A host that does not know this info type reports an "Unrecognized info" error.
                // In that case the method returns null rather than throwing, and other errors are
                // rethrown.
                if (ex.Message.Contains("Unrecognized info"))
                {
                    return null;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Collects editable amplifier setups, label systems and montages that refer to the label
        /// by name, compared without case, in that order. An item appears once for each collection
        /// it matches in.
        /// </summary>
        public ISettingsInfo[] GetConfigObjectsUsingLabel(Label label)
        {
            var returnedValues = new List<ISettingsInfo>();

            returnedValues.AddRange(AmplifierSetupsEditable.Where(s => s.Channels.Select(c => c.Name.ToLower()).Contains(label.Name, StringComparer.OrdinalIgnoreCase)));
            returnedValues.AddRange(LabelSystemsEditable.Where(ls => ls.SystemLabelNames.Contains(label.Name, StringComparer.OrdinalIgnoreCase)));
            returnedValues.AddRange(MontagesEditable.Where(m => m.AllLabels.Contains(label.Name, StringComparer.OrdinalIgnoreCase)));
            return returnedValues.ToArray();
        }

        /// <summary>
        /// Filter handler for a WPF CollectionViewSource. It hides a ConfigItem only when an
        /// editable amplifier with the same id has the ForProductionOnly option, and it accepts
        /// every other item.
        /// </summary>
        public void FilterAmplifierNotForProduction(object sender, System.Windows.Data.FilterEventArgs e)
        {
            var item = e.Item as ConfigItem;
            bool accepted = true;
            if (item != null && AmplifiersEditable != null)
            {
                var ampDesc = AmplifiersEditable.FirstOrDefault(a => a.AmplifierDescriptionId == item.Id);
                if (ampDesc != null)
                {
                    AmplifierOptions options = (AmplifierOptions)ampDesc.AmplifierOptions;
                    accepted = !options.HasFlag(AmplifierOptions.ForProductionOnly);
                }
            }
            e.Accepted = accepted;
        }

        /// <summary>
        /// Stamps the user as last updater on changed and added perspectives or montages of the
        /// given cache object. Deleted items are not stamped, and other info types are ignored.
        /// </summary>
        private void _AddLoggedInUserToChangedItem(ICacheObject cacheObject, Guid? userId)
        {
            // Got problem that in OR when changing perspective, set back the last selected user from config share
            // Also get intermittently problems that perspective has changed in the config and trying to replace an item that is not existing with no collection errors.

            try
            {
                if(cacheObject == null || userId == null)
                {
                    return;
                }
                if(cacheObject.InfoType == InfoTypes.PerspectiveInfo)
                {
                    foreach (Perspective persp in cacheObject.Changed)
                    {
                        _logger.Debug("Updating LastUpdatedUserId for " + persp.Name);
                        persp.LastUpdatedUserId = userId;
                    }
 
                    foreach (Perspective persp in cacheObject.Added)
                    {
                        _logger.Debug("Updating LastUpdatedUserId for " + persp.Name);
                        persp.LastUpdatedUserId = userId;
                    }
                }
                else if (cacheObject.InfoType == InfoTypes.MontageInfo)
                {
                    foreach (Montage montage in cacheObject.Changed)
                    {
                        _logger.Debug("Updating LastUpdatedUserId for " + montage.Name);
                        montage.LastUpdatedUserId = userId;
                    }
                    foreach (Montage montage in cacheObject.Added)
                    {
                        _logger.Debug("Updating LastUpdatedUserId for " + montage.Name);
                        montage.LastUpdatedUserId = userId;
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a stamping failure does not stop
                // _ApplyToHost from applying the changes.
                _logger.Error(ex);
            }
        }
    }
}
