/*
 * Stores an event palette row for the Entity Framework together with its related event types, and
 * converts between it and the EventPalette settings object. The constructor taking an EventPalette
 * copies the id, name and order but not the event types. ConvertToInfo goes the other way and also
 * converts each related CfgEventType. The related types are reached through the relationship
 * manager under the ConfigModel.CfgEventType2EventPalette association, not through a backing
 * field.
 */
using System.Data.Objects.DataClasses;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ralvaTra.Signum.Data;
using System;
using System.Linq;

namespace ralvaTra.Signum.Config.Data
{
    [global::System.Serializable()]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName = "ConfigModel", Name = "CfgEventPalette")]
    public class CfgEventPalette : global::System.Data.Objects.DataClasses.EntityObject, ICfgBase
    {
        public CfgEventPalette()
        {
        }

        public CfgEventPalette(EventPalette item)
        {
            _Initialize(item);
        }

        /// <summary>
        /// EventTypes on item are not copied, so a palette built this way has no related event
        /// types until some are added.
        /// </summary>
        private void _Initialize(EventPalette item)
        {
            EventPaletteId = item.EventPaletteId;
            EventPaletteName = item.Name;
            OrderId = item.Order;
        }

        public ISettingsInfo ConvertToInfo()
        {
            // A missing OrderId becomes int.MaxValue, the highest possible order. For example,
            // OrderId null gives Order 2147483647, and constructing an entity from that
            // EventPalette stores the number, not null. Each related entity is converted by its
            // own ConvertToInfo, and any result that is not an EventType enters the collection as
            // null.
            return new EventPalette
            {
                EventPaletteId = EventPaletteId,
                Name = EventPaletteName,
                Order = OrderId == null ? int.MaxValue : OrderId.Value,
                EventTypes = new System.Collections.ObjectModel.ObservableCollection<EventType>(
                               from e in CfgEventTypes.Cast<CfgEventType>()
                                   select e.ConvertToInfo() as EventType)
            };

        }

        /// <summary>
        /// Only the key is required, because every other mapped scalar property is nullable.
        /// </summary>
        public static CfgEventPalette CreateCfgEventPalette(global::System.Guid eventPaletteId)
        {
            CfgEventPalette cfgEventPalette = new CfgEventPalette();
            cfgEventPalette.EventPaletteId = eventPaletteId;
            return cfgEventPalette;
        }

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Guid EventPaletteId
        {
            get
            {
                return _EventPaletteId;
            }
            set
            {
                // Reassigning the same id raises no change notification, so an unchanged key never
                // reaches ReportPropertyChanging.
                if (_EventPaletteId != value)
                {
                    ReportPropertyChanging("EventPaletteId");
                    _EventPaletteId = StructuralObject.SetValidValue(value, "EventPaletteId");
                    ReportPropertyChanged("EventPaletteId");
                }
            }
        }
        private global::System.Guid _EventPaletteId;

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String EventPaletteName
        {
            get
            {
                return _EventPaletteName;
            }
            set
            {
                ReportPropertyChanging("EventPaletteName");
                // Passing true lets the name be null, matching IsNullable = true.
                _EventPaletteName = StructuralObject.SetValidValue(value, true, "EventPaletteName");
                ReportPropertyChanged("EventPaletteName");
            }
        }
        private global::System.String _EventPaletteName;

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> OrderId
        {
            get
            {
                return _OrderId;
            }
            set
            {
                ReportPropertyChanging("OrderId");
                _OrderId = StructuralObject.SetValidValue(value, "OrderId");
                ReportPropertyChanged("OrderId");
            }
        }
        private global::System.Nullable<global::System.Int32> _OrderId;

        /// <summary>
        /// Excluded from XML and SOAP serialization but kept as a data contract member. The getter
        /// asks the relationship manager on each access, so it returns the collection the entity
        /// currently tracks.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ConfigModel", "CfgEventType2EventPalette", "CfgEventType")]
        public global::System.Data.Objects.DataClasses.EntityCollection<global::ralvaTra.Signum.Config.Data.CfgEventType> CfgEventTypes
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<global::ralvaTra.Signum.Config.Data.CfgEventType>("ConfigModel.CfgEventType2EventPalette", "CfgEventType");
            }
            set
            {
                // A null assignment is ignored and leaves the existing collection in place. A
                // non-null one, such as one supplied during data contract deserialization, is
                // handed to InitializeRelatedCollection.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<global::ralvaTra.Signum.Config.Data.CfgEventType>("ConfigModel.CfgEventType2EventPalette", "CfgEventType", value);
                }
            }
        }
    }
}
