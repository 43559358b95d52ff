using System;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// One order of this system at the sales server; its products are fetched separately by
    /// OrderNumber.
    /// </summary>
    public class ProductOrder
    {
        public int OrderNumber { get; set; }

        public byte[] DistributorLogo { get; set; }

        public ProductForOrder[] Products { get; set; }

        public DateTime OrderDate { get; set; }
    }

    /// <summary>
    /// One product line of an order; its properties are shown by name in the order document.
    /// </summary>
    public class ProductForOrder
    {
        public string ProductType { get; set; }

        public string UnitPriceString { get; set; }

        public int Quantity { get; set; }

        public string PriceString { get; set; }
    }
}
