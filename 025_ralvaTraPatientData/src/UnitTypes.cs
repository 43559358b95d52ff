/*
 * Exposes two fixed Guid identifiers for unit kinds; each read parses the string into a new Guid.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public static class UnitTypes
    {
        public static Guid SensitivityUnit { get { return new Guid("6572F7A7-6FCB-46F8-B221-69EC095D1934"); } }
        public static Guid PaperspeedUnit { get { return new Guid("07DA2CE9-BBA1-4F07-B540-BA317EB0160B"); } }
    }
}
