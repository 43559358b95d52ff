/*
 * Entity Framework entity for an audit action, keyed by a Guid and tied to one AuditTrailType both
 * by the AuditTrailTypeId scalar and by a relationship reference. Every scalar setter follows the
 * same order: a partial changing hook, ReportPropertyChanging, validation through
 * StructuralObject.SetValidValue, ReportPropertyChanged, then the changed hook, so the object
 * context can track the edit. UniqueId mirrors the key and cannot be assigned.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Toolbox.Utils;


namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="AuditAction")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class AuditAction : EntityObject , ISyncable
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new AuditAction object.
        /// </summary>
        /// <param name="auditActionId">Initial value of the AuditActionId property.</param>
        /// <param name="auditTrailTypeId">Initial value of the AuditTrailTypeId property.</param>
        /// <param name="auditActionName">Initial value of the AuditActionName property.</param>
        public static AuditAction CreateAuditAction(System.Guid auditActionId, global::System.Int32 auditTrailTypeId, global::System.String auditActionName)
        {
			// Sets the key first, then the required type id and name; LastUpdated stays null.
			var auditAction = new AuditAction();
            auditAction.AuditActionId = auditActionId;
            auditAction.AuditTrailTypeId = auditTrailTypeId;
            auditAction.AuditActionName = auditActionName;
            return auditAction;
        }

        #endregion


        #region Primitive Properties

        /// <summary>
        /// Reads AuditActionId directly, so two actions with the same key have the same UniqueId.
        /// </summary>
        public System.Guid UniqueId
        {
            get
            {
                return this.AuditActionId;
            }
            set
            {
                // Every assignment throws NotSupportedException; change AuditActionId instead.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public System.Guid AuditActionId
        {
            get
            {
                return this._AuditActionId;
            }
            set
            {
                // Of all the setters here, only the key setter skips equal values, so assigning
                // the same Guid raises no notifications and calls neither hook.
                if (this._AuditActionId != value)
                {
                    // The changing hook runs before ReportPropertyChanging and the changed hook
                    // after ReportPropertyChanged; keeping this order lets the tracker see the old
                    // value before it is replaced.
                    this.OnAuditActionIdChanging(value);
                    this.ReportPropertyChanging("AuditActionId");
                    this._AuditActionId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "AuditActionId");
                    this.ReportPropertyChanged("AuditActionId");
                    this.OnAuditActionIdChanged();
                }
            }
        }
        private System.Guid _AuditActionId;
        partial void OnAuditActionIdChanging(System.Guid value);
        partial void OnAuditActionIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 AuditTrailTypeId
        {
            get
            {
                return this._AuditTrailTypeId;
            }
            set
            {
                // There is no equality check, so reassigning the same id still calls both hooks
                // and both change reports.
                this.OnAuditTrailTypeIdChanging(value);
                this.ReportPropertyChanging("AuditTrailTypeId");
                this._AuditTrailTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "AuditTrailTypeId");
                this.ReportPropertyChanged("AuditTrailTypeId");
                this.OnAuditTrailTypeIdChanged();
            }
        }
        private global::System.Int32 _AuditTrailTypeId;
        partial void OnAuditTrailTypeIdChanging(global::System.Int32 value);
        partial void OnAuditTrailTypeIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String AuditActionName
        {
            get
            {
                return this._AuditActionName;
            }
            set
            {
                this.OnAuditActionNameChanging(value);
                this.ReportPropertyChanging("AuditActionName");
                // The false argument declares the name non-nullable, so SetValidValue throws for
                // null before the field is written.
                this._AuditActionName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "AuditActionName");
                this.ReportPropertyChanged("AuditActionName");
                this.OnAuditActionNameChanged();
            }
        }
        private global::System.String _AuditActionName;
        partial void OnAuditActionNameChanging(global::System.String value);
        partial void OnAuditActionNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastUpdated
        {
            get
            {
                return this._LastUpdated;
            }
            set
            {
                this.OnLastUpdatedChanging(value);
                this.ReportPropertyChanging("LastUpdated");
                // The column is nullable, so null is accepted and clears the stored time.
                this._LastUpdated = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
                this.OnLastUpdatedChanged();
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        partial void OnLastUpdatedChanging(Nullable<global::System.DateTime> value);
        partial void OnLastUpdatedChanged();

        #endregion


        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ralvaTra.Patient.Data.PatManModel", "FK_AuditAction_AuditTrailType", "AuditTrailType")]
        public AuditTrailType AuditTrailType
        {
            get
            {
                // Reads the related type through the relationship manager; Value is null when the
                // related entity has not been loaded or attached.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AuditTrailType>("ralvaTra.Patient.Data.PatManModel.FK_AuditAction_AuditTrailType", "AuditTrailType").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AuditTrailType>("ralvaTra.Patient.Data.PatManModel.FK_AuditAction_AuditTrailType", "AuditTrailType").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<AuditTrailType> AuditTrailTypeReference
        {
            get
            {
                // Returns the EntityReference itself, so callers can check IsLoaded or call Load
                // before reading Value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<AuditTrailType>("ralvaTra.Patient.Data.PatManModel.FK_AuditAction_AuditTrailType", "AuditTrailType");
            }
            set
            {
                // A null assignment is ignored and the existing reference is kept; a non-null one
                // is attached with InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<AuditTrailType>("ralvaTra.Patient.Data.PatManModel.FK_AuditAction_AuditTrailType", "AuditTrailType", value);
                }
            }
        }

        #endregion
    }
}
