/*
 * Decodes one received message held in MsgData with a single moving read cursor, _offset.
 * BeginParse resets the header fields and then takes one of two paths by the first byte: 0xE1
 * leads to the remote-operation header walk with length cross-checks, and any other value goes to
 * _ParseAssociationMessage, which fills Association. The public Read methods decode big-endian
 * integers, length-prefixed labels, BCD timestamps and 32-bit floats at the cursor and advance it,
 * so callers go on reading the body from CurrentOffset after a successful BeginParse. BeginParse
 * and the association walk test bounds with _HasBytes, but the Read methods index MsgData directly
 * and throw IndexOutOfRangeException past the end.
 */
using IntelliVue;
using log4net;
using System;

namespace MDS_Data
{
    public class MDS_Msg
    {
        /// <summary>
        /// MDS_RX_Buffer sets this to DateTime.UtcNow when it queues the frame.
        /// </summary>
        public DateTime RX_TimeUTC;
        public byte[] MsgData;
        /// <summary>
        /// Read cursor shared by every Read method; each read advances it by the number of bytes
        /// consumed.
        /// </summary>
        private int _offset;

        public ushort SessionId;
        public ushort ContextId;
        public RemoteOperationHeader ROtype;
        public ushort CmdLength;
        public ushort InvokeId;
        public RemoteOperationLinkedResult ROLstate;
        public byte ROLcount;
        public Commands CommandType;
        public RemoteOpErrors ErrorType;
        public ushort CmdDataLength;
        public AssociationMsg Association;

        /// <summary>
        /// Not filled by this class; Reset sets it back to null.
        /// </summary>
        public CreateEventReport CreateEventInfo;

        /// <summary>
        /// Special FLOAT-Type codes, matched on the whole 32-bit word before any decoding; NAN and
        /// NRES both decode to float.NaN and all four give precision 0.
        /// </summary>
        private const int FLOATTYPE_NAN = 0x007FFFFF;
        private const int FLOATTYPE_NRES = 0x00800000;
        private const int FLOATTYPE_NEGINF = 0x00800002;
        private const int FLOATTYPE_POSINF = 0x007FFFFE;

        private static ILog _logger = LogManager.GetLogger(typeof(MDS_Msg));

        public int CurrentOffset
        {
            get { return _offset; }
        }

        /// <summary>
        /// Returns true only when every length field agrees with the real array length. MsgData
        /// must be set and non-empty, because MsgData[0] is read before any length check. Reset
        /// does not clear Association, so it keeps whatever an earlier association parse stored.
        /// </summary>
        public bool BeginParse()
        {
            Reset();

            if (MsgData[0] == 0xE1)
            {
                if (MsgData.Length < 12)
                {
                    _logger.Error("Invalid message - message length too short: " + MsgData.Length);
                    return false;
                }

                _offset = 0;

                // Four big-endian header fields, 8 bytes in all.
                SessionId = ReadU16();
                ContextId = ReadU16();
                ROtype = (RemoteOperationHeader)ReadU16();
                CmdLength = ReadU16();

                // CmdLength counts every byte after the 8-byte header, e.g. a 40-byte message must
                // carry CmdLength 32.
                if (CmdLength + 8 != MsgData.Length)
                {
                    _logger.Error("Parse failed. CmdLength invalid. " + (CmdLength + 6) + " != " + MsgData.Length);
                    return false;
                }

                // Only linked-result messages carry the extra state and count bytes, so for them
                // every following field sits two bytes later.
                if (ROtype == RemoteOperationHeader.ROLRS_APDU)
                {
                    ROLstate = (RemoteOperationLinkedResult)MsgData[_offset++];
                    ROLcount = MsgData[_offset++];
                }

                // Six bytes cover InvokeId, the command or error code, and CmdDataLength.
                if (!_HasBytes(6))
                {
                    _logger.Error("Invalid message - message length too short: " + MsgData.Length);
                    return false;
                }

                InvokeId = ReadU16();

                // Error responses carry an error code where other types carry the command type;
                // only one of ErrorType and CommandType is filled, and the other keeps its Reset
                // value.
                if (ROtype == RemoteOperationHeader.ROER_APDU)
                {
                    ErrorType = (RemoteOpErrors)ReadU16();
                }
                else
                {
                    CommandType = (Commands)ReadU16();
                }

                CmdDataLength = ReadU16();

                // CmdDataLength must reach exactly to the end of the array: without linked-result
                // bytes the offset here is 14, so a 40-byte message needs CmdDataLength 26.
                if ((CmdDataLength) + _offset != MsgData.Length)
                {
                    _logger.Error("Parse failed. CmdDataLength invalid. " + (CmdDataLength + _offset) + " != " + MsgData.Length);
                    return false;
                }

                return true;
            }
            else
            {
                return _ParseAssociationMessage();
            }
        }

        /// <summary>
        /// Moves the cursor to 0 and sets the header fields to zero or their NONE values; MsgData,
        /// RX_TimeUTC and Association are left as they are.
        /// </summary>
        public void Reset()
        {
            _offset = 0;
            SessionId = ContextId = CmdLength = InvokeId = CmdDataLength = 0;
            ROtype = RemoteOperationHeader.RO_NONE;
            ROLstate = RemoteOperationLinkedResult.RORLS_NONE;
            ROLcount = 0;
            CommandType = Commands.CMD_NONE;
            ErrorType = RemoteOpErrors.NONE;
            CreateEventInfo = null;
        }

        /// <summary>
        /// Runs from BeginParse with _offset at 0. For the AC_SPDU_SI type it skips fixed-size
        /// blocks and reads the protocol, poll profile and optional extension fields, returning
        /// true early when an optional part is absent; every other type only logs and returns true.
        /// False means a length did not match, data ran short or a marker byte differed.
        /// </summary>
        private bool _ParseAssociationMessage()
        {
            if (MsgData.Length < 12)
            {
                _logger.Error("Invalid association message - message length too short: " + MsgData.Length);
                return false;
            }

            this.Association = new MDS_Data.AssociationMsg();
            // A type byte and then an LI length, which must cover exactly the rest of the array.
            Association.Type = (SessionHeaderType)MsgData[_offset++];
            Association.MsgLength = Read_LI_length();

            if (Association.MsgLength + _offset != MsgData.Length)
            {
                _logger.Error("Parse failed.  Association.MsgLength invalid. " + (Association.MsgLength + _offset) + " != " + MsgData.Length);
                return false;
            }

            if (Association.Type == SessionHeaderType.AC_SPDU_SI)
            {
                // Fixed 14-byte block that is skipped without decoding.
                _offset += 14;

                if (!_HasBytes(4))
                {
                    _logger.Error("Parse failed.  Association message too short: " + MsgData.Length);
                    return false;
                }

                // A different marker byte rejects the message without any log entry.
                if (MsgData[_offset++] != 0xC1)
                {
                    return false;
                }

                ushort PresentationHeader_Length = Read_LI_length();

                if (PresentationHeader_Length + _offset != MsgData.Length)
                {
                    _logger.Error("Parse failed.  Length from PresentationHeader invalid. " + (PresentationHeader_Length + _offset) + " != " + MsgData.Length);
                    return false;
                }

                // 101 skipped bytes plus 25 read ones: a single byte, five 32-bit fields and two
                // 16-bit fields.
                if (!_HasBytes(101 + 25))
                {
                    _logger.Error("Parse failed.  Association message too short: " + MsgData.Length);
                    return false;
                }

                _offset += 101;

                byte temp2 = MsgData[_offset++];

                Association.ProtocolVersion = ReadU32();
                Association.NomenclatureVersion = ReadU32();
                Association.FunctionalUnits = ReadU32();
                Association.SystemType = ReadU32();
                Association.StartupMode = ReadU32();

                ReadU16();

                ushort AssocVersion1_Length = ReadU16();

                // The extra 6 bytes cover the three 16-bit reads that follow the skipped version
                // block.
                if (!_HasBytes(AssocVersion1_Length + 6))
                {
                    _logger.Error("Parse failed.  Association version length invalid: " + AssocVersion1_Length);
                    return false;
                }

                _offset += AssocVersion1_Length;

                ReadU16();

                ReadU16();

                ushort NextPartType = ReadU16();

                // A missing poll profile part still counts as success, but the closing info log is
                // not written.
                if (NextPartType != 0x0001)
                {
                    return true;
                }

                // 32 bytes: one 16-bit field, six 32-bit fields, two 16-bit fields and the next
                // part type.
                if (!_HasBytes(32))
                {
                    _logger.Error("Parse failed.  Association message too short: " + MsgData.Length);
                    return false;
                }

                ReadU16();

                Association.PollProfileRevision = ReadU32();
                Association.Min_poll_period = ReadU32();
                Association.Max_mtu_rx = ReadU32();
                Association.Max_mtu_tx = ReadU32();
                Association.Max_bw_tx = ReadU32();
                Association.PollProfileOptions = ReadU32();

                ReadU16();
                ReadU16();

                NextPartType = ReadU16();

                // Only part type 0xF001 carries the extension options; any other value ends
                // parsing as success.
                if (NextPartType != 0xF001)
                {
                    return true;
                }

                // One 16-bit field and then the 32-bit extension options.
                if (!_HasBytes(6))
                {
                    _logger.Error("Parse failed.  Association message too short: " + MsgData.Length);
                    return false;
                }

                ReadU16();

                Association.PollProfileExtOptions = ReadU32();
            }
            else
            {
                _logger.Info("Associate message received (!): " + Association.Type.ToString() +
                                                    " - " + MDS_Helpers.GetSessionHeaderTypeDescription(Association.Type));
                return true;
            }

            _logger.Info("Associate message received: " + Association.Type.ToString() + 
                                                    " - " + MDS_Helpers.GetSessionHeaderTypeDescription(Association.Type) +
                                                    "\n" + Association.ToLogString());

            return true;
        }

        /// <summary>
        /// True when count bytes remain from the cursor; a negative count or offset gives false.
        /// </summary>
        private bool _HasBytes(int count)
        {
            return count >= 0 && _offset >= 0 && _offset + count <= MsgData.Length;
        }

        /// <summary>
        /// Nothing is bounds-checked here, so a skip past the end only fails at the next read.
        /// </summary>
        public void SkipBytes(ushort skipBytes)
        {
            _offset += skipBytes;
        }

        public byte ReadU8()
        {
            return MsgData[_offset++];
        }

        /// <summary>
        /// Big-endian, high byte first: bytes 0x01 0x2C give 300.
        /// </summary>
        public ushort ReadU16()
        {
            ushort value = (ushort)((MsgData[_offset] << 8) + MsgData[_offset + 1]);
            _offset += 2;
            return value;
        }

        public ObjectClasses ReadObjectClass()
        {
            return (ObjectClasses)this.ReadU16();
        }

        public AttributeIDs ReadAttributeId()
        {
            return (AttributeIDs)this.ReadU16();
        }

        public PartitionIDs ReadPartitionId()
        {
            return (PartitionIDs)this.ReadU16();
        }

        public uint ReadU32()
        {
            // Big-endian; the sum is built in int and then cast, so bytes 0xFF 0x00 0x00 0x01
            // still give 0xFF000001.
            uint value = (uint)((MsgData[_offset] << 24) + (MsgData[_offset + 1] << 16) + (MsgData[_offset + 2] << 8) + MsgData[_offset + 3]);
            _offset += 4;
            return value;
        }

        /// <summary>
        /// A first byte up to 254 is the length itself; 255 means the next two bytes hold it
        /// big-endian, e.g. FF 01 2C gives 300 and consumes three bytes.
        /// </summary>
        public ushort Read_LI_length()
        {
            byte _LI = MsgData[_offset++];

            if (_LI <= 254)
            {
                return _LI;
            }
            else
            {
                return this.ReadU16();
            }
        }

        /// <summary>
        /// Consumes 6 bytes: the 16-bit class, then the context id and the handle.
        /// </summary>
        public ManObjectId ReadManagedObjectId()
        {
            return new ManObjectId() { ObjClass = this.ReadObjectClass(), ObjInst = this.ReadGlbHndl() };
        }

        public GlbHndl ReadGlbHndl()
        {
            return new GlbHndl() { ContextId = this.ReadU16(), Handle = this.ReadU16() };
        }

        /// <summary>
        /// Reads a 16-bit length and then that many ASCII bytes, trimming NUL characters from both
        /// ends. When the bounds test fails it returns an empty string and leaves the cursor just
        /// after the length field.
        /// </summary>
        public string ReadVariableLabel()
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            string resultStr = "";
            ushort length = this.ReadU16();

            if (_offset + length < MsgData.Length - 1)
            {
                resultStr = encoding.GetString(this.MsgData, _offset, length);
                resultStr = resultStr.Trim(new char[1] { '\0' });
                _offset += length;
            }

            return resultStr;
        }

        /// <summary>
        /// Each byte holds two BCD digits, high nibble first, e.g. 0x25 gives 2*10+5 = 25; seven
        /// bytes are decoded but the cursor moves 8.
        /// </summary>
        public DateTime ReadAbsoluteTime()
        {
            // yyyyMMddHHmmss

            int centuryYear = (MsgData[_offset] >> 4) * 10 + (MsgData[_offset] & 0x0F);         // 20
            int year = (MsgData[_offset + 1] >> 4) * 10 + (MsgData[_offset + 1] & 0x0F);       // 19
            int month = (MsgData[_offset + 2] >> 4) * 10 + (MsgData[_offset + 2] & 0x0F);      // 12
            int day = (MsgData[_offset + 3] >> 4) * 10 + (MsgData[_offset + 3] & 0x0F);        // 31
            int hours = (MsgData[_offset + 4] >> 4) * 10 + (MsgData[_offset + 4] & 0x0F);      // 01
            int minutes = (MsgData[_offset + 5] >> 4) * 10 + (MsgData[_offset + 5] & 0x0F);    // 33
            int seconds = (MsgData[_offset + 6] >> 4) * 10 + (MsgData[_offset + 6] & 0x0F);    // 25


            DateTime absTime;
            // The bool result of TryParseExact is ignored, so digits that form no valid time, such
            // as month 0, return default(DateTime).
            DateTime.TryParseExact(
                string.Format("{0}{1:D2}-{2:D2}-{3:D2}T{4:D2}:{5:D2}:{6:D2}.0000000Z", centuryYear, year, month, day, hours, minutes, seconds),
                "o",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out absTime);

            _offset += 8;

            return absTime;
        }

        /// <summary>
        /// Returns the decoded value and, through precision, the number of decimal digits implied
        /// by a negative exponent.
        /// </summary>
        public float ReadFloatAndPrecision(out int precision)
        {
            uint fvalue = this.ReadU32();
            precision = _FloatPrecision(fvalue);
            return _ConvertToFloat(fvalue);
        }

        public float ReadFloat()
        {
            uint fvalue = this.ReadU32();
            return _ConvertToFloat(fvalue);
        }

        private float _ConvertToFloat(uint fvalue)
        {
            float value;

            if (fvalue == FLOATTYPE_NAN || fvalue == FLOATTYPE_NRES)
            {
                value = float.NaN;
            }
            else if (fvalue == FLOATTYPE_POSINF)
            {
                value = float.PositiveInfinity;
            }
            else if (fvalue == FLOATTYPE_NEGINF)
            {
                value = float.NegativeInfinity;
            }
            else
            {
                // Convert from ISO/IEEE 11073 floating point type FLOAT-Type to Float 
                // FLOAT-Type has a 24 bit signed mantissa and an 8 bit signed exponent. 

                sbyte Expo = (sbyte)(fvalue >> 24);             // exponent = MSB
                uint Mdigits;

                // Bit 23 is the mantissa sign; filling the top byte with ones makes the later
                // (int) cast read the word as a negative number.
                if ((fvalue & 0x800000) > 0)                    // Mantissa is negative
                {
                    Mdigits = fvalue | 0xFF000000;              // Perform magic (sign extension)
                    fvalue = Mdigits;
                }
                else
                {
                    Mdigits = fvalue & 0x00FFFFFF;              // Clear exponent, keep only mantissa 
                }

                fvalue = Mdigits;

                // Example: 0xFE0004D2 has exponent 0xFE = -2 and mantissa 1234, giving 12.34;
                // 0x00FFFFFF sign-extends to -1 and gives -1.
                value = (float)((int)fvalue * Math.Pow(10, Expo));
            }

            return value;
        }

        private int _FloatPrecision(uint fvalue)
        {
            int precision;

            if (fvalue == FLOATTYPE_NAN || fvalue == FLOATTYPE_NRES || fvalue == FLOATTYPE_POSINF || fvalue == FLOATTYPE_NEGINF)
            {
                precision = 0;
            }
            else
            {
                sbyte expo = (sbyte)(fvalue >> 24);             // exponent = MSB

                // Exponent -2 gives precision 2; a zero or positive exponent gives 0.
                precision = (expo < 0) ? -expo : 0;
            }

            return precision;
        }
    }
}
