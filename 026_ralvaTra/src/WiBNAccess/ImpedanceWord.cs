/*
 * Packs impedance results into a 16-bit word: bit 0 says any impedance was recorded, and bit n (1
 * to 15) says channel n passed. SetImpedance(3, true) on a word of 0 gives 0x0009. Ids outside 1
 * to 15 change nothing when set and read back as OK. The REF check passes if any channel bit is
 * set.
 */
namespace WiBNAccess
{
    public class ImpedanceWord
    {       

        public static void GetImpedance(
            ushort word, int channelId, out bool hasImpedance, out bool impedanceOK)
        {
            hasImpedance = (word != 0);
            impedanceOK = true;
            if ((channelId >= 1) && (channelId <= 15))
            {
                impedanceOK = ((word & (1 << channelId)) != 0); //1 = impedance OK);               
            }
        }

        public static void GetImpedanceREF(
     ushort word, int channelId, out bool hasImpedance, out bool impedanceOK)
        {
            hasImpedance = (word != 0);
            impedanceOK = ((word & (0xFFFE)) != 0);
        }

        public static bool HasImpedance(ushort word)
        {
            return (word != 0);
        }

        public static void SetImpedance(
            int channelId, bool impedanceOK, ref ushort word)
        {
            if ((channelId >= 1) && (channelId <= 15))
            {
                word |= 1;  // Mark as HasImpedance == true
                if (impedanceOK)
                {
                    word |= (ushort)(1 << channelId);  
                }                
            }
        }
    }
}
