/*
 * Pairs a settings info object with its cache state for the server's cache.
 */
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Server
{
    internal class CacheItem
    {
        public CacheItem(ISettingsInfo i, CacheItemState s) 
        { 
            info = i; 
            state = s; 
        }

        public ISettingsInfo info { get; set; }
        public CacheItemState state { get; set; }


        /// <summary>
        /// Renders as "state: name", for example "Loaded: Default".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1}", state, info.Name);
        }
    }
}
