/*
 * Plain holder for a licence price quote: date, hospital name, currency, amount, units per week
 * and period, with no checks on any value.
 */
#region Usings ▸

using System;

#endregion

namespace ralvaTra.Patient.Data
{
    public class LicenseQuote
    {
        public DateTime Date { get; set; }
        public String HospitalName { get; set; }
        public String Currency { get; set; }
        public Decimal Amount { get; set; }
        public Int32 UnitsPrWeek { get; set; }
        public String Period { get; set; }
    }
}
