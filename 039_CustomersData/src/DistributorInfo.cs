/*
 * Pairs a distributor's Guid with its name, with no behavior of its own.
 */
using System;

namespace Customers.Data
{
    public class DistributorInfo
    {
        public Guid DistributorId { get; set; }

        public string DistributorName { get; set; }
    }
}
