/*
 * Maps one stored system record to an Entity Framework entity. Scalar properties hold its columns,
 * and navigation properties reach the related customer, orders, sites, acceptance-test runs and
 * cloud-archive records through the relationship manager. Every scalar setter wraps the field
 * write between ReportPropertyChanging and ReportPropertyChanged, so the change tracker sees each
 * edit. The members at the end work out licensing facts from the Orders collection: they filter
 * orders whose billing window covers the system's local time, pick system-type products and add up
 * monthly unit quantities. All of them rely on Now, which converts the host clock into the zone
 * stored in TimeZoneId, so that column must hold a valid zone id before any of them is read.
 */
namespace Customers.Data
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Data.Objects.DataClasses;
    using global::System.Linq;
    using global::System.Runtime.Serialization;
    using global::System.Xml.Serialization;
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="FENVEZACustomersModel", Name="System")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class System : EntityObject
    {
        /// <summary>
        /// Create a new System object.
        /// </summary>
        /// <param name="systemId">Initial value of the SystemId property.</param>
        /// <param name="certificateSubject">Initial value of the CertificateSubject property.</param>
        /// <param name="installDate">Initial value of the InstallDate property.</param>
        /// <param name="customerId">Initial value of the CustomerId property.</param>
        /// <param name="currentVersion">Initial value of the CurrentVersion property.</param>
        /// <param name="thumbprint">Initial value of the Thumbprint property.</param>
        /// <param name="activated">Initial value of the Activated property.</param>
        /// <param name="timeZoneId">Initial value of the TimeZoneId property.</param>
        public static System CreateSystem(global::System.Guid systemId, string certificateSubject, global::System.DateTime installDate, global::System.Guid customerId, string currentVersion, string thumbprint, bool activated, string timeZoneId)
        {
            // Sets only the columns declared non-nullable, so CurrentMonthUsage, Suspended,
            // LastContact and the other nullable columns stay null until assigned. Each assignment
            // goes through its property setter, so the null checks apply here too: a null
            // certificateSubject, currentVersion, thumbprint or timeZoneId throws.
            System system = new System();
            system.SystemId = systemId;
            system.CertificateSubject = certificateSubject;
            system.InstallDate = installDate;
            system.CustomerId = customerId;
            system.CurrentVersion = currentVersion;
            system.Thumbprint = thumbprint;
            system.Activated = activated;
            system.TimeZoneId = timeZoneId;
            return system;
        }
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid SystemId
        {
            get
            {
                return _SystemId;
            }
            set
            {
                // The key setter reports a change only when the Guid actually differs, so
                // assigning the same key again raises no change notifications.
                if (_SystemId != value)
                {
                    // Changing is reported before the field is overwritten so the tracker still
                    // sees the old value; the Changed call afterwards marks the property as
                    // modified.
                    ReportPropertyChanging("SystemId");
                    _SystemId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("SystemId");
                }
            }
        }
        private global::System.Guid _SystemId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string CertificateSubject
        {
            get
            {
                return _CertificateSubject;
            }
            set
            {
                // Unlike the key, this setter reports a change even when the same string is
                // assigned again.
                ReportPropertyChanging("CertificateSubject");
                // The false argument marks the column as non-nullable, matching IsNullable=false
                // above, so SetValidValue rejects null here.
                _CertificateSubject = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("CertificateSubject");
            }
        }
        private string _CertificateSubject;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime InstallDate
        {
            get
            {
                return _InstallDate;
            }
            set
            {
                // DateTime is a value type, so there is no null to reject; any value, including
                // DateTime.MinValue, is accepted.
                ReportPropertyChanging("InstallDate");
                _InstallDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("InstallDate");
            }
        }
        private global::System.DateTime _InstallDate;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid CustomerId
        {
            get
            {
                return _CustomerId;
            }
            set
            {
                // Non-nullable Guid, so CreateSystem always gives a new System a customer id even
                // when the Customer navigation is not set.
                ReportPropertyChanging("CustomerId");
                _CustomerId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("CustomerId");
            }
        }
        private global::System.Guid _CustomerId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string CurrentVersion
        {
            get
            {
                return _CurrentVersion;
            }
            set
            {
                ReportPropertyChanging("CurrentVersion");
                // Non-nullable like CertificateSubject, so assigning null throws rather than
                // clearing the column.
                _CurrentVersion = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("CurrentVersion");
            }
        }
        private string _CurrentVersion;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Thumbprint
        {
            get
            {
                return _Thumbprint;
            }
            set
            {
                ReportPropertyChanging("Thumbprint");
                // Same non-null rule as the other required strings; null is rejected by
                // SetValidValue.
                _Thumbprint = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Thumbprint");
            }
        }
        private string _Thumbprint;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool Activated
        {
            get
            {
                return _Activated;
            }
            set
            {
                // Plain bool set by the factory; the nullable ActivationDate and ActivatedBy
                // columns are separate and are not updated when this changes.
                ReportPropertyChanging("Activated");
                _Activated = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Activated");
            }
        }
        private bool _Activated;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> CurrentMonthUsage
        {
            get
            {
                return _CurrentMonthUsage;
            }
            set
            {
                // Null means no usage recorded; CurrentMonthUnitsLeft treats it as zero.
                ReportPropertyChanging("CurrentMonthUsage");
                _CurrentMonthUsage = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("CurrentMonthUsage");
            }
        }
        private Nullable<int> _CurrentMonthUsage;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> CurrentMonthLastUpdated
        {
            get
            {
                return _CurrentMonthLastUpdated;
            }
            set
            {
                // Nullable, so null is stored as given, and nothing here keeps it in step with
                // CurrentMonthUsage.
                ReportPropertyChanging("CurrentMonthLastUpdated");
                _CurrentMonthLastUpdated = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("CurrentMonthLastUpdated");
            }
        }
        private Nullable<global::System.DateTime> _CurrentMonthLastUpdated;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string TimeZoneId
        {
            get
            {
                return _TimeZoneId;
            }
            set
            {
                // Now passes this value to TimeZoneInfo.FindSystemTimeZoneById, so it must be an
                // id the host knows, or every date-based member below throws.
                ReportPropertyChanging("TimeZoneId");
                _TimeZoneId = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("TimeZoneId");
            }
        }
        private string _TimeZoneId;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string HardwareString
        {
            get
            {
                return _HardwareString;
            }
            set
            {
                ReportPropertyChanging("HardwareString");
                // The true argument allows null, matching IsNullable=true on this column.
                _HardwareString = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("HardwareString");
            }
        }
        private string _HardwareString;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string LicenseSchema
        {
            get
            {
                return _LicenseSchema;
            }
            set
            {
                ReportPropertyChanging("LicenseSchema");
                // IsHostedServerSystem searches this text without regard to case; a null value is
                // allowed and simply makes that check false.
                _LicenseSchema = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("LicenseSchema");
            }
        }
        private string _LicenseSchema;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public byte[] CertificateData
        {
            get
            {
                // Byte arrays are the only property read through StructuralObject.GetValidValue
                // instead of returning the field directly.
                return StructuralObject.GetValidValue(_CertificateData);
            }
            set
            {
                ReportPropertyChanging("CertificateData");
                // Null is accepted because the column is nullable.
                _CertificateData = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("CertificateData");
            }
        }
        private byte[] _CertificateData;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<bool> Suspended
        {
            get
            {
                return _Suspended;
            }
            set
            {
                // Nullable bool, so the column has three states: true, false and null.
                ReportPropertyChanging("Suspended");
                _Suspended = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Suspended");
            }
        }
        private Nullable<bool> _Suspended;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> ActivationDate
        {
            get
            {
                return _ActivationDate;
            }
            set
            {
                // Nullable and set independently of Activated, so a system can be activated with
                // no activation date recorded.
                ReportPropertyChanging("ActivationDate");
                _ActivationDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ActivationDate");
            }
        }
        private Nullable<global::System.DateTime> _ActivationDate;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string ActivatedBy
        {
            get
            {
                return _ActivatedBy;
            }
            set
            {
                // Nullable string; null is allowed through the true argument.
                ReportPropertyChanging("ActivatedBy");
                _ActivatedBy = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("ActivatedBy");
            }
        }
        private string _ActivatedBy;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> SuspentionDate
        {
            get
            {
                return _SuspentionDate;
            }
            set
            {
                ReportPropertyChanging("SuspentionDate");
                // Nullable date, kept apart from the Suspended flag; neither setter updates the
                // other.
                _SuspentionDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SuspentionDate");
            }
        }
        private Nullable<global::System.DateTime> _SuspentionDate;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string SuspendedBy
        {
            get
            {
                return _SuspendedBy;
            }
            set
            {
                ReportPropertyChanging("SuspendedBy");
                // Nullable string, accepted as null like ActivatedBy.
                _SuspendedBy = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("SuspendedBy");
            }
        }
        private string _SuspendedBy;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                ReportPropertyChanging("Description");
                // Free-text nullable column; null is allowed.
                _Description = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Description");
            }
        }
        private string _Description;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> Type
        {
            get
            {
                return _Type;
            }
            set
            {
                ReportPropertyChanging("Type");
                // Nullable int stored as given; nothing in this class reads it.
                _Type = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Type");
            }
        }
        private Nullable<int> _Type;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<bool> IsServer
        {
            get
            {
                return _IsServer;
            }
            set
            {
                ReportPropertyChanging("IsServer");
                // Stored flag that is separate from IsServerSystem, which is computed from order
                // products instead and never reads this column.
                _IsServer = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IsServer");
            }
        }
        private Nullable<bool> _IsServer;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> LastContact
        {
            get
            {
                return _LastContact;
            }
            set
            {
                ReportPropertyChanging("LastContact");
                // Nullable date stored as given; the Now property does not read or update it.
                _LastContact = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastContact");
            }
        }
        private Nullable<global::System.DateTime> _LastContact;

        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_System_Customer", "Customer")]
        public Customer Customer
        {
            get
            {
                // Returns the single related Customer held by the FK_System_Customer reference, or
                // null when that reference has no value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("FENVEZACustomersModel.FK_System_Customer", "Customer").Value;
            }
            // Assigning through Value changes the relationship itself, and null clears it, unlike
            // CustomerReference, whose setter ignores null.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("FENVEZACustomersModel.FK_System_Customer", "Customer").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Customer> CustomerReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Customer>("FENVEZACustomersModel.FK_System_Customer", "Customer");
            }
            set
            {
                // A null assignment is ignored, so this setter can install a reference object but
                // never remove one.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Customer>("FENVEZACustomersModel.FK_System_Customer", "Customer", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_Order_System", "Order")]
        public EntityCollection<Order> Orders
        {
            get
            {
                // Returns the relationship's live collection; CurrentOrders, SystemOrder,
                // SystemVariantProduct and the capacity members enumerate whatever it holds.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Order>("FENVEZACustomersModel.FK_Order_System", "Order");
            }
            set
            {
                // As with the other navigation setters, null leaves the existing collection in
                // place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Order>("FENVEZACustomersModel.FK_Order_System", "Order", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_AcceptanceTestRun_System", "AcceptanceTestRun")]
        public EntityCollection<AcceptanceTestRun> AcceptanceTestRuns
        {
            get
            {
                // Collection of acceptance-test runs related through FK_AcceptanceTestRun_System;
                // a null assignment is ignored.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<AcceptanceTestRun>("FENVEZACustomersModel.FK_AcceptanceTestRun_System", "AcceptanceTestRun");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<AcceptanceTestRun>("FENVEZACustomersModel.FK_AcceptanceTestRun_System", "AcceptanceTestRun", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_Site_System", "Site")]
        public EntityCollection<Site> Sites
        {
            get
            {
                // Collection of sites related through FK_Site_System; a null assignment is
                // ignored.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Site>("FENVEZACustomersModel.FK_Site_System", "Site");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Site>("FENVEZACustomersModel.FK_Site_System", "Site", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_SystemCloudArchiveInfo_System", "SystemCloudArchiveInfo")]
        public SystemCloudArchiveInfo SystemCloudArchiveInfo
        {
            get
            {
                // Single related archive record; null when none is set. Assigning through Value,
                // including null, changes the relationship.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SystemCloudArchiveInfo>("FENVEZACustomersModel.FK_SystemCloudArchiveInfo_System", "SystemCloudArchiveInfo").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SystemCloudArchiveInfo>("FENVEZACustomersModel.FK_SystemCloudArchiveInfo_System", "SystemCloudArchiveInfo").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<SystemCloudArchiveInfo> SystemCloudArchiveInfoReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SystemCloudArchiveInfo>("FENVEZACustomersModel.FK_SystemCloudArchiveInfo_System", "SystemCloudArchiveInfo");
            }
            set
            {
                // A null assignment is ignored, so the reference object cannot be cleared through
                // this setter.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<SystemCloudArchiveInfo>("FENVEZACustomersModel.FK_SystemCloudArchiveInfo_System", "SystemCloudArchiveInfo", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("FENVEZACustomersModel", "FK_SiteCloudArchiveInfo_System", "SiteCloudArchiveInfo")]
        public EntityCollection<SiteCloudArchiveInfo> SiteCloudArchiveInfoes
        {
            get
            {
                // Collection of per-site archive records related through
                // FK_SiteCloudArchiveInfo_System; a null assignment is ignored.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<SiteCloudArchiveInfo>("FENVEZACustomersModel.FK_SiteCloudArchiveInfo_System", "SiteCloudArchiveInfo");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<SiteCloudArchiveInfo>("FENVEZACustomersModel.FK_SiteCloudArchiveInfo_System", "SiteCloudArchiveInfo", value);
                }
            }
        }

        #endregion

        #region Misc stuff
        public IEnumerable<Order> CurrentOrders
        {
            get
            {
                // Reads Now once, so every order is compared against the same instant and the time
                // zone lookup runs once per read of this property.
                var now = Now;
                // Both bounds are inclusive: an order billed from 1 March to 31 March 23:59 counts
                // when now is exactly 31 March 23:59. The query is deferred, so the filter runs
                // each time the result is enumerated, always against the now captured above.
                return Orders.Where(o => o.BillFromDate <= now && o.BillToDateAndTime >= now);
            }
        }

        public Order SystemOrder
        {
            get
            {
                // Keeps orders that contain at least one system-type product, sorts them by
                // OrderNo descending and takes the last one, which is the lowest OrderNo. For
                // example, qualifying orders 30, 12 and 7 give order 7. Last throws if no order
                // qualifies.
                return Orders.Where(o => o.Products.Count(p => ProductTypes.IsSystemType(p.ProductTypeId)) > 0).OrderByDescending(o => o.OrderNo).Last();
            }
        }

        public Product SystemVariantProduct
        {
            get
            {
                // Looks only at orders still billing at or after now, highest OrderNo first, and
                // returns the first system-type product inside them, or null if none exists. Now
                // is re-read for each order here rather than captured once.
                return Orders.Where(o => o.BillToDateAndTime >= Now).OrderByDescending(o => o.OrderNo).SelectMany(o => o.Products).FirstOrDefault(p => ProductTypes.IsSystemType(p.ProductTypeId));
            }
        }

        public bool IsServerSystem
        {
            // Needs SystemVariantProduct to be non-null. The product type id alone decides the
            // result; the stored IsServer column is not consulted.
            get { return ProductTypes.IsServerSystem(SystemVariantProduct.ProductTypeId); }
        }

        public bool IsHostedServerSystem
        {
            // Both sides are lowercased, so any casing of HostedServer anywhere in LicenseSchema
            // matches. The && chain stops before ToLower when the system is not a server system or
            // the schema is null.
            get { return IsServerSystem && LicenseSchema != null && LicenseSchema.ToLower().Contains("HostedServer".ToLower()); }
        }

        public int CurrentMonthServerLicenseCapacity
        {
            get
            {
                // -1 marks a system that is not a server system, which keeps it apart from a
                // server system whose capacity is zero.
                if (!IsServerSystem)
                    return -1;
                // Multiplies Quantity by Units for every monthly-unit product line on orders
                // active now and adds the results. For example, lines of 3 x 100 and 1 x 50 give
                // 350. Units must have a value on these products, or .Value throws.
                return
                    CurrentOrders.SelectMany(o => o.ProductToOrders).Where(p => ProductTypes.IsMonthlyUnits(p.Product.ProductTypeId)).Sum(
                        p => (p.Quantity * p.Product.Units.Value));
            }
        }

        public int NextMonthServerLicenseCapacity
        {
            get
            {
                if (!IsServerSystem)
                    return -1;
                // Uses the same inclusive window test as CurrentOrders, but against the first of
                // next month computed from local time, so an order ending before that instant adds
                // nothing.
                var firstOfNextMonth = Now.GetFirstOfNextMonth();
                return
                    Orders.Where(o => o.BillFromDate <= firstOfNextMonth && o.BillToDateAndTime >= firstOfNextMonth).SelectMany(
                        o => o.ProductToOrders).Where(
                            p => ProductTypes.IsMonthlyUnits(p.Product.ProductTypeId)).Sum(
                                    p => (p.Quantity * p.Product.Units.Value));
            }
        }

        public int CurrentMonthUnitsLeft
        {
            get
            {
                // Missing usage counts as zero: capacity 350 with usage 120 leaves 230. For a
                // non-server system the capacity is -1, so with usage 40 the result is -41.
                return (CurrentMonthServerLicenseCapacity - CurrentMonthUsage.GetValueOrDefault(0));
            }
        }

        public DateTime Now
        {
            // Converts the host's local clock into the zone named by TimeZoneId.
            // FindSystemTimeZoneById throws for an unknown id, which propagates to every member
            // that reads Now.
            get { return TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(TimeZoneId)); }
        }
        #endregion
    }
}
