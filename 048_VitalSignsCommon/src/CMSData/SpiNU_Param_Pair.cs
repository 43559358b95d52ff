/*
 * Couples a numeric data value with the parameter entry it was matched to; CMS_State skips pairs
 * whose value is null.
 */
using VitalSignsCommon;

namespace CMSData
{
    public class SpiNU_Param_Pair
    {
        public SpiNumericData SpiNU { get; set; }
        public MECIF_ParListInfo Param { get; set; }
        public SpiNU_Param_Pair(SpiNumericData spiNU, MECIF_ParListInfo param)
        {
            SpiNU = spiNU;
            Param = param;
        }
    }
}
