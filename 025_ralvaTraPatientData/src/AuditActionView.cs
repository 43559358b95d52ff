/*
 * Maps one row of the PatManModel entity AuditActionView onto an Entity Framework EntityObject.
 * The row is identified by a composite key of eight properties: AuditActionId, Date, UserId,
 * AuditTrailTypeId, AuditTrailId, Description, AuditActionName and AuditTrailTypeName. UserName is
 * a required non-key column, and PatientId, PatientFirstName, PatientLastName, PId and EId may be
 * null. CreateAuditActionView takes exactly the nine properties the model marks non-nullable, and
 * the nullable ones are left for the caller to set afterwards. Each setter wraps its store in
 * ReportPropertyChanging and ReportPropertyChanged so the ObjectContext change tracker sees the
 * old and new values.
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
    /// <summary>
    /// EdmEntityType binds the class to the conceptual type by namespace and name, so both strings
    /// must match the model. DataContract with IsReference=true makes DataContractSerializer write
    /// an instance once and refer back to it, which keeps shared references and cycles intact.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="AuditActionView")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class AuditActionView : EntityObject
    {
        /// <summary>
        /// Assigns through the public setters rather than the fields, so every value passes through
        /// SetValidValue. A null description, userName, auditActionName or auditTrailTypeName
        /// throws there, because those setters pass false for nullability.
        /// </summary>
        public static AuditActionView CreateAuditActionView(global::System.Guid auditActionId, global::System.DateTime date, global::System.Guid userId, global::System.Int32 auditTrailTypeId, global::System.Guid auditTrailId, global::System.String description, global::System.String userName, global::System.String auditActionName, global::System.String auditTrailTypeName)
        {
            AuditActionView auditActionView = new AuditActionView();
            auditActionView.AuditActionId = auditActionId;
            auditActionView.Date = date;
            auditActionView.UserId = userId;
            auditActionView.AuditTrailTypeId = auditTrailTypeId;
            auditActionView.AuditTrailId = auditTrailId;
            auditActionView.Description = description;
            auditActionView.UserName = userName;
            auditActionView.AuditActionName = auditActionName;
            auditActionView.AuditTrailTypeName = auditTrailTypeName;
            return auditActionView;
        }
        private Guid _AuditActionId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public Guid AuditActionId
        {
            get
            {
                return _AuditActionId;
            }
            set
            {
                // The equality guard matters because this is a key member. For an attached entity
                // that is not in the Added state, the context refuses a key change reported
                // through ReportPropertyChanging, so assigning the same Guid again must not reach
                // that call.
                if (_AuditActionId != value)
                {
                    // The Changing notice has to come before the store and the Changed notice
                    // after it, because the tracker captures the original value between the two
                    // calls.
                    ReportPropertyChanging("AuditActionId");
                    _AuditActionId = StructuralObject.SetValidValue(value, "AuditActionId");
                    ReportPropertyChanged("AuditActionId");
                }
            }
        }
        #region Simple Properties
        
        private DateTime _Date;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public DateTime Date
        {
            get
            {
                return _Date;
            }
            set
            {
                // DateTime != compares ticks only, so two values with equal ticks but a different
                // Kind count as unchanged and raise no notifications.
                if (_Date != value)
                {
                    ReportPropertyChanging("Date");
                    _Date = StructuralObject.SetValidValue(value, "Date");
                    ReportPropertyChanged("Date");
                }
            }
        }
        
        private Guid _UserId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                if (_UserId != value)
                {
                    ReportPropertyChanging("UserId");
                    _UserId = StructuralObject.SetValidValue(value, "UserId");
                    ReportPropertyChanged("UserId");
                }
            }
        }
        
        private Int32 _AuditTrailTypeId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public Int32 AuditTrailTypeId
        {
            get
            {
                return _AuditTrailTypeId;
            }
            set
            {
                // Same key guard on an Int32. For example, assigning 3 when the field already
                // holds 3 does nothing at all.
                if (_AuditTrailTypeId != value)
                {
                    ReportPropertyChanging("AuditTrailTypeId");
                    _AuditTrailTypeId = StructuralObject.SetValidValue(value, "AuditTrailTypeId");
                    ReportPropertyChanged("AuditTrailTypeId");
                }
            }
        }
        
        private Guid _AuditTrailId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public Guid AuditTrailId
        {
            get
            {
                return _AuditTrailId;
            }
            set
            {
                if (_AuditTrailId != value)
                {
                    ReportPropertyChanging("AuditTrailId");
                    _AuditTrailId = StructuralObject.SetValidValue(value, "AuditTrailId");
                    ReportPropertyChanged("AuditTrailId");
                }
            }
        }
        
        private Nullable<global::System.Guid> _PatientId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> PatientId
        {
            get
            {
                return _PatientId;
            }
            set
            {
                // Non-key setters have no equality guard, so every assignment, even of the current
                // value, raises both notifications. A null Guid is accepted as it stands.
                ReportPropertyChanging("PatientId");
                _PatientId = StructuralObject.SetValidValue(value, "PatientId");
                ReportPropertyChanged("PatientId");
            }
        }
        
        private String _Description;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                // String != is ordinal and case-sensitive. Changing "abc" to "ABC" therefore
                // counts as a change to a key member and goes through the notifications.
                if (_Description != value)
                {
                    ReportPropertyChanging("Description");
                    // The false argument marks the column as non-nullable, so SetValidValue throws
                    // on null before the field is assigned. By then ReportPropertyChanging has
                    // already fired.
                    _Description = StructuralObject.SetValidValue(value, false, "Description");
                    ReportPropertyChanged("Description");
                }
            }
        }
        
        private String _PatientFirstName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public String PatientFirstName
        {
            get
            {
                return _PatientFirstName;
            }
            set
            {
                ReportPropertyChanging("PatientFirstName");
                // The true argument lets null through, matching IsNullable=true on the attribute
                // above. The same holds for PatientLastName, PId and EId.
                _PatientFirstName = StructuralObject.SetValidValue(value, true, "PatientFirstName");
                ReportPropertyChanged("PatientFirstName");
            }
        }
        
        private String _PatientLastName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public String PatientLastName
        {
            get
            {
                return _PatientLastName;
            }
            set
            {
                ReportPropertyChanging("PatientLastName");
                _PatientLastName = StructuralObject.SetValidValue(value, true, "PatientLastName");
                ReportPropertyChanged("PatientLastName");
            }
        }
        
        private String _UserName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public String UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                // UserName is not a key member but is still non-nullable, which is why the factory
                // requires it. Unlike the key setters it has no guard and notifies on every
                // assignment.
                ReportPropertyChanging("UserName");
                _UserName = StructuralObject.SetValidValue(value, false, "UserName");
                ReportPropertyChanged("UserName");
            }
        }
        
        private String _AuditActionName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public String AuditActionName
        {
            get
            {
                return _AuditActionName;
            }
            set
            {
                if (_AuditActionName != value)
                {
                    ReportPropertyChanging("AuditActionName");
                    // Same non-null, ordinal-compared key pattern as Description. A null here
                    // throws inside SetValidValue.
                    _AuditActionName = StructuralObject.SetValidValue(value, false, "AuditActionName");
                    ReportPropertyChanged("AuditActionName");
                }
            }
        }
        
        private String _AuditTrailTypeName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public String AuditTrailTypeName
        {
            get
            {
                return _AuditTrailTypeName;
            }
            set
            {
                if (_AuditTrailTypeName != value)
                {
                    ReportPropertyChanging("AuditTrailTypeName");
                    _AuditTrailTypeName = StructuralObject.SetValidValue(value, false, "AuditTrailTypeName");
                    ReportPropertyChanged("AuditTrailTypeName");
                }
            }
        }
        
        private String _PId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public String PId
        {
            get
            {
                return _PId;
            }
            set
            {
                // Nullable string with no guard, handled exactly like the patient name columns.
                ReportPropertyChanging("PId");
                _PId = StructuralObject.SetValidValue(value, true, "PId");
                ReportPropertyChanged("PId");
            }
        }
        
        private String _EId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public String EId
        {
            get
            {
                return _EId;
            }
            set
            {
                ReportPropertyChanging("EId");
                _EId = StructuralObject.SetValidValue(value, true, "EId");
                ReportPropertyChanged("EId");
            }
        }

        #endregion
    
    }
}
