/*
 * Reserves the three lowest short values as markers for missing, not-yet-available and null
 * samples. IsValidData returns false only for these three, so every other short, including zero,
 * counts as data.
 */
namespace WiBNAccess
{
    public class DataConst
    {
        public const short NoChannelData = short.MinValue;
        public const short NotEnoughDataYet = short.MinValue + 1;
        public const short Null = short.MinValue + 2;

        public static bool IsValidData(short val)
        {
            if ((val == NoChannelData) ||
                (val == NotEnoughDataYet) ||
                (val == Null))
            {
                return false;
            }
            return true;
        }
    }
}
