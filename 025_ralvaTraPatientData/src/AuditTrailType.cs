/*
 * Entity Framework entity for an audit trail type, keyed by an integer, with a required name and
 * an optional LastUpdated stamp. Its scalar setters use the same hook and change-report order as
 * the other generated entities, and only the key setter ignores equal values. UniqueId derives a
 * Guid from the integer key, so the type has a Guid identity like AuditAction.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Toolbox.Utils;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="AuditTrailType")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class AuditTrailType : EntityObject , ISyncable
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new AuditTrailType object.
        /// </summary>
        /// <param name="auditTrailTypeId">Initial value of the AuditTrailTypeId property.</param>
        /// <param name="auditTrailTypeName">Initial value of the AuditTrailTypeName property.</param>
        public static AuditTrailType CreateAuditTrailType(global::System.Int32 auditTrailTypeId, global::System.String auditTrailTypeName)
        {
			// Sets the key and the required name; LastUpdated stays null.
			var auditTrailType = new AuditTrailType();
            auditTrailType.AuditTrailTypeId = auditTrailTypeId;
            auditTrailType.AuditTrailTypeName = auditTrailTypeName;
            return auditTrailType;
        }

        #endregion
        #region Primitive Properties
        public System.Guid UniqueId
        {
            get
            {
                // Places the four bytes of AuditTrailTypeId, in the machine's byte order, at the
                // start of sixteen bytes and leaves the rest zero. For id 1 on a little-endian
                // machine the bytes begin 01 00 00 00, which gives
                // 00000001-0000-0000-0000-000000000000; distinct ids give distinct Guids.
                byte[] tmp = new byte[16];
                BitConverter.GetBytes(AuditTrailTypeId).CopyTo(tmp, 0);
                return new Guid(tmp);
            }
            set
            {
                // Always throws, because the Guid is derived from the key; change AuditTrailTypeId
                // instead.
                throw new NotSupportedException();
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 AuditTrailTypeId
        {
            get
            {
                return this._AuditTrailTypeId;
            }
            set
            {
                // Assigning the current key again skips the hooks and raises no change reports.
                if (this._AuditTrailTypeId != value)
                {
                    this.OnAuditTrailTypeIdChanging(value);
                    this.ReportPropertyChanging("AuditTrailTypeId");
                    // The value is validated and stored between the changing and changed reports,
                    // so listeners see the old value first and the new one afterwards.
                    this._AuditTrailTypeId = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "AuditTrailTypeId");
                    this.ReportPropertyChanged("AuditTrailTypeId");
                    this.OnAuditTrailTypeIdChanged();
                }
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
        public global::System.String AuditTrailTypeName
        {
            get
            {
                return this._AuditTrailTypeName;
            }
            set
            {
                // Unlike the key setter, this one reports a change on every assignment, even when
                // the name is equal.
                this.OnAuditTrailTypeNameChanging(value);
                this.ReportPropertyChanging("AuditTrailTypeName");
                // The false argument declares the name non-nullable, so SetValidValue throws for
                // null before the field is touched.
                this._AuditTrailTypeName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "AuditTrailTypeName");
                this.ReportPropertyChanged("AuditTrailTypeName");
                this.OnAuditTrailTypeNameChanged();
            }
        }
        private global::System.String _AuditTrailTypeName;
        partial void OnAuditTrailTypeNameChanging(global::System.String value);
        partial void OnAuditTrailTypeNameChanged();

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
                // The column is nullable, so null is stored as is and means no update time is
                // recorded.
                this._LastUpdated = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
                this.OnLastUpdatedChanged();
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        partial void OnLastUpdatedChanging(Nullable<global::System.DateTime> value);
        partial void OnLastUpdatedChanged();

        #endregion
    }
}
