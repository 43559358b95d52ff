/*
 * Maps an Order entity of the customers model onto Entity Framework's EntityObject. Its scalar
 * columns live in private fields, and its links to a charge type, system, site, product lines and
 * payments are reached through the entity's RelationshipManager. Each scalar setter passes the
 * value through StructuralObject.SetValidValue between ReportPropertyChanging and
 * ReportPropertyChanged, so the object context sees every assignment. Navigation properties keep
 * no fields; they look up the related end by relationship name and role on each access. The totals
 * and currency text in the Order partial class read ProductToOrders and System from here, and
 * OrderPayment points back through FK_OrderPayment_Order.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Customers.Data
{
    [Serializable]
    [EdmEntityType(NamespaceName = "FENVEZACustomersModel", Name = "Order")]
    [DataContract(IsReference = true)]
    public partial class Order : EntityObject
    {
        /// <summary>
        /// Entity key backing field; only the OrderId setter writes it, and only when the value
        /// actually changes.
        /// </summary>
        private Guid _OrderId;
        private Guid _SystemId;
        private DateTime _OrderDate;
        private int _OrderNo;
        /// <summary>
        /// Backing field for a required string; the MadeBy setter refuses null.
        /// </summary>
        private string _MadeBy;
        /// <summary>
        /// Scalar id column kept beside the ChargeType navigation property; neither setter in this
        /// class updates the other.
        /// </summary>
        private int? _ChargeTypeId;
        private DateTime? _CompletedDate;
        private DateTime? _BillFromDate;
        /// <summary>
        /// Date of the billing end; BillToDateAndTime in the Order partial class turns it into
        /// 23:59:59 of that day, or DateTime.MaxValue when it is null.
        /// </summary>
        private DateTime? _BillToDate;
        private string _Description;
        private string _Thumbprint;
        private Guid? _SiteId;
        private Guid? _LicensedOperation;
        private double? _ExamTotalHours;
        private int? _ChannelCount;
        private bool? _HasVideo;
        private long? _ExamSize;
        private Guid? _LicenseUsageId;

        /// <summary>
        /// Builds an Order with every non-nullable scalar set, so the entity is complete before it
        /// is added to a context; a null madeBy throws from the MadeBy setter because SetValidValue
        /// is called with isNullable false there.
        /// </summary>
        public static Order CreateOrder(Guid orderId, Guid systemId, DateTime orderDate, int orderNo, string madeBy)
        {
            return new Order
            {
                OrderId = orderId,
                SystemId = systemId,
                OrderDate = orderDate,
                OrderNo = orderNo,
                MadeBy = madeBy
            };
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public Guid OrderId
        {
            get { return _OrderId; }
            set
            {
                // Reports a change only when the key really differs, so reassigning the same key
                // to an attached entity does not count as a key change, which Entity Framework
                // rejects for tracked entities.
                if (_OrderId != value)
                {
                    ReportPropertyChanging("OrderId");
                    _OrderId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("OrderId");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public Guid SystemId
        {
            get { return _SystemId; }
            set
            {
                // Unlike OrderId, this and the other scalar setters report a change even when the
                // new value equals the old one, so both notifications fire on every assignment.
                ReportPropertyChanging("SystemId");
                _SystemId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SystemId");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public DateTime OrderDate
        {
            get { return _OrderDate; }
            set
            {
                ReportPropertyChanging("OrderDate");
                _OrderDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("OrderDate");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int OrderNo
        {
            get { return _OrderNo; }
            set
            {
                ReportPropertyChanging("OrderNo");
                _OrderNo = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("OrderNo");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string MadeBy
        {
            get { return _MadeBy; }
            set
            {
                ReportPropertyChanging("MadeBy");
                // Passing false marks the column as required: MadeBy = null throws instead of
                // being stored, while any non-null string is kept as given.
                _MadeBy = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("MadeBy");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public int? ChargeTypeId
        {
            get { return _ChargeTypeId; }
            set
            {
                ReportPropertyChanging("ChargeTypeId");
                _ChargeTypeId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ChargeTypeId");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? CompletedDate
        {
            get { return _CompletedDate; }
            set
            {
                ReportPropertyChanging("CompletedDate");
                _CompletedDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("CompletedDate");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? BillFromDate
        {
            get { return _BillFromDate; }
            set
            {
                ReportPropertyChanging("BillFromDate");
                _BillFromDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BillFromDate");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public DateTime? BillToDate
        {
            get { return _BillToDate; }
            set
            {
                ReportPropertyChanging("BillToDate");
                _BillToDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("BillToDate");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Description
        {
            get { return _Description; }
            set
            {
                ReportPropertyChanging("Description");
                // Passing true lets Description be cleared to null, matching IsNullable = true on
                // its attribute.
                _Description = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Description");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Thumbprint
        {
            get { return _Thumbprint; }
            set
            {
                ReportPropertyChanging("Thumbprint");
                // Nullable like Description, so null is stored as is.
                _Thumbprint = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Thumbprint");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Guid? SiteId
        {
            get { return _SiteId; }
            set
            {
                ReportPropertyChanging("SiteId");
                _SiteId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SiteId");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Guid? LicensedOperation
        {
            get { return _LicensedOperation; }
            set
            {
                ReportPropertyChanging("LicensedOperation");
                _LicensedOperation = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LicensedOperation");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public double? ExamTotalHours
        {
            get { return _ExamTotalHours; }
            set
            {
                ReportPropertyChanging("ExamTotalHours");
                _ExamTotalHours = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ExamTotalHours");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public int? ChannelCount
        {
            get { return _ChannelCount; }
            set
            {
                ReportPropertyChanging("ChannelCount");
                _ChannelCount = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ChannelCount");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? HasVideo
        {
            get { return _HasVideo; }
            set
            {
                ReportPropertyChanging("HasVideo");
                _HasVideo = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("HasVideo");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public long? ExamSize
        {
            get { return _ExamSize; }
            set
            {
                ReportPropertyChanging("ExamSize");
                _ExamSize = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ExamSize");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public Guid? LicenseUsageId
        {
            get { return _LicenseUsageId; }
            set
            {
                ReportPropertyChanging("LicenseUsageId");
                _LicenseUsageId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LicenseUsageId");
            }
        }

        /// <summary>
        /// XmlIgnore and SoapIgnore keep the related entity out of XML and SOAP output, while
        /// DataMember keeps it in data-contract serialization; the getter and setter go through
        /// ChargeTypeReference.Value, so assigning null here clears the link.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("FENVEZACustomersModel", "FK_Order_ChargeType", "ChargeType")]
        public ChargeType ChargeType
        {
            get { return ChargeTypeReference.Value; }
            set { ChargeTypeReference.Value = value; }
        }

        /// <summary>
        /// Browsable(false) hides the raw reference object from designer property grids.
        /// </summary>
        [Browsable(false)]
        [DataMember]
        public EntityReference<ChargeType> ChargeTypeReference
        {
            get
            {
                // The relationship name and role are resolved against the model metadata on each
                // call, so both strings must match the model exactly or the call fails at run
                // time.
                return ((IEntityWithRelationships)this).RelationshipManager
                    .GetRelatedReference<ChargeType>("FENVEZACustomersModel.FK_Order_ChargeType", "ChargeType");
            }
            set
            {
                // A null reference is skipped rather than clearing anything; to drop the link, set
                // ChargeType to null instead. InitializeRelatedReference attaches an existing
                // reference object, such as one built during deserialization, to this entity.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager
                        .InitializeRelatedReference<ChargeType>("FENVEZACustomersModel.FK_Order_ChargeType", "ChargeType", value);
                }
            }
        }

        /// <summary>
        /// DataMember on this collection and on OrderPayments puts the related entities in
        /// data-contract output; IsReference = true on the class lets the cycle from Order to its
        /// payments and back be written once per object.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("FENVEZACustomersModel", "FK_ProductToOrder_Order", "ProductToOrder")]
        public EntityCollection<ProductToOrder> ProductToOrders
        {
            get
            {
                // Returns the live collection held by the relationship manager; it contains only
                // the lines loaded into it, so OrderTotal and the total strings in the Order
                // partial class see only those.
                return ((IEntityWithRelationships)this).RelationshipManager
                    .GetRelatedCollection<ProductToOrder>("FENVEZACustomersModel.FK_ProductToOrder_Order", "ProductToOrder");
            }
            set
            {
                // Null is skipped, as with the reference setters; a non-null collection is
                // attached under the same relationship name and role the getter uses.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager
                        .InitializeRelatedCollection<ProductToOrder>("FENVEZACustomersModel.FK_ProductToOrder_Order", "ProductToOrder", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("FENVEZACustomersModel", "FK_OrderPayment_Order", "OrderPayment")]
        public EntityCollection<OrderPayment> OrderPayments
        {
            // Same relationship that OrderPayment.OrderReference reads from the other end, with
            // the roles swapped: this side asks for the OrderPayment role.
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager
                    .GetRelatedCollection<OrderPayment>("FENVEZACustomersModel.FK_OrderPayment_Order", "OrderPayment");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager
                        .InitializeRelatedCollection<OrderPayment>("FENVEZACustomersModel.FK_OrderPayment_Order", "OrderPayment", value);
                }
            }
        }

        /// <summary>
        /// Inside Order the simple name System refers to this property, which is how the partial
        /// class reaches System.Customer for the discount level and the distributor's currency.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("FENVEZACustomersModel", "FK_Order_System", "System")]
        public System System
        {
            get { return SystemReference.Value; }
            set { SystemReference.Value = value; }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<System> SystemReference
        {
            get
            {
                // Uses the FK_Order_System relationship with role System; SystemId above is a
                // separate scalar that this getter does not consult.
                return ((IEntityWithRelationships)this).RelationshipManager
                    .GetRelatedReference<System>("FENVEZACustomersModel.FK_Order_System", "System");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager
                        .InitializeRelatedReference<System>("FENVEZACustomersModel.FK_Order_System", "System", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("FENVEZACustomersModel", "FK_Order_Site", "Site")]
        public Site Site
        {
            // Reads and writes through SiteReference, so a null assignment here removes the site
            // link.
            get { return SiteReference.Value; }
            set { SiteReference.Value = value; }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<Site> SiteReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager
                    .GetRelatedReference<Site>("FENVEZACustomersModel.FK_Order_Site", "Site");
            }
            set
            {
                // As with the other references, null is ignored; clear the link through Site.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager
                        .InitializeRelatedReference<Site>("FENVEZACustomersModel.FK_Order_Site", "Site", value);
                }
            }
        }
    }
}
