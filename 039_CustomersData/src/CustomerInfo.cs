/*
 * Plain holder for a customer's id and name, with a ToString that gives both as text; it carries
 * no data contract attributes.
 */
namespace Customers.Data
{
    using global::System;
    using global::System.ServiceModel;

    #region CustomerInfo
    public class CustomerInfo
    {
        public Guid CustomerId { get; set; }
        public string CustomerName { get; set; }
        public override string ToString()
        {
            return "CustomerId: " + CustomerId.ToString() + ", CustomerName: " + CustomerName;
        }
    }
    #endregion
}
