/*
 * Maps a stored event palette row to and from the EventPalette settings object used elsewhere in
 * the program. The EventPalette constructor copies id, name, order, owning user and timestamp into
 * the tracked scalar properties. ConvertToInfo builds a fresh EventPalette from those properties
 * and converts each CfgEventType reachable through the CfgEventTypes relationship with that type's
 * own ConvertToInfo. Scalar setters call ReportPropertyChanging and ReportPropertyChanged around
 * each store so the Entity Framework change tracker sees the edit. Neither conversion touches
 * LastUpdatedUserId or the CfgPerspectives1 collection.
 */
namespace ralvaTra.Signum.Config.Data {
    using System;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using ralvaTra.Signum.Data;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgEventPalette")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class CfgEventPalette : EntityObject, ralvaTra.Signum.Data.ICfgBase {
        
        #region Factory Method
        
        /// <summary>
        /// Create a new CfgEventPalette object.
        /// </summary>
        /// <param name="eventPaletteId">Initial value of the EventPaletteId property.</param>
        public static CfgEventPalette CreateCfgEventPalette(global::System.Guid eventPaletteId) {
            // Only the key is set; every nullable scalar property stays null until assigned.
            CfgEventPalette cfgEventPalette = new CfgEventPalette();
            cfgEventPalette.EventPaletteId = eventPaletteId;
            return cfgEventPalette;
        }

        #endregion

        #region C'tor

        public CfgEventPalette() { }

        /// <summary>
        /// _Initialize dereferences item at once, so a null item ends in a NullReferenceException
        /// before any property is set.
        /// </summary>
        public CfgEventPalette(EventPalette item) { _Initialize(item);  }

        /// <summary>
        /// Name goes to EventPaletteName and Order goes to OrderId. The palette's event types are
        /// not copied here, so they have to be attached to CfgEventTypes separately before
        /// ConvertToInfo can return them.
        /// </summary>
        private void _Initialize(EventPalette item)
        {
            this.EventPaletteId = item.EventPaletteId;
            this.EventPaletteName = item.Name;
            this.OrderId = item.Order;
            this.UserId = item.UserId;
            this.LastUpdated = item.LastUpdated;
        }

        /// <summary>
        /// Reads through the public getters, so converting raises no change notifications. The
        /// returned object is new on every call and holds no link back to this entity.
        /// </summary>
        public ralvaTra.Signum.Data.ISettingsInfo ConvertToInfo()
        {
            EventPalette res = new EventPalette(null) { EventPaletteId = this.EventPaletteId, Name = this.EventPaletteName };
            // A missing order becomes the largest int rather than 0. For example, OrderId null
            // gives Order 2147483647, while OrderId 3 gives 3.
            res.Order = this.OrderId ?? Int32.MaxValue;        
            // Builds the ObservableCollection from whatever CfgEventTypes yields at call time, in
            // that enumeration order, converting each item through CfgEventType.ConvertToInfo.
            // That method returns an EventType, so the as cast yields no nulls. A palette with no
            // rows in the collection gets an empty list.
            res.EventTypes = new System.Collections.ObjectModel.ObservableCollection<ralvaTra.Signum.Data.EventType>(this.CfgEventTypes.Cast<CfgEventType>().Select(e => e.ConvertToInfo() as ralvaTra.Signum.Data.EventType));
            res.LastUpdated = this.LastUpdated;
            res.UserId = this.UserId;
            return res;
        }

        #endregion

        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid EventPaletteId {
            get {
                return _EventPaletteId;
            }
            set {
                // Assigning the key it already holds does nothing and raises no change events;
                // only a different Guid goes through the hooks and change reports.
                if (_EventPaletteId != value) {
                    OnEventPaletteIdChanging(value);
                    ReportPropertyChanging("EventPaletteId");
                    _EventPaletteId = StructuralObject.SetValidValue(value, "EventPaletteId");
                    ReportPropertyChanged("EventPaletteId");
                    OnEventPaletteIdChanged();
                }
            }
        }
        private global::System.Guid _EventPaletteId;
        /// <summary>
        /// Partial hooks: without a body in some declaration of this partial class, calls to them
        /// do nothing.
        /// </summary>
        partial void OnEventPaletteIdChanging(global::System.Guid value);
        partial void OnEventPaletteIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String EventPaletteName {
            get {
                return _EventPaletteName;
            }
            set {
                // Unlike the key setter, there is no equality check here, so assigning the same
                // name still reports a change to the tracker.
                OnEventPaletteNameChanging(value);
                ReportPropertyChanging("EventPaletteName");
                // The true flag lets SetValidValue accept null, matching the IsNullable=true
                // mapping on the property.
                _EventPaletteName = StructuralObject.SetValidValue(value, true, "EventPaletteName");
                ReportPropertyChanged("EventPaletteName");
                OnEventPaletteNameChanged();
            }
        }
        private global::System.String _EventPaletteName;
        partial void OnEventPaletteNameChanging(global::System.String value);
        partial void OnEventPaletteNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> OrderId {
            get {
                return _OrderId;
            }
            set {
                OnOrderIdChanging(value);
                ReportPropertyChanging("OrderId");
                _OrderId = StructuralObject.SetValidValue(value, "OrderId");
                ReportPropertyChanged("OrderId");
                OnOrderIdChanged();
            }
        }
        /// <summary>
        /// Null here means no stored order; ConvertToInfo replaces it with Int32.MaxValue.
        /// </summary>
        private Nullable<global::System.Int32> _OrderId;
        partial void OnOrderIdChanging(Nullable<global::System.Int32> value);
        partial void OnOrderIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastUpdated {
            get {
                return _LastUpdated;
            }
            set {
                OnLastUpdatedChanging(value);
                ReportPropertyChanging("LastUpdated");
                _LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                ReportPropertyChanged("LastUpdated");
                OnLastUpdatedChanged();
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        partial void OnLastUpdatedChanging(Nullable<global::System.DateTime> value);
        partial void OnLastUpdatedChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                OnUserIdChanging(value);
                ReportPropertyChanging("UserId");
                _UserId = StructuralObject.SetValidValue(value, "UserId");
                ReportPropertyChanged("UserId");
                OnUserIdChanged();
            }
        }
        private Nullable<global::System.Guid> _UserId;
        partial void OnUserIdChanging(Nullable<global::System.Guid> value);
        partial void OnUserIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> LastUpdatedUserId
        {
            get
            {
                return _LastUpdatedUserId;
            }
            set
            {
                OnLastUpdatedUserIdChanging(value);
                ReportPropertyChanging("LastUpdatedUserId");
                _LastUpdatedUserId = StructuralObject.SetValidValue(value, "LastUpdatedUserId");
                ReportPropertyChanged("LastUpdatedUserId");
                OnLastUpdatedUserIdChanged();
            }
        }
        /// <summary>
        /// Kept by the mapping, but neither conversion in this class reads or writes it.
        /// </summary>
        private Nullable<global::System.Guid> _LastUpdatedUserId;
        partial void OnLastUpdatedUserIdChanging(Nullable<global::System.Guid> value);
        partial void OnLastUpdatedUserIdChanged();

        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "CfgEventType2EventPalette", "CfgEventType")]
        public EntityCollection<CfgEventType> CfgEventTypes
        {
            get
            {
                // The association and role names are plain strings resolved at run time, so a
                // mismatch with the ConfigModel definitions is not caught by the build.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgEventType>("ConfigModel.CfgEventType2EventPalette", "CfgEventType");
            }
            set
            {
                // A null assignment is ignored and leaves the current collection in place; a
                // non-null one is handed to InitializeRelatedCollection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgEventType>("ConfigModel.CfgEventType2EventPalette", "CfgEventType", value);
                }
            }
        }
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ConfigModel", "FK_CfgPerspective_CfgEventPalette1", "CfgPerspective")]
        public EntityCollection<CfgPerspective> CfgPerspectives1
        {
            get
            {
                // Same lookup pattern for the perspective association; nothing in this class reads
                // it.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<CfgPerspective>("ConfigModel.FK_CfgPerspective_CfgEventPalette1", "CfgPerspective");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<CfgPerspective>("ConfigModel.FK_CfgPerspective_CfgEventPalette1", "CfgPerspective", value);
                }
            }
        }

        #endregion

    }
}
