/*
 * Warning codes are distinct bit values from 0x01 to 0x40, so they can be OR-ed. Without [Flags],
 * ToString of a combination such as 0x06 prints the number. The later names alias earlier members;
 * for example, ComparingAcToDc equals ACVersusDC, 0x08.
 */
namespace ralvaTra.Signum.Data
{
    public enum MontageWarning
    {
        NA = 0x00,
        Ok = 0x01,
        SensorTypeDiffer = 0x02,
        BipolarVersusUnipolar = 0x04,
        ACVersusDC = 0x08,
        DifferentUnits = 0x10,
        DifferentPolarity = 0x20,
        DigitalvsAnalog = 0x40,
        // The names the Signum controls' warning bullets use.
        DifferentSensorType = SensorTypeDiffer,
        MatchingUnipolarAgainstBipolar = BipolarVersusUnipolar,
        ComparingAcToDc = ACVersusDC,
        ComparingDifferentUnits = DifferentUnits,
        ComparingDigitalToAnalog = DigitalvsAnalog,
    }
}
