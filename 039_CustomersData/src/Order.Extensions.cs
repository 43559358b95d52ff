using System;
using System.Linq;

namespace Customers.Data
{
    public partial class Order
    {
        /// <summary>
        /// The grand total of the whole order for displaying
        /// </summary>
        public decimal OrderTotal
        {
            // Adds up row prices without looking at currency. Only the string properties check
            // that the currencies match.
            get { return ProductToOrders.Sum(p => p.Price); }
        }

        /// <summary>
        /// The grand total of the whole order, in text
        /// </summary>
        /// <returns>The sum of all products in the order, in text.</returns>
        public string OrderTotalString
        {
            get
            {
                // An empty order has no product currency to use, so zero is formatted in the
                // currency of the customer's distributor. This needs System, Customer and
                // Distributor to be loaded.
                if (ProductToOrders.Count == 0)
                    return System.Customer.Distributor.Currency.GetFormattedCurrencyString(0);
                // Equal maximum and minimum CurrencyId means every row uses the same currency.
                // Mixed currencies throw rather than print a meaningless sum.
                if(ProductToOrders.Max(p=>p.CurrencyId) != ProductToOrders.Min(p=>p.CurrencyId)) 
                    throw new InvalidOperationException("Not all products in this order have the same currency");

                return ProductToOrders.First().Currency.GetFormattedCurrencyString(OrderTotal);
            }
        }

        /// <summary>
        /// Returns the calculated total of the order, with the customer's 
        /// discount calculated and subtracted from the total
        /// </summary>
        public decimal OrderTotalWithCustomerDiscount
        {
            // DiscountLevel is a fraction of the total. With a total of 1000 and a level of 0.15,
            // the result is 1000 × 0.85 = 850.
            get { return OrderTotal * ((decimal)(1 - System.Customer.DiscountLevel)); }
        }

        /// <summary>
        /// Returns the calculated total of the order, in text, with the customer's 
        /// discount calculated and subtracted from the total
        /// </summary>
        public string OrderTotalWithDiscountString
        {
            get
            {
                if (ProductToOrders.Count == 0)
                    return System.Customer.Distributor.Currency.GetFormattedCurrencyString(0);
                if (ProductToOrders.Max(p => p.CurrencyId) != ProductToOrders.Min(p => p.CurrencyId))
                    throw new InvalidOperationException("Not all products in this order have the same currency");

                return ProductToOrders.First().Currency.GetFormattedCurrencyString(this.OrderTotalWithCustomerDiscount);
            }
        }

        /// <summary>
        /// Lists all products in this order
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<Product> Products
        {
            get { return ProductToOrders.Select(p => p.Product); }
        }

        public DateTime BillToDateAndTime
        {
            get 
            {
                // With no bill-to date, the billing period is treated as never ending.
                if (this.BillToDate.HasValue == false)
                    return DateTime.MaxValue;
                // Moves the bill-to date to the last whole second of that day, so a check against
                // the end of the period includes the whole day. The result has no milliseconds and
                // an Unspecified Kind.
                return new DateTime(
                        BillToDate.Value.Year, BillToDate.Value.Month, BillToDate.Value.Day,
                        23, 59, 59); 
            }
        }
    }
}
