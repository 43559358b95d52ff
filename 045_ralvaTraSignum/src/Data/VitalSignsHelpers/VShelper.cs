/*
 * Maps each supported vital signs device type to a fixed block of internal hardware channel
 * numbers starting at 1001, and translates between those channel numbers, protocol data codes,
 * series description Guids, resource string keys, display resolutions, data timeouts and
 * configuration parameter IDs. The channel blocks are defined twice, as inclusive ranges in the
 * Is*_Channel predicates and as start/count pairs in GetVSDeviceHardwareChannels, and the two must
 * stay in step. GetAllPossibleVitalSignsSeriesDescriptions combines GetSupportedDeviceTypes, the
 * start/count table and GetSeriesDescriptionId into one list. That list is built on first success
 * and cached in a static field that every later caller shares. Every member is static, so no
 * instance or setup call is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using ralvaTra.Signum.Config.Data;

namespace ralvaTra.Signum.Data.VitalSignsHelpers
{
    // Dedicated helper class for VitalSigns module handling

    public class VShelper
    {
        /// <summary>
        /// Class-wide log4net logger; only the two methods that catch exceptions write to it.
        /// </summary>
        private static readonly ILog _logger = log4net.LogManager.GetLogger(typeof(VShelper));

        /// <summary>
        /// Lazily built cache for GetAllPossibleVitalSignsSeriesDescriptions; null means not yet
        /// built (or every attempt so far threw), otherwise it holds the shared list handed back to
        /// every caller.
        /// </summary>
        static private List<Guid> _allPossibleVitalSignsSeriesDescriptions = null;

        /// <summary>
        /// Timeout returned by GetDataTimeoutForDeviceType for any device type without its own
        /// entry, which includes GenericNirs.
        /// </summary>
        static private TimeSpan _dataTimeoutDefault = new TimeSpan(0, 0, 10);       // 10 sec timeout for data fetch
        static private TimeSpan _dataTimeoutPhilipsV24 = new TimeSpan(0, 0, 2);       // 2 sec timeout for data fetch
        static private TimeSpan _dataTimeoutGiraffeIncubator = new TimeSpan(0, 0, 3);       // 3 sec timeout for data fetch
        /// <summary>
        /// TimeSpan(hours, minutes, seconds), so this is 65 seconds, by far the longest per-device
        /// timeout here.
        /// </summary>
        static private TimeSpan _dataTimeoutCaminoICP = new TimeSpan(0, 1, 5);       // 1 min 5 sec timeout for data fetch
        static private TimeSpan _dataTimeoutInvosNirs5100C = new TimeSpan(0, 0, 8);       // at least 5 sec needed timeout for NIRS data fetch
        static private TimeSpan _dataTimeoutForeSightOximeter2000 = new TimeSpan(0, 0, 3);       // 3 sec timeout for data fetch
        static private TimeSpan _dataTimeoutEGOS600 = new TimeSpan(0, 0, 8);       // 8 sec timeout for data fetch
        static private TimeSpan _dataTimeoutPhilipsMDS = new TimeSpan(0, 0, 2);       // 2 sec timeout for data fetch
        static private TimeSpan _dataTimeoutArticSun = new TimeSpan(0, 0, 8);       // 8 sec timeout for data fetch

        /// <summary>
        /// The eight device types that own a channel block; GenericNirs is left out. The order of
        /// this array sets the order of the cached series description list, and a new array is
        /// returned on each call, so callers may change it freely.
        /// </summary>
        public static VitalSignsCommon.VitalSignsDeviceType[] GetSupportedDeviceTypes()
        {
            return new VitalSignsCommon.VitalSignsDeviceType[] {  VitalSignsCommon.VitalSignsDeviceType.PhilipsV_VS,
                                                                      VitalSignsCommon.VitalSignsDeviceType.GiraffeIncubator_VS,
                                                                      VitalSignsCommon.VitalSignsDeviceType.NirsInvos,
                                                                      VitalSignsCommon.VitalSignsDeviceType.ForeSightNirs,
                                                                      VitalSignsCommon.VitalSignsDeviceType.CaminoICP,
                                                                      VitalSignsCommon.VitalSignsDeviceType.NirsEGOS600,
                                                                      VitalSignsCommon.VitalSignsDeviceType.Philips_MDS,
                                                                      VitalSignsCommon.VitalSignsDeviceType.ArticSun
                                    };
        }
        /// <summary>
        /// True for the five non-NIRS device types; together with IsNirsTypeDevice it covers the
        /// eight supported types, and GenericNirs satisfies neither.
        /// </summary>
        public static bool IsVitalSignsTypeDevice(VitalSignsCommon.VitalSignsDeviceType deviceType)
        {
            return (deviceType == VitalSignsCommon.VitalSignsDeviceType.PhilipsV_VS) ||
                   (deviceType == VitalSignsCommon.VitalSignsDeviceType.CaminoICP) ||
                   (deviceType == VitalSignsCommon.VitalSignsDeviceType.GiraffeIncubator_VS) ||
                   (deviceType == VitalSignsCommon.VitalSignsDeviceType.Philips_MDS) ||
                   (deviceType == VitalSignsCommon.VitalSignsDeviceType.ArticSun);
        }
        /// <summary>
        /// The three NIRS device types that have their own channel block; GenericNirs returns false
        /// here as well.
        /// </summary>
        public static bool IsNirsTypeDevice(VitalSignsCommon.VitalSignsDeviceType deviceType)
        {
            return (deviceType == VitalSignsCommon.VitalSignsDeviceType.NirsInvos) ||
                   (deviceType == VitalSignsCommon.VitalSignsDeviceType.ForeSightNirs) ||
                   (deviceType == VitalSignsCommon.VitalSignsDeviceType.NirsEGOS600);
        }

        /// <summary>
        /// Gets device type predefined Guid identification for Amplifier.InputType field
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public static Guid GetDeviceInputTypeId(VitalSignsCommon.VitalSignsDeviceType deviceType)
        {
            // Each supported type maps to its own predefined AmplifierInputTypes constant.
            switch (deviceType)
            {
                case VitalSignsCommon.VitalSignsDeviceType.PhilipsV_VS:
                    return AmplifierInputTypes.PhilipsV_VS;
                case VitalSignsCommon.VitalSignsDeviceType.GiraffeIncubator_VS:
                    return AmplifierInputTypes.GiraffeVS;
                case VitalSignsCommon.VitalSignsDeviceType.NirsInvos:
                    return AmplifierInputTypes.InvosNirsVS;
                case VitalSignsCommon.VitalSignsDeviceType.ForeSightNirs:
                    return AmplifierInputTypes.ForeSightNirsVS;
                case VitalSignsCommon.VitalSignsDeviceType.CaminoICP:
                    return AmplifierInputTypes.CaminoICP_VS;
                case VitalSignsCommon.VitalSignsDeviceType.NirsEGOS600:
                    return AmplifierInputTypes.EGOS600_VS;
                case VitalSignsCommon.VitalSignsDeviceType.Philips_MDS:
                    return AmplifierInputTypes.Philips_MDS;
                case VitalSignsCommon.VitalSignsDeviceType.ArticSun:
                    return AmplifierInputTypes.Artic_Sun;

                // Any type not listed above, GenericNirs included, yields Guid.Empty, so callers
                // can test for Guid.Empty to mean "no input type".
                default: // GenericNirs
                    return Guid.Empty;
            }
        }
        /// <summary>
        /// Gets device type channels GUI title
        /// </summary>
        public static string GetDeviceTypeChannelsGUItitle(VitalSignsCommon.VitalSignsDeviceType deviceType)
        {
            // Enum ToString gives the member name, so for CaminoICP the resource key is
            // "VS_CaminoICP_ChannelGuiTitle".
            string loadStrNameId = "VS_" + deviceType.ToString() + "_ChannelGuiTitle";

            string retStr = Toolbox.Utils.StringLoader.LoadString(loadStrNameId);
            // A missing resource (null or empty) is replaced by a fixed English fallback, so this
            // method never returns null or empty.
            if (string.IsNullOrEmpty(retStr))
            {
                retStr = "Unknown device type";
            }
            return retStr;
        }
        /// <summary>
        /// Determines virtual device type for given hardware channel, fixed static DB channel numbers
        /// </summary>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns>
        public static VitalSignsCommon.VitalSignsDeviceType GetDeviceTypeForHardwareChannel(int hardwareChannel)
        {
            // The eight channel ranges do not overlap (1001–1012, 1051–1068, 1101–1108, 1201–1204,
            // 1301–1302, 1321–1340, 1360–1364, 1401), so the order of these checks does not change
            // the result. Example: 1330 fails the first five checks and matches the EGOS600 range,
            // giving NirsEGOS600.
            if (IsPhilipsV_Channel(hardwareChannel))
            {
                return VitalSignsCommon.VitalSignsDeviceType.PhilipsV_VS;
            }
            if (IsGiraffeIncubatorChannel(hardwareChannel))
            {
                return VitalSignsCommon.VitalSignsDeviceType.GiraffeIncubator_VS;
            }
            if (IsInvosNirsChannel(hardwareChannel))
            {
                return VitalSignsCommon.VitalSignsDeviceType.NirsInvos;
            }
            if (IsForeSightChannel(hardwareChannel))
            {
                return VitalSignsCommon.VitalSignsDeviceType.ForeSightNirs;
            }
            if (IsCaminoICP_Channel(hardwareChannel))
            {
                return VitalSignsCommon.VitalSignsDeviceType.CaminoICP;
            }
            if (IsEGOS600_Channel(hardwareChannel))
            {
                return VitalSignsCommon.VitalSignsDeviceType.NirsEGOS600;
            }
            if (IsPhilipsMDS_Channel(hardwareChannel))
            {
                return VitalSignsCommon.VitalSignsDeviceType.Philips_MDS;
            }
            if (IsArticSun_Channel(hardwareChannel))
            {
                return VitalSignsCommon.VitalSignsDeviceType.ArticSun;
            }

            // Every channel outside all eight ranges, including 0 and negative numbers, falls back
            // to GenericNirs, so this method never signals "unknown" in any other way.
            return VitalSignsCommon.VitalSignsDeviceType.GenericNirs;
        }
        /// <summary>
        /// Checks if given hardware channel is device interal channel. Fixed static DB channel numbers
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns>
        public static bool IsDeviceChannel(VitalSignsCommon.VitalSignsDeviceType deviceType, int hardwareChannel)
        {
            // Dispatches to the same range predicate that GetDeviceTypeForHardwareChannel uses, so
            // a channel passes here exactly when that method would return this same device type.
            switch (deviceType)
            {
                case VitalSignsCommon.VitalSignsDeviceType.PhilipsV_VS:
                    return IsPhilipsV_Channel(hardwareChannel);

                case VitalSignsCommon.VitalSignsDeviceType.GiraffeIncubator_VS:
                    return IsGiraffeIncubatorChannel(hardwareChannel);

                case VitalSignsCommon.VitalSignsDeviceType.NirsInvos:
                    return IsInvosNirsChannel(hardwareChannel);

                case VitalSignsCommon.VitalSignsDeviceType.ForeSightNirs:
                    return IsForeSightChannel(hardwareChannel);

                case VitalSignsCommon.VitalSignsDeviceType.CaminoICP:
                    return IsCaminoICP_Channel(hardwareChannel);

                case VitalSignsCommon.VitalSignsDeviceType.NirsEGOS600:
                    return IsEGOS600_Channel(hardwareChannel);

                case VitalSignsCommon.VitalSignsDeviceType.Philips_MDS:
                    return IsPhilipsMDS_Channel(hardwareChannel);

                case VitalSignsCommon.VitalSignsDeviceType.ArticSun:
                    return IsArticSun_Channel(hardwareChannel);

                // GenericNirs has no channel block, so no channel belongs to it.
                default:
                    return false;
            }
        }
        /// <summary>
        /// Checks if given hardware channel is external vital signs channel (defined for any vital signs device). Fixed static DB channel numbers
        /// </summary>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns> 
        public static bool IsExternalVitalSignsChannel(int hardwareChannel)
        {
            // True exactly when the channel lies in one of the eight device ranges, which is the
            // same condition under which GetDeviceTypeForHardwareChannel returns something other
            // than GenericNirs.
            return (IsPhilipsV_Channel(hardwareChannel) ||
                    IsGiraffeIncubatorChannel(hardwareChannel) ||
                    IsInvosNirsChannel(hardwareChannel) ||
                    IsForeSightChannel(hardwareChannel) ||
                    IsCaminoICP_Channel(hardwareChannel) ||
                    IsEGOS600_Channel(hardwareChannel) ||
                    IsPhilipsMDS_Channel(hardwareChannel) ||
                    IsArticSun_Channel(hardwareChannel)
                    );
        }
        /// <summary>
        /// Checks if given hardware channel is Philips V internal channel. Fixed static DB channel numbers
        /// </summary>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns>
        public static bool IsPhilipsV_Channel(int hardwareChannel)
        {
            // Inclusive range of 12 channels, matching start 1001 and count 12 in
            // GetVSDeviceHardwareChannels.
            return (hardwareChannel >= 1001 && hardwareChannel <= 1012);
        }
        /// <summary>
        /// Checks if given hardware channel is GiraffeIncubator internal channel. Fixed static DB channel numbers
        /// </summary>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns>
        public static bool IsGiraffeIncubatorChannel(int hardwareChannel)
        {
            // Inclusive range of 8 channels, matching start 1101 and count 8.
            return (hardwareChannel >= 1101 && hardwareChannel <= 1108);
        }
        /// <summary>
        /// Checks if given hardware channel is Invos NIRS internal channel. Fixed static DB channel numbers
        /// </summary>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns>
        public static bool IsInvosNirsChannel(int hardwareChannel)
        {
            // Inclusive range of 4 channels, matching start 1201 and count 4.
            return (hardwareChannel >= 1201 && hardwareChannel <= 1204);
        }
        /// <summary>
        /// Checks if given hardware channel is ForeSight internal channel. Fixed static DB channel numbers
        /// </summary>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns>
        public static bool IsForeSightChannel(int hardwareChannel)
        {
            // Two channels, matching start 1301 and count 2; they are separate from the Invos
            // block even though both devices send the same data codes.
            return (hardwareChannel >= 1301 && hardwareChannel <= 1302);
        }
        /// <summary>
        /// Checks if given hardware channel is Camino ICP internal channel. Fixed static DB channel numbers
        /// </summary>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns>
        public static bool IsCaminoICP_Channel(int hardwareChannel)
        {
            // A single-channel block, matching start 1401 and count 1.
            return (hardwareChannel == 1401);
        }
        /// <summary>
        /// Checks if given hardware channel is EGOS600 NIRS internal channel. Fixed static DB channel numbers
        /// </summary>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns>
        public static bool IsEGOS600_Channel(int hardwareChannel)
        {
            // 20 channels, five per sensor channel for four sensor channels, matching start 1321
            // and count 20.
            return (hardwareChannel >= 1321 && hardwareChannel <= 1340);
        }
        /// <summary>
        /// Checks if given hardware channel is Philips MDS internal channel. Fixed static DB channel numbers
        /// </summary>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns>
        public static bool IsPhilipsMDS_Channel(int hardwareChannel)
        {
            // 18 channels, matching start 1051 and count 18; this block sits between the Philips V
            // block and the Giraffe block.
            return (hardwareChannel >= 1051 && hardwareChannel <= 1068);
        }
        /// <summary>
        /// Checks if given hardware channel is Artic Sun internal channel. Fixed static DB channel numbers
        /// </summary>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns>
        public static bool IsArticSun_Channel(int hardwareChannel)
        {
            // 5 channels, matching start 1360 and count 5.
            return (hardwareChannel >= 1360 && hardwareChannel <= 1364);
        }
        /// <summary>
        /// Checks if given hardware channel is Non-invasive blood pressure internal channel. Fixed static DB channel numbers
        /// </summary>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns>
        public static bool IsNBPchannel(int hardwareChannel)
        {
            // Covers the NBP pair of two devices: 1004/1005 in the Philips V block and 1055/1056
            // in the Philips MDS block.
            return (hardwareChannel == 1004 || hardwareChannel == 1005 || hardwareChannel == 1055 || hardwareChannel == 1056);
        }
        /// <summary>
        /// The first channel of each NBP pair; it always pairs with IsNBP_DiastolicChannel, which
        /// takes the second channel of the same pair.
        /// </summary>
        public static bool IsNBP_SystolicChannel(int hardwareChannel)
        {
            return (hardwareChannel == 1004 || hardwareChannel == 1055);
        }
        /// <summary>
        /// The second channel of each NBP pair, one above its systolic partner (1005 and 1056).
        /// </summary>
        public static bool IsNBP_DiastolicChannel(int hardwareChannel)
        {
            return (hardwareChannel == 1005 || hardwareChannel == 1056);
        }
        /// <summary>
        /// Checks if given hardware channel is invasive blood pressure internal channel. Fixed static DB channel numbers
        /// </summary>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns>
        public static bool IsABPchannel(int hardwareChannel)
        {
            // Only the Philips MDS block has channels matched by this ABP test.
            return (hardwareChannel == 1057 || hardwareChannel == 1058);
        }
        /// <summary>
        /// 1057 is the systolic half of the 1057/1058 pair tested by IsABPchannel.
        /// </summary>
        public static bool IsABP_SystolicChannel(int hardwareChannel)
        {
            return (hardwareChannel == 1057);
        }
        public static bool IsABP_DiastolicChannel(int hardwareChannel)
        {
            return (hardwareChannel == 1058);
        }
        /// <summary>
        /// Checks if given hardware channel is Pulmonary arterial pressure internal channel. Fixed static DB channel numbers
        /// </summary>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns>
        public static bool IsPAPchannel(int hardwareChannel)
        {
            // Matches the 1059/1060 pair inside the Philips MDS block.
            return (hardwareChannel == 1059 || hardwareChannel == 1060);
        }
        public static bool IsPAP_SystolicChannel(int hardwareChannel)
        {
            return (hardwareChannel == 1059);
        }
        public static bool IsPAP_DiastolicChannel(int hardwareChannel)
        {
            return (hardwareChannel == 1060);
        }
        /// <summary>
        /// Matches 1061/1062 in the Philips MDS block; the Camino ICP channel 1401 is not part of
        /// this test.
        /// </summary>
        public static bool IsICPchannel(int hardwareChannel)
        {
            return (hardwareChannel == 1061 || hardwareChannel == 1062);
        }
        public static bool IsICP_SystolicChannel(int hardwareChannel)
        {
            return (hardwareChannel == 1061);
        }
        public static bool IsICP_DiastolicChannel(int hardwareChannel)
        {
            return (hardwareChannel == 1062);
        }
        /// <summary>
        /// Gets static number of device channels and static starting base channel ID for device type
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="channelCount"></param>
        /// <returns>Starting device channel</returns>
        public static int GetVSDeviceHardwareChannels(VitalSignsCommon.VitalSignsDeviceType deviceType, out int channelCount)
        {
            // Returns the first channel of the device's block and passes the block length out, so
            // the block runs from the returned value to value + channelCount − 1. Example:
            // NirsEGOS600 gives 1321 with count 20, covering 1321–1340. Each start/count pair must
            // match the range in the matching Is*_Channel predicate.
            switch (deviceType)
            {
                case VitalSignsCommon.VitalSignsDeviceType.PhilipsV_VS:
                    channelCount = 12;
                    return 1001;   // starting channel of interal channels               

                case VitalSignsCommon.VitalSignsDeviceType.GiraffeIncubator_VS:
                    channelCount = 8;
                    return 1101;   // starting channel of interal channels               

                case VitalSignsCommon.VitalSignsDeviceType.NirsInvos:
                    channelCount = 4;
                    return 1201;

                case VitalSignsCommon.VitalSignsDeviceType.ForeSightNirs:
                    channelCount = 2;
                    return 1301;

                case VitalSignsCommon.VitalSignsDeviceType.CaminoICP:
                    channelCount = 1;
                    return 1401;

                case VitalSignsCommon.VitalSignsDeviceType.NirsEGOS600:
                    channelCount = 20;
                    return 1321;

                case VitalSignsCommon.VitalSignsDeviceType.Philips_MDS:
                    channelCount = 18;
                    return 1051;   // starting channel of interal channel

                case VitalSignsCommon.VitalSignsDeviceType.ArticSun:
                    channelCount = 5;
                    return 1360;   // starting channel of interal channel

                // With count 0 and start 0, any loop from start to start + count runs zero times,
                // so GenericNirs contributes no channels.
                default: // GenericNirs
                    channelCount = 0;
                    return 0;
            }
        }
        /// <summary>
        /// Expands the start/count pair into explicit channel numbers. Example: ForeSightNirs gives
        /// start 1301 and count 2, so the list is [1301, 1302]. GenericNirs gives an empty list.
        /// </summary>
        public static List<int> GetVSDeviceHardwareChannelsList(VitalSignsCommon.VitalSignsDeviceType deviceType)
        {
            List<int> ret = new List<int>();
            int channelCount;
            int startChannelId = GetVSDeviceHardwareChannels(deviceType, out channelCount);
            // The upper bound is exclusive, so exactly channelCount numbers are added.
            for (int i = startChannelId; i < startChannelId + channelCount; i++)
            {
                ret.Add(i);
            }
            return ret;
        }
        /// <summary>
        /// Gets all possible SeriesDescription Guids for Vital Signs channels
        /// </summary>
        /// <returns></returns>
        public static List<Guid> GetAllPossibleVitalSignsSeriesDescriptions()
        {
            // The catch below turns any failure into an empty list, and it does not fill the
            // cache, so the next call tries to build the list again.
            try
            {
                // Once built, the same List instance is returned on every call, so a caller that
                // changes it changes what every later caller sees.
                if (_allPossibleVitalSignsSeriesDescriptions != null)
                {
                    return _allPossibleVitalSignsSeriesDescriptions;    // already initailized
                }

                // One entry is added per channel, not per distinct Guid, so the list holds 70
                // entries (12+8+4+2+1+20+18+5) with many repeats, such as the SaO2 and Temp Guids.
                List<Guid> retSDs = new List<Guid>();
                VitalSignsCommon.VitalSignsDeviceType[] allDevTypes = GetSupportedDeviceTypes();

                int chCount;
                int chStart;
                foreach (VitalSignsCommon.VitalSignsDeviceType devType in allDevTypes)
                {
                    // Uses the same start/count table as GetVSDeviceHardwareChannelsList, so every
                    // channel of every supported device is visited.
                    chStart = GetVSDeviceHardwareChannels(devType, out chCount);
                    for (int chId = chStart; chId < chStart + chCount; chId++)
                    {
                        Guid sdId = VShelper.GetSeriesDescriptionId(chId);
                        retSDs.Add(sdId);
                    }
                }
                // The cache is set only after the whole list has been built, so it never holds a
                // partial result.
                _allPossibleVitalSignsSeriesDescriptions = retSDs;
                return retSDs;
            }
            catch (Exception excp)
            {
                // The error is logged and an empty list is returned, so callers such as
                // IsExtVitalSignsTypeSignal see "no known series descriptions" rather than an
                // exception.
                _logger.Error("GetAllPossibleVitalSignsSeriesDescriptions failed.", excp);
                return new List<Guid>();
            }
        }
        /// <summary>
        /// Checks if given VitalSigns type series description is known (already defined) for VitalSigns physical signal
        /// </summary>
        /// <param name="seriesDescriptionId"></param>
        /// <returns></returns>
        public static bool IsExtVitalSignsTypeSignal(Guid seriesDescriptionId)
        {
            // A linear scan over the cached list; duplicates in the list do not matter because
            // only the presence of a match is tested.
            return (GetAllPossibleVitalSignsSeriesDescriptions().Where(sd => sd == seriesDescriptionId).Count() > 0);
        }
        /// <summary>
        /// Gets device specific virtual/internal hardware channel (IDs 1000+) for device communication protocol Data Code
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="spiCode"></param>
        /// <returns></returns>
        public static int GetHardwareChannelForDataCode(VitalSignsCommon.VitalSignsDeviceType deviceType, VitalSignsCommon.SpiDataCode spiCode)
        {
            // Data codes repeat across devices (Temp, for example, goes to 1007, 1103, 1065 or
            // 1360), so the device type is needed to pick the channel. The result is 0 when the
            // device type or the data code has no entry.
            switch (deviceType)
            {
                case VitalSignsCommon.VitalSignsDeviceType.PhilipsV_VS:
                    switch (spiCode)    // map samples
                    {
                        case VitalSignsCommon.SpiDataCode.HeartRate: return 1001;
                        case VitalSignsCommon.SpiDataCode.Pulse: return 1002;
                        case VitalSignsCommon.SpiDataCode.RespRate: return 1003;
                        // This case breaks out of the inner switch without a return, so this code
                        // yields 0 for Philips V.
                        case VitalSignsCommon.SpiDataCode.NbpSystolic: break;
                        case VitalSignsCommon.SpiDataCode.SaO2: return 1006;
                        case VitalSignsCommon.SpiDataCode.Temp: return 1007;
                        case VitalSignsCommon.SpiDataCode.Temp2: return 1008;
                        case VitalSignsCommon.SpiDataCode.ArtSystolic: return 1009;
                        case VitalSignsCommon.SpiDataCode.ArtDiastolic: return 1010;
                        case VitalSignsCommon.SpiDataCode.PapSystolic: return 1011;
                        case VitalSignsCommon.SpiDataCode.PapDiastolic: return 1012;
                    }
                    break;

                case VitalSignsCommon.VitalSignsDeviceType.GiraffeIncubator_VS:
                    switch (spiCode)    // map samples
                    {
                        case VitalSignsCommon.SpiDataCode.Pulse: return 1101;
                        case VitalSignsCommon.SpiDataCode.SaO2: return 1102;
                        case VitalSignsCommon.SpiDataCode.Temp: return 1103;
                        case VitalSignsCommon.SpiDataCode.Temp2: return 1104;
                        case VitalSignsCommon.SpiDataCode.GiraffeTemp1: return 1105;
                        case VitalSignsCommon.SpiDataCode.GiraffeHumidity: return 1106;
                        case VitalSignsCommon.SpiDataCode.GiraffeOxigen: return 1107;
                        case VitalSignsCommon.SpiDataCode.GiraffeWeight: return 1108;
                    }
                    break;

                case VitalSignsCommon.VitalSignsDeviceType.NirsInvos:
                    switch (spiCode)    // map samples
                    {
                        case VitalSignsCommon.SpiDataCode.RegionalInvosSaO2: return 1201;
                        case VitalSignsCommon.SpiDataCode.CerebralInvosSaO2: return 1202;
                        case VitalSignsCommon.SpiDataCode.LeftMuscleInvosSaO2: return 1203;
                        case VitalSignsCommon.SpiDataCode.RightMuscleInvosSaO2: return 1204;
                    }
                    break;

                case VitalSignsCommon.VitalSignsDeviceType.ForeSightNirs:
                    switch (spiCode)    // map samples
                    {
                        // ForeSight reuses the two Invos data codes but sends them to its own
                        // channels 1301/1302, so the same code gives different channels depending
                        // on the device type.
                        case VitalSignsCommon.SpiDataCode.RegionalInvosSaO2: return 1301;    // These channels are shared with InvosNirs
                        case VitalSignsCommon.SpiDataCode.CerebralInvosSaO2: return 1302;
                    }
                    break;

                case VitalSignsCommon.VitalSignsDeviceType.CaminoICP:
                    switch (spiCode)    // map samples
                    {
                        case VitalSignsCommon.SpiDataCode.ICP: return 1401;
                    }
                    break;

                case VitalSignsCommon.VitalSignsDeviceType.NirsEGOS600:
                    switch (spiCode)    // map samples
                    {
                        // EGOS600 channels come in groups of five per sensor channel, with base
                        // 1321 + 5 × (sensor − 1) and the order SaO2, HH, O2HH, Hbt, O2LH.
                        // Example: NirsTissueSaO2Channel3 gives 1321 + 10 = 1331.
                        case VitalSignsCommon.SpiDataCode.NirsTissueSaO2Channel1: return 1321;
                        case VitalSignsCommon.SpiDataCode.NirsTissueHHChannel1: return 1322;  // THI
                        case VitalSignsCommon.SpiDataCode.NirsTissueO2HHChannel1: return 1323;
                        case VitalSignsCommon.SpiDataCode.NirsTissueHbtChannel1: return 1324;
                        case VitalSignsCommon.SpiDataCode.NirsTissueO2LHChannel1: return 1325;

                        case VitalSignsCommon.SpiDataCode.NirsTissueSaO2Channel2: return 1326;
                        case VitalSignsCommon.SpiDataCode.NirsTissueHHChannel2: return 1327;   // THI
                        case VitalSignsCommon.SpiDataCode.NirsTissueO2HHChannel2: return 1328;
                        case VitalSignsCommon.SpiDataCode.NirsTissueHbtChannel2: return 1329;
                        case VitalSignsCommon.SpiDataCode.NirsTissueO2LHChannel2: return 1330;

                        case VitalSignsCommon.SpiDataCode.NirsTissueSaO2Channel3: return 1331;
                        case VitalSignsCommon.SpiDataCode.NirsTissueHHChannel3: return 1332;   // THI
                        case VitalSignsCommon.SpiDataCode.NirsTissueO2HHChannel3: return 1333;
                        case VitalSignsCommon.SpiDataCode.NirsTissueHbtChannel3: return 1334;
                        case VitalSignsCommon.SpiDataCode.NirsTissueO2LHChannel3: return 1335;

                        case VitalSignsCommon.SpiDataCode.NirsTissueSaO2Channel4: return 1336;
                        case VitalSignsCommon.SpiDataCode.NirsTissueHHChannel4: return 1337;   // THI
                        case VitalSignsCommon.SpiDataCode.NirsTissueO2HHChannel4: return 1338;
                        case VitalSignsCommon.SpiDataCode.NirsTissueHbtChannel4: return 1339;
                        case VitalSignsCommon.SpiDataCode.NirsTissueO2LHChannel4: return 1340;
                    }
                    break;

                case VitalSignsCommon.VitalSignsDeviceType.Philips_MDS:
                    switch (spiCode)    // map samples
                    {
                        case VitalSignsCommon.SpiDataCode.HeartRate: return 1051;
                        case VitalSignsCommon.SpiDataCode.Pulse: return 1052;
                        case VitalSignsCommon.SpiDataCode.RespRate: return 1053;
                        case VitalSignsCommon.SpiDataCode.SaO2: return 1054;
                        // These four codes fall through to a break and yield 0 for Philips MDS, so
                        // this method never produces channels 1055–1062.
                        case VitalSignsCommon.SpiDataCode.NbpSystolic:
                        case VitalSignsCommon.SpiDataCode.ArtSystolic:
                        case VitalSignsCommon.SpiDataCode.ArtDiastolic:
                        case VitalSignsCommon.SpiDataCode.ICP: break;
                        case VitalSignsCommon.SpiDataCode.PapSystolic: return 1063;
                        case VitalSignsCommon.SpiDataCode.PapDiastolic: return 1064;
                        case VitalSignsCommon.SpiDataCode.Temp: return 1065;
                        case VitalSignsCommon.SpiDataCode.Temp2: return 1066;
                        case VitalSignsCommon.SpiDataCode.MdsICP: return 1067;
                        case VitalSignsCommon.SpiDataCode.MdsMean1: return 1068;
                    }
                    break;

                // Arctic Sun reuses the generic Temp/Temp2 codes for its first two channels; the
                // water and flow codes are specific to this device.
                case VitalSignsCommon.VitalSignsDeviceType.ArticSun:
                    switch (spiCode)    // map samples
                    {
                        case VitalSignsCommon.SpiDataCode.Temp: return 1360;
                        case VitalSignsCommon.SpiDataCode.Temp2: return 1361;
                        case VitalSignsCommon.SpiDataCode.TempArticSunInletWater: return 1362;
                        case VitalSignsCommon.SpiDataCode.TempArticSunOutletWater: return 1363;
                        case VitalSignsCommon.SpiDataCode.FlowRateArticSunWaterCool: return 1364;
                    }
                    break;
            }
            // Reached for unmapped codes, for codes that break out above, and for device types
            // with no case such as GenericNirs. Channel 0 lies outside every device range.
            return 0;   // undefined
        }
        /// <summary>
        /// Gets Data Code from its virtual/internal amplifier (device) hardware channel
        /// </summary>
        /// <param name="ampHardwareChannel"></param>
        /// <returns></returns>
        public static VitalSignsCommon.SpiDataCode GetSpiDataCode(int ampHardwareChannel)
        {
            // The reverse of GetHardwareChannelForDataCode, but it cannot be inverted exactly:
            // several channels share one code, for example 1001 and 1051 both give HeartRate, so a
            // round trip through the data code alone does not recover the channel.
            switch (ampHardwareChannel)
            {
                case 1001: return VitalSignsCommon.SpiDataCode.HeartRate;
                case 1002: return VitalSignsCommon.SpiDataCode.Pulse;
                case 1003: return VitalSignsCommon.SpiDataCode.RespRate;
                case 1004: return VitalSignsCommon.SpiDataCode.NbpSystolic;
                case 1005: return VitalSignsCommon.SpiDataCode.NbpSystolic;
                case 1006: return VitalSignsCommon.SpiDataCode.SaO2;
                case 1007: return VitalSignsCommon.SpiDataCode.Temp;
                case 1008: return VitalSignsCommon.SpiDataCode.Temp2;
                case 1009: return VitalSignsCommon.SpiDataCode.ArtSystolic;
                case 1010: return VitalSignsCommon.SpiDataCode.ArtDiastolic;
                case 1011: return VitalSignsCommon.SpiDataCode.PapSystolic;
                case 1012: return VitalSignsCommon.SpiDataCode.PapDiastolic;

                case 1101: return VitalSignsCommon.SpiDataCode.Pulse;
                case 1102: return VitalSignsCommon.SpiDataCode.SaO2;
                case 1103: return VitalSignsCommon.SpiDataCode.Temp;
                case 1104: return VitalSignsCommon.SpiDataCode.Temp2;
                case 1105: return VitalSignsCommon.SpiDataCode.GiraffeTemp1;
                case 1106: return VitalSignsCommon.SpiDataCode.GiraffeHumidity;
                case 1107: return VitalSignsCommon.SpiDataCode.GiraffeOxigen;
                case 1108: return VitalSignsCommon.SpiDataCode.GiraffeWeight;

                case 1201: return VitalSignsCommon.SpiDataCode.RegionalInvosSaO2;
                case 1202: return VitalSignsCommon.SpiDataCode.CerebralInvosSaO2;
                case 1203: return VitalSignsCommon.SpiDataCode.LeftMuscleInvosSaO2;
                case 1204: return VitalSignsCommon.SpiDataCode.RightMuscleInvosSaO2;

                // The ForeSight channels give back the Invos data codes, which mirrors the forward
                // mapping for ForeSightNirs.
                case 1301: return VitalSignsCommon.SpiDataCode.RegionalInvosSaO2;
                case 1302: return VitalSignsCommon.SpiDataCode.CerebralInvosSaO2;

                case 1401: return VitalSignsCommon.SpiDataCode.ICP;

                case 1321: return VitalSignsCommon.SpiDataCode.NirsTissueSaO2Channel1;
                case 1322: return VitalSignsCommon.SpiDataCode.NirsTissueHHChannel1;  // THI
                case 1323: return VitalSignsCommon.SpiDataCode.NirsTissueO2HHChannel1;
                case 1324: return VitalSignsCommon.SpiDataCode.NirsTissueHbtChannel1;
                case 1325: return VitalSignsCommon.SpiDataCode.NirsTissueO2LHChannel1;

                case 1326: return VitalSignsCommon.SpiDataCode.NirsTissueSaO2Channel2;
                case 1327: return VitalSignsCommon.SpiDataCode.NirsTissueHHChannel2;   // THI
                case 1328: return VitalSignsCommon.SpiDataCode.NirsTissueO2HHChannel2;
                case 1329: return VitalSignsCommon.SpiDataCode.NirsTissueHbtChannel2;
                case 1330: return VitalSignsCommon.SpiDataCode.NirsTissueO2LHChannel2;

                case 1331: return VitalSignsCommon.SpiDataCode.NirsTissueSaO2Channel3;
                case 1332: return VitalSignsCommon.SpiDataCode.NirsTissueHHChannel3;   // THI
                case 1333: return VitalSignsCommon.SpiDataCode.NirsTissueO2HHChannel3;
                case 1334: return VitalSignsCommon.SpiDataCode.NirsTissueHbtChannel3;
                case 1335: return VitalSignsCommon.SpiDataCode.NirsTissueO2LHChannel3;

                case 1336: return VitalSignsCommon.SpiDataCode.NirsTissueSaO2Channel4;
                case 1337: return VitalSignsCommon.SpiDataCode.NirsTissueHHChannel4;   // THI
                case 1338: return VitalSignsCommon.SpiDataCode.NirsTissueO2HHChannel4;
                case 1339: return VitalSignsCommon.SpiDataCode.NirsTissueHbtChannel4;
                case 1340: return VitalSignsCommon.SpiDataCode.NirsTissueO2LHChannel4;

                case 1051: return VitalSignsCommon.SpiDataCode.HeartRate;
                case 1052: return VitalSignsCommon.SpiDataCode.Pulse;
                case 1053: return VitalSignsCommon.SpiDataCode.RespRate;
                case 1054: return VitalSignsCommon.SpiDataCode.SaO2;
                case 1055: return VitalSignsCommon.SpiDataCode.NbpSystolic;
                case 1056: return VitalSignsCommon.SpiDataCode.NbpSystolic;
                case 1057: return VitalSignsCommon.SpiDataCode.ArtSystolic;
                case 1058: return VitalSignsCommon.SpiDataCode.ArtSystolic;
                case 1059: return VitalSignsCommon.SpiDataCode.ArtDiastolic;
                case 1060: return VitalSignsCommon.SpiDataCode.ArtDiastolic;
                case 1061: return VitalSignsCommon.SpiDataCode.ICP;
                case 1062: return VitalSignsCommon.SpiDataCode.ICP;
                case 1063: return VitalSignsCommon.SpiDataCode.PapSystolic;
                case 1064: return VitalSignsCommon.SpiDataCode.PapDiastolic;
                case 1065: return VitalSignsCommon.SpiDataCode.Temp;
                case 1066: return VitalSignsCommon.SpiDataCode.Temp2;
                case 1067: return VitalSignsCommon.SpiDataCode.MdsICP;
                case 1068: return VitalSignsCommon.SpiDataCode.MdsMean1;

                case 1360: return VitalSignsCommon.SpiDataCode.Temp;
                case 1361: return VitalSignsCommon.SpiDataCode.Temp2;
                case 1362: return VitalSignsCommon.SpiDataCode.TempArticSunInletWater;
                case 1363: return VitalSignsCommon.SpiDataCode.TempArticSunOutletWater;
                case 1364: return VitalSignsCommon.SpiDataCode.FlowRateArticSunWaterCool;
            }
            // Any channel not listed, including 0, gives the enum's default value (the member with
            // value 0), which callers cannot tell apart from a real code that has that value.
            return default(VitalSignsCommon.SpiDataCode);
        }

        /// <summary>
        /// Gets Series Description Guid predefined ID (set of predefined constants) for device specific channel
        /// </summary>
        /// <param name="ampHardwareChannel"></param>
        /// <returns></returns>
        public static Guid GetSeriesDescriptionId(int ampHardwareChannel)
        {
            // Maps each channel to the Guid of its measurement kind or unit rather than to a
            // unique identity, so many channels share one Guid.
            // GetAllPossibleVitalSignsSeriesDescriptions and GetResolutionForVitalSignsSignal both
            // depend on this mapping.
            switch (ampHardwareChannel)
            {
                case 1001: return SeriesDescriptions.HeartRate;
                case 1002: return SeriesDescriptions.Pulse;
                case 1003: return SeriesDescriptions.RespRate;
                case 1004: return SeriesDescriptions.Pressure_mmHg;
                case 1005: return SeriesDescriptions.Pressure_mmHg;
                case 1006: return SeriesDescriptions.SaO2;
                case 1007: return SeriesDescriptions.Temp;
                case 1008: return SeriesDescriptions.Temp;
                case 1009: return SeriesDescriptions.Pressure_mmHg;
                case 1010: return SeriesDescriptions.Pressure_mmHg;
                case 1011: return SeriesDescriptions.Pressure_mmHg;
                case 1012: return SeriesDescriptions.Pressure_mmHg;

                case 1101: return SeriesDescriptions.Pulse;
                case 1102: return SeriesDescriptions.SaO2;
                case 1103: return SeriesDescriptions.Temp;
                case 1104: return SeriesDescriptions.Temp;
                case 1105: return SeriesDescriptions.Temp;
                case 1106: return SeriesDescriptions.Humidity;
                case 1107: return SeriesDescriptions.OxygenPercent;
                case 1108: return SeriesDescriptions.Weight;

                case 1201: return SeriesDescriptions.SaO2;
                case 1202: return SeriesDescriptions.SaO2;
                case 1203: return SeriesDescriptions.SaO2;
                case 1204: return SeriesDescriptions.SaO2;

                case 1301: return SeriesDescriptions.SaO2;  // These channels are shared with InvosNirs
                case 1302: return SeriesDescriptions.SaO2;

                case 1401: return SeriesDescriptions.Pressure_mmHg;

                case 1321: return SeriesDescriptions.SaO2;
                case 1322: return SeriesDescriptions.TissueHemoglobinIndex;  // THI
                case 1323: return SeriesDescriptions.MicroMolPerLiter;
                case 1324: return SeriesDescriptions.MicroMolPerLiter;
                case 1325: return SeriesDescriptions.MicroMolPerLiter;

                case 1326: return SeriesDescriptions.SaO2;
                case 1327: return SeriesDescriptions.TissueHemoglobinIndex;   // THI
                case 1328: return SeriesDescriptions.MicroMolPerLiter;
                case 1329: return SeriesDescriptions.MicroMolPerLiter;
                case 1330: return SeriesDescriptions.MicroMolPerLiter;

                case 1331: return SeriesDescriptions.SaO2;
                case 1332: return SeriesDescriptions.TissueHemoglobinIndex;   // THI
                case 1333: return SeriesDescriptions.MicroMolPerLiter;
                case 1334: return SeriesDescriptions.MicroMolPerLiter;
                case 1335: return SeriesDescriptions.MicroMolPerLiter;

                case 1336: return SeriesDescriptions.SaO2;
                case 1337: return SeriesDescriptions.TissueHemoglobinIndex;   // THI
                case 1338: return SeriesDescriptions.MicroMolPerLiter;
                case 1339: return SeriesDescriptions.MicroMolPerLiter;
                case 1340: return SeriesDescriptions.MicroMolPerLiter;

                case 1051: return SeriesDescriptions.HeartRate;
                case 1052: return SeriesDescriptions.Pulse;
                case 1053: return SeriesDescriptions.RespRate;
                case 1054: return SeriesDescriptions.SaO2;
                // Stacked case labels: 1055 through 1064 all share the pressure Guid given on the
                // last label.
                case 1055:
                case 1056:
                case 1057:
                case 1058:
                case 1059:
                case 1060:
                case 1061:
                case 1062:
                case 1063:
                case 1064: return SeriesDescriptions.Pressure_mmHg;
                case 1065:
                case 1066: return SeriesDescriptions.Temp;
                case 1067:
                case 1068: return SeriesDescriptions.Pressure_mmHg;

                case 1360: return SeriesDescriptions.Temp;
                case 1361: return SeriesDescriptions.Temp;
                case 1362: return SeriesDescriptions.Temp;
                case 1363: return SeriesDescriptions.Temp;
                case 1364: return SeriesDescriptions.FlowRate;
            }
            // Channels outside every block give Guid.Empty.
            return Guid.Empty;
        }

        /// <summary>
        /// Gets hardware channel tooltip description from predefined resources from its virtual/internal amplifier (device) hardware channel
        /// </summary>
        /// <param name="ampHardwareChannel"></param>
        /// <returns></returns>
        public static string GetTooltipForVitalSignsSignal(int ampHardwareChannel)
        {
            try
            {
                // For a channel outside every range this yields GenericNirs, so the key still
                // forms, for example "VS_GenericNirs_5".
                VitalSignsCommon.VitalSignsDeviceType devType = VShelper.GetDeviceTypeForHardwareChannel(ampHardwareChannel);
                string loadStrNameId = "VS_" + devType.ToString() + "_" + ampHardwareChannel.ToString();  // eg. "VS_PhilipsV_VS_1002"

                // A missing resource gives a readable placeholder that contains the key that was
                // looked up, so a missing entry can be found from the displayed text.
                string retStr = Toolbox.Utils.StringLoader.LoadString(loadStrNameId);
                if (string.IsNullOrEmpty(retStr))
                {
                    retStr = "Missing Vitals Signs device tooltip for channel: " + loadStrNameId;
                }
                return retStr;
            }
            catch (Exception excp)
            {
                _logger.Error("GetTooltipForVitalSignsSignal failed.", excp);
                // Unlike the missing-resource path, an exception gives null, so callers must allow
                // for both a placeholder string and null.
                return null;
            }
        }
        /// <summary>
        /// Gets average signal resolution for VitalSigns channel fetched from device
        /// </summary>
        /// <param name="hardwareChannel"></param>
        /// <returns></returns>
        public static double GetResolutionForVitalSignsSignal(int hardwareChannel)
        {
            // The resolution depends only on the series description Guid, so every channel that
            // shares a Guid shares a resolution. Example: 1108 maps to Weight and gives 1.0, and
            // 1322 maps to TissueHemoglobinIndex and gives 0.001.
            Guid sdId = GetSeriesDescriptionId(hardwareChannel);
            if (sdId == SeriesDescriptions.Weight)
            {
                return 1.0;
            }
            if (sdId == SeriesDescriptions.TissueHemoglobinIndex)
            {
                return 0.001;
            }
            // Every other Guid, including the pressure, SaO2 and Temp Guids, gets 0.1.
            return 0.1;    // Default resolution
        }
        /// <summary>
        /// Gets data timeout for device, if no data are received from device this amount of time we consider device is offline and needs to be reconnected
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public static TimeSpan GetDataTimeoutForDeviceType(VitalSignsCommon.VitalSignsDeviceType deviceType)
        {
            // Each supported type returns its own static TimeSpan; TimeSpan is a value type, so
            // callers get a copy and cannot change the stored value.
            switch (deviceType)
            {
                case VitalSignsCommon.VitalSignsDeviceType.PhilipsV_VS:
                    return _dataTimeoutPhilipsV24;
                case VitalSignsCommon.VitalSignsDeviceType.GiraffeIncubator_VS:
                    return _dataTimeoutGiraffeIncubator;
                case VitalSignsCommon.VitalSignsDeviceType.CaminoICP:
                    return _dataTimeoutCaminoICP;
                case VitalSignsCommon.VitalSignsDeviceType.NirsInvos:
                    return _dataTimeoutInvosNirs5100C;
                case VitalSignsCommon.VitalSignsDeviceType.ForeSightNirs:
                    return _dataTimeoutForeSightOximeter2000;
                case VitalSignsCommon.VitalSignsDeviceType.NirsEGOS600:
                    return _dataTimeoutEGOS600;
                case VitalSignsCommon.VitalSignsDeviceType.Philips_MDS:
                    return _dataTimeoutPhilipsMDS;
                case VitalSignsCommon.VitalSignsDeviceType.ArticSun:
                    return _dataTimeoutArticSun;
                // GenericNirs and any other unlisted type get the 10-second default.
                default:
                    return _dataTimeoutDefault;
            }
        }

        /// <summary>
        /// Gets global configuration parameter ID for certain virtual slot and param type
        /// </summary>
        /// <param name="deviceSlot"></param>
        /// <param name="parameterType"></param>
        /// <param name="parameterName"></param>
        public static Guid GetCfgParameterId(VitalSignsCommon.VitalSignsDeviceSlot deviceSlot, VitalSignsCfgParameterType parameterType, out string parameterName)
        {
            Guid retId = Guid.Empty;
            // Both outputs are set before any branch, which keeps the C# rule that an out
            // parameter is assigned on every path and makes the "not defined" result (Guid.Empty,
            // "") the same on every early return.
            parameterName = "";

            // Serial port is the only parameter type with IDs; any other type returns immediately
            // with the empty results.
            if (parameterType != VitalSignsCfgParameterType.SerialPort)
            {
                return retId;   // not defined
            }
            else
            {
                // Each of the three slots has its own ID and name string; any other slot leaves
                // Guid.Empty and "", which callers can check to detect an unknown slot.
                switch (deviceSlot)
                {
                    case VitalSignsCommon.VitalSignsDeviceSlot.PrimaryVSonBedLeftPort:
                        retId = ParameterIds.VitalSignsSerialPort;
                        parameterName = "VitalSignsSerialPort";
                        break;
                    case VitalSignsCommon.VitalSignsDeviceSlot.SecondaryVSonBedRightPort:
                        retId = ParameterIds.VitalSigns_2_SerialPort;
                        parameterName = "VitalSigns_2_SerialPort";
                        break;
                    case VitalSignsCommon.VitalSignsDeviceSlot.NirsOnBedSerialPort:
                        retId = ParameterIds.NIRSSerialPort;
                        parameterName = "NIRSSerialPort";
                        break;
                }
                return retId;
            }
        }
        /// <summary>
        /// Parse serial port parameter, format is "portName,VitalSignsDeviceType" eg. "COM15,PhilipsV_VS"
        /// </summary>
        /// <param name="serialPortParameter"></param>
        /// <param name="defaultDevType"></param>
        /// <param name="serialPort"></param>
        /// <param name="deviceType"></param>
        public static void ParseSerialPortParameter(string serialPortParameter, out string serialPort, VitalSignsCommon.VitalSignsDeviceType defaultDevType, out VitalSignsCommon.VitalSignsDeviceType deviceType)
        {
            // The default device type is applied first, so it stays in place whenever the string
            // has no exactly-second field to parse.
            deviceType = defaultDevType;
            serialPort = "";
            // Expects a non-null string; Split on a non-null string always returns at least one
            // element, so serialPort is always set to the text before the first comma (the whole
            // string if there is no comma).
            string[] paramItems = serialPortParameter.Split(new char[] { ',' });
            if (paramItems.Length >= 1)
            {
                serialPort = paramItems[0];             // serial port
            }
            // The device type is parsed only when there are exactly two fields. "COM3" (one field)
            // or "COM3,PhilipsV_VS,x" (three fields) keep defaultDevType.
            if (paramItems.Length == 2)
            {
                // Enum.TryParse writes its out value whether or not parsing succeeds, and its bool
                // result is not checked here, so the text must match a VitalSignsDeviceType member
                // name (case-sensitive by default) or its numeric value.
                Enum.TryParse<VitalSignsCommon.VitalSignsDeviceType>(paramItems[1], out deviceType);    // device model
            }
        }
    }
}
