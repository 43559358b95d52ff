/*
 * Translates IntelliVue MDS identifiers, units, numeric encodings and measurement states into the
 * program's Spi types and label ids. An incoming AlertSource goes through
 * MdsDataCodeToSpiDataCode, which folds the systolic, diastolic and mean variants of a pressure
 * into one SpiDataCode, while GetBPtype reports which of those components the source carried.
 * SpiDataCodeToMdsLabelId and GetLabelIds then turn SpiDataCodes into NuLabelIds, dropping codes
 * with no label. Raw 32-bit MDS floats are decoded by FloattypeToValue and FloattypePrecision, and
 * a MeasurementState becomes a status word through GetSpiParameterStatusWord. No method depends on
 * another having been called first; the only shared state is the read-only table and the logger.
 */
using IntelliVue;
using System;
using System.Collections.Generic;
using System.Linq;
using VitalSignsCommon;

namespace MDS_Data
{
    /// <summary>
    /// Table keys are built by casting raw ushort values to AlertSource, so a value with no named
    /// AlertSource member still works as a key. The collection initializer calls Add, so a repeated
    /// key would make the type initializer throw on first use of the class. The readonly modifier
    /// fixes only the reference, so the dictionary contents can still be changed at runtime.
    /// Besides the labels SpiDataCodeToMdsLabelId returns, the table also maps to the aVR, aVL, aVF
    /// and V1 to V6 lead labels.
    /// </summary>
    public static class LabelIdLookup
    {
        /// <summary>
        /// Dictionary to convert from MDS context dataType to Text LabelId for that MDS Data Type
        /// </summary>
        public static readonly Dictionary<AlertSource, NuLabelId> Table = new Dictionary<AlertSource, NuLabelId>()
        {
            { (AlertSource)(ushort)0x4182,                              NuLabelId.NLS_NOM_ECG_CARD_BEAT_RATE},
            { (AlertSource)(ushort)0x480A,                              NuLabelId.NLS_PRESS_NAMES_PULSE_FROM_ABP},
            { (AlertSource)(ushort)0x500A,                              NuLabelId.NLS_NOM_RESP_RATE},
            { (AlertSource)(ushort)0x4A04,                              NuLabelId.NLS_NOM_PRESS_BLD_NONINV},
            { (AlertSource)(ushort)0x4A14,                              NuLabelId.NLS_NOM_PRESS_BLD_ART_ABP},
            { (AlertSource)(ushort)0x4BB8,                              NuLabelId.NLS_NOM_PULS_OXIM_SAT_O2},
            { (AlertSource)(ushort)0x0101,                              NuLabelId.NLS_NOM_ECG_ELEC_POTL_I},
            { (AlertSource)(ushort)0x0102,                              NuLabelId.NLS_NOM_ECG_ELEC_POTL_II},
            { (AlertSource)(ushort)0x013D,                              NuLabelId.NLS_NOM_ECG_ELEC_POTL_III},
            { (AlertSource)(ushort)0x013E,                              NuLabelId.NLS_NOM_ECG_ELEC_POTL_AVR},
            { (AlertSource)(ushort)0x013F,                              NuLabelId.NLS_NOM_ECG_ELEC_POTL_AVL},
            { (AlertSource)(ushort)0x0140,                              NuLabelId.NLS_NOM_ECG_ELEC_POTL_AVF},
            { (AlertSource)(ushort)0x0103,                              NuLabelId.NLS_NOM_ECG_ELEC_POTL_V1},
            { (AlertSource)(ushort)0x0104,                              NuLabelId.NLS_NOM_ECG_ELEC_POTL_V2},
            { (AlertSource)(ushort)0x0105,                              NuLabelId.NLS_NOM_ECG_ELEC_POTL_V3},
            { (AlertSource)(ushort)0x0106,                              NuLabelId.NLS_NOM_ECG_ELEC_POTL_V4},
            { (AlertSource)(ushort)0x0107,                              NuLabelId.NLS_NOM_ECG_ELEC_POTL_V5},
            { (AlertSource)(ushort)0x0108,                              NuLabelId.NLS_NOM_ECG_ELEC_POTL_V6},
            { (AlertSource)(ushort)0x4BB4,                              NuLabelId.NLS_NOM_PULS_OXIM_PLETH},
            { (AlertSource)(ushort)0x4A10,                              NuLabelId.NLS_NOM_PRESS_BLD_ART},
            { (AlertSource)(ushort)0x4A44,                              NuLabelId.NLS_NOM_PRESS_BLD_VEN_CENT},
            { (AlertSource)(ushort)0x5000,                              NuLabelId.NLS_NOM_RESP},
            { (AlertSource)(ushort)0x50AC,                              NuLabelId.NLS_NOM_AWAY_CO2},
            { (AlertSource)(ushort)0x50F0,                              NuLabelId.NLS_NOM_PRESS_AWAY},
            { (AlertSource)(ushort)0x50D4,                              NuLabelId.NLS_NOM_FLOW_AWAY},
            { (AlertSource)(ushort)0x4A1C,                              NuLabelId.NLS_NOM_PRESS_BLD_ART_PULM},
            { (AlertSource)(ushort)0x5808,                              NuLabelId.NLS_NOM_PRESS_INTRA_CRAN},
            { (AlertSource)(ushort)0x4A24,                              NuLabelId.NLS_NOM_PRESS_BLD_ART_PULM_WEDGE},
            { (AlertSource)(ushort)0x5804,                              NuLabelId.NLS_NOM_PRESS_CEREB_PERF},
            { (AlertSource)(ushort)0xF0C7,                              NuLabelId.NLS_NOM_TEMP_GEN_1},
            { (AlertSource)(ushort)0xF0C8,                              NuLabelId.NLS_NOM_TEMP_GEN_2},
            { (AlertSource)(ushort)0x50D0,                              NuLabelId.NLS_NOM_O2_TCUT},
            { (AlertSource)(ushort)0x50CC,                              NuLabelId.NLS_NOM_CO2_TCUT},
        };
    }

    public class MDS_Helpers
    {
        public enum BPtype
        {
            None,
            Mean,
            Systolic,
            Diastolic
        }

        /// <summary>
        /// Returns which component of a pressure reading a source carries, for the noninvasive,
        /// arterial, pulmonary arterial and intracranial families. Every other source, including
        /// wedge and cerebral perfusion pressure, returns None. This is the counterpart to
        /// MdsDataCodeToSpiDataCode, which drops the component when it folds the three variants
        /// into one code.
        /// </summary>
        public static MDS_Helpers.BPtype GetBPtype(IntelliVue.AlertSource dataType)
        {
            switch (dataType)
            {
                case AlertSource.NOM_PRESS_BLD_NONINV_SYS:
                case AlertSource.NOM_PRESS_BLD_ART_ABP_SYS:
                case AlertSource.NOM_PRESS_BLD_ART_PULM_SYS:
                case AlertSource.NOM_PRESS_INTRA_CRAN_SYS:
                    return BPtype.Systolic;

                case AlertSource.NOM_PRESS_BLD_NONINV_DIA:
                case AlertSource.NOM_PRESS_BLD_ART_ABP_DIA:
                case AlertSource.NOM_PRESS_BLD_ART_PULM_DIA:
                case AlertSource.NOM_PRESS_INTRA_CRAN_DIA:
                    return BPtype.Diastolic;

                case AlertSource.NOM_PRESS_BLD_NONINV_MEAN:
                case AlertSource.NOM_PRESS_BLD_ART_ABP_MEAN:
                case AlertSource.NOM_PRESS_BLD_ART_PULM_MEAN:
                case AlertSource.NOM_PRESS_INTRA_CRAN_MEAN:
                    return BPtype.Mean;
                default:
                    return BPtype.None;
            }
        }

        /// <summary>
        /// Maps an MDS source to the SpiDataCode used elsewhere in the program. Several sources can
        /// map to one code, so the reverse mapping cannot recover the exact source.
        /// </summary>
        public static SpiDataCode MdsDataCodeToSpiDataCode(AlertSource dataCode)
        {
            switch (dataCode)
            {
                // The three variants of each pressure family map to one code, so a caller that
                // needs to tell systolic from diastolic or mean must also call GetBPtype with the
                // same source.
                case AlertSource.NOM_PRESS_BLD_NONINV_SYS:
                case AlertSource.NOM_PRESS_BLD_NONINV_DIA:
                case AlertSource.NOM_PRESS_BLD_NONINV_MEAN:
                    return SpiDataCode.NBP;

                case AlertSource.NOM_PRESS_BLD_ART_ABP_SYS:
                case AlertSource.NOM_PRESS_BLD_ART_ABP_DIA:
                case AlertSource.NOM_PRESS_BLD_ART_ABP_MEAN:
                    return SpiDataCode.ABP;

                case AlertSource.NOM_PRESS_BLD_ART_PULM_SYS:
                case AlertSource.NOM_PRESS_BLD_ART_PULM_DIA:
                case AlertSource.NOM_PRESS_BLD_ART_PULM_MEAN:
                    return SpiDataCode.PAP;

                case AlertSource.NOM_PRESS_INTRA_CRAN_SYS:
                case AlertSource.NOM_PRESS_INTRA_CRAN_DIA:
                case AlertSource.NOM_PRESS_INTRA_CRAN_MEAN:
                    return SpiDataCode.ICP;

                case AlertSource.NOM_PRESS_BLD_ART_PULM_WEDGE:
                    return SpiDataCode.PAWP;

                case AlertSource.NOM_PRESS_CEREB_PERF:
                    return SpiDataCode.CPP;

                // All four pulse-rate sources become PULSE, so the origin of the pulse is lost at
                // this point.
                case AlertSource.NOM_PULS_RATE:
                case AlertSource.NOM_PLETH_PULS_RATE:
                case AlertSource.NOM_PULS_OXIM_PULS_RATE_TELE:
                case AlertSource.NOM_PRESS_BLD_NONINV_PULS_RATE:
                    return SpiDataCode.PULSE;

                case AlertSource.NOM_ECG_CARD_BEAT_RATE:
                    return SpiDataCode.HR;

                case AlertSource.NOM_RESP_RATE:
                    return SpiDataCode.RESP;

                case AlertSource.NOM_PULS_OXIM_SAT_O2:
                    return SpiDataCode.SaO2;

                case AlertSource.NOM_TEMP_GEN_1:
                    return SpiDataCode.T1;

                case AlertSource.NOM_TEMP_GEN_2:
                    return SpiDataCode.T2;

                case AlertSource.NOM_O2_TCUT:
                    return SpiDataCode.NOM_O2_TCUT;

                case AlertSource.NOM_CO2_TCUT:
                    return SpiDataCode.NOM_CO2_TCUT;

                case AlertSource.NOM_ECG_ELEC_POTL_I:
                    return SpiDataCode.NLS_NOM_ECG_ELEC_POTL_I;

                case AlertSource.NOM_ECG_ELEC_POTL_II:
                    return SpiDataCode.NLS_NOM_ECG_ELEC_POTL_II;

                case AlertSource.NOM_ECG_ELEC_POTL_III:
                    return SpiDataCode.NLS_NOM_ECG_ELEC_POTL_III;

                case AlertSource.NOM_PLETH:
                    return SpiDataCode.NLS_NOM_PULS_OXIM_PLETH;

                case AlertSource.NOM_PRESS_BLD_ART_ABP:
                    return SpiDataCode.NLS_NOM_PRESS_BLD_ART_ABP;

                case AlertSource.NOM_PRESS_BLD_VEN_CENT:
                    return SpiDataCode.NLS_NOM_PRESS_BLD_VEN_CENT;

                case AlertSource.NOM_RESP:
                    return SpiDataCode.NLS_NOM_RESP;

                case AlertSource.NOM_AWAY_CO2:
                    return SpiDataCode.NLS_NOM_AWAY_CO2;

                case AlertSource.NOM_PRESS_AWAY:
                    return SpiDataCode.NLS_NOM_PRESS_AWAY;

                case AlertSource.NOM_FLOW_AWAY:
                    return SpiDataCode.NLS_NOM_FLOW_AWAY;

                // An unmapped source is logged at Info level and gives SpiDataCode 0, which is not
                // one of the named cases here. Callers must treat 0 as "no mapping".
                default:
                    _logger.Info(dataCode.ToString() + " - Unknown data type. Need to add support?");
                    return (SpiDataCode)0;
            }
        }

        /// <summary>
        /// Maps a SpiDataCode to the NuLabelId of its label text, and returns 0 when there is no
        /// mapping. GetLabelIds relies on that 0 to skip codes.
        /// </summary>
        public static NuLabelId SpiDataCodeToMdsLabelId(SpiDataCode dataCode)
        {
            switch (dataCode)
            {
                case SpiDataCode.NBP:
                    return NuLabelId.NLS_NOM_PRESS_BLD_NONINV;

                case SpiDataCode.ABP:
                    return NuLabelId.NLS_NOM_PRESS_BLD_ART_ABP;

                // PULSE always maps to the pulse-from-ABP label, whichever of the four pulse
                // sources produced it.
                case SpiDataCode.PULSE:
                    return NuLabelId.NLS_PRESS_NAMES_PULSE_FROM_ABP;

                case SpiDataCode.HR:
                    return NuLabelId.NLS_NOM_ECG_CARD_BEAT_RATE;

                case SpiDataCode.RESP:
                    return NuLabelId.NLS_NOM_RESP_RATE;

                case SpiDataCode.SaO2:
                    return NuLabelId.NLS_NOM_PULS_OXIM_SAT_O2;

                case SpiDataCode.PAP:
                    return NuLabelId.NLS_NOM_PRESS_BLD_ART_PULM;

                case SpiDataCode.ICP:
                    return NuLabelId.NLS_NOM_PRESS_INTRA_CRAN;

                case SpiDataCode.PAWP:
                    return NuLabelId.NLS_NOM_PRESS_BLD_ART_PULM_WEDGE;

                case SpiDataCode.CPP:
                    return NuLabelId.NLS_NOM_PRESS_CEREB_PERF;

                case SpiDataCode.T1:
                    return NuLabelId.NLS_NOM_TEMP_GEN_1;

                case SpiDataCode.T2:
                    return NuLabelId.NLS_NOM_TEMP_GEN_2;

                case SpiDataCode.NOM_O2_TCUT:
                    return NuLabelId.NLS_NOM_O2_TCUT;

                case SpiDataCode.NOM_CO2_TCUT:
                    return NuLabelId.NLS_NOM_CO2_TCUT;

                case SpiDataCode.NLS_NOM_ECG_ELEC_POTL_I:
                    return NuLabelId.NLS_NOM_ECG_ELEC_POTL_I;

                case SpiDataCode.NLS_NOM_ECG_ELEC_POTL_II:
                    return NuLabelId.NLS_NOM_ECG_ELEC_POTL_II;

                case SpiDataCode.NLS_NOM_ECG_ELEC_POTL_III:
                    return NuLabelId.NLS_NOM_ECG_ELEC_POTL_III;

                case SpiDataCode.NLS_NOM_PULS_OXIM_PLETH:
                    return NuLabelId.NLS_NOM_PULS_OXIM_PLETH;

                // This gives the same label as the ABP case above, so a list holding both codes
                // yields that label twice from GetLabelIds.
                case SpiDataCode.NLS_NOM_PRESS_BLD_ART_ABP:
                    return NuLabelId.NLS_NOM_PRESS_BLD_ART_ABP;

                case SpiDataCode.NLS_NOM_PRESS_BLD_VEN_CENT:
                    return NuLabelId.NLS_NOM_PRESS_BLD_VEN_CENT;

                case SpiDataCode.NLS_NOM_RESP:
                    return NuLabelId.NLS_NOM_RESP;

                case SpiDataCode.NLS_NOM_AWAY_CO2:
                    return NuLabelId.NLS_NOM_AWAY_CO2;

                case SpiDataCode.NLS_NOM_PRESS_AWAY:
                    return NuLabelId.NLS_NOM_PRESS_AWAY;

                case SpiDataCode.NLS_NOM_FLOW_AWAY:
                    return NuLabelId.NLS_NOM_FLOW_AWAY;

                // Unlike the reverse mapping, a miss here is logged at Warn level before returning
                // the zero sentinel.
                default:
                    _logger.Warn("SpiDataCodeToMDS_TextId - TextId not found for: " + dataCode.ToString());
                    return (NuLabelId)0;
            }
        }


        /// <summary>
        /// Builds label ids for one subset of the given codes, keeping input order and not removing
        /// duplicates. A null list throws from the LINQ Where call.
        /// </summary>
        public static List<NuLabelId> GetLabelIds(List<SpiDataCode> datacodeList, bool isFilterForNumeric)
        {
            List<NuLabelId> result = new List<NuLabelId>();

            // The int value of each code is compared with 131072: values below it are kept when
            // isFilterForNumeric is true, and values above it are kept when it is false. A code
            // equal to 131072 is excluded in both cases.
            foreach (SpiDataCode data in isFilterForNumeric == true ? datacodeList.Where(item => (int)item < 131072).ToList() : datacodeList.Where(item => (int)item > 131072).ToList())
            {
                var res = SpiDataCodeToMdsLabelId(data);
                // Drops the zero sentinel from SpiDataCodeToMdsLabelId, so codes without a label
                // leave no entry in the result.
                if ((uint)res > 0)
                    result.Add(res);
            }
            return result;
        }

        /// <summary>
        /// Maps only six MDS units. Any other unit returns SpiUnitCode 0 without logging, unlike
        /// the data-code mapping.
        /// </summary>
        public static SpiUnitCode MdsUnitCodeToSpiUnitCode(IntelliVue.UnitCode unitCode)
        {
            switch (unitCode)
            {
                case UnitCode.NOM_DIM_MMHG: return SpiUnitCode.mmHg;
                case UnitCode.NOM_DIM_BEAT_PER_MIN: return SpiUnitCode.bpm;
                case UnitCode.NOM_DIM_RESP_PER_MIN: return SpiUnitCode.rpm;
                case UnitCode.NOM_DIM_PERCENT: return SpiUnitCode.percent;
                case UnitCode.NOM_DIM_MILLI_VOLT: return SpiUnitCode.mV;
                case UnitCode.NOM_DIM_DIMLESS: return SpiUnitCode.count;
                default: return (SpiUnitCode)0;
            }
        }

        /// <summary>
        /// spiValue is passed by ref, so both assignments reach the caller's variable even when
        /// SpiNumericData is a value type.
        /// </summary>
        public static void SetSpiStatus(MeasurementState mdsState, ref SpiNumericData spiValue)
        {
            spiValue.ParameterStatus= new SpiParameterStatusWord(GetSpiParameterStatusWord(mdsState));

            // The flags word is the same fixed value for every state; only ParameterStatus depends
            // on mdsState.
            spiValue.ParameterFlags = new SpiNuFixedFlags(0x0100);
        }

        /// <summary>
        /// Starts from a fixed base value and ORs in bits for each MDS state flag, so no state can
        /// clear a bit that the base already sets.
        /// </summary>
        public static ushort GetSpiParameterStatusWord(MeasurementState mdsState)
        {
            ushort spiStatus = 41216;
            // The else-if chain applies only the most severe of UNAVAILABLE, INVALID and
            // QUESTIONABLE. UNAVAILABLE's 0xC0 covers both the 0x80 and 0x40 bits.
            if (mdsState.HasFlag(MeasurementState.UNAVAILABLE))
                spiStatus |= 0xC0;
            else if (mdsState.HasFlag(MeasurementState.INVALID))
                spiStatus |= 0x80;
            else if (mdsState.HasFlag(MeasurementState.QUESTIONABLE))
                spiStatus |= 0x40;
            if (mdsState.HasFlag(MeasurementState.CALIBRATION_ONGOING))
                spiStatus |= 0x0400;
            if (mdsState.HasFlag(MeasurementState.TEST_DATA) || mdsState.HasFlag(MeasurementState.DEMO_DATA))
                spiStatus |= 0x0800;
            // An alarm sets two bits at once, 0x10 and 0x08.
            if (mdsState.HasFlag(MeasurementState.MSMT_STATE_IN_ALARM))
                spiStatus |= 0x0018;
            // This bit is set when the alarm-inhibited flag is absent, so the logic is inverted
            // compared with the other flags.
            if (!mdsState.HasFlag(MeasurementState.MSMT_STATE_AL_INHIBITED))
                spiStatus |= 0x4000;
            // For example, a state with INVALID and MSMT_STATE_IN_ALARM and no inhibition returns
            // the base ORed with 0x80, 0x18 and 0x4000, that is base | 0x4098.
            return spiStatus;
        }

        /// <summary>
        /// Converts MDS data numeric values into a double.
        /// </summary>
        /// <param name="fvalue">float data received from MDS value to convert</param>
        /// <returns></returns>
        public static double FloattypeToValue(uint fvalue)
        {
            // Mapping the reserved patterns to NaN and infinities lets callers detect them with
            // double.IsNaN and double.IsInfinity instead of comparing raw bits.
            double result = 0;
            // These four bit patterns are reserved values, not numbers: 0x007FFFFF and 0x00800000
            // give NaN, 0x007FFFFE gives +infinity, and 0x00800002 gives -infinity. They must be
            // tested before decoding, because otherwise they would decode as ordinary large
            // mantissas.
            if (fvalue == 0x007FFFFF || fvalue == 0x00800000)
            {
                result = double.NaN;
            }
            else if (fvalue == 0x007FFFFE)
            {
                result = double.PositiveInfinity;
            }
            else if (fvalue == 0x00800002)
            {
                result = double.NegativeInfinity;
            }
            else
            {
                // The top byte is a signed base-10 exponent and the low 24 bits are a signed
                // mantissa. For example, 0xFF000123 gives exponent -1 and mantissa 291, which
                // decodes to 29.1.
                uint exponent_u = (fvalue >> 24);
                // Shifting left 8 and then right 8 on an int drops the exponent byte with sign
                // extension, so the mantissa is read as -8388608 to 8388607.
                int mantissa_u = ((int)(fvalue << 8) >> 8);
                // The (sbyte) cast turns exponent bytes 0x80 to 0xFF into -128 to -1, which gives
                // the negative powers of ten that carry decimal places.
                decimal dex = Convert.ToDecimal((sbyte)exponent_u);
                // The result is a binary double, so a value such as 29.1 is only approximated.
                // FloattypePrecision gives the number of decimal places to use when displaying it.
                result = mantissa_u * Math.Pow(10, (double)dex);
            }
            return result;
        }
        /// <summary>
        /// Converts MDS data numeric values into a precision integer.
        /// </summary>
        /// <param name="fvalue"></param>
        /// <returns></returns>
        public static int FloattypePrecision(uint fvalue)
        {
            int result = 0;
            // The four reserved patterns that FloattypeToValue turns into NaN or infinities report
            // precision 0 here.
            if (fvalue == 0x007FFFFF || fvalue == 0x00800000 || fvalue == 0x00800002 || fvalue == 0x007FFFFE)
            {
                result = 0;
            }
            else
            {
                sbyte exponent = (sbyte)(fvalue >> 24);
                // A negative exponent becomes the number of decimal places. For example,
                // 0xFF000123 has exponent -1 and gives 1, and 0xFE000BB8 has exponent -2 and gives
                // 2. A zero or positive exponent gives 0.
                result = exponent < 0 ? -exponent : 0;
            }
            return result;
        }

        /// <summary>
        /// Gives readable text for a session header type, as used in log or trace output.
        /// </summary>
        public static string GetSessionHeaderTypeDescription(SessionHeaderType type)
        {
            switch (type)
            {
                case SessionHeaderType.CN_SPDU_SI:
                    return "Session Header Connect";

                case SessionHeaderType.AC_SPDU_SI:
                    return "Session Accept Header";

                case SessionHeaderType.RF_SPDU_SI:
                    return "Session Refuse Header";

                case SessionHeaderType.FN_SPDU_SI:
                    return "Session Finish Header ";

                case SessionHeaderType.DN_SPDU_SI:
                    return "Session Disconnect Header";

                case SessionHeaderType.AB_SPDU_SI:
                    return "Session Abort Header";

                default:
                    break;
            }
            // Any type without a case returns an empty string rather than null.
            return "";
        }
        /// <summary>
        /// Shared by all static methods; only the two data-code mappings write to it, when a code
        /// has no mapping.
        /// </summary>
        static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MDS_Helpers));
    }
}
