namespace Customers.Data
{
    using global::System;
    using global::System.Data.Objects.DataClasses;
    using global::System.Runtime.Serialization;

    #region CloudArchiveView

    /// <summary>
    /// CloudArchiveView
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="CloudArchiveView")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class CloudArchiveView : EntityObject
    {
        #region Public properties

        /// <summary>
        /// The last job we started to retrieve the inventory.
        /// </summary>
        public string JobID { get; set; }

        /// <summary>
        /// AWS Stuff we retrieved during the last inventory.
        /// </summary>
        public Toolbox.Utils.AmazonServices.VaultDescription VaultDescription { get; set; }

        /// <summary>
        /// For compatibility with older code.
        /// </summary>
        public string Vault
        {
            // This is a read-only alias, so writes must go through VaultId.
            get { return VaultId; }
        }

        #endregion

        #region Factory Method

        /// <summary>
        /// Create a new CloudArchiveView object.
        /// </summary>
        /// <param name="name">Initial value of Name.</param>
        /// <param name="vaultId">Initial value of VaultId.</param>
        /// <param name="systemId">Initial value of SystemId.</param>
        public static CloudArchiveView CreateCloudArchiveView(global::System.String name, global::System.String vaultId, global::System.Guid systemId)
        {
            // Name, VaultId and SystemId are the three entity key members, and all of them must be
            // set before the object is attached.
            return new CloudArchiveView { Name = name, VaultId = vaultId, SystemId = systemId };
        }

        #endregion

        #region Primitive Properties

        private string _Name;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get { return _Name; }
            set
            {
                // Key members report a change only when the value differs, so reassigning the same
                // key leaves the entity unmodified.
                if (_Name != value)
                {
                    this.ReportPropertyChanging("Name");
                    _Name = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("Name");
                }
            }
        }

        private string _VaultId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String VaultId
        {
            get { return _VaultId; }
            set
            {
                if (_VaultId != value)
                {
                    this.ReportPropertyChanging("VaultId");
                    // Passing false makes Entity Framework reject a null vault id, because the key
                    // column is not nullable.
                    _VaultId = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("VaultId");
                }
            }
        }

        private global::System.Guid _SystemId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid SystemId
        {
            get { return _SystemId; }
            set
            {
                if (_SystemId != value)
                {
                    this.ReportPropertyChanging("SystemId");
                    _SystemId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("SystemId");
                }
            }
        }

        #endregion
    }

    #endregion
}
