/*
 * Maps the PatManModel Bed2ExamType entity, which pairs a Bed with an ExamType under the composite
 * key BedId plus ExamTypeId and carries a LastChanged timestamp. Besides the scalar ids, it
 * exposes each related entity twice: as the object itself and as its EntityReference. Both are
 * obtained from the RelationshipManager under the relationship names FK_Bed2ExamType_Bed and
 * FK_Bed2ExamType_ExamType. The scalar setters report changing and changed around each store so
 * the change tracker can follow edits.
 */
using System;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Data.EntityClient;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;
namespace ralvaTra.Patient.Data
{
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="Bed2ExamType")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]

    public class Bed2ExamType : EntityObject
    {
        /// <summary>
        /// Sets only the scalar values. The Bed and ExamType references hold nothing until they are
        /// assigned or loaded.
        /// </summary>
        public static Bed2ExamType CreateBed2ExamType(global::System.Guid bedId, global::System.Guid examTypeId, global::System.DateTime lastChanged)
        {
            Bed2ExamType bed2ExamType = new Bed2ExamType();
            bed2ExamType.BedId = bedId;
            bed2ExamType.ExamTypeId = examTypeId;
            bed2ExamType.LastChanged = lastChanged;
            return bed2ExamType;
        }
        private Guid _BedId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public Guid BedId
        {
            get
            {
                return _BedId;
            }
            set
            {
                // Both key setters skip the notifications when the value is equal, because a
                // tracked entity's context rejects key changes reported through
                // ReportPropertyChanging.
                if (_BedId != value)
                {
                    ReportPropertyChanging("BedId");
                    _BedId = StructuralObject.SetValidValue(value, "BedId");
                    ReportPropertyChanged("BedId");
                }
            }
        }
        private Guid _ExamTypeId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public Guid ExamTypeId
        {
            get
            {
                return _ExamTypeId;
            }
            set
            {
                if (_ExamTypeId != value)
                {
                    ReportPropertyChanging("ExamTypeId");
                    _ExamTypeId = StructuralObject.SetValidValue(value, "ExamTypeId");
                    ReportPropertyChanged("ExamTypeId");
                }
            }
        }
        #region Simple Properties
        
        private DateTime _LastChanged;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public DateTime LastChanged
        {
            get
            {
                return _LastChanged;
            }
            set
            {
                // LastChanged is not a key, so every assignment notifies the tracker, even one
                // that repeats the current timestamp.
                ReportPropertyChanging("LastChanged");
                _LastChanged = StructuralObject.SetValidValue(value, "LastChanged");
                ReportPropertyChanged("LastChanged");
            }
        }

        #endregion


        #region Navigation Properties
    
        /// <summary>
        /// XmlIgnore and SoapIgnore keep the XML and SOAP serializers from walking into the related
        /// Bed and its graph. DataMember keeps it in data-contract output, where IsReference=true
        /// handles repeated references.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_Bed2ExamType_Bed", "Bed")]
        public Bed Bed
        {
            get
            {
                // Returns the Value of the reference for the Bed end of FK_Bed2ExamType_Bed, that
                // is, whatever the reference currently holds. The relationship and role strings
                // must match the model exactly.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Bed>("ralvaTra.Patient.Data.PatManModel.FK_Bed2ExamType_Bed", "Bed").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Bed>("ralvaTra.Patient.Data.PatManModel.FK_Bed2ExamType_Bed", "Bed").Value = value;
            }
        }
        /// <summary>
        /// Exposes the EntityReference itself so callers can load it or inspect it, not just read
        /// the related object. Browsable(false) hides it from property grids and designers.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Bed> BedReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Bed>("ralvaTra.Patient.Data.PatManModel.FK_Bed2ExamType_Bed", "Bed");
            }
            set
            {
                // A null assignment is ignored. A non-null reference is attached to this entity
                // through InitializeRelatedReference, as happens when a serializer rebuilds the
                // object.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Bed>("ralvaTra.Patient.Data.PatManModel.FK_Bed2ExamType_Bed", "Bed", value);
                }
            }
        }
    
        /// <summary>
        /// Same pattern as Bed, applied to the FK_Bed2ExamType_ExamType relationship and its
        /// ExamType end, and with the same serializer exclusions.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_Bed2ExamType_ExamType", "ExamType")]
        public ExamType ExamType
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ExamType>("ralvaTra.Patient.Data.PatManModel.FK_Bed2ExamType_ExamType", "ExamType").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ExamType>("ralvaTra.Patient.Data.PatManModel.FK_Bed2ExamType_ExamType", "ExamType").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<ExamType> ExamTypeReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ExamType>("ralvaTra.Patient.Data.PatManModel.FK_Bed2ExamType_ExamType", "ExamType");
            }
            set
            {
                // As with BedReference, null is silently skipped and any other reference is
                // initialized against this entity.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ExamType>("ralvaTra.Patient.Data.PatManModel.FK_Bed2ExamType_ExamType", "ExamType", value);
                }
            }
        }

        #endregion
    }
}
