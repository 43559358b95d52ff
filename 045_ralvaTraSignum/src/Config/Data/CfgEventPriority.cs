/*
 * Holds one stored event priority as an Entity Framework entity: an integer key, a required name
 * and an optional timestamp. ConvertToInfo turns it into the EventPriority settings object. The
 * factory fills the two non-nullable properties, and each setter reports the change to the tracker
 * around the store. No code here copies an EventPriority back into the entity.
 */
namespace ralvaTra.Signum.Config.Data {
    using System;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ConfigModel", Name="CfgEventPriority")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class CfgEventPriority : EntityObject, ralvaTra.Signum.Data.ICfgBase {
        
        #region Factory Method
        
        /// <summary>
        /// Create a new CfgEventPriority object.
        /// </summary>
        /// <param name="eventPriorityId">Initial value of the EventPriorityId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static CfgEventPriority CreateCfgEventPriority(global::System.Int32 eventPriorityId, global::System.String name) {
            // Key and name are the two non-nullable columns; passing a null name makes the Name
            // setter throw before the object is returned.
            CfgEventPriority cfgEventPriority = new CfgEventPriority();
            cfgEventPriority.EventPriorityId = eventPriorityId;
            cfgEventPriority.Name = name;
            return cfgEventPriority;
        }

        #endregion

        /// <summary>
        /// Copies three values into a new EventPriority on each call, with EventPriorityId becoming
        /// PriorityId. The conversion only reads public getters, so it raises no change events.
        /// </summary>
        public ralvaTra.Signum.Data.ISettingsInfo ConvertToInfo()
        {
            return new ralvaTra.Signum.Data.EventPriority() { PriorityId = this.EventPriorityId, Name = this.Name, LastUpdated = this.LastUpdated };
        }

        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 EventPriorityId {
            get {
                return _EventPriorityId;
            }
            set {
                // Reassigning the current key is a no-op; only a new value fires the hooks and
                // change reports.
                if (_EventPriorityId != value) {
                    OnEventPriorityIdChanging(value);
                    ReportPropertyChanging("EventPriorityId");
                    _EventPriorityId = StructuralObject.SetValidValue(value, "EventPriorityId");
                    ReportPropertyChanged("EventPriorityId");
                    OnEventPriorityIdChanged();
                }
            }
        }
        private global::System.Int32 _EventPriorityId;
        partial void OnEventPriorityIdChanging(global::System.Int32 value);
        partial void OnEventPriorityIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name {
            get {
                return _Name;
            }
            set {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                // With the flag false, SetValidValue throws on null, so a null assignment is
                // rejected even though a new object starts with a null name.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();
    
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
                // This setter has no equality check, so even an unchanged timestamp is reported as
                // a change.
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

        #endregion

    }
}
