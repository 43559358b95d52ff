/*
 * Holds an in-memory copy of configuration objects read from the config database, one cache per
 * instance id, and tracks edits until they are written back. The static factories keep instances
 * in a shared dictionary keyed by that id. A new cache loads objects through a ConfigDomain,
 * converts them to settings infos and drops the ones the current user may not see. Apply and
 * Delete only change the list and each entry's state (Added, Modified or Deleted). Apply also
 * raises ConfigCacheChanged. Save and SaveConfigInfoes send every non-Original entry to the
 * database and then reset the states. Dispose clears the cache and removes it from the dictionary.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.LittleHelper.Extensions;
using ralvaTra.Signum.Server.Data;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using Toolbox.Utils.ExtensionMethods;
using Label = ralvaTra.Signum.Data.Label;
using Montage = ralvaTra.Signum.Data.Montage;

namespace ralvaTra.Signum.Server
{
    public class ConfigCache : IConfigCache, IDisposable
    {
        static ILog _logger = LogManager.GetLogger(typeof(ConfigCache));
        /// <summary>
        /// Process-wide registry shared by every caller; GetInstance, GetPartialInstance,
        /// ChangeInstanceId and Dispose are the only code that adds, replaces or removes entries
        /// here.
        /// </summary>
        private static ConcurrentDictionary<Guid, ConfigCache> _instances = new ConcurrentDictionary<Guid, ConfigCache>();
        /// <summary>
        /// Only the info types in this array may go through SaveConfigInfoes; it currently holds
        /// just AmplifierUnitInfo.
        /// </summary>
        protected static Guid[] _allowedToSaveBySaveConfigInfoes = new Guid[] { InfoTypes.AmplifierUnitInfo };
        /// <summary>
        /// Every loaded or applied info together with its change state. Deleted entries stay in
        /// this list until a save removes them.
        /// </summary>
        private List<CacheItem> _cacheItems;
        private Guid _instanceId;
        private readonly string _connectionString;
        /// <summary>
        /// Labels held back from the cache until an applied montage or label system refers to them;
        /// _AddExamLabelsToCache moves matching ones into _cacheItems and out of this collection.
        /// </summary>
        private LabelCollection _exclusiveExamLabels;
        /// <summary>
        /// Gets the cached instance with the given id, or creates one that loads
        /// only the selected InfoTypes.
        /// </summary>
        public static ConfigCache GetPartialInstance(Guid instanceId, Guid[] loadOnlyInfoTypes
            , IUserInfo currentUser = null, string connectionString = null)
        {
            // Unlike the other parameters, the type list is required; the null check runs before
            // the registry lookup, so it applies even when the cache already exists.
            if (loadOnlyInfoTypes == null)
            {
                throw new ArgumentNullException("Must supply InfoTypes to load");
            }
            ConfigCache instance;
            // An existing instance is returned as it is, ignoring loadOnlyInfoTypes. A cache first
            // built in full, or with other types, is not reloaded.
            if (_instances.ContainsKey(instanceId))
            {
                instance = _instances[instanceId];
            }
            else
            {
                // Passing false skips the full load in the constructor, so only the selected types
                // are loaded before the permission filter runs.
                instance = new ConfigCache(instanceId, currentUser, connectionString, false);
                instance._LoadPartialCache(loadOnlyInfoTypes);
                instance._RemoveUnpermittedEntities(currentUser);
                _instances.TryAdd(instanceId, instance);
            }
            return instance;
        }
        /// <summary>
        ///  Gets the cached instance with the given id, or creates one
        ///  with the full cache loaded.
        /// </summary>
        public static ConfigCache GetInstance(Guid instanceId
            , IUserInfo currentUser = null, string connectionString = null)
        {
            ConfigCache instance;
            // Same lookup as GetPartialInstance, but a new instance gets every supported type
            // through the constructor's full load, and the build time is logged in seconds.
            if (_instances.ContainsKey(instanceId))
            {
                instance = _instances[instanceId];
            }
            else
            {
                DateTime started = DateTime.Now;
                instance = new ConfigCache(instanceId, currentUser, connectionString);
                DateTime done = DateTime.Now;
                _logger.Info("Getting New Instance of ConfigCache, time spent = " + (done.Subtract(started).TotalSeconds).ToString() + "seconds");
                _instances.TryAdd(instanceId, instance);
            }
            return instance;
        }
        /// <summary>
        /// Sets only the id and leaves _cacheItems null, so a derived class must fill the list
        /// before any member that reads it is called.
        /// </summary>
        protected ConfigCache(Guid instanceId)
        {
            _instanceId = instanceId;
        }
        /// <summary>
        ///  Initializes a new instance of the <see cref="ConfigCache" /> class
        ///  with a selected instance.
        /// </summary>
        /// <param name="instanceId">The instance id.</param>
        private ConfigCache(Guid instanceId, IUserInfo currentUser, string connectionString = null, bool loadAndPrepareFullCache = true)
        {
            try
            {
                _connectionString = connectionString;
                _instanceId = instanceId;
            }
            catch (ArgumentNullException ex)
            {
                _logger.Error("Config Database not found or not set!", ex);
                throw new ConfigSettingsNotFoundException();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
            // The partial factory passes false here and does its own loading and filtering
            // afterwards. The full path loads first and filters second, because filtering works on
            // the loaded list.
            if (loadAndPrepareFullCache)
            {
                _LoadCache();
                _RemoveUnpermittedEntities(currentUser);
            }
        }
        private ConfigDomain _GetConfigDomain()
        {
            // A new domain is created for each call and every caller disposes it with using.
            // Without an explicit connection string, the shared config connection string is used.
            return new ConfigDomain(_connectionString ?? ConnectionStringHelper.ConfigConnectionString);
        }
        private void _LoadPartialCache(Guid[] InfoTypesToLoad = null)
        {
            try
            {
                // Replacing the list discards any pending Added, Modified or Deleted entries, so
                // RefreshAll also throws away unsaved edits.
                _cacheItems = new List<CacheItem>();
                List<ICfgBase> cfgObjects = new List<ICfgBase>();

                using (ConfigDomain dom = _GetConfigDomain())
                {
                    // Counts how many known types were requested. A null list selects every block,
                    // while a list containing only unknown types, or an empty list, leaves count
                    // at 0.
                    int count = 0;

                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.PerspectiveInfo))
                    {
                        cfgObjects.AddRange(dom.GetCfgPerspectives());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.EventTypeInfo))
                    {
                        cfgObjects.AddRange(dom.GetCfgEventTypes());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.EventPaletteInfo))
                    {
                        cfgObjects.AddRange(dom.GetCfgEventPalettes());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.EventCategoryInfo))
                    {
                        cfgObjects.AddRange(dom.GetCfgEventCategories());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.EventPriorityInfo))
                    {
                        cfgObjects.AddRange(dom.GetCfgEventPriorities());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.LabelInfo))
                    {
                        cfgObjects.AddRange(dom.GetCfgLabels());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.MontageInfo))
                    {
                        cfgObjects.AddRange(dom.GetCfgMontages());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.TransformationInfo))
                    {
                        cfgObjects.AddRange(dom.GetCfgTransformations());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.LabelSystemInfo))
                    {
                        cfgObjects.AddRange(dom.GetCfgLabelSystems());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.SensorTypeInfo))
                    {
                        cfgObjects.AddRange(dom.GetCfgSensorTypes());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.MeasurementToolInfo))
                    {
                        cfgObjects.AddRange(dom.GetCfgMeasurementTools());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.AmplifierSetup))
                    {
                        cfgObjects.AddRange(dom.GetCfgAmplifierSetups());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.AmplifierDescription))
                    {
                        cfgObjects.AddRange(dom.GetCfgAmplifiers());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.OverviewSetupInfo))
                    {
                        cfgObjects.AddRange(dom.GetCfgOverviewSetups());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.LayoutInfo))
                    {
                        cfgObjects.AddRange(dom.GetCfgLayouts());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.PhoticProgram))
                    {
                        cfgObjects.AddRange(dom.GetCfgPhoticPrograms());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.PanelItem))
                    {
                        cfgObjects.AddRange(dom.GetCfgPanelItems());
                        count++;
                    }
                    if (InfoTypesToLoad == null || InfoTypesToLoad.Contains(InfoTypes.AmplifierUnitInfo))
                    {
                        cfgObjects.AddRange(dom.GetAmplifierUnitInfos());
                        count++;
                    }
                    // For example, a list holding only PerspectiveLastUpdatedInfo matches no block
                    // and ends here with NotSupportedException.
                    if (count == 0)
                    {
                        throw new NotSupportedException("Partial Load not supported for supplied InfoType");
                    }
                    // The palette event order is read once for all palettes and matched to each
                    // palette afterwards, instead of being queried per palette.
                    PaletteEventTypeOrder[] paletteEventsOrder = dom.GetPaletteEventsOrderSP();

                    foreach (ICfgBase cfgBase in cfgObjects)
                    {
                        // Every loaded object starts as Original, so it is not written back until
                        // it is applied or deleted.
                        CacheItem cacheItem = new CacheItem(cfgBase.ConvertToInfo(), CacheItemState.Original);
                        if (cacheItem.info.InfoType == InfoTypes.EventPaletteInfo)
                        {
                            _StoreEventsOrderInPalette(cacheItem.info as EventPalette, paletteEventsOrder);
                        }
                        _cacheItems.Add(cacheItem);
                    }
                    // Global parameters are added on every load, whatever types were requested.
                    _cacheItems.Add(new CacheItem(dom.GetGlobalParameters(), CacheItemState.Original));
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }
        private void _LoadCache()
        {
            _LoadPartialCache();
        }
        private void _StoreEventsOrderInPalette(EventPalette palette, PaletteEventTypeOrder[] paletteEventsOrder)
        {
            // Rows are matched on palette id and kept in the order the stored procedure returned
            // them. The palette's previous order is cleared even when no rows match, leaving it
            // empty.
            List<PaletteEventTypeOrder> order = paletteEventsOrder.Where(peo => peo.EventPaletteId == palette.EventPaletteId).ToList();
            palette.EventTypeOrder.Clear();
            foreach (PaletteEventTypeOrder paletteEventOrder in order)
            {
                palette.EventTypeOrder.Add(new EventTypeOrder(paletteEventOrder.EventTypeId, paletteEventOrder.Order));
            }
        }
        public void SetExclusiveExamLabels(LabelCollection labels)
        {
            _exclusiveExamLabels = labels;
        }
        public void Apply(ISettingsInfo info)
        {
            try
            {
                // The as-recorded montage is never applied through this public path. The internal
                // user-group code calls _Apply directly to change it.
                if (info.UniqueId == Montage.AsRecordedMontageId.ToString())
                {
                    return;
                }
                // Exam labels are moved into the cache before the montage or label system itself
                // is stored. Subscribers are notified only after both steps.
                _AddExamLabelsToCache(info);
                _Apply(info);
                _SendConfigCacheChanged(info);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public void ApplyConfigInfos(ISettingsInfo[] infos)
        {
            try
            {
                if (infos == null)
                {
                    _logger.Error("ApplyConfigInfos called with 'infos' array = null.");
                }
                // Each item follows the same steps as Apply and raises its own change event, so
                // subscribers see one notification per applied info.
                _logger.Info("ApplyConfigInfos called, item count = " + infos?.Count());
                var stopw = System.Diagnostics.Stopwatch.StartNew();
                foreach (var info in infos)
                {
                    if (info.UniqueId == Montage.AsRecordedMontageId.ToString())
                    {
                        continue;
                    }
                    _logger.Info("Apply settings Info of type " + info.GetType().Name);
                    _AddExamLabelsToCache(info);
                    _Apply(info);
                    _SendConfigCacheChanged(info);
                }
                _logger.Info("ApplyConfigInfos, item count = " + infos.Count() + ", time = " + stopw.Elapsed.TotalSeconds.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void _Apply(ISettingsInfo info)
        {
            // Matching is by UniqueId only. An info whose id is already cached replaces that
            // entry, otherwise it is added as new.
            CacheItem item = _cacheItems.FirstOrDefault(cacheItem => { return cacheItem.info.UniqueId == info.UniqueId; });
            if (item == null)
            {
                CacheItem cacheItem = new CacheItem(info, CacheItemState.Added);
                _SetItem(null, cacheItem);
            }
            else
            {
                _SetItem(item, new CacheItem(info, CacheItemState.Modified));
            }
        }
        /// <summary>
        /// Check if exclusive exam labels are part of a new or modified montage or label system.
        /// If so remove them from the exclusive exam labels and add them to the cache.
        /// </summary>
        /// <param name="info">new or modified montage or label system.</param>
        private void _AddExamLabelsToCache(ISettingsInfo info)
        {
            // Only montages and label systems can use exam labels. Every other type passes through
            // unchanged.
            if (info.InfoType != InfoTypes.MontageInfo && info.InfoType != InfoTypes.LabelSystemInfo)
            {
                return;
            }
            List<string> exclusiveExamLabels = new List<string>();
            // A null label collection gives an empty sequence, so nothing is moved.
            IEnumerable<string> configLabels = _exclusiveExamLabels?.Select(l => l.Name) ?? new string[] { };
            if (info.InfoType == InfoTypes.MontageInfo)
            {
                // Labels are collected from every combination of every trace. Intersect removes
                // duplicates: with exclusive labels {"A","B"} and combination labels "A","A","C",
                // only "A" is moved, and only once.
                IEnumerable<string> montageLables = (info as Montage).Traces.SelectMany(t => t.Combinations.Select(c => c.LabelName));
                exclusiveExamLabels.AddRange(configLabels.Intersect(montageLables));
            }
            else if (info.InfoType == InfoTypes.LabelSystemInfo)
            {
                LabelSystem labelSystem = info as LabelSystem;
                exclusiveExamLabels.AddRange(configLabels.Intersect(labelSystem.SystemLabelNames));
            }

            foreach (string labelName in exclusiveExamLabels)
            {
                // Intersect compares names exactly, while this lookup ignores case. Removing the
                // label afterwards stops a later montage that uses it from adding it a second
                // time.
                Label label = _exclusiveExamLabels.First(l => l.Name.EqualsOrdinalIgnoreCase(labelName));
                _cacheItems.Add(new CacheItem(label, CacheItemState.Added));
                _exclusiveExamLabels.Remove(label);
            }
        }
        public void Save(bool doNotSetLastUpdated = false)
        {
            try
            {
                // Deferred query of every entry that is Added, Modified or Deleted. It is handed
                // to the domain, which writes the pending changes.
                IEnumerable<CacheItem> changedCacheItems = _cacheItems.Where(c => { return c.state != CacheItemState.Original; });
                using (ConfigDomain domain = _GetConfigDomain())
                {
                    domain.Save(changedCacheItems);
                }
                // ToArray takes a snapshot, so the loop can remove Deleted entries from the list
                // it is reading.
                foreach (CacheItem item in _cacheItems.Where(item => { return item.state == CacheItemState.Deleted; }).ToArray())
                {
                    _cacheItems.Remove(item);
                }
                // After a successful save, all remaining entries count as unchanged. If
                // domain.Save throws, nothing is removed and no state is reset.
                foreach (CacheItem item in _cacheItems)
                {
                    item.state = CacheItemState.Original;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }
        protected bool _IsAllowedToSaveBySaveConfigInfoes(Guid infoType)
        {
            // True when infoType appears at least once in _allowedToSaveBySaveConfigInfoes.
            return _allowedToSaveBySaveConfigInfoes.Count(a => { return a == infoType; }) >= 1;
        }
        /// <summary>
        /// Works only for the info types listed in _allowedToSaveBySaveConfigInfoes
        /// </summary>
        /// <param name="infoTypes"></param>
        public void SaveConfigInfoes(List<Guid> infoTypes)
        {
            // Every requested type is checked before anything is saved, so one type that is not
            // allowed stops the whole call with no database write.
            foreach (Guid infoType in infoTypes)
            {
                if (!_IsAllowedToSaveBySaveConfigInfoes(infoType))
                {
                    throw new Exception($"InfoType '{infoType.ToString()}' is not allowed to save using SaveConfigInfoes");
                }
            }
            try
            {
                // Same as Save but limited to the requested types; entries of other types keep
                // their pending state.
                IEnumerable<CacheItem> changedCacheItems = _cacheItems.Where(c => { return infoTypes.Contains(c.info.InfoType) && c.state != CacheItemState.Original; });
                using (ConfigDomain domain = _GetConfigDomain())
                {
                    domain.Save(changedCacheItems);
                }
                foreach (CacheItem item in _cacheItems.Where(item => infoTypes.Contains(item.info.InfoType) && item.state == CacheItemState.Deleted).ToArray())
                {
                    _cacheItems.Remove(item);
                }
                // The query is deferred, so this loop runs it again over the list after the
                // deleted entries are gone, and resets only the remaining changed entries of the
                // requested types.
                foreach (CacheItem item in changedCacheItems)
                {
                    item.state = CacheItemState.Original;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }
        public void Delete(ISettingsInfo info)
        {
            try
            {
                // Deletion only marks the entry. GetConfigInfo keeps returning it until a save
                // removes it, and an unknown id is ignored.
                _DeleteItem(info.UniqueId);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }
        public ISettingsInfo[] GetConfigInfo(Guid infoType)
        {
            ISettingsInfo[] configInfoes;
            try
            {
                // Perspective last-updated data is never cached. It is read from the database on
                // every call.
                if (infoType == InfoTypes.PerspectiveLastUpdatedInfo)
                {
                    using (ConfigDomain dom = _GetConfigDomain())
                    {
                        return dom.GetPerspectivesLastUpdated().ToArray();
                    }
                }
                // Returns the cached infos of one type in list order, including entries marked
                // Deleted, or an empty array when none match.
                configInfoes = _cacheItems.Where(i => { return i.info.InfoType == infoType; }).Select(i => { return i.info; }).ToArray();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
            return configInfoes;
        }
        private void _SetItem(CacheItem oldItem, CacheItem cacheItem)
        {
            try
            {
                // Carries over the change state when an entry is replaced. A new entry is Added,
                // an Original entry becomes Modified, and any other state stays as it was. For
                // example, re-applying an info added since the last save keeps it Added, so the
                // database still gets an insert rather than an update.
                cacheItem.state = CacheItemState.Added;
                if (oldItem != null)
                {
                    if (oldItem.state == CacheItemState.Original)
                    {
                        cacheItem.state = CacheItemState.Modified;
                    }
                    else
                    {
                        cacheItem.state = oldItem.state;
                    }
                    // The old entry is removed and the new one appended at the end, so replacing
                    // an entry moves it to the back of the list.
                    _cacheItems.Remove(oldItem);
                }
                _cacheItems.Add(cacheItem);
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void _DeleteItem(string cacheItemId)
        {
            CacheItem item = _cacheItems.Where(i => { return i.info.UniqueId == cacheItemId; }).FirstOrDefault();
            if (item == null)
            {
                return;
            }
            // The entry stays in _cacheItems so Save can pass the deletion to the domain before
            // removing it.
            item.state = CacheItemState.Deleted;
        }
        public event System.EventHandler<ConfigCacheChangedEventArgs> ConfigCacheChanged;
        private void _SendConfigCacheChanged(ISettingsInfo info)
        {
            // Handlers run synchronously on the thread that applied the change.
            if (ConfigCacheChanged != null)
            {
                ConfigCacheChanged.Invoke(this, new ConfigCacheChangedEventArgs(info));
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes the cached infos that implement IDisposable, empties the list, drops all
        /// subscribers and unregisters the id, so a later GetInstance with the same id builds a new
        /// cache.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // get rid of managed resources
                foreach (CacheItem cacheItem in _cacheItems)
                {
                    if (cacheItem.info is System.IDisposable)
                    {
                        (cacheItem.info as System.IDisposable).Dispose();
                    }
                }
                _cacheItems.Clear();
                ConfigCacheChanged = null;
                if (_instances.ContainsKey(_instanceId))
                {
                    ConfigCache cache;
                    _instances.TryRemove(_instanceId, out cache);
                }
            }
        }
        private void _RemoveUnpermittedEntities(IUserInfo currentUser)
        {
            // A null user or an administrator keeps every loaded entry.
            if (currentUser == null || currentUser.Admin)
            {
                return;
            }
            // Non-admin users keep the overview montage even without permission
            var cacheItems = _cacheItems.Where(i => i.info is IMembershipInfo && !(i.info as IMembershipInfo).IsUserAllowed(currentUser)).ToList();

            // The matches were copied with ToList above, so entries can be removed from
            // _cacheItems while looping.
            foreach (CacheItem cacheItem in cacheItems)
            {
                if (cacheItem.info.InfoType == InfoTypes.MontageInfo)
                {
                    if ((cacheItem.info as Montage).DisplayId != ContextTypes.MontageTypeId.OverviewMontage)
                    {
                        _cacheItems.Remove(cacheItem);
                    }
                }
                else
                {
                    _cacheItems.Remove(cacheItem);
                }
            }
        }
        /// <summary>
        /// Each of the two steps ends with its own Save, so a call writes to the database twice.
        /// Any other pending edits in the cache are written as well.
        /// </summary>
        public void UserGroupsModified(UserGroup userGroup, bool added = true)
        {
            _AddOrRemoveUserGroupToDefaultPerspective(userGroup, added);
            _AddOrRemoveUserGroupToAsRecordedMontage(userGroup, added);
        }
        private void _AddOrRemoveUserGroupToDefaultPerspective(UserGroup userGroup, bool add)
        {
            Guid id;
            // SingleOrDefault throws if more than one cached entry has the reader perspective id.
            Perspective defaultPerspective = _cacheItems.SingleOrDefault(c => { return Guid.TryParse(c.info.UniqueId, out id) && id == Perspective.ReaderPerspectiveId; })?.info as Perspective;
            if (add)
            {
                if (defaultPerspective != null)
                {
                    defaultPerspective.UserGroups.Add(userGroup);
                    _Apply(defaultPerspective);
                }
                else
                {
                    // Without a reader perspective, the group is added to the first Review
                    // perspective and the first Acquire perspective by name instead.
                    _AddOrRemoveUserGroupToPerspective(userGroup, PerspectiveTypes.Review, true);
                    _AddOrRemoveUserGroupToPerspective(userGroup, PerspectiveTypes.Acquire, true);
                }
            }
            else //Remove
            {
                if (defaultPerspective != null)
                {
                    defaultPerspective.UserGroups.Remove(userGroup);
                    _Apply(defaultPerspective);
                }
                else
                {
                    _AddOrRemoveUserGroupToPerspective(userGroup, PerspectiveTypes.Review, false);
                    _AddOrRemoveUserGroupToPerspective(userGroup, PerspectiveTypes.Acquire, false);
                }
            }
            //Save to domain
            Save();
        }
        private void _AddOrRemoveUserGroupToAsRecordedMontage(UserGroup userGroup, bool add)
        {
            Guid id; //as recorded
            // Single requires exactly one as-recorded montage in the cache. A partial cache loaded
            // without montages throws InvalidOperationException here.
            ralvaTra.Signum.Data.Montage asRecordedMontage = _cacheItems.Single(c => { return Guid.TryParse(c.info.UniqueId, out id) && id == Montage.AsRecordedMontageId; }).info as Montage;
            if (add)
            {
                asRecordedMontage.UserGroups.Add(userGroup);
            }
            else //Remove
            {
                asRecordedMontage.UserGroups.Remove(userGroup);
            }
            // Calls _Apply rather than Apply, so the as-recorded montage is stored even though
            // Apply skips it. No change event is raised.
            _Apply(asRecordedMontage);
            Save();
        }
        private void _AddOrRemoveUserGroupToPerspective(UserGroup userGroup, Guid perspectiveTypeId, bool add)
        {
            // Picks the perspective of the given type that comes first by name. If no such
            // perspective is cached, nothing is changed or applied.
            Perspective perspective = _cacheItems
                    .Select(cacheItem => cacheItem.info as Perspective)
                    .Where(candidate => candidate != null && candidate.PerspectiveTypeId == perspectiveTypeId)
                    .OrderBy(x => x.Name).FirstOrDefault();
            if (add)
            {
                perspective?.UserGroups.Add(userGroup);
            }
            else //Remove
            {
                perspective?.UserGroups.Remove(userGroup);
            }
            if (perspective != null)
            {
                _Apply(perspective);
            }
        }

        private class _CacheGroupsComparer : IComparer<IGrouping<Guid, CacheItem>>
        {
            public int Compare(IGrouping<Guid, CacheItem> x, IGrouping<Guid, CacheItem> y)
            {
                if (x.Key == y.Key)
                {
                    return 0;
                }
                else if (x.Key == InfoTypes.MontageInfo && y.Key == InfoTypes.LabelInfo)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Returns one tuple per requested type, in request order and including repeats. A type
        /// with no cached entries gets an empty array.
        /// </summary>
        public IEnumerable<Tuple<Guid, ISettingsInfo[]>> GetConfigInfos(Guid[] infoTypes)
        {
            List<Tuple<Guid, ISettingsInfo[]>> returns = new List<Tuple<Guid, ISettingsInfo[]>>();
            foreach (Guid infoType in infoTypes)
            {
                returns.Add(new Tuple<Guid, ISettingsInfo[]>(infoType, GetConfigInfo(infoType)));
            }
            return returns;
        }

        public IEnumerable<Tuple<Guid, ISettingsInfo[]>> GetConfigInfos22(Guid[] infoTypes)
        {
            // Gives the same result as GetConfigInfos.
            return GetConfigInfos(infoTypes);
        }
        public static void ChangeInstanceId(Guid newId, Guid oldId)
        {
            // oldId must be registered. If it is not, configCache is null and the assignment of
            // the new id at the end throws.
            _instances.TryRemove(oldId, out var configCache);
            if (_instances.ContainsKey(newId))
            {
                _logger.Warn("Cache with access code already exists");
                // A cache already registered under newId is replaced in the registry without being
                // disposed.
                _instances[newId] = configCache;
            }
            else
            {
                _instances.TryAdd(newId, configCache);
            }
            configCache._instanceId = newId;
        }

        public void RefreshAll()
        {
            // Reloads every supported type from the database into a new list. Pending edits are
            // lost and no permission filtering runs here.
            _LoadCache();
        }
    }
}
