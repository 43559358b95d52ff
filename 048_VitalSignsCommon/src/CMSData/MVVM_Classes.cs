/*
 * Tracks numeric parameters and decodes raw MECIF values. SpiNU_ParametersStatus keeps NU_List,
 * which holds the SpiNU entries of a parameter list paired with their latest numeric data. It
 * hands out one entry at a time on a frame schedule, and it stores tuned ids and replies against
 * the matching entry. Only one request is outstanding at a time: it stays in
 * _LastParameterForUpdate until a reply for a listed parameter is saved or more than 60 frames
 * pass. MECIF_Converter turns buffer bytes into strings and BCD time stamps. SpiDNF turns a
 * two-word number into a double with a matching decimal precision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using VitalSignsCommon;

namespace CMSData
{
  public class SpiNU_ParametersStatus
    {
        public SpiNU_ParametersStatus()
        {
        }

        /// <summary>
        /// Empties NU_List and drops any outstanding request. _nextIdx_NUPL is left as is;
        /// GetNextParameterForUpdate resets it to 0 once it is out of range for the list it next
        /// sees.
        /// </summary>
        public void Clear()
        {
            try
            {
                NU_List.Clear();
                _LastParameterForUpdate = null;
                _LastParameterForUpdate_Send_Framecount = 0;
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Clear.", ex);
            } 
        }

        public void Build_NU_ParametersList(List<MECIF_ParListInfo> parametersList)
        {
            try
            {
                // Resetting to -1 makes the next GetNextParameterForUpdate start at entry 0. The
                // pending request is dropped because it may name an entry of the old list.
                _nextIdx_NUPL = -1;
                NU_List.Clear();
                _LastParameterForUpdate = null;
                _LastParameterForUpdate_Send_Framecount = 0;

                // create a new list containing only the NU parameters
                foreach (MECIF_ParListInfo param in parametersList)
                {
                    // Only entries whose MsgType is TYP_SpiNU are kept, and each starts with null
                    // numeric data that SaveUpdatedParameter fills on the first reply. An input
                    // with no SpiNU entries leaves NU_List empty.
                    if (param.MsgType == SpiMsgTypes.TYP_SpiNU)
                    {
                        NU_List.Add(new SpiNU_Param_Pair(null, param));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Build_NU_ParametersList.", ex);
            }
        }

        /// <summary>
        /// Matches on the six key fields only, so ParameterStr and TunedParamId may differ. If
        /// NU_List holds duplicates, the first one wins, and null means no match.
        /// </summary>
        private SpiNU_Param_Pair _FindParameter(MECIF_ParListInfo param)
        {
            try
            {
                return NU_List.FirstOrDefault(
                     s => s.Param.SourceId == param.SourceId &&
                     s.Param.ChannelId == param.ChannelId &&
                     s.Param.MsgType == param.MsgType &&
                     s.Param.ChannelNo == param.ChannelNo &&
                     s.Param.SourceNo == param.SourceNo &&
                     s.Param.Layer == param.Layer);
            }
            catch (Exception ex)
            {
                _logger.Error("Error in FindParameter.", ex);
                return null;
            }
        }

        /// <summary>
        /// Copies TunedParamId from each response entry to the matching NU_List entry. Entries with
        /// no match are gathered into one warning while the rest are still updated. The result is
        /// true only when every entry matched, so an empty list gives true.
        /// </summary>
        public bool SaveTunedParamId(List<MECIF_ParListInfo> rspList)
        {
            try
            {
                StringBuilder sb = new StringBuilder("SaveTunedParamId - parameter(s) from SINGLE_TUNED_RSP not found in NU_List\r\n");
                bool ret = true;

                foreach (MECIF_ParListInfo rspPar in rspList)
                {
                    SpiNU_Param_Pair spiNU_Param_Pair = _FindParameter(rspPar);
                    if (spiNU_Param_Pair != null)
                    {
                        spiNU_Param_Pair.Param.TunedParamId = rspPar.TunedParamId;
                    }
                    else
                    {
                        ret = false;
                        sb.AppendLine(rspPar.ToString());
                    }
                }
                if (!ret)
                {
                    _logger.Warn(sb.ToString());
                }
                return ret;
            }
            catch (Exception ex)
            {
                _logger.Error("Error in SaveTunedParamId.", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the next parameter to request, or null when none is due. The list is walked in
        /// order, and a request counts as pending until SaveUpdatedParameter clears it or the frame
        /// timeout below expires.
        /// </summary>
        public MECIF_ParListInfo GetNextParameterForUpdate(long framecount)
        {
            try
            {
                // clear _LastParameterForUpdate if necessary
                if ((_LastParameterForUpdate_Send_Framecount > 0) &&
                    ((framecount - _LastParameterForUpdate_Send_Framecount) > 60))
                {
                    // Wait-time exceeded (4 seconds)
                    _LastParameterForUpdate = null;
                    _LastParameterForUpdate_Send_Framecount = 0;
                }

                // see if we should try to get the next parameter to update
                if ((_LastParameterForUpdate != null) || ((framecount % 30) != 0))
                {
                    // Returns null while a request is pending or on any frame that is not a
                    // multiple of 30. Example: a request sent at frame 30 gets no reply, so frame
                    // 60 returns null. Frame 91 clears the request (91 - 30 = 61 > 60) but still
                    // returns null, and frame 120 hands out the next entry.
                    return null;
                }

                int NU_Count = NU_List.Count;
                if (NU_Count == 0)
                {
                    // With no entries there is nothing to hand out, so nothing may stay pending.
                    _LastParameterForUpdate = null;
                    _LastParameterForUpdate_Send_Framecount = 0;
                    return null;
                }

                // ensure _nextIdx is OK
                if ((_nextIdx_NUPL < 0) || (_nextIdx_NUPL >= NU_Count))
                {
                    // The index is -1 after Build_NU_ParametersList and equals NU_Count after the
                    // last entry, so both cases wrap to 0. With 3 entries the order is 0, 1, 2, 0,
                    // and so on.
                    _nextIdx_NUPL = 0;
                }

                // get the next parameter
                _LastParameterForUpdate = NU_List[_nextIdx_NUPL++].Param;
                // Storing the frame starts the timeout checked at the top of this method.
                _LastParameterForUpdate_Send_Framecount = framecount;

                return _LastParameterForUpdate;
            }
            catch (Exception ex)
            {
                _logger.Error("Error in GetNextParameterForUpdate.", ex);
                return null;
            }
        }
        
        /// <summary>
        /// Stores a reply for the entry matching param. With no match it returns false and leaves
        /// any pending request in place, so that request still times out. A match always ends the
        /// pending request. The result is Update's result for an entry that already has data, or
        /// true when the entry gets its first SpiNumericData.
        /// </summary>
        public bool SaveUpdatedParameter(SpiNumericData spiNU, MECIF_ParListInfo param)
        {
            try
            {
                // find the respective parameter within the list
                SpiNU_Param_Pair param_pair = _FindParameter(param);
                if (param_pair == null)
                {
                    return false;
                }

                // Update the data of the parameter
                bool ret = false;
                if (param_pair.SpiNU != null)
                {
                    ret = param_pair.SpiNU.Update(spiNU);
                }
                else
                {
                    param_pair.SpiNU = new SpiNumericData(spiNU);
                    ret = true;
                }
                _LastParameterForUpdate = null;
                _LastParameterForUpdate_Send_Framecount = 0;

                return ret;
            }
            catch (Exception ex)
            {
                _logger.Error("Error in SaveUpdatedParameter.", ex);
            }
            return false;
        }

        // PUBLIC PROPERTIES
        public List<SpiNU_Param_Pair> NU_List { get; } = new List<SpiNU_Param_Pair>();

        // PRIVATE Data Members
        private int _nextIdx_NUPL = -1;
        private MECIF_ParListInfo _LastParameterForUpdate;
        private long _LastParameterForUpdate_Send_Framecount = 0;

        // static data
        private static ILog _logger = LogManager.GetLogger(typeof(SpiNU_ParametersStatus));
}

  public class MECIF_Converter
    {
        /// <summary>
        /// Reads stringLen two-byte code units from startOffset in host byte order, so the buffer
        /// must hold startOffset + 2 * stringLen bytes. Units above 255 are mapped through a fixed
        /// table, and unlisted ones become '?'. The first N units are then decoded as UTF-16, where
        /// N is the count of non-zero units. Example: units 'A','B',0,0 give N = 2 and the string
        /// "AB". On an exception the error is logged and an empty string is returned.
        /// </summary>
        public static string GetString(byte[] buffer, int startOffset, int stringLen, bool trimSpaces)
        {
            try
            {
                const ushort BAD_CHAR = 0x3F; // the question mark '?'

                ushort[] unicode_buf = new ushort[stringLen + 1];

                int num_good_chars = 0;

                for (int i = 0; i < stringLen; i++)
                {
                    ushort ch = BitConverter.ToUInt16(buffer, startOffset + (i * 2));
                    // Units from 0 to 255 pass through unchanged; only larger ones are remapped.
                    if (ch > 255)
                    {
                        switch (ch)
                        {
                            case 282:
                                ch = 178;
                                break;
                            case 283:
                                ch = 53;
                                break;
                            case 284:
                                ch = 67;
                                break;
                            case 285:
                                ch = 70;
                                break;
                            case 286:
                                ch = 76;
                                break;
                            case 287:
                            case 288:
                                ch = 8322;
                                break;
                            default:
                                ch = BAD_CHAR;
                                break;
                        }
                    }

                    unicode_buf[i] = ch;

                    // Zero units are not counted, so trailing zero padding is left out of the
                    // result.
                    if (ch > 0)
                    {
                        ++num_good_chars;
                    }
                }

                // Buffer.BlockCopy counts bytes, so the byte length is twice the unit count.
                byte[] byte_buf = new byte[num_good_chars * 2];

                System.Buffer.BlockCopy(unicode_buf, 0, byte_buf, 0, byte_buf.Length);

                String s = System.Text.Encoding.Unicode.GetString(byte_buf);
                if (trimSpaces)
                {
                    s = s.Trim();
                }
                return s;
            }
            catch (Exception ex)
            {
                _logger.Error("Error in GetString.", ex);
                return "";
            }
        }

        /// <summary>
        /// Each word packs two BCD fields, high byte first: year and month, day and hour, minute
        /// and second. The year byte counts years after 2000. All three words zero means no time
        /// stamp and gives DateTime.MinValue. Fields that form no valid date, such as month 0 or
        /// hour 25, make the DateTime constructor throw, which also yields DateTime.MinValue.
        /// Example: day_hour 0x1523 decodes to day 15, hour 23.
        /// </summary>
        public static DateTime GetAbsTimeStamp(UInt16 year_month, UInt16 day_hour, UInt16 minute_second)
        {
            if ((year_month == 0) && (day_hour == 0) && (minute_second == 0))
            {
                return DateTime.MinValue;
            }

            byte mecif_year = (byte)(year_month >> 8);
            byte mecif_month = (byte)(year_month & 0xFF);
            byte mecif_day = (byte)(day_hour >> 8);
            byte mecif_hour = (byte)(day_hour & 0xFF);
            byte mecif_minute = (byte)(minute_second >> 8);
            byte mecif_second = (byte)(minute_second & 0xFF);

            int decoded_year = ConvertBCD(mecif_year) + 2000;
            int decoded_month = ConvertBCD(mecif_month);
            int decoded_day = ConvertBCD(mecif_day);
            int decoded_hour = ConvertBCD(mecif_hour);
            int decoded_minute = ConvertBCD(mecif_minute);
            int decoded_second = ConvertBCD(mecif_second);

            try
            {
                return new DateTime(decoded_year, decoded_month, decoded_day, decoded_hour, decoded_minute, decoded_second);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Two decimal digits, high nibble first: 0x59 gives 5 * 10 + 9 = 59. Nibbles above 9 are
        /// not rejected, so 0x1A gives 10 + 10 = 20.
        /// </summary>
        public static int ConvertBCD(byte bcd)
        {
            // format: nnnnvvvv --> n: 1st digit, v: 2nd digit
            int val = (bcd >> 4) * 10 + (bcd & 0x0F);

            return val;
        }

        // private data
        private static ILog _logger = LogManager.GetLogger(typeof(MECIF_Converter));
}

  public class SpiDNF
    {
        /// <summary>
        /// word1 is the high half and word2 the low half of 32 bits. The top byte is a signed
        /// power-of-ten exponent and the low 24 bits a two's-complement mantissa. Example: 0xFE00,
        /// 0x04D2 gives exponent -2 and mantissa 1234, so Value is 12.34 and ToString gives
        /// "12.34".
        /// </summary>
        public SpiDNF(UInt16 word1, UInt16 word2)
        {
            try
            {
                this.dnf_word1 = word1;
                this.dnf_word2 = word2;

                UInt32 u32 = ((UInt32)dnf_word1 << 16) + dnf_word2;
                this.exponent = (sbyte)(u32 >> 24);
                UInt32 mantissa_32 = (u32 & (UInt32)0xFFFFFF);
                // Bit 23 is the mantissa sign. Filling the top byte makes the int cast negative,
                // so 0xFFFFFF becomes -1.
                if ((mantissa_32 & SpiNRes_32) > 0)
                {
                    // Need to Sign extend Mantissa
                    mantissa_32 |= 0xFF000000;
                }

                this.mantissa = (int)mantissa_32;

                // The special codes are tested after sign extension. The NaN and positive-infinity
                // codes have bit 23 clear and compare directly. The not-resolved and
                // negative-infinity codes have bit 23 set, so they are compared on the low 24
                // bits. Not resolved reads as NaN.
                if ((mantissa_32 == SpiNaN_32) || ((mantissa_32 & 0xFFFFFF) == SpiNRes_32))
                {
                    _value = Double.NaN;
                }
                else if (mantissa_32 == SpiInfP_32)
                {
                    _value = Double.PositiveInfinity;
                }
                else if ((mantissa_32 & 0xFFFFFF) == SpiInfN_32)
                {
                    _value = Double.NegativeInfinity;
                }
                else
                {
                    double d = Math.Pow(10.0, (double)this.exponent);

                    _value = (double)this.mantissa * d;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in SpiDNF ctor.", ex);
            }
        }

        public double Value { get { return _value; } }

        /// <summary>
        /// A negative exponent gives that many decimals (exponent -2 gives 2); any other exponent
        /// gives 0.
        /// </summary>
        public int Precision { get { return (this.exponent >= 0) ? 0 : -this.exponent; } }


        /// <summary>
        /// NaN and infinities use double's own text. Other values are formatted with Precision
        /// decimals in the current culture, so mantissa 1234 prints "1234" with exponent 0 and
        /// "1.234" with exponent -3.
        /// </summary>
        public override string ToString()
        {
            try
            {
                if (Double.IsNaN(_value) || Double.IsInfinity(_value))
                {
                    return _value.ToString();
                }

                return string.Format("{0:F" + this.Precision + "}", _value);
            }
            catch (Exception ex)
            {
                _logger.Error("Error in ToString.", ex);
                return base.ToString();
            }
        }

        // private data

        private const int SpiNaN_32 = 0x7FFFFF; // not valid 
        private const int SpiNRes_32 = 0x800000; // not resolved (only used by physical channels)
        private const int SpiInfP_32 = 0x7ffffe; // positive infinity 
        private const int SpiInfN_32 = 0x800002; // negative infinity 

        private UInt16 dnf_word1;
        private UInt16 dnf_word2;
        private sbyte exponent = 0;
        private int mantissa = 0;
        /// <summary>
        /// exponent, mantissa and _value keep these defaults if the constructor throws, so Value is
        /// then 0.
        /// </summary>
        private Double _value = 0.0;

        // static data
        private static ILog _logger = LogManager.GetLogger(typeof(SpiDNF));
}

}
