/*
 * An Entity Framework entity for an ActiveComponent row in the MALinkModel, carrying a Guid key,
 * an integer component type id and an incoming flag. The factory builds an instance by assigning
 * all three values through the public setters. Each setter brackets its store with
 * ReportPropertyChanging and ReportPropertyChanged, so an owning ObjectContext's change tracker
 * sees the edit and SaveChanges can persist it. The key setter skips equal values, while the other
 * two report on every assignment.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Patient.Data.HL7
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference = true)]
    [EdmEntityType(NamespaceName="ralvaTra.Patient.Data.HL7.MALinkModel", Name="ActiveComponent")]
    public class ActiveComponent : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ActiveComponent object.
        /// </summary>
        /// <param name="activeComponentId">Initial value of the ActiveComponentId property.</param>
        /// <param name="componentTypeId">Initial value of the ComponentTypeId property.</param>
        /// <param name="incoming">Initial value of the Incoming property.</param>
        public static ActiveComponent CreateActiveComponent(global::System.Guid activeComponentId, global::System.Int32 componentTypeId, global::System.Boolean incoming)
        {
            // The values go through the setters rather than the fields, so SetValidValue and the
            // change reports run for each initial value, just as for a later edit.
            ActiveComponent activeComponent = new ActiveComponent();
            activeComponent.ActiveComponentId = activeComponentId;
            activeComponent.ComponentTypeId = componentTypeId;
            activeComponent.Incoming = incoming;
            return activeComponent;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]        
        [DataMember()]
        public global::System.Guid ActiveComponentId
        {
            get
            {
                return _ActiveComponentId;
            }
            set
            {
                // Assigning a Guid equal to the current one returns without raising any change
                // notification.
                if (_ActiveComponentId != value)
                {
                    ReportPropertyChanging("ActiveComponentId");
                    _ActiveComponentId = StructuralObject.SetValidValue(value, "ActiveComponentId");
                    ReportPropertyChanged("ActiveComponentId");
                }
            }
        }
        /// <summary>
        /// Write this field only through the property; a direct write bypasses change tracking and
        /// would not be saved.
        /// </summary>
        private global::System.Guid _ActiveComponentId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]        
        [DataMember()]
        public global::System.Int32 ComponentTypeId
        {
            get
            {
                return _ComponentTypeId;
            }
            set
            {
                // There is no equality check here, so assigning the same number still reports a
                // change to the tracker.
                ReportPropertyChanging("ComponentTypeId");
                _ComponentTypeId = StructuralObject.SetValidValue(value, "ComponentTypeId");
                ReportPropertyChanged("ComponentTypeId");
            }
        }
        private global::System.Int32 _ComponentTypeId;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]        
        [DataMember()]
        public global::System.Boolean Incoming
        {
            get
            {
                return _Incoming;
            }
            set
            {
                // As with ComponentTypeId, setting the flag to its current value still reports a
                // change.
                ReportPropertyChanging("Incoming");
                _Incoming = StructuralObject.SetValidValue(value, "Incoming");
                ReportPropertyChanged("Incoming");
            }
        }
        private global::System.Boolean _Incoming;

        #endregion

    
    }
}
