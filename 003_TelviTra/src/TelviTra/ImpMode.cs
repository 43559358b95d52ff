/*
 * One-byte mode choosing a sine, rectangle or test-pattern signal.
 */
namespace TelviTra
{
    public enum ImpMode : byte
    {
        Sine                    = 0x00,
        Rectangle               = 0x01,
        Test_sample_ECG         = 0x02,
        Test_pattern_Spike      = 0x03
    };
}
