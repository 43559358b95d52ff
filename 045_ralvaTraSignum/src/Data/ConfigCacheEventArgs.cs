/*
 * Event data for a settings cache update. It holds flags for whether the update was saved and
 * applied, plus the added, modified and deleted settings objects. The query methods let a listener
 * ask whether any object of a given info type appears in those sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConfigCacheIErr = ralvaTra.Signum.Data.ISettingsInfo;

namespace ralvaTra.Signum.Data
{
    public class ConfigCacheEventArgs : EventArgs
    {
        public bool Saved { get; set; }

        public bool Applied { get; set; }

        public IEnumerable<ConfigCacheIErr> Added { get; set; }

        public IEnumerable<ConfigCacheIErr> Modified { get; set; }

        public IEnumerable<ConfigCacheIErr> Deleted { get; set; }

        /// <summary>
        /// All three sets must be non-null. The result is then true when any set holds an item
        /// whose InfoType equals infotype. Example: Added empty, Modified holding one match and
        /// Deleted empty gives true, while Deleted null gives false whatever the others hold.
        /// </summary>
        public bool Any(Guid infotype)
        {
            return Added != null && Modified != null && Deleted != null &&
                   (Added.Any(i => i.InfoType == infotype) ||
                    Modified.Any(i => i.InfoType == infotype) ||
                    Deleted.Any(i => i.InfoType == infotype));
        }

        /// <summary>
        /// Works like Any but leaves out Deleted, so only Added and Modified must be non-null.
        /// </summary>
        public bool AnyAddedOrModified(Guid infotype)
        {
            return Added != null && Modified != null &&
                   (Added.Any(i => i.InfoType == infotype) ||
                    Modified.Any(i => i.InfoType == infotype));
        }

        public bool AnyAdded(Guid infotype)
        {
            // A null set counts as empty, so the single-set queries return false instead of
            // throwing.
            if (Added == null)
                return false;
            return Added.Any(i => i.InfoType == infotype);
        }

        public bool AnyModified(Guid infotype)
        {
            if (Modified == null)
                return false;
            return Modified.Any(i => i.InfoType == infotype);
        }

        public bool AnyDeleted(Guid infotype)
        {
            if (Deleted == null)
                return false;
            return Deleted.Any(i => i.InfoType == infotype);
        }
    }
}
