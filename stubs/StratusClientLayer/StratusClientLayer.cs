// Stand-in for the Stratus vendor client layer (namespace StratusClientLayer), which is not in the repo.
// Only the enums and the helper that 026's StratusDataHelper uses. Enum values are this stand-in's own.
using SelraLor.Packets;

namespace StratusClientLayer
{
    public enum LEDstatus : byte { Off = 0, Green = 1, Red = 2 }

    public enum HeadboxDataType : byte { Eeg = 0, Impedance = 1, GuiRef = 2 }

    /// <summary>Input gain codes (as SelraLor's InputDescriptionGain: 1 = x1, 12 = x12); x384dc is the x12 DC default.</summary>
    public static class Gain
    {
        public const byte Unity = 1;
        public const byte x1 = 1;
        public const byte x384dc = 12;
    }

    public enum AcDcType { Ac = 0, Dc = 1, Acdc = 2 }

    /// <summary>One = the V1 DC filter; Slow is what a setup without a filter type gets (2, as 045 presets Stratus setups).</summary>
    public enum DcFilterType { One = 1, Slow = 2 }

    public static class EnumToValueHelper
    {
        /// <summary>Cutoff frequency in Hz of a DC filter code; the V1/type high bits are ignored.</summary>
        public static double GetDCFilterValueCutoffFrequency(InputDescriptionDCFilterTypes type)
        {
            switch ((InputDescriptionDCFilterTypes)((byte)type & 0x3F))
            {
                case InputDescriptionDCFilterTypes.Hz0_016: return 0.016;
                case InputDescriptionDCFilterTypes.Hz0_05: return 0.05;
                case InputDescriptionDCFilterTypes.Hz0_16: return 0.16;
                case InputDescriptionDCFilterTypes.Hz0_5: return 0.5;
                case InputDescriptionDCFilterTypes.Hz1: return 1.0;
                case InputDescriptionDCFilterTypes.Hz0_1: return 0.1;
                case InputDescriptionDCFilterTypes.Hz0_15: return 0.15;
                default: return 0;
            }
        }
    }
}
