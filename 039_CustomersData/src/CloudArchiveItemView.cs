/*
 * Entity Framework entity for one cloud archive item, keyed by the three columns Name, CustomerId
 * and CloudArchiveItemId together. The stored columns are exposed through setters that report each
 * change to the tracking context. SizeInGB and Cost are computed on every read from the nullable
 * Bytes column and are not persisted.
 */
namespace Customers.Data
{
    using global::System;
    using global::System.Data.Objects.DataClasses;
    using global::System.Runtime.Serialization;

    #region CloudArchiveItemView

    /// <summary>
    /// CloudArchiveItemView
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="CloudArchiveItemView")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class CloudArchiveItemView : EntityObject
    {
        #region Public properties

        /// <summary>
        /// Size of the archive item in GB.
        /// </summary>
        public double SizeInGB { get { return (Bytes.Value / (double)(1024 * 1024 * 1024)); } }
        /// <summary>
        /// Multiplies the byte count by 7 and divides by 1024³; for Bytes = 2147483648 this gives 7
        /// × 2 = 14. Like SizeInGB, it reads Bytes.Value, so it throws InvalidOperationException
        /// while Bytes is null.
        /// </summary>
        public double Cost { get { return 7 * Bytes.Value / (double)(1024 * 1024 * 1024); } }
        /// <summary>
        /// Sets only the three key columns; Bytes stays null, so SizeInGB and Cost throw on an
        /// object made here until Bytes is assigned.
        /// </summary>
        public static CloudArchiveItemView CreateCloudArchiveItemView(global::System.String name, global::System.Guid customerId, global::System.Guid cloudArchiveItemId)
        {
            return new CloudArchiveItemView
            {
                Name = name,
                CustomerId = customerId,
                CloudArchiveItemId = cloudArchiveItemId
            };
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
                // As with the other key setters, notifications and the store happen only when the
                // value changes.
                if (_Name != value)
                {
                    this.ReportPropertyChanging("Name");
                    // Passing false makes SetValidValue reject null, matching IsNullable=false on
                    // this key column.
                    _Name = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("Name");
                }
            }
        }

        private string _ArchiveDescription;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string ArchiveDescription
        {
            get { return _ArchiveDescription; }
            set
            {
                // Non-key setters such as this one report on every assignment, even when the value
                // is unchanged; passing true lets null through, matching the nullable column.
                this.ReportPropertyChanging("ArchiveDescription");
                _ArchiveDescription = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("ArchiveDescription");
            }
        }

        private Nullable<long> _Bytes;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int64> Bytes
        {
            get { return _Bytes; }
            set
            {
                this.ReportPropertyChanging("Bytes");
                // A null byte count is accepted here, but it makes the computed SizeInGB and Cost
                // throw.
                _Bytes = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Bytes");
            }
        }

        private Nullable<global::System.DateTime> _CreationDate;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> CreationDate
        {
            get { return _CreationDate; }
            set
            {
                this.ReportPropertyChanging("CreationDate");
                _CreationDate = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("CreationDate");
            }
        }

        /// <summary>
        /// Part of the composite key with Name and CloudArchiveItemId; changing it changes the
        /// identity the context uses for this row.
        /// </summary>
        private global::System.Guid _CustomerId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid CustomerId
        {
            get { return _CustomerId; }
            set
            {
                if (_CustomerId != value)
                {
                    this.ReportPropertyChanging("CustomerId");
                    _CustomerId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("CustomerId");
                }
            }
        }

        private global::System.Guid _CloudArchiveItemId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid CloudArchiveItemId
        {
            get { return _CloudArchiveItemId; }
            set
            {
                if (_CloudArchiveItemId != value)
                {
                    this.ReportPropertyChanging("CloudArchiveItemId");
                    _CloudArchiveItemId = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("CloudArchiveItemId");
                }
            }
        }

        #endregion
    }

    #endregion


}
