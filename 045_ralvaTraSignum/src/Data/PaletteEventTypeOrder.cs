/*
 * Holds the position of one event type within one event palette, where the order may be null.
 */
using System;

namespace ralvaTra.Signum.Data
{
    public class PaletteEventTypeOrder
    {
        public PaletteEventTypeOrder(Guid eventPaletteId, Guid eventTypeId, int? order)
        {
            EventPaletteId = eventPaletteId;
            EventTypeId = eventTypeId;
            Order = order;
        }

        public Guid EventPaletteId { get; set; }

        public Guid EventTypeId { get; set; }

        public int? Order { get; set; }

        public override string ToString()
        {
            // For example, order 3 gives "3, EvId: <type id>, PalId: <palette id>", and a missing
            // order prints "null".
            var ret = Order == null ? "null" : Order.ToString();
            ret += ", EvId: " + EventTypeId.ToString();
            ret += ", PalId: " + EventPaletteId.ToString();
            return ret;
        }
    }
}
