using System;

namespace Customers.Data
{
    /// <summary>
    /// Provides site into.
    /// </summary>
    public class SiteInfo
    {
        /// <summary>
        /// The site ID.
        /// </summary>
        public Guid SiteId { get; set; }

        /// <summary>
        /// The site name.
        /// </summary>
        public string SiteName { get; set; }

        /// <summary>
        /// The system thumbprint.
        /// </summary>
        public string SystemThumbprint { get; set; }

        /// <summary>
        /// The customer ID.
        /// </summary>
        public Guid CustomerId { get; set; }

        /// <summary>
        /// The name of the customer.
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// Identifiers are left out of the text; only names and thumbprint appear.
        /// </summary>
        public override string ToString()
        {
            return "Site: " + SiteName +
                ", Customer: " + CustomerName +
                ", System: " + SystemThumbprint;

        }
    }
}
