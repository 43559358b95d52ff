/*
 * Keeps an observable list of perspective timestamps in step with a source list, under a show
 * filter. Each update first removes entries whose id is missing from the source or that the filter
 * now hides. It then refreshes matching entries in place and adds new unfiltered ones, so bound
 * views see individual changes rather than a reset. A null source empties the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ralvaTra.Signum.Data
{
    public class PerspectiveSyncItems :  ObservableCollection<PerspectiveLastUpdated>
    {
        public void UpdateItemsFrom(PerspectiveLastUpdated[] sourceItems, ShowPerspectivesFilter showFilter)
        {
            // Removals are gathered first and applied after the loop, since changing an
            // ObservableCollection while enumerating it throws.
            List<PerspectiveLastUpdated> removedPerspectives = new List<PerspectiveLastUpdated>();
            foreach(PerspectiveLastUpdated pc in this)
            {
                if (sourceItems == null || sourceItems.Count(srcitem => srcitem.PerspectiveId == pc.PerspectiveId) == 0 || pc.IsFiltered(showFilter))
                {
                    removedPerspectives.Add(pc);
                }
            }
            foreach(PerspectiveLastUpdated pc in removedPerspectives)
            {
                Remove(pc);
            }

            if (sourceItems == null) return;

            foreach (PerspectiveLastUpdated sourceItem in sourceItems)
            {
                if (!sourceItem.IsFiltered(showFilter))
                {
                    PerspectiveLastUpdated destinationItem = this.FirstOrDefault(ci => ci.PerspectiveId == sourceItem.PerspectiveId);
                    if (destinationItem != null)
                    {
                        destinationItem.UpdateFrom(sourceItem);
                    }
                    else
                    {
                        // The source instance itself is added, so later changes to that object
                        // show here.
                        Add(sourceItem);
                    }
                }
            }
        }
        public void UpdateItemsFrom(Collection<Perspective> perspectives, ShowPerspectivesFilter showFilter)
        {
            List<PerspectiveLastUpdated> removedPerspectives = new List<PerspectiveLastUpdated>();
            foreach (PerspectiveLastUpdated pc in this)
            {
                if (perspectives == null || perspectives.Count(srcitem => srcitem.PerspectiveId == pc.PerspectiveId) == 0 || pc.IsFiltered(showFilter))
                {
                    removedPerspectives.Add(pc);
                }
            }
            foreach (PerspectiveLastUpdated pc in removedPerspectives)
            {
                Remove(pc);
            }

            if (perspectives == null) return;

            foreach (Perspective sourceItem in perspectives)
            {
                PerspectiveLastUpdated destinationItem = this.FirstOrDefault(ci => ci.PerspectiveId == sourceItem.PerspectiveId);
                if (destinationItem != null)
                {
                    destinationItem.UpdateFrom(sourceItem);
                }
                else 
                {
                    // A Perspective is wrapped first because the filter test is defined on
                    // PerspectiveLastUpdated.
                    PerspectiveLastUpdated pc = new PerspectiveLastUpdated(sourceItem);
                    if (!pc.IsFiltered(showFilter))
                    {
                        Add(pc);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true on the first shared id whose local LastUpdated is strictly later than the
        /// other's. Ids found on one side only, and entries with a null timestamp on either side,
        /// never count. An empty list here returns false.
        /// </summary>
        public bool IsAnyNewer(List<PerspectiveLastUpdated> otherPerspectives)
        {
            foreach(PerspectiveLastUpdated item in this)
            {
                // A null otherPerspectives makes FirstOrDefault throw ArgumentNullException unless
                // this list is empty.
                PerspectiveLastUpdated otherItem = otherPerspectives.FirstOrDefault(o => o.PerspectiveId == item.PerspectiveId);
                if (otherItem != null)
                {
                    if (item.LastUpdated != null && otherItem.LastUpdated != null)
                    {
                        if (item.LastUpdated.Value > otherItem.LastUpdated.Value)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

}
