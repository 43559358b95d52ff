/*
 * Tariff categories; Normal is 0 and is the default of any unset value.
 */
namespace Customers.Data
{
    public enum TariffCategories
    {
        Normal, Hosted
    }
}
