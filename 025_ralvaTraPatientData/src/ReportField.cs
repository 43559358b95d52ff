/*
 * Defines a PatManModel entity for one field, keyed by a required string id, with a required
 * ReportCalculatorId string, a ValueTypeId Guid and a last-changed time. Its link to a
 * ReportFieldProvider appears twice. One is the nullable ReportFieldProviderId scalar; the other
 * is a navigation reference resolved through the RelationshipManager on
 * FK_ReportField_ReportFieldProvider. ReportValueType is an unmapped in-memory object whose setter
 * can copy its id into the tracked ValueTypeId. As in ReportCalculator, the ISyncable members map
 * LastUpdated onto LastChanged and compute UniqueId from the key.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace ralvaTra.Patient.Data
{
    
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="ReportField")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class ReportField : EntityObject, ISyncable
    {
        /// <summary>
        /// Create a new ReportField object.
        /// </summary>
        /// <param name="reportFieldId">Initial value of the ReportFieldId property.</param>
        /// <param name="reportCalculatorId">Initial value of the ReportCalculatorId property.</param>
        /// <param name="valueTypeId">Initial value of the ValueTypeId property.</param>
        /// <param name="lastChanged">Initial value of the LastChanged property.</param>
        public static ReportField CreateReportField(global::System.String reportFieldId, global::System.String reportCalculatorId, global::System.Guid valueTypeId, global::System.DateTime lastChanged)
        {
            // Setters run in initializer order, and either string left null is rejected by
            // SetValidValue. ReportFieldProviderId is not set, so a new field starts with no
            // provider.
            return new ReportField {ReportFieldId = reportFieldId, ReportCalculatorId = reportCalculatorId, ValueTypeId = valueTypeId, LastChanged = lastChanged};
        }
        #region Primitive Properties
        
        private global::System.String _ReportFieldId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ReportFieldId
        {
            get
            {
                return _ReportFieldId;
            }
            set
            {
                // Only the key compares before notifying, so re-assigning the same id raises no
                // change events.
                if (_ReportFieldId != value)
                {
                    ReportPropertyChanging("ReportFieldId");
                    _ReportFieldId = StructuralObject.SetValidValue(value,false, "ReportFieldId");
                    ReportPropertyChanged("ReportFieldId");
                }
            }
        }
        
        private global::System.String _ReportCalculatorId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ReportCalculatorId
        {
            get
            {
                return _ReportCalculatorId;
            }
            set
            {
                ReportPropertyChanging("ReportCalculatorId");
                // Unlike the key, this setter notifies even for an equal value. The false argument
                // still rejects null.
                _ReportCalculatorId = StructuralObject.SetValidValue(value,false, "ReportCalculatorId");
                ReportPropertyChanged("ReportCalculatorId");
            }
        }
        
        private global::System.Guid _ValueTypeId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ValueTypeId
        {
            get
            {
                return _ValueTypeId;
            }
            set
            {
                ReportPropertyChanging("ValueTypeId");
                _ValueTypeId = StructuralObject.SetValidValue(value, "ValueTypeId");
                ReportPropertyChanged("ValueTypeId");
            }
        }
        
        private global::System.DateTime _LastChanged;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastChanged
        {
            get
            {
                return _LastChanged;
            }
            set
            {
                ReportPropertyChanging("LastChanged");
                _LastChanged = StructuralObject.SetValidValue(value, "LastChanged");
                ReportPropertyChanged("LastChanged");
            }
        }
        
        /// <summary>
        /// Nullable, so a field may exist with no provider. This setter does not touch the
        /// ReportFieldProvider reference below.
        /// </summary>
        private Nullable<global::System.Guid> _ReportFieldProviderId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> ReportFieldProviderId
        {
            get
            {
                return _ReportFieldProviderId;
            }
            set
            {
                ReportPropertyChanging("ReportFieldProviderId");
                _ReportFieldProviderId = StructuralObject.SetValidValue(value, "ReportFieldProviderId");
                ReportPropertyChanged("ReportFieldProviderId");
            }
        }

        #endregion

        #region Navigation Properties
        
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_ReportField_ReportFieldProvider", "ReportFieldProvider")]
        public ReportFieldProvider ReportFieldProvider
        {
            get
            {
                // Value is null when no provider is related or the reference is not loaded. The
                // getter and setter use the same EntityReference that ReportFieldProviderReference
                // returns.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ReportFieldProvider>("ralvaTra.Patient.Data.PatManModel.FK_ReportField_ReportFieldProvider", "ReportFieldProvider").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ReportFieldProvider>("ralvaTra.Patient.Data.PatManModel.FK_ReportField_ReportFieldProvider", "ReportFieldProvider").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<ReportFieldProvider> ReportFieldProviderReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ReportFieldProvider>("ralvaTra.Patient.Data.PatManModel.FK_ReportField_ReportFieldProvider", "ReportFieldProvider");
            }
            set
            {
                // A null assignment is ignored, so the current reference stays in place. A
                // non-null reference is attached to this entity through
                // InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ReportFieldProvider>("ralvaTra.Patient.Data.PatManModel.FK_ReportField_ReportFieldProvider", "ReportFieldProvider", value);
                }
            }
        }
        
        /// <summary>
        /// No EDM or DataMember attributes, so the object itself is not stored or tracked; only
        /// ValueTypeId is.
        /// </summary>
        private ReportValueType _reportValueType;
        public ReportValueType ReportValueType
        {
            get
            {
                return _reportValueType;
            }
            set
            {
                // ValueTypeId is updated only when both the old and new objects are non-null and
                // their ids differ. Example: a field created with ValueTypeId A first gets a
                // ReportValueType with id B; the old object is null, so ValueTypeId stays A.
                // Assigning one with id C next sets ValueTypeId to C. Assigning null keeps
                // ValueTypeId as it was.
                if (value != null && _reportValueType != null)
                {
                    if (value.ValueTypeId != _reportValueType.ValueTypeId)
                    {
                        ValueTypeId = value.ValueTypeId;
                    }
                }
                _reportValueType = value;
                // OnPropertyChanged only raises PropertyChanged. Unlike ReportPropertyChanging and
                // ReportPropertyChanged, it marks no mapped property as modified, though the
                // ValueTypeId assignment above does.
                OnPropertyChanged("ReportValueType");
            }
        }

        #endregion

        #region ISyncable
        
        public DateTime? LastUpdated
        {
            get { return LastChanged; }
            // Null maps to the fixed fallback date, so LastChanged is never left unset by a null.
            set { LastChanged = value.GetValueOrDefault(new DateTime(1900, 1, 1)); }
        }

        public Guid UniqueId
        {
           get
           {
               // Uses the backing field, so a null ReportFieldId throws ArgumentNullException.
               // All 16 bytes come from an MD5 digest of the UTF-8 ReportFieldId.
               var head = Encoding.UTF8.GetBytes(_ReportFieldId);
               byte[] tail;
               // Each read creates and disposes its own MD5 instance, so the Guid is recomputed on
               // every access and follows the current ReportFieldId.
               using (var md5 = MD5.Create()) { tail = md5.ComputeHash(head); }
               return new Guid(tail);
           }
           set
           {
               // UniqueId is derived from ReportFieldId, so setting it is refused.
               throw new NotSupportedException();
           }
        }
        
        #endregion
    }
}
