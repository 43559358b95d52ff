/*
 * Data contract that carries a license's capacity for this month and next, units used this month,
 * last use time and a Tariff. It holds no logic.
 */
using System;
using System.Runtime.Serialization;

namespace Customers.Data
{
    [DataContract]
    public class LicenseStatus
    {
        [DataMember]
        public int CurrentMonthCapacity { get; set; }

        [DataMember]
        public int UsedUnitsThisMonth { get; set; }

        [DataMember]
        public DateTime LastUsed { get; set; }

        [DataMember]
        public int NextMonthCapacity { get; set; }

        [DataMember]
        public Tariff Tariff { get; set; }
    }
}
