/*
 * Declares a disposable cache of settings infos keyed by a type Guid. Callers can apply infos,
 * save or delete them, query by one or many types, refresh everything, and watch for changes
 * through ConfigCacheChanged.
 */
using System.Collections.Generic;
using log4net.Core;
using Object = System.Object;

namespace ralvaTra.Signum.Data
{
    public interface IConfigCache : System.IDisposable
    {
        void Apply(ISettingsInfo info);

        void ApplyConfigInfos(ISettingsInfo[] infos);

        /// <summary>
        /// Saves all changed infos to the database
        /// </summary>
        void Save(bool doNotSetLastUpdated = false);
        void SaveConfigInfoes(List<System.Guid> infoTypes);
        void Delete(ISettingsInfo info);

        ISettingsInfo[] GetConfigInfo(System.Guid infoType);
        IEnumerable<System.Tuple<System.Guid, ISettingsInfo[]>> GetConfigInfos(System.Guid[] infoTypes);
        /// <summary>
        /// GetConfigInfos22 takes its types as params, so callers can list Guids inline instead of
        /// building an array.
        /// </summary>
        IEnumerable<System.Tuple<System.Guid, ISettingsInfo[]>> GetConfigInfos22(params System.Guid[] infoTypes);


        event System.EventHandler<ConfigCacheChangedEventArgs> ConfigCacheChanged;

        void SetExclusiveExamLabels(LabelCollection exclusiveExamLabels);

        void RefreshAll();
    }
}
