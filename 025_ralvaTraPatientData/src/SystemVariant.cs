/*
 * Extends the units package with a one-time price and exposes that price as a two-decimal currency
 * string, using the format provider chosen by CurrencyId.
 */
namespace ralvaTra.Patient.Data
{
    public class SystemVariant : UnitsPackage
    {
        public decimal OneTimeUnitPrice { get; set; }
        public string OneTimeUnitPriceString
        {
            get
            {
                return OneTimeUnitPrice.ToString("c2", CurrencyFormatProvider.GetFormatProvider(CurrencyId));
            }
        }
    }
}
