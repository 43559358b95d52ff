/*
 * Fixed HIS database version numbers: major 2, minor 1.
 */
namespace ralvaTra.Patient.Data.HL7
{
    public static class HISDatabaseVersion
    {
        public static int CurrenMajorVersion => 2;
        public static int CurrentMinorVersions => 1;
    }
}
