/*
 * Holds a fixed Guid key; each read returns a new but equal Guid value.
 */
using System;

namespace ralvaTra.Patient.Data
{
    public static class CustomExamProperties
    {
        public static Guid FENVEZAInterpreterResult => new Guid("40FBA6F0-3CE1-4E61-ACDC-99FB749A0D6C");
    }
}
