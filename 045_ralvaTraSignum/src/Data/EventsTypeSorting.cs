/*
 * Orders EventType objects by the Order that their EventTypeId has in SortCollection, through the
 * non-generic IComparer interface.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;

namespace ralvaTra.Signum.Data
{
    public class EventsTypeSorting : IComparer
    {
        public EventsTypeSorting(ObservableCollection<EventTypeOrder> sortCollection)
        {
            SortCollection = sortCollection;
        }

        public ObservableCollection<EventTypeOrder> SortCollection { get; set; }

        public int Compare(object x, object y)
        {
            var eventA = x as EventType;
            var eventB = y as EventType;

            var EventA = SortCollection?.FirstOrDefault(sc => sc.EventTypeId == eventA?.EventTypeId);
            var EventB = SortCollection?.FirstOrDefault(sc => sc.EventTypeId == eventB?.EventTypeId);

            // Items that are not EventType, types missing from the collection and pairs with no
            // order on either side all compare as equal.
            if (EventA == null || EventB == null || (EventA.Order == null && EventB.Order == null)) return 0;

            // A type without an order sorts ahead of any ordered one.
            if (EventA.Order == null) return -1;

            if (EventB.Order == null) return 1;

            // For example, orders 3 and 5 give -2, so A comes first.
            return (int)(EventA.Order - EventB.Order);
        }
    }
}
