/*
 * Fixed GUIDs that identify the built-in exam types. They are static readonly because Guid values
 * cannot be declared const.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public static class DefaultExamTypes
    {
        public static readonly Guid Generic = new Guid("1B40AEF0-3B1A-49A3-B08E-009EC036866A");
        public static readonly Guid VideoAmbulatory = new Guid("52aba99d-14dc-4907-9526-4c366930b876");
        public static readonly Guid NicOne = new Guid("8D4AA783-5E3C-440B-B978-D011812A29B9");
        public static readonly Guid ER = new Guid("D8329046-E0CB-431D-B3E1-8927EAEECB79");
        public static readonly Guid ClinicalFENVEZA = new Guid("2DCF9ECF-CB83-4A39-90A0-BA7FC00873D3");
    }
}
