/*
 * Defines a serializable event palette: a named, ordered set of event types plus their display
 * order, with an id, an optional owning user and group permissions from MembershipInfoBase. Its
 * properties raise change notifications, and SubscribeToChange wires both collections so item
 * edits and membership changes surface as palette-level EventTypes or EventTypeOrder
 * notifications. Equality compares content with the collections sorted first, while hashing uses
 * only the id. Duplicate yields a copy under a new id, and IsUserAllowed adds owner and
 * open-access rules on top of the base check.
 */
using ralvaTra.Patient.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Toolbox.Utils;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class EventPalette : MembershipInfoBase, ISettingsInfo, ISyncable
    {
        /// <summary>Deep copy (SignumDataBase.Clone) typed as EventPalette.</summary>
        public new EventPalette Clone() { return (EventPalette)base.Clone(); }

        /// <summary>
        /// The Name setter cuts longer values to this length, e.g. a 40-character name keeps its
        /// first 32 characters.
        /// </summary>
        public const int NameMaxLength = 32;

        /// <summary>
        /// Owning user, left out of the serialized form when null; IsUserAllowed admits this user,
        /// and treats null together with no permitted groups as open to everyone.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Guid? UserId { get; set; }

        [DataMember]
        private string _name;

        /// <summary>
        /// DataContract deserialization does not run field initializers, so after it this and the
        /// order collection hold only what the payload carried, possibly null.
        /// </summary>
        [DataMember]
        private ObservableCollection<EventType> _eventTypes = new ObservableCollection<EventType>();

        [DataMember]
        private ObservableCollection<EventTypeOrder> _eventTypeOrder = new ObservableCollection<EventTypeOrder>();

        [DataMember]
        private Guid _eventPaletteId;

        [DataMember]
        private int _order;

        /// <summary>
        /// Left out of the serialized form when null; it takes part in Equals but, unlike the other
        /// properties, changes without a notification.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private DateTime? _lastUpdated;

        public EventPalette(IEnumerable<Guid> permittedUserGroupIds = null)
            : base(permittedUserGroupIds)
        {
        }

        public static Guid DefaultOperatorViewPalette = new Guid("15E6CCE7-2D3D-45D0-80AB-ED801339A946");

        public static Guid DefaultPatientViewPalette = new Guid("BE0E3CD3-274F-4FEB-94BD-82C66FADCC7D");

        /// <summary>
        /// Value equality: id, name, order and LastUpdated must match, then both collections are
        /// sorted and compared through Tools.IsEqualHelper. Sorting makes stored order irrelevant,
        /// so types held as [B, A] match [A, B]. UserId and permitted groups take no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            var eventPalette = obj as EventPalette;
            if (eventPalette == null)
            {
                return false;
            }

            if (ReferenceEquals(this, eventPalette))
            {
                return true;
            }

            // Rejects a subclass instance even when every compared field agrees.
            if (GetType() != eventPalette.GetType())
            {
                return false;
            }

            if (_eventPaletteId != eventPalette.EventPaletteId
                || !Tools.IsEqualHelper(_name, eventPalette._name)
                || _order != eventPalette._order
                || LastUpdated != eventPalette.LastUpdated)
            {
                return false;
            }

            // A null collection gives a null list rather than an empty one.
            var etList = _eventTypes?.OrderBy(et => et.EventTypeId).ToList();
            var etListResult = eventPalette?._eventTypes?.OrderBy(et => et.EventTypeId).ToList();

            if (!Tools.IsEqualHelper(etList, etListResult))
            {
                return false;
            }

            var etoList = _eventTypeOrder?.OrderBy(et => et.Order).ToList();

            //Event type order object might not be initialized if event type order is default only yet.
            List<EventTypeOrder> etoListResult = null;
            if (eventPalette != null && eventPalette._eventTypeOrder != null)
            {
                etoListResult = eventPalette._eventTypeOrder.OrderBy(et => et.Order).ToList();
            }
            if (!Tools.IsEqualHelper(etoList, etoListResult))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the id feeds the hash, which stays consistent with Equals because equal palettes
        /// share an id; changing EventPaletteId changes the hash of a palette already held in a
        /// hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            return _eventPaletteId.GetHashCode();
        }

        public override string ToString()
        {
            return "EventPalette: " + Name;
        }

        public int Order
        {
            get { return _order; }
            set
            {
                _order = value; _SendPropertyChanged("Order");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // Null, empty, whitespace and unchanged values are ignored, so Name cannot be
                // cleared through this setter.
                if (value == _name || string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                _name = value;
                if (_name.Length > NameMaxLength)
                {
                    _name = _name.Substring(0, NameMaxLength);
                }
                _SendPropertyChanged("Name");
            }
        }

        public Guid EventPaletteId
        {
            get { return _eventPaletteId; }
            set { _eventPaletteId = value; _SendPropertyChanged("EventPaletteId"); }
        }

        public ObservableCollection<EventType> EventTypes
        {
            get { return _eventTypes; }
            set { _eventTypes = value; _SendPropertyChanged("EventTypes"); }
        }

        public ObservableCollection<EventTypeOrder> EventTypeOrder
        {
            get { return _eventTypeOrder; }
            set { _eventTypeOrder = value; _SendPropertyChanged("EventTypeOrder"); }
        }

        public Guid InfoType
        {
            get { return InfoTypes.EventPaletteInfo; }
        }

        /// <summary>
        /// String form of the id; the explicit ISyncable member below exposes the Guid itself.
        /// </summary>
        public string UniqueId
        {
            get { return EventPaletteId.ToString(); }
        }

        /// <summary>
        /// Nothing in the constructor or the collection setters attaches these handlers, so this
        /// must run once the collections are in place. Calling it twice attaches each handler twice
        /// and doubles every notification. EventTypes must be non-null here, while the order
        /// collection may be null.
        /// </summary>
        public override void SubscribeToChange()
        {
            EventTypes.CollectionChanged += _EventTypesCollectionChanged;
            foreach (var eventType in EventTypes)
            {
                eventType.PropertyChanged += _EventTypePropertyChanged;
            }

            if (EventTypeOrder != null)
            {
                EventTypeOrder.CollectionChanged += _EventTypesOrderCollectionChanged;
                foreach (var eventTypeOrder in EventTypeOrder)
                {
                    eventTypeOrder.PropertyChanged += _EventTypeOrderPropertyChanged;
                }
            }
        }

        /// <summary>
        /// A change to any property of any event type is reported as a change of EventTypes, so
        /// listeners need only watch the palette.
        /// </summary>
        private void _EventTypePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _SendPropertyChanged("EventTypes");
        }

        /// <summary>
        /// Keeps item subscriptions in step with membership: removed items are unhooked so they
        /// stop raising palette notifications, and added items are hooked.
        /// </summary>
        private void _EventTypesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (var eventType in e.OldItems)
                {
                    ((EventType)eventType).PropertyChanged -= _EventTypePropertyChanged;
                }
            }
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (var eventType in e.NewItems)
                {
                    ((EventType)eventType).PropertyChanged += _EventTypePropertyChanged;
                }
            }
            _SendPropertyChanged("EventTypes");
        }

        private void _EventTypeOrderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _SendPropertyChanged("EventTypeOrder");
        }

        private void _EventTypesOrderCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (var eventTypeOrder in e.OldItems)
                {
                    ((EventTypeOrder)eventTypeOrder).PropertyChanged -= _EventTypeOrderPropertyChanged;
                }
            }
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (var eventTypeOrder in e.NewItems)
                {
                    ((EventTypeOrder)eventTypeOrder).PropertyChanged += _EventTypeOrderPropertyChanged;
                }
            }
            _SendPropertyChanged("EventTypeOrder");
        }

        public void PreApply()
        {
        }

        /// <summary>
        /// The copy from base.Duplicate gets a fresh id, an Order one higher (order 3 becomes 4)
        /// and a name from NamingHelper.CreateCopyOfName. That name still passes through the Name
        /// setter, so it is cut to 32 characters or ignored if blank.
        /// </summary>
        public override object Duplicate()
        {
            var palette = base.Duplicate() as EventPalette;
            palette.EventPaletteId = Guid.NewGuid();
            palette.Order = palette.Order + 1;
            palette.Name = NamingHelper.CreateCopyOfName(palette.Name);

            return palette;
        }

        public DateTime? LastUpdated
        {
            get { return _lastUpdated; }
            set { _lastUpdated = value; }
        }

        Guid ISyncable.UniqueId
        {
            get
            {
                return EventPaletteId;
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Decision order: a user with no groups gets only the base check. Otherwise the owner is
        /// allowed, a palette with no owner and no permitted groups is open to all, and any other
        /// case falls to the base check. E.g. a user in one group and a palette with no UserId and
        /// no groups is allowed at the third test.
        /// </summary>
        public override bool IsUserAllowed(IUserInfo user)
        {
            if (user.UserGroupIds.Length == 0)
            {
                return base.IsUserAllowed(user);
            }

            if (UserId.HasValue && user.Id == UserId.Value)
            {
                return true;
            }

            if (!UserId.HasValue && PermittedUserGroupIds.Count() == 0)
            {
                return true;
            }

            return base.IsUserAllowed(user);
        }
    }
}
