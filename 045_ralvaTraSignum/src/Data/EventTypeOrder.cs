/*
 * Pairs an event type id with an optional sort position. It is serialized through the public
 * _eventTypeId and _order properties, while EventTypeId and Order wrap them and raise change
 * notifications only when the value really changes.
 */
using System;
using System.Runtime.Serialization;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class EventTypeOrder : SignumDataBase
    {
        public EventTypeOrder(Guid eventTypeId, int? order)
        {
            // Assigns through the wrapping properties, so a non-empty id or a non-null order
            // raises notifications during construction.
            EventTypeId = eventTypeId;
            Order = order;
        }

        /// <summary>
        /// The underscore-named properties are the serialized members; setting them directly skips
        /// notifications.
        /// </summary>
        [DataMember]
        public Guid _eventTypeId { get; set; }

        public Guid EventTypeId
        {
            get { return _eventTypeId; }
            set
            {
                if (_eventTypeId == value)
                {
                    return;
                }

                _eventTypeId = value;
                _SendPropertyChanged("EventTypeId");
            }
        }

        [DataMember]
        public int? _order { get; set; }

        public int? Order
        {
            get { return _order; }
            set
            {
                if (_order == value)
                {
                    return;
                }

                _order = value;
                _SendPropertyChanged("Order");
            }
        }

        public override bool Equals(object obj)
        {
            EventTypeOrder eventTypeOder = obj as EventTypeOrder;

            if (eventTypeOder == null)
            {
                return false;
            }

            if (this == eventTypeOder)
            {
                return true;
            }
            else if (GetType() != eventTypeOder.GetType())
            {
                return false;
            }

            // Equal objects need the same type id and orders that IsEqualHelper judges equal.
            if (_eventTypeId != eventTypeOder.EventTypeId ||
                !_order.IsEqualHelper(eventTypeOder._order))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Hashes only the type id, which equal objects always share.
            return _eventTypeId.GetHashCode();
        }

        public override string ToString()
        {
            // Order 3 gives "3, EvId: " plus the id; a missing order prints "null".
            return (Order.HasValue ? Order.ToString() : "null") + ", EvId: " + EventTypeId.ToString();
        }
    }
}
