/*
 * Defines a PatManModel entity keyed by a Guid, with three required strings: Name, Object and
 * AssemblyName. It is the one side of the FK_ReportField_ReportFieldProvider relationship. Its
 * ReportFields collection and each ReportField's ReportFieldProvider reference are the two ends of
 * that relationship. Both are reached through the RelationshipManager that the EntityObject base
 * supplies. Scalar setters notify the change tracker on every assignment; only the key setter
 * skips equal values.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ralvaTra.Patient.Data
{
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ReportFieldProvider")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class ReportFieldProvider : EntityObject
    {
        /// <summary>
        /// Create a new ReportFieldProvider object.
        /// </summary>
        /// <param name="reportFieldProviderId">Initial value of the ReportFieldProviderId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="object">Initial value of the Object property.</param>
        /// <param name="assemblyName">Initial value of the AssemblyName property.</param>
        public static ReportFieldProvider CreateReportFieldProvider(global::System.Guid reportFieldProviderId, global::System.String name, global::System.String @object, global::System.String assemblyName)
        {
            // The parameter is written @object because object is a C# keyword. All four arguments
            // pass through the setters, and a null for any of the three strings makes
            // SetValidValue throw.
            return new ReportFieldProvider {ReportFieldProviderId = reportFieldProviderId, Name = name, Object = @object, AssemblyName = assemblyName};
        }
        #region Primitive Properties
        
        private global::System.Guid _ReportFieldProviderId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ReportFieldProviderId
        {
            get
            {
                return _ReportFieldProviderId;
            }
            set
            {
                // The guard means assigning an equal key raises no change notifications. Any other
                // value goes through the changing and changed calls.
                if (_ReportFieldProviderId != value)
                {
                    ReportPropertyChanging("ReportFieldProviderId");
                    _ReportFieldProviderId = StructuralObject.SetValidValue(value, "ReportFieldProviderId");
                    ReportPropertyChanged("ReportFieldProviderId");
                }
            }
        }
        
        private global::System.String _Name;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                // The false argument makes SetValidValue throw on null, matching IsNullable=false.
                // Object and AssemblyName below follow the same rule.
                _Name = StructuralObject.SetValidValue(value,false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        
        private global::System.String _Object;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Object
        {
            get
            {
                return _Object;
            }
            set
            {
                ReportPropertyChanging("Object");
                _Object = StructuralObject.SetValidValue(value,false, "Object");
                ReportPropertyChanged("Object");
            }
        }
        
        private global::System.String _AssemblyName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AssemblyName
        {
            get
            {
                return _AssemblyName;
            }
            set
            {
                ReportPropertyChanging("AssemblyName");
                _AssemblyName = StructuralObject.SetValidValue(value,false, "AssemblyName");
                ReportPropertyChanged("AssemblyName");
            }
        }

        #endregion

        #region Navigation Properties
        
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_ReportField_ReportFieldProvider", "ReportField")]
        public EntityCollection<ReportField> ReportFields
        {
            get
            {
                // Returns the related EntityCollection for the ReportField role. It may be empty
                // until related fields are added or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<ReportField>("ralvaTra.Patient.Data.PatManModel.FK_ReportField_ReportFieldProvider", "ReportField");
            }
            set
            {
                // Null is ignored, so the existing collection stays. A non-null collection goes to
                // InitializeRelatedCollection, which attaches it as this entity's end of the
                // relationship.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<ReportField>("ralvaTra.Patient.Data.PatManModel.FK_ReportField_ReportFieldProvider", "ReportField", value);
                }
            }
        }

        #endregion
    }
}
