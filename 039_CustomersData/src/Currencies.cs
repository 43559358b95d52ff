/*
 * Currency codes; USD is 0, so an unset value reads as USD.
 */
namespace Customers.Data
{
    public enum Currencies
    {
        USD, GBP, EUR
    }
}
