/*
 * Carries one pairing of an event type with an event palette, plus an optional Order, as an Entity
 * Framework complex object rather than an entity, so it has no key of its own. The factory sets
 * the two required Guids and leaves Order null. Every setter is unguarded: it runs the Changing
 * hook, reports the change, stores the value, reports completion and runs the Changed hook.
 */
namespace ralvaTra.Signum.Config.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmComplexTypeAttribute(NamespaceName="ConfigModel", Name="GetCfgEventType2EventPaletteTable_Result")]
    public partial class GetCfgEventType2EventPaletteTable_Result : ComplexObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new GetCfgEventType2EventPaletteTable_Result object.
        /// </summary>
        /// <param name="eventTypeId">Initial value of the EventTypeId property.</param>
        /// <param name="eventPaletteId">Initial value of the EventPaletteId property.</param>
        public static GetCfgEventType2EventPaletteTable_Result CreateGetCfgEventType2EventPaletteTable_Result(global::System.Guid eventTypeId, global::System.Guid eventPaletteId)
        {
            // A new instance has both Guids at Guid.Empty and Order null, and a caller gets these
            // values for any field that is not set afterwards.
            GetCfgEventType2EventPaletteTable_Result getCfgEventType2EventPaletteTable_Result = new GetCfgEventType2EventPaletteTable_Result();
            getCfgEventType2EventPaletteTable_Result.EventTypeId = eventTypeId;
            getCfgEventType2EventPaletteTable_Result.EventPaletteId = eventPaletteId;
            return getCfgEventType2EventPaletteTable_Result;
        }
        #endregion
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid EventTypeId
        {
            get
            {
                return _EventTypeId;
            }
            set
            {
                // None of these setters compares the value with the current one, so assigning the
                // same Guid twice still raises both hooks and both reports each time.
                OnEventTypeIdChanging(value);
                ReportPropertyChanging("EventTypeId");
                // For a non-nullable Guid there is no null to reject, so the value is stored as
                // given.
                _EventTypeId = StructuralObject.SetValidValue(value, "EventTypeId");
                ReportPropertyChanged("EventTypeId");
                OnEventTypeIdChanged();
            }
        }
        private global::System.Guid _EventTypeId;
        partial void OnEventTypeIdChanging(global::System.Guid value);
        partial void OnEventTypeIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid EventPaletteId
        {
            get
            {
                return _EventPaletteId;
            }
            set
            {
                // This runs the same unguarded sequence as EventTypeId, so the factory reports
                // both Guids as changed even when they are Guid.Empty.
                OnEventPaletteIdChanging(value);
                ReportPropertyChanging("EventPaletteId");
                _EventPaletteId = StructuralObject.SetValidValue(value, "EventPaletteId");
                ReportPropertyChanged("EventPaletteId");
                OnEventPaletteIdChanged();
            }
        }
        private global::System.Guid _EventPaletteId;
        partial void OnEventPaletteIdChanging(global::System.Guid value);
        partial void OnEventPaletteIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> Order
        {
            get
            {
                return _Order;
            }
            set
            {
                // Order accepts null as a state distinct from 0, so an unset Order and an Order of
                // 0 are told apart by HasValue.
                OnOrderChanging(value);
                ReportPropertyChanging("Order");
                _Order = StructuralObject.SetValidValue(value, "Order");
                ReportPropertyChanged("Order");
                OnOrderChanged();
            }
        }
        private Nullable<global::System.Int32> _Order;
        partial void OnOrderChanging(Nullable<global::System.Int32> value);
        partial void OnOrderChanged();

        #endregion

    
    }
}
