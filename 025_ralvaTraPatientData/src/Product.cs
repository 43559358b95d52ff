namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// A product of the licence price list, as the sales server sends it; base of the features,
    /// units packages and system variants.
    /// </summary>
    public class Product
    {
        public string ProductCode { get; set; }

        public string ProductName { get; set; }

        public decimal Price { get; set; }

        public int CurrencyId { get; set; }
    }
}
