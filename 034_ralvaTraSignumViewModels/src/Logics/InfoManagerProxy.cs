/*
 * Extends InfoManager so that settings set through SetInfo are announced via NotifyProxy, which
 * its owner uses to push them to the service, while SetInfoLocal stores them without announcing.
 * It listens to the config cache and re-applies modified infos it already holds. GetInfo hands out
 * clones so that stored infos stay unchanged. Close detaches it from the config cache.
 */
using System;

using log4net;

using ralvaTra.Signum.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Data;

using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels.Logics
{
    public class InfoManagerProxy : InfoManager
    {
        /// <summary>
        /// Removes the config cache subscription; it is kept as a closure because the cache itself
        /// is not stored.
        /// </summary>
        private readonly Action _UnsubscribeConfigCache;

        public event EventHandler<InfoChangedEventArgs> NotifyProxy;
        public InfoManagerProxy(Guid displayId, ConfigCacheProxy configCache) : base(displayId)
        {
            configCache.ConfigCacheStatusChanged += this._ConfigCacheStatusChanged;
            _UnsubscribeConfigCache = () =>
            {
                configCache.ConfigCacheStatusChanged -= this._ConfigCacheStatusChanged;
            };
        }

        ~InfoManagerProxy()
        {
        }

        /// <summary>
        /// After the base close, clears NotifyProxy so no further settings reach the owner, then
        /// detaches from the config cache.
        /// </summary>
        public void Close()
        {
            base.Close();
            NotifyProxy = null;
            _UnsubscribeConfigCache();
        }

        /// <summary>
        /// An update is applied only when its type is not OverviewInfo and an info with the same
        /// type and UniqueId is already held; infos with a new UniqueId are skipped. Applying goes
        /// through SetInfo, so the change is also announced. Errors are logged and not rethrown.
        /// </summary>
        void _ConfigCacheStatusChanged(object sender, ConfigCacheEventArgs e)
        {
            try
            {
                if (_infos == null)
                    return;
                // different types of info uses new guids
                foreach (ISettingsInfo info in e.Modified)
                {
                    if (info.InfoType != InfoTypes.OverviewInfo && _infos.ContainsKey(info.InfoType) && _infos[info.InfoType].UniqueId == info.UniqueId)
                        SetInfo(info);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("_ConfigCacheStatusChanged event handler error.", ex);
            }
        }

        public override AsRecordedMontageCollection AsRecordedMontage
        {
            get
            {
                return _asRecorded.AsRecordedMontages;
            }
            // Each assigned montage is wired to _InfoPropertyChanged, which throws on any change,
            // so held montages must be cloned before editing.
            set
            {
                _asRecorded.AsRecordedMontages = value;
                foreach (Montage itm in _asRecorded.AsRecordedMontages)
                {
                    itm.SubscribeToChange();
                    itm.PropertyChanged += _InfoPropertyChanged;
                }
            }
        }

        public override void SetInfo(IInfoBase sInfo)
        {
            //we should not trigger signum to send on events.
            NotifyProxy(this, new InfoChangedEventArgs(sInfo.InfoType, sInfo));
            base.SetInfo(sInfo);
        }

        /// <summary>
        /// Stores the info without raising NotifyProxy, for infos that must not be sent back.
        /// </summary>
        public void SetInfoLocal(IInfoBase sInfo)
        {
            base.SetInfo(sInfo);
        }

        /// <summary>
        /// Returns a clone, or null when the stored info is missing or is not an ISettingsInfo.
        /// </summary>
        public override IInfoBase GetInfo(Guid infoType, DateTime time)
        {
            var info = base.GetInfo(infoType, time) as ISettingsInfo;
            return info == null ? (IInfoBase)null : ((ICloneable)info).Clone() as IInfoBase;
        }

        /// <summary>
        /// Returns the stored instance itself, so changing it changes what the manager holds.
        /// </summary>
        public IInfoBase GetInfoByReference(Guid infoType, DateTime time)
        {
            return base.GetInfo(infoType, time);
        }

        void _InfoPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            throw new InvalidOperationException("If info needs to be changed, clone it first!");
        }

        public LabelCollection GetLabels()
        {
            throw new NotImplementedException();
        }
        static ILog _Logger = LogManager.GetLogger(typeof(InfoManagerProxy));
    }

}
