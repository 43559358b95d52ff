/*
 * A product extended with a unit count, which SystemVariant builds on.
 */
namespace ralvaTra.Patient.Data
{
    public class UnitsPackage : Product
    {
        public int Units { get; set; }
    }
}
