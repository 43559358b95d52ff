/*
 * Event data that carries the single settings object that changed, read-only through InfoChanged.
 */
using System;

namespace ralvaTra.Signum.Data
{
    public class ConfigCacheChangedEventArgs : EventArgs
    {
        private ISettingsInfo _info;
        public ConfigCacheChangedEventArgs(ISettingsInfo info)
        {
            _info = info;
        }

        public ISettingsInfo InfoChanged { get { return _info; } }
    }
}
