using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.ViewModels.Logics
{
    /// <summary>
    /// One typed collection of the config cache, as ConfigCacheProxy handles it.
    /// </summary>
    public interface ICacheObject : IEnumerable<ISettingsInfo>, IDisposable
    {
        Guid InfoType { get; }
        IEnumerable<ISettingsInfo> Added { get; }
        IEnumerable<ISettingsInfo> Modified { get; }
        IEnumerable<ISettingsInfo> Deleted { get; }
        IEnumerable<ISettingsInfo> Changed { get; }
        void Initialize(ISettingsInfo[] items);
        void AddCollectionChangedEventHandler(NotifyCollectionChangedEventHandler CollectionChangedHandler);
        void Apply(out List<ISettingsInfo> toBeAdded, out List<ISettingsInfo> toBeModified, out List<ISettingsInfo> toBeDeleted);
        void Revert();
        void Add(ISettingsInfo newInfo);
        ISettingsInfo GetInfo(string unique);
        /// <summary>The items as edited (the cached ones for a read-only cache object).</summary>
        IEnumerable<ISettingsInfo> EditableItems { get; }
        void Replace(ISettingsInfo existingInfo, ISettingsInfo newInfo, bool setModified = true);
    }
}
