/*
 * Gender codes: Female is 0, Male 1 and Unknown 2.
 */
namespace ralvaTra.Patient.Data
{
    public enum GenderEnum
    {
        Male = 1,
        Female = 0,
        Unknown = 2
    }
}
