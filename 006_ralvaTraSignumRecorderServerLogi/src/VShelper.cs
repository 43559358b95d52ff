/*
 * Translates between vital-signs series description GUIDs and SpiDataCode values, and looks up
 * configuration parameter ids by device type. GetSpiDataCode does the GUID-to-code translation.
 * GetSpiDataCodes applies it to a list, and VitalSignsDataDictionary.GetDataValue uses it to find
 * stored readings. GetSpiDataCodeMap returns a fixed list of code and GUID pairs. All members are
 * static and share no state beyond the logger.
 */
using VitalSignsCommon;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Config.Data;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    public class VShelper
    {
        private static ILog _logger = LogManager.GetLogger(typeof(VShelper));

        /// <summary>
        /// Codes that translate to NONE are logged and skipped. Duplicates are removed at the end,
        /// so NBP_Mean, NBP_Systolic and NBP_Diastolic together yield a single NibpMean.
        /// </summary>
        public static List<SpiDataCode> GetSpiDataCodes(List<Guid> vitalSignsSeriesDescriptionsIds)
        {
            List<SpiDataCode> spiDataCodes = new List<SpiDataCode>();

            try
            {
                foreach (Guid descriptionId in vitalSignsSeriesDescriptionsIds)
                {
                    SpiDataCode code = GetSpiDataCode(descriptionId);
                    if (code == SpiDataCode.NONE)
                    {
                        _logger.Warn("Vital Signs SeriesDescriptionId (" + descriptionId + ") could not be translated to SpiDataCode.");
                    }
                    else
                    {
                        spiDataCodes.Add(code);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception, such as the one foreach throws on a null input list, is logged
                // here. The codes gathered so far are still returned, so callers get a possibly
                // shorter list instead of an exception.
                _logger.Error("Error in GetSpiDataCodes.", ex);
            }

            return spiDataCodes.Distinct().ToList();
        }


        /// <summary>
        /// Compares the GUID against each known series description in turn and returns the code of
        /// the first match, or NONE if none matches.
        /// </summary>
        public static SpiDataCode GetSpiDataCode(Guid seriesDescId)
        {
            if (seriesDescId == SeriesDescriptions.HeartRate)
            {
                return SpiDataCode.HR;
            }
            if (seriesDescId == SeriesDescriptions.Pulse)
            {
                return SpiDataCode.Pleth;
            }
            if (seriesDescId == SeriesDescriptions.Resp)
            {
                return SpiDataCode.RR;
            }
            if (seriesDescId == SeriesDescriptions.SaO2)
            {
                return SpiDataCode.SpO2;
            }
            if (seriesDescId == SeriesDescriptions.Temp)
            {
                return SpiDataCode.TEMPC;
            }
            if (seriesDescId == SeriesDescriptions.NBP_Mean)
            {
                return SpiDataCode.NibpMean;
            }
            // Systolic and diastolic also map to NibpMean. A single SpiNumericData reading holds
            // all three blood-pressure values, and GetDataValue uses the original GUID to pick
            // SystolicValue or DiastolicValue.
            if (seriesDescId == SeriesDescriptions.NBP_Systolic)
            {
                return SpiDataCode.NibpMean;
            }
            if (seriesDescId == SeriesDescriptions.NBP_Diastolic)
            {
                return SpiDataCode.NibpMean;
            }

            // NIRS
            if (seriesDescId == SeriesDescriptions.NIRS_Ch1)
            {
                return SpiDataCode.NirsCh1;
            }
            if (seriesDescId == SeriesDescriptions.NIRS_Ch2)
            {
                return SpiDataCode.NirsCh2;
            }
            if (seriesDescId == SeriesDescriptions.NIRS_Ch3)
            {
                return SpiDataCode.NirsCh3;
            }
            if (seriesDescId == SeriesDescriptions.NIRS_Ch4)
            {
                return SpiDataCode.NirsCh4;
            }

            return SpiDataCode.NONE;
        }


        /// <summary>
        /// Builds a new list on each call and pairs each code with one GUID. NibpMean is paired
        /// only with NBP_Mean, so the systolic and diastolic GUIDs don't appear in this list.
        /// </summary>
        public static List<Tuple<SpiDataCode, Guid>> GetSpiDataCodeMap()
        {
            return new List<Tuple<SpiDataCode, Guid>>()
            {
                new Tuple<SpiDataCode, Guid>(SpiDataCode.HR, SeriesDescriptions.HeartRate),
                new Tuple<SpiDataCode, Guid>(SpiDataCode.Pleth, SeriesDescriptions.Pulse),
                new Tuple<SpiDataCode, Guid>(SpiDataCode.RR, SeriesDescriptions.Resp),
                new Tuple<SpiDataCode, Guid>(SpiDataCode.SpO2, SeriesDescriptions.SaO2),
                new Tuple<SpiDataCode, Guid>(SpiDataCode.TEMPC, SeriesDescriptions.Temp),
                new Tuple<SpiDataCode, Guid>(SpiDataCode.NibpMean, SeriesDescriptions.NBP_Mean),

                new Tuple<SpiDataCode, Guid>(SpiDataCode.NirsCh1, SeriesDescriptions.NIRS_Ch1),
                new Tuple<SpiDataCode, Guid>(SpiDataCode.NirsCh2, SeriesDescriptions.NIRS_Ch2),
                new Tuple<SpiDataCode, Guid>(SpiDataCode.NirsCh3, SeriesDescriptions.NIRS_Ch3),
                new Tuple<SpiDataCode, Guid>(SpiDataCode.NirsCh4, SeriesDescriptions.NIRS_Ch4)
            };
        }


        /// <summary>
        /// Only the SerialPort parameter type is mapped, and only for the VitalSigns and Nirs
        /// device types. Any other combination returns Guid.Empty with an empty parameterName,
        /// which callers can test for.
        /// </summary>
        public static Guid GetCfgParameterId(VitalSignsDeviceType deviceType, VitalSignsCfgParameterType parameterType, out string parameterName)
        {
            Guid parameterId = Guid.Empty;
            parameterName = "";

            switch (deviceType)
            {
                case VitalSignsDeviceType.VitalSigns:
                    {
                        if (parameterType == VitalSignsCfgParameterType.SerialPort)
                        {
                            parameterId = ParameterIds.VitalSignsSerialPort;
                            parameterName = "VitalSignsSerialPort";
                        }
                    }
                    break;
                case VitalSignsDeviceType.Nirs:
                    {
                        if (parameterType == VitalSignsCfgParameterType.SerialPort)
                        {
                            parameterId = ParameterIds.NIRSSerialPort;
                            parameterName = "NIRSSerialPort";
                        }
                    }
                    break;
            }

            return parameterId;
        }
    }


    /// <summary>
    /// Selects which configuration parameter GetCfgParameterId looks up. Unknown matches no case
    /// there, so it yields Guid.Empty.
    /// </summary>
    public enum VitalSignsCfgParameterType
    {
        Unknown,
        SerialPort
    }
}
