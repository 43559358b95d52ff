/*
 * Sets flag bits with OR, or clears them with AND-NOT, on an ExamLicenseStatus. The enum is passed
 * by value, so callers keep the change only by storing the returned value.
 */
namespace ralvaTra.Patient.Data
{
    public static class ExamLicenseStatusExtension
    {
        public static ExamLicenseStatus SetFlag(this ExamLicenseStatus valueToChange, ExamLicenseStatus flagToSet)
        {
            var tempValue = valueToChange | flagToSet;
            valueToChange = tempValue;
            return tempValue;
        }

        public static ExamLicenseStatus RemoveFlag(this ExamLicenseStatus valueToChange, ExamLicenseStatus flagToSet)
        {
            var tempValue = valueToChange & ~flagToSet;
            valueToChange = tempValue;
            return tempValue;
        }
    }
}
