/*
 * Defines the entity that grants one user group an access level on one visit, keyed by the pair of
 * UserGroupId and VisitId. It also holds a nullable Deleted flag, a LastUpdated stamp and a server
 * id. Synchronisation identifies a permission by one Guid formed by XOR-ing the bytes of the two
 * key Guids.
 */
namespace ralvaTra.Patient.Data
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [Serializable]
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="ralvaTra.Patient.Data.PatManModel", Name="VisitPermission")]
    public partial class VisitPermission : EntityObject, ITwoWaySyncable
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new VisitPermission object.
        /// </summary>
        /// <param name="userGroupId">Initial value of the UserGroupId property</param>
        /// <param name="visitId">Initial value of the VisitId property</param>
        /// <param name="accessLevel">Initial value of the AccessLevel property</param>
        /// <param name="serverId">Initial value of the ServerId property</param>
        public static VisitPermission CreateVisitPermission(global::System.Guid userGroupId, global::System.Guid visitId, global::System.Int32 accessLevel, global::System.Guid serverId)
        {
            // Deleted and LastUpdated are not factory parameters and stay null.
            return new VisitPermission 
            {
                UserGroupId = userGroupId, 
                VisitId = visitId, 
                AccessLevel = accessLevel, 
                ServerId = serverId, 
            };
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid UserGroupId
        {
            get
            {
                return this._UserGroupId;
            }
            set
            {
                // Both key parts compare before assigning, so setting a key part to its current
                // value raises no change events.
                if (this._UserGroupId != value)
                {
                    this.UserGroupIdChanging(value);
                    this.ReportPropertyChanging("UserGroupId");
                    this._UserGroupId = StructuralObject.SetValidValue(value, "UserGroupId");
                    this.ReportPropertyChanged("UserGroupId");
                    this.UserGroupIdChanged();
                }
            }
        }
        private global::System.Guid _UserGroupId;
        partial void UserGroupIdChanging(global::System.Guid value);
        partial void UserGroupIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid VisitId
        {
            get
            {
                return this._VisitId;
            }
            set
            {
                if (this._VisitId != value)
                {
                    this.VisitIdChanging(value);
                    this.ReportPropertyChanging("VisitId");
                    this._VisitId = StructuralObject.SetValidValue(value, "VisitId");
                    this.ReportPropertyChanged("VisitId");
                    this.VisitIdChanged();
                }
            }
        }
        private global::System.Guid _VisitId;
        partial void VisitIdChanging(global::System.Guid value);
        partial void VisitIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 AccessLevel
        {
            // The access level is stored as a plain Int32, unlike the AccessLevel enum that Visit
            // uses; this class does not convert between the two.
            get
            {
                return this._AccessLevel;
            }
            set
            {
                this.AccessLevelChanging(value);
                this.ReportPropertyChanging("AccessLevel");
                this._AccessLevel = StructuralObject.SetValidValue(value, "AccessLevel");
                this.ReportPropertyChanged("AccessLevel");
                this.AccessLevelChanged();
            }
        }
        private global::System.Int32 _AccessLevel;
        partial void AccessLevelChanging(global::System.Int32 value);
        partial void AccessLevelChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Boolean> Deleted
        {
            get
            {
                return this._Deleted;
            }
            set
            {
                // Deleted is a nullable Boolean, so it can be null as well as true or false; the
                // setter reports a change on every assignment.
                this.DeletedChanging(value);
                this.ReportPropertyChanging("Deleted");
                this._Deleted = StructuralObject.SetValidValue(value, "Deleted");
                this.ReportPropertyChanged("Deleted");
                this.DeletedChanged();
            }
        }
        private Nullable<global::System.Boolean> _Deleted;
        partial void DeletedChanging(Nullable<global::System.Boolean> value);
        partial void DeletedChanged();
    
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
                this.LastUpdatedChanging(value);
                this.ReportPropertyChanging("LastUpdated");
                this._LastUpdated = StructuralObject.SetValidValue(value, "LastUpdated");
                this.ReportPropertyChanged("LastUpdated");
                this.LastUpdatedChanged();
            }
        }
        private Nullable<global::System.DateTime> _LastUpdated;
        partial void LastUpdatedChanging(Nullable<global::System.DateTime> value);
        partial void LastUpdatedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid ServerId
        {
            get
            {
                return this._ServerId;
            }
            set
            {
                this.ServerIdChanging(value);
                this.ReportPropertyChanging("ServerId");
                this._ServerId = StructuralObject.SetValidValue(value, "ServerId");
                this.ReportPropertyChanged("ServerId");
                this.ServerIdChanged();
            }
        }
        private global::System.Guid _ServerId;
        partial void ServerIdChanging(global::System.Guid value);
        partial void ServerIdChanged();

        #endregion
        #region Syncronization

        /// <summary>
        /// The sync id is derived from both key parts, so changing VisitId or UserGroupId changes
        /// UniqueId as well.
        /// </summary>
        public Guid UniqueId
        {
            get 
            {
                // ToByteArray yields sixteen bytes for each Guid, in .NET's own byte order.
                byte[] x = VisitId.ToByteArray();
                byte[] y = UserGroupId.ToByteArray();
                byte[] z = new byte[16];

                // Each byte of the result is the XOR of the bytes at the same position. For
                // example, bytes 0x0F and 0xF0 give 0xFF, and 0x3C with 0x3C gives 0x00.
                for (int i = 0; i < 16; i++)
                {
                    z[i] = (byte)(x[i] ^ y[i]);
                }

                // The Guid(byte[]) constructor needs exactly sixteen bytes, which z always has,
                // and it reads them in the same order ToByteArray wrote them.
                return new Guid(z);
            }
            // Because the id is computed from the key, assigning it always throws; set VisitId or
            // UserGroupId instead.
            set { throw new NotImplementedException(); }
        }
        #endregion
    }
}
