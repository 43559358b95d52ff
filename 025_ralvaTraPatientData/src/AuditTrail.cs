/*
 * Maps the PatManModel AuditTrail entity onto an Entity Framework EntityObject keyed by
 * AuditTrailId alone. CreateAuditTrail sets that key plus the four required columns UserId, Date,
 * AuditActionId and Description. PatientId, ExamId, BigBenDate and SiteId are nullable and stay
 * null unless assigned. Every setter brackets its store with ReportPropertyChanging and
 * ReportPropertyChanged so the change tracker records original and current values. Only the key
 * setter skips this when the new value equals the old one.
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
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="AuditTrail")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class AuditTrail : EntityObject
    {
        /// <summary>
        /// Goes through the setters, so a null description throws in the Description setter. The
        /// nullable columns are left at null.
        /// </summary>
        public static AuditTrail CreateAuditTrail(global::System.Guid auditTrailId, global::System.Guid userId, global::System.DateTime date, global::System.Guid auditActionId, global::System.String description)
        {
            AuditTrail auditTrail = new AuditTrail();
            auditTrail.AuditTrailId = auditTrailId;
            auditTrail.UserId = userId;
            auditTrail.Date = date;
            auditTrail.AuditActionId = auditActionId;
            auditTrail.Description = description;
            return auditTrail;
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
                // Key guard: a tracked, non-added entity's context rejects key changes announced
                // by ReportPropertyChanging, so an equal value must bypass the notification.
                if (_AuditTrailId != value)
                {
                    ReportPropertyChanging("AuditTrailId");
                    _AuditTrailId = StructuralObject.SetValidValue(value, "AuditTrailId");
                    ReportPropertyChanged("AuditTrailId");
                }
            }
        }
        #region Simple Properties
        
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
                ReportPropertyChanging("PatientId");
                _PatientId = StructuralObject.SetValidValue(value, "PatientId");
                ReportPropertyChanged("PatientId");
            }
        }
        
        private Nullable<global::System.Guid> _ExamId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> ExamId
        {
            get
            {
                return _ExamId;
            }
            set
            {
                // ExamId, like PatientId and SiteId, holds only the Guid value; this class has no
                // navigation property to the related row.
                ReportPropertyChanging("ExamId");
                _ExamId = StructuralObject.SetValidValue(value, "ExamId");
                ReportPropertyChanged("ExamId");
            }
        }
        
        private Guid _UserId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public Guid UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                // UserId is an ordinary column here, unlike in AuditActionView where it is part of
                // the key. So there is no guard, and the tracker is notified even when the same
                // value is assigned.
                ReportPropertyChanging("UserId");
                _UserId = StructuralObject.SetValidValue(value, "UserId");
                ReportPropertyChanged("UserId");
            }
        }
        
        private DateTime _Date;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public DateTime Date
        {
            get
            {
                return _Date;
            }
            set
            {
                ReportPropertyChanging("Date");
                // Date is also a non-key column, so assigning an equal DateTime still raises both
                // notifications.
                _Date = StructuralObject.SetValidValue(value, "Date");
                ReportPropertyChanged("Date");
            }
        }
        
        private Guid _AuditActionId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public Guid AuditActionId
        {
            get
            {
                return _AuditActionId;
            }
            set
            {
                ReportPropertyChanging("AuditActionId");
                _AuditActionId = StructuralObject.SetValidValue(value, "AuditActionId");
                ReportPropertyChanged("AuditActionId");
            }
        }
        
        private String _Description;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                // Passing false makes a null Description throw inside SetValidValue before the
                // field changes, although ReportPropertyChanging has already been raised.
                ReportPropertyChanging("Description");
                _Description = StructuralObject.SetValidValue(value, false, "Description");
                ReportPropertyChanged("Description");
            }
        }
        
        private Nullable<global::System.DateTime> _BigBenDate;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> BigBenDate
        {
            get
            {
                return _BigBenDate;
            }
            set
            {
                ReportPropertyChanging("BigBenDate");
                // Nullable DateTime: null is stored as it is, and unlike Date this column needs no
                // value from the factory.
                _BigBenDate = StructuralObject.SetValidValue(value, "BigBenDate");
                ReportPropertyChanged("BigBenDate");
            }
        }
        
        private Nullable<global::System.Guid> _SiteId;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Guid> SiteId
        {
            get
            {
                return _SiteId;
            }
            set
            {
                ReportPropertyChanging("SiteId");
                _SiteId = StructuralObject.SetValidValue(value, "SiteId");
                ReportPropertyChanged("SiteId");
            }
        }

        #endregion
    
    }
}
