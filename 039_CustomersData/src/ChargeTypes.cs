/*
 * Charge kinds; OneTime is 0, so an unset value reads as OneTime.
 */
namespace Customers.Data
{
    public enum ChargeTypes
    {
        OneTime, Monthly
    }
}
