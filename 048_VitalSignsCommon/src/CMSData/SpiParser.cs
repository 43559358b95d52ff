/*
 * Decodes one MECIF message carrying an SPI numeric parameter into a new SpiNumericData. It reads
 * a fixed header at the message's first data offset (status word, flags, parameter id), then walks
 * a chain of variable-length records starting 22 bytes past that offset. Unit, range, alarm
 * limits, value and absolute time are filled in as their records appear. Any exception is logged,
 * and the partly filled object is returned rather than thrown.
 */
using log4net;
using System;
using VitalSignsCommon;

namespace CMSData
{
    public class SpiParser
    {
        static ILog _logger = LogManager.GetLogger(typeof(SpiParser));
        public static SpiNumericData Parse_SpiNU_Message(MECIF_Message message)
        {
            SpiNumericData data = new SpiNumericData();
            try
            {
                byte[] mbuff = message.MsgBuffer;
                int i = message.FirstDataOffset;
                char rootId = BitConverter.ToChar(mbuff, i + 0);
                char sType = BitConverter.ToChar(mbuff, i + 1);
                // TimeStamp is the PC receive time in UTC. A device time goes to AbsTimeStamp only
                // when a time record is present.
                data.TimeStamp = DateTime.UtcNow;
                data.ParameterStatus = new SpiParameterStatusWord(BitConverter.ToUInt16(mbuff, i + 2));
                data.ParameterFlags = new SpiNuFixedFlags(BitConverter.ToUInt16(mbuff, i + 4));

                //    / *+ --NUFlt param------------------------------ *//
                ushort parid = BitConverter.ToUInt16(mbuff, i + 6);
                // Clearing the low two bits gives the type code; for example, 0x1235 becomes
                // 0x1234.
                ushort parTypeCode = (ushort)(parid & 0xFFFC);
                data.DataType = (SpiDataCode)parTypeCode;
                string pn = DescHlp.GetDescription(data.DataType);

                int d = i + 22;
                // Each record starts with an id byte and a length byte. Fields with no record keep
                // their defaults, and records with unknown ids are skipped by their length.
                while (d < message.Length)
                {
                    // ToChar reads two bytes. On a little-endian host the cast to byte keeps the
                    // first, so the id is byte d and the length is byte d + 1.
                    SPIRecordID recordId = (SPIRecordID)(byte)(BitConverter.ToChar(mbuff, d + 0));
                    byte length = (byte)(BitConverter.ToChar(mbuff, d + 1));
                    switch (recordId)
                    {
                        case SPIRecordID.SPI_RT_UNIT:
                            data.UnitType = (SpiUnitCode)BitConverter.ToUInt16(mbuff, d + 4);
                            break;
                        case SPIRecordID.SPI_RANGE:
                            {
                                ushort dpp = BitConverter.ToUInt16(mbuff, d + 2);
                                ushort valueMSB = BitConverter.ToUInt16(mbuff, d + 4);
                                ushort rmax_dpp = BitConverter.ToUInt16(mbuff, d + 6);
                                ushort rmax_MSB = BitConverter.ToUInt16(mbuff, d + 8);
                                SpiDNF rmin = new SpiDNF(dpp, valueMSB);
                                SpiDNF rmax = new SpiDNF(rmax_dpp, rmax_MSB);
                                data.RangeMin = rmin.Value;
                                data.RangeMax = rmax.Value;
                                // Marks that a range record was seen, so a RangeMin and RangeMax
                                // of zero can be told apart from absent ones.
                                data.RangeValid = true;
                            }
                            break;
                        case SPIRecordID.SPI_ALARM_LIMITS:
                            {
                                ushort dpp = BitConverter.ToUInt16(mbuff, d + 2);
                                ushort aLower_dpp = BitConverter.ToUInt16(mbuff, d + 4);
                                ushort aLowerMSB = BitConverter.ToUInt16(mbuff, d + 6);
                                ushort aUpper_dpp = BitConverter.ToUInt16(mbuff, d + 8);
                                ushort aUpperMSB = BitConverter.ToUInt16(mbuff, d + 10);
                                SpiDNF lower = new SpiDNF(aLower_dpp, aLowerMSB);
                                SpiDNF upper = new SpiDNF(aUpper_dpp, aUpperMSB);
                                data.AlarmLowerLimits = lower.Value;
                                data.AlarmUpperLimits = upper.Value;
                                data.AlarmLimitsValid = true;
                            }
                            break;
                        case SPIRecordID.SPI_NUMERIC:
                            {
                                ushort mflags = BitConverter.ToUInt16(mbuff, d + 2);
                                ushort dpp = BitConverter.ToUInt16(mbuff, d + 4);
                                ushort valueMSB = BitConverter.ToUInt16(mbuff, d + 6);
                                SpiDNF dnf = new SpiDNF(dpp, valueMSB);
                                // The low two bits choose the target: 1 stores the systolic value,
                                // 2 the diastolic, and 0 or 3 the main Value. Precision comes from
                                // the last numeric record read.
                                int fword = mflags & 0x03; // masking out validity and precision
                                switch (fword)
                                {
                                    case 1:
                                        data.SystolicValue = dnf.Value;
                                        break;
                                    case 2:
                                        data.DiastolicValue = dnf.Value;
                                        break;
                                    default:
                                        data.Value = dnf.Value;
                                        break;
                                }
                                data.Precision = dnf.Precision;
                            }
                            break;
                        case SPIRecordID.SPI_ABS_TIME_STAMP:
                            {
                                ushort year = BitConverter.ToUInt16(mbuff, d + 2);
                                ushort mon_day = BitConverter.ToUInt16(mbuff, d + 4);
                                ushort time_ds = BitConverter.ToUInt16(mbuff, d + 6);
                                data.AbsTimeStamp = MECIF_Converter.GetAbsTimeStamp(year, mon_day, time_ds);
                                data.AbsTimeStampValid = true;
                            }
                            break;
                        default:
                            break;
                    }

                    // Length counts 16-bit words after the 2-byte header; for example, length 3
                    // moves d forward by 8 bytes.
                    d = d + 2 * length + 2;
                }


            }
            catch (Exception ex)
            {
                // Reading past the end of the buffer throws from BitConverter and lands here, so a
                // truncated message yields whatever fields were parsed before the break.
                _logger.Error("Error in Parse_SpiNU_Message.", ex);
            }
            return data;
        }


    }
}
