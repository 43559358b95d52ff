/*
 * Maps a payment row onto Entity Framework's EntityObject: a key, the owning order's id, a date
 * and an amount, plus a navigation property back to Order over FK_OrderPayment_Order, the
 * relationship that Order.OrderPayments reads from the other end. Scalar setters wrap each
 * assignment in change notifications and validate it through StructuralObject.SetValidValue.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Customers.Data
{
    [Serializable]
    [EdmEntityType(NamespaceName = "FENVEZACustomersModel", Name = "OrderPayment")]
    [DataContract(IsReference = true)]
    public partial class OrderPayment : EntityObject
    {
        private Guid _PaymentId;
        private Guid _OrderId;
        private DateTime _Date;
        private decimal _Amount;

        /// <summary>
        /// Sets all four non-nullable scalars and leaves the Order navigation unset, so only
        /// OrderId ties a new payment to its order at this point.
        /// </summary>
        public static OrderPayment CreateOrderPayment(Guid paymentId, Guid orderId, DateTime date, decimal amount)
        {
            return new OrderPayment
            {
                PaymentId = paymentId,
                OrderId = orderId,
                Date = date,
                Amount = amount
            };
        }

        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public Guid PaymentId
        {
            get { return _PaymentId; }
            set
            {
                // Key guard as in Order.OrderId: the change is reported only when the new key
                // differs from the stored one.
                if (_PaymentId != value)
                {
                    ReportPropertyChanging("PaymentId");
                    _PaymentId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("PaymentId");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public Guid OrderId
        {
            get { return _OrderId; }
            set
            {
                // Reported on every assignment, even when the id is unchanged; the Order
                // navigation is not touched by this setter.
                ReportPropertyChanging("OrderId");
                _OrderId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("OrderId");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public DateTime Date
        {
            get { return _Date; }
            set
            {
                ReportPropertyChanging("Date");
                _Date = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Date");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public decimal Amount
        {
            get { return _Amount; }
            // No range check is made, so zero or negative amounts are stored as given.
            set
            {
                ReportPropertyChanging("Amount");
                _Amount = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Amount");
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("FENVEZACustomersModel", "FK_OrderPayment_Order", "Order")]
        public Order Order
        {
            // Reads and writes through OrderReference.Value, so assigning null here detaches the
            // payment from its order.
            get { return OrderReference.Value; }
            set { OrderReference.Value = value; }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<Order> OrderReference
        {
            get
            {
                // Role Order at this end; Order.OrderPayments asks for role OrderPayment on the
                // same relationship name.
                return ((IEntityWithRelationships)this).RelationshipManager
                    .GetRelatedReference<Order>("FENVEZACustomersModel.FK_OrderPayment_Order", "Order");
            }
            set
            {
                // Null is ignored rather than clearing the link; set Order to null to detach
                // instead.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager
                        .InitializeRelatedReference<Order>("FENVEZACustomersModel.FK_OrderPayment_Order", "Order", value);
                }
            }
        }
    }
}
