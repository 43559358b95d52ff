/*
 * Holds the simulated amplifier's signal and scaling profile. An amplifier type, taken from a name
 * string or passed in directly, selects fixed calibration-wave settings, physical and digital
 * ranges, sample width and data interpretation. Both constructors end in _SetConfig, which fills
 * these properties and then derives ResolutionReciprocal and SDKOffset from them. The ranges must
 * therefore be set before the two derivations run. Generator reads these values to shape and
 * encode every sample, and uses IsCatchup to decide whether a simulated drop is announced.
 * GetVersionInfo builds a version description from the same amplifier type.
 */
using SelraLor;
using SelraLor.Packets;
using SelraLor.Utils;
using System;

namespace SelraLor
{
    public class Configuration
    {
        public CalibrationWaveFormTypes WaveType { get; private set; }
        public double Amplitude { get; private set; }
        public double Frequency { get; private set; }
        public double SignalOffset { get; private set; }
        public int PhysicalMin { get; private set; }
        public int PhysicalMax { get; private set; }
        public PhysicalUnitsEnum PhysicalUnits { get; private set; }
        public long DigitalMin { get; private set; }
        public long DigitalMax { get; private set; }
        public int BytesData { get; private set; }
        public DataInterpretationEnum DataInterpretation { get; private set; }
        public double ResolutionReciprocal { get; private set; }
        public double SDKOffset { get; private set; }

        /// <summary>
        /// Default amplifier for the string constructor when it gets null, an empty string or a
        /// name that matches none of its branches.
        /// </summary>
        public SDKAmplifiers MockAmp = SDKAmplifiers.StatX24;

        public Configuration(string mockAmpString)
        {
            // Names are compared with ordinal, case-sensitive Equals, so "m10" or " M10" keeps the
            // default StatX24.
            if (!string.IsNullOrEmpty(mockAmpString))
            {
                if (mockAmpString.Equals("M10"))
                {
                    MockAmp = SDKAmplifiers.M10;
                }
                else if (mockAmpString.Equals("M48"))
                {
                    MockAmp = SDKAmplifiers.M48;
                }
                else if (mockAmpString.Equals("StatX24"))
                {
                    MockAmp = SDKAmplifiers.StatX24;
                }
                else if (mockAmpString.Equals("EE225"))
                {
                    MockAmp = SDKAmplifiers.EE225;
                }
                else if (mockAmpString.Equals("EE411"))
                {
                    MockAmp = SDKAmplifiers.EE411;
                }
                else if (mockAmpString.Equals("Morpheus"))
                {
                    MockAmp = SDKAmplifiers.Morpheus;
                }
                else if (mockAmpString.Equals("TELLERA_64"))
                {
                    MockAmp = SDKAmplifiers.TELLERA_64;
                }
            }

            _SetConfig();
        }

        public Configuration(SDKAmplifiers amplifier_type)
        {
            MockAmp = amplifier_type;
            _SetConfig();
        }

        /// <summary>
        /// Each branch writes all eleven settable profile properties for one amplifier type, and a
        /// type outside the seven branches leaves them at their defaults. The two derived values
        /// are computed only after the branch, because they read the ranges it sets.
        /// </summary>
        private void _SetConfig()
        {
            if (MockAmp == SDKAmplifiers.M10)
            {
                WaveType = CalibrationWaveFormTypes.Sine;
                Amplitude = 100.0;
                Frequency = 1.5;
                SignalOffset = 0.0;
                PhysicalMin = -375000;
                PhysicalMax = 375000;
                PhysicalUnits = PhysicalUnitsEnum.Micro;
                // Signed 24-bit range for a 3-byte sample: -8388608 to 8388607.
                DigitalMin = (long)-Math.Pow(2.0, 23);
                DigitalMax = (long)Math.Pow(2.0, 23) - 1L;
                BytesData = 3;
                DataInterpretation = DataInterpretationEnum.Integer;
            }
            else if (MockAmp == SDKAmplifiers.M48)
            {
                WaveType = CalibrationWaveFormTypes.Sine;
                Amplitude = 100.0;
                Frequency = 1.5;
                SignalOffset = 0.0;
                PhysicalMin = -375000;
                PhysicalMax = 375000;
                PhysicalUnits = PhysicalUnitsEnum.Micro;
                DigitalMin = (long)-Math.Pow(2.0, 23);
                DigitalMax = (long)Math.Pow(2.0, 23) - 1L;
                BytesData = 3;
                DataInterpretation = DataInterpretationEnum.Integer;
            }
            else if (MockAmp == SDKAmplifiers.StatX24)
            {
                WaveType = CalibrationWaveFormTypes.Sine;
                Amplitude = 100.0;
                Frequency = 10.0;
                SignalOffset = 0.0;
                PhysicalMin = -1000;
                PhysicalMax = 1000;
                PhysicalUnits = PhysicalUnitsEnum.Micro;
                // Signed 16-bit range matching BytesData = 2: -32768 to 32767.
                DigitalMin = (long)-Math.Pow(2.0, 15);
                DigitalMax = (long)Math.Pow(2.0, 15) - 1L;
                BytesData = 2;
                DataInterpretation = DataInterpretationEnum.Integer;
            }
            else if (MockAmp == SDKAmplifiers.EE225)
            {
                WaveType = CalibrationWaveFormTypes.Sine;
                Amplitude = 100.0;
                Frequency = 0.1;
                SignalOffset = 0.0;
                PhysicalMin = -1500;
                PhysicalMax = 1500;
                PhysicalUnits = PhysicalUnitsEnum.Micro;
                // Floating-point profiles carry no digital range. Both derived values
                // short-circuit to 0 for them, so these -1 values never reach a division.
                DigitalMin = -1L;
                DigitalMax = -1L;
                BytesData = 8;
                DataInterpretation = DataInterpretationEnum.FloatingPoint;
            }
            else if (MockAmp == SDKAmplifiers.EE411)
            {
                WaveType = CalibrationWaveFormTypes.Sine;
                Amplitude = 100.0;
                Frequency = 0.1;
                SignalOffset = 0.0;
                PhysicalMin = -1500;
                PhysicalMax = 1500;
                PhysicalUnits = PhysicalUnitsEnum.Micro;
                DigitalMin = -1L;
                DigitalMax = -1L;
                BytesData = 8;
                DataInterpretation = DataInterpretationEnum.FloatingPoint;
            }
            else if (MockAmp == SDKAmplifiers.Morpheus)
            {
                WaveType = CalibrationWaveFormTypes.Sine;
                Amplitude = 100.0;
                Frequency = 8.0;
                SignalOffset = 0.0;
                PhysicalMin = -1000;
                PhysicalMax = 1000;
                PhysicalUnits = PhysicalUnitsEnum.Micro;
                DigitalMin = (long)-Math.Pow(2.0, 15);
                DigitalMax = (long)Math.Pow(2.0, 15) - 1L;
                BytesData = 2;
                DataInterpretation = DataInterpretationEnum.Integer;
            }
            else if (MockAmp == SDKAmplifiers.TELLERA_64)
            {
                WaveType = CalibrationWaveFormTypes.Sine;
                Amplitude = 10000.0;
                Frequency = 1.5;
                SignalOffset = 0.0;
                PhysicalMin = -107374;
                PhysicalMax = 107374;
                PhysicalUnits = PhysicalUnitsEnum.Micro;
                DigitalMin = (long)-Math.Pow(2.0, 31);
                DigitalMax = (long)Math.Pow(2.0, 31) - 1L;
                BytesData = 4;
                DataInterpretation = DataInterpretationEnum.Integer;
            }

            ResolutionReciprocal = _GetResolutionReciprocal();
            SDKOffset = _GetSDKOffset();
        }

        /// <summary>
        /// Digital counts per physical unit, as digital span over physical span. For StatX24 this
        /// is 65535 / 2000 = 32.7675. Returns 0 for floating-point data, which Generator sends as
        /// raw doubles without scaling.
        /// </summary>
        private double _GetResolutionReciprocal()
        {
            if (DataInterpretation == DataInterpretationEnum.FloatingPoint)
                return 0;

            return (double)(DigitalMax - DigitalMin) / (double)(PhysicalMax - PhysicalMin);
        }

        /// <summary>
        /// Offset that Generator subtracts after scaling. For StatX24 it is (32767 × -1000 −
        /// (-32768) × 1000) / 65535 = 1000 / 65535 ≈ 0.0153. Combined with the reciprocal, 1000
        /// becomes round(32767.48) = 32767 and -1000 becomes round(-32767.52) = -32768. The
        /// products are computed in long, so TELLERA_64's 2^31 × 107374 does not overflow.
        /// </summary>
        private double _GetSDKOffset()
        {
            if (DataInterpretation == DataInterpretationEnum.FloatingPoint)
                return 0;

            return (double)(DigitalMax * PhysicalMin - DigitalMin * PhysicalMax) / (double)(DigitalMax - DigitalMin);
        }

        /// <summary>
        /// True only for EE225 and EE411, the two floating-point profiles.
        /// </summary>
        public bool IsAnt()
        {
            if (MockAmp == SDKAmplifiers.EE225 || MockAmp == SDKAmplifiers.EE411)
                return true;

            return false;
        }

        /// <summary>
        /// True for M10, M48 and Morpheus. Generator raises DataGap before a simulated drop only
        /// when this holds.
        /// </summary>
        public bool IsCatchup()
        {
            if (MockAmp == SDKAmplifiers.M10 || MockAmp == SDKAmplifiers.M48 || MockAmp == SDKAmplifiers.Morpheus)
                return true;

            return false;
        }

        /// <summary>
        /// Reports SDK version 1.22 and the amplifier type's enum name. Firmware, serial number,
        /// MAC address and the TCP client connection type are the same fixed values for every type.
        /// </summary>
        public AmplifierVersionInfo GetVersionInfo()
        {
            AmplifierVersionInfo versionInfo = new AmplifierVersionInfo()
            {
                sdk_major_version = 1,
                sdk_minor_version = 22
            };
            versionInfo.SetAmplifierName(MockAmp.ToString());
            versionInfo.SetFirmwareVersion("1.0.P17.C114.O60");
            versionInfo.SetSerialNumber("MC1037");
            versionInfo.SetMacAddress("00-01-95-36-27-E1");
            versionInfo.SetConnectionType(AmplifierConnectionType.TCPClient);

            switch (MockAmp)
            {
                // M10 and M48 report the name "CM1" and move their own type name into the module
                // info. The other types keep the values set above.
                case SDKAmplifiers.M10:
                case SDKAmplifiers.M48:
                    versionInfo.SetAmplifierName("CM1");
                    versionInfo.SetModuleInfo(MockAmp.ToString());
                    break;
                case SDKAmplifiers.StatX24:
                    break;
                case SDKAmplifiers.EE225:
                    break;
                case SDKAmplifiers.EE411:
                    break;
                case SDKAmplifiers.Morpheus:
                    break;
                case SDKAmplifiers.TELLERA_64:
                    break;
            }
            return versionInfo;
        }
    }
}
