/*
 * Decodes received MECIF messages into typed responses. Each class takes a MECIF_Message, copies
 * its header properties through the shared base, and reads its payload from MsgBuffer starting at
 * FirstDataOffset. Single values sit at fixed byte offsets, and lists are fixed-size records read
 * until a record start reaches Length, which counts the header bytes too. Decoding errors are
 * logged inside the constructor and leave the properties as far as they were filled.
 * MECIF_ParListInfo is the parameter record shared by the list and tune responses and by
 * SpiNU_ParametersStatus.
 */
using System;
using System.Collections.Generic;
using log4net;
using VitalSignsCommon;

namespace CMSData
{
    public class MECIF_RSP
    {
        /// <summary>
        /// Takes the header values from the message properties, not the buffer, so they match
        /// whatever MECIF_Message.Validate last set.
        /// </summary>
        protected void SetCommonData(MECIF_Message message)
        {
            this.Length = message.Length;
            this.DestId = message.DestId;
            this.SrcId = message.SrcId;
            this.MsgType = message.MsgType;
        }

        // PUBLIC PROPERTIES
        public UInt16 Length { get; set; }
        public UInt16 DestId { get; set; }
        public UInt16 SrcId { get; set; }
        public MECIF_req_rsp MsgType { get; set; }
    }

    public class MECIF_CONNECT_RSP : MECIF_RSP
    {
        /// <summary>
        /// Payload layout: WindowSize word at 0, compatibility bytes at 2 and 3, ReturnValue word
        /// at 4 and ErrorCode word at 6.
        /// </summary>
        public MECIF_CONNECT_RSP(MECIF_Message message)
        {
            try
            {
                SetCommonData(message);

                byte[] buffer = message.MsgBuffer;
                // FirstDataOffset is 8, the first byte after the four header words.
                int index = message.FirstDataOffset;

                this.WindowSize = BitConverter.ToUInt16(buffer, index + 0);
                // BitConverter.ToChar reads two bytes, and the byte cast keeps the low one, which
                // on a little-endian host is the byte at the given offset. The read needs one more
                // byte after that offset in the buffer.
                this.CompatibleHigh = (byte)BitConverter.ToChar(buffer, index + 2);
                this.CompatibleLow = (byte)BitConverter.ToChar(buffer, index + 3);
                this.ReturnValue = BitConverter.ToUInt16(buffer, index + 4);
                this.ErrorCode = BitConverter.ToUInt16(buffer, index + 6);
            }
            catch (Exception ex)
            {
                _logger.Error("Error in ctor.", ex);
            }
        }

        // PUBLIC PROPERTIES
        public UInt16 WindowSize { get; set; }
        public byte CompatibleHigh { get; set; }
        public byte CompatibleLow { get; set; }
        public UInt16 ReturnValue { get; set; }
        public UInt16 ErrorCode { get; set; }

        // private data
        private static ILog _logger = LogManager.GetLogger(typeof(MECIF_CONNECT_RSP));
    }

    public class MECIF_DISCONNECT_RSP : MECIF_RSP
    {
        /// <summary>
        /// The payload is a single Response word.
        /// </summary>
        public MECIF_DISCONNECT_RSP(MECIF_Message message)
        {
            try
            {
                SetCommonData(message);

                byte[] buffer = message.MsgBuffer;
                int index = message.FirstDataOffset;

                this.Response = BitConverter.ToUInt16(buffer, index + 0);
            }
            catch (Exception ex)
            {
                _logger.Error("Error in ctor.", ex);
            }
        }

        // PUBLIC PROPERTIES
        public UInt16 Response { get; set; }

        // private data
        private static ILog _logger = LogManager.GetLogger(typeof(MECIF_DISCONNECT_RSP));
    }

    public class MECIF_MIRROR_RSP : MECIF_RSP
    {
        /// <summary>
        /// Length includes the 8 header bytes, so the payload holds Length - 8 bytes, and an odd
        /// trailing byte is dropped by the integer division. Make_MIRROR_REQ sends a 16-byte
        /// message with four words, and an echo of that length gives (16 - 8) / 2 = 4 words.
        /// </summary>
        public MECIF_MIRROR_RSP(MECIF_Message message)
        {
            try
            {
                SetCommonData(message);

                byte[] buffer = message.MsgBuffer;
                int index = message.FirstDataOffset;

                // figure out number of mirrored words within the buffer (2 bytes per word)
                int numMirroredWords = (message.Length - index) / 2;
                for (int i = 0; i < numMirroredWords; i++)
                {
                    this.MirroredWords[i] = BitConverter.ToUInt16(buffer, index + (i * 2));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in ctor.", ex);
            }
        }

        // PUBLIC PROPERTIES
        public UInt16[] MirroredWords { get; set; } = new UInt16[16];

        // private data
        private static ILog _logger = LogManager.GetLogger(typeof(MECIF_MIRROR_RSP));
    }

    public class MECIF_DIRECTORY_RSP : MECIF_RSP
    {
        /// <summary>
        /// Total and Actual bytes sit at 0 and 1 and LanguageCode at 2, followed by 58-byte server
        /// records from offset 4.
        /// </summary>
        public MECIF_DIRECTORY_RSP(MECIF_Message message)
        {
            try
            {
                SetCommonData(message);

                byte[] buffer = message.MsgBuffer;
                int doIndex = message.FirstDataOffset;

                this.Total = (byte)BitConverter.ToChar(buffer, doIndex + 0);
                this.Actual = (byte)BitConverter.ToChar(buffer, doIndex + 1);
                this.LanguageCode = BitConverter.ToUInt16(buffer, doIndex + 2);

                // Server-Info structures start at 4 bytes into buffer
                int srvIndex = doIndex + 4;
                int i = 0;

                // Reads records while a record start lies before Length. Each record holds serv_id
                // at 0, num_connections at 2, a 26-unit description (52 bytes) at 4, and
                // compatibility bytes at 56 and 57. Example: Length 128 puts records at 12 and 70,
                // and the next start, 128, ends the loop with two records.
                while (srvIndex < message.Length)
                {
                    ServerInfo[i].serv_id            = BitConverter.ToUInt16(buffer, srvIndex +  0);
                    ServerInfo[i].num_connections    = BitConverter.ToUInt16(buffer, srvIndex +  2);
                    ServerInfo[i].serv_descr         = MECIF_Converter.GetString(buffer, srvIndex + 4, 26, true);
                    ServerInfo[i].compat_low         = (byte)BitConverter.ToChar(buffer, srvIndex + 56);
                    ServerInfo[i].compat_high        = (byte)BitConverter.ToChar(buffer, srvIndex + 57);

                    ++i;
                    srvIndex += 58; 
                }
                // Set only after the loop, so an exception partway through leaves NumServerInfo at
                // 0 even if some ServerInfo entries were written.
                this.NumServerInfo = i;
            }
            catch (Exception ex)
            {
                _logger.Error("Error in ctor.", ex);
            }
        }

        // PUBLIC PROPERTIES
        public byte Total { get; set; }
        public byte Actual { get; set; }
        public UInt16 LanguageCode { get; set; }
        public int NumServerInfo { get; private set; } = 0;
        /// <summary>
        /// NumServerInfo, not the array length of 8, tells how many entries were filled.
        /// </summary>
        public MECIF_SrvInfo[] ServerInfo { get; } = new MECIF_SrvInfo[8];

        // private data
        private static ILog _logger = LogManager.GetLogger(typeof(MECIF_DIRECTORY_RSP));
    }

    public class MECIF_ParListInfo
    {
        public MECIF_ParListInfo()
        {
        }

        /// <summary>
        /// Copies all eight properties, so the copy matches its source under the six-field key that
        /// SpiNU_ParametersStatus uses.
        /// </summary>
        public MECIF_ParListInfo(MECIF_ParListInfo src)
        {
            try
            {
                this.SourceId = src.SourceId;
                this.ChannelId = src.ChannelId;
                this.MsgType = src.MsgType;
                this.ChannelNo = src.ChannelNo;
                this.SourceNo = src.SourceNo;
                this.Layer = src.Layer;
                this.ParameterStr = src.ParameterStr;
                this.TunedParamId = src.TunedParamId;
            }
            catch (Exception ex)
            {
                _logger.Error("Error in ctor (MECIF_ParListInfo src).", ex);
            }
        }

        // PUBLIC PROPERTIES
        public SpiSourceIds SourceId { get; set; }
        public SpiChannelIds ChannelId { get; set; }
        public SpiMsgTypes MsgType { get; set; }
        public byte ChannelNo { get; set; }
        public byte SourceNo { get; set; }
        public byte Layer { get; set; }
        public string ParameterStr { get; set; }
        public ushort TunedParamId { get; set; }

        // PUBLIC METHODS

        public override string ToString()
        {
            try
            {
                // The name part appears only when ParameterStr holds non-blank text, and the tuned
                // id only when it is non-zero. Entries from MECIF_PAR_LIST_RSP leave TunedParamId
                // at 0, so they print no tuned id.
                string parStr = string.IsNullOrWhiteSpace(this.ParameterStr) ? "" :  "[" + this.ParameterStr + "], ";
                string tunedIdStr = (this.TunedParamId == 0) ? "" : "TunedParamId: " + this.TunedParamId.ToString() + ", ";
                return "{ " +
                            parStr +
                            " SourceId: " + this.SourceId.ToString() +
                            ",  SourceNo: " + this.SourceNo.ToString() +
                            ",  ChannelId: " + this.ChannelId.ToString() +
                            ",  ChannelNo: " + this.ChannelNo.ToString() +
                            ",  MsgType: " + this.MsgType.ToString() +
                            ",  Layer: " + this.Layer.ToString() +
                            tunedIdStr +
                        " }";
            }
            catch (Exception ex)
            {
                _logger.Error("Error in ToString.", ex);
                return base.ToString();
            }
        }

        // private data
        private static ILog _logger = LogManager.GetLogger(typeof(MECIF_ParListInfo));
    }

    public class MECIF_PAR_LIST_RSP : MECIF_RSP
    {
        /// <summary>
        /// Total and Actual bytes sit at 0 and 1, followed by 26-byte parameter records from offset
        /// 2 until a record would start at or past Length.
        /// </summary>
        public MECIF_PAR_LIST_RSP(MECIF_Message message)
        {
            try
            {
                SetCommonData(message);

                byte[] buffer = message.MsgBuffer;
                int index = message.FirstDataOffset;

                this.Total = (byte)BitConverter.ToChar(buffer, index + 0);
                this.Actual = (byte)BitConverter.ToChar(buffer, index + 1);

                // Array of ParListInfo structs starts at index 2
                int ParInfoIndex = index + 2;

                while (ParInfoIndex < message.Length)
                {
                    MECIF_ParListInfo info = new MECIF_ParListInfo();

                    // Record layout: SourceId, ChannelId and MsgType words at 0, 2 and 4,
                    // ChannelNo at 6, SourceNo at 7, Layer at 9, and an 8-unit name (16 bytes) at
                    // 10; byte 8 is not read. The enum casts accept any word, including ones with
                    // no named member. Example: Length 62 gives records at 10 and 36, and the loop
                    // stops at 62.
                    info.SourceId = (SpiSourceIds)BitConverter.ToUInt16(buffer, ParInfoIndex + 0);
                    info.ChannelId = (SpiChannelIds)BitConverter.ToUInt16(buffer, ParInfoIndex + 2);
                    info.MsgType = (SpiMsgTypes)BitConverter.ToUInt16(buffer, ParInfoIndex + 4);
                    info.ChannelNo = (byte)BitConverter.ToChar(buffer, ParInfoIndex + 6);
                    info.SourceNo = (byte)BitConverter.ToChar(buffer, ParInfoIndex + 7);
                    info.Layer = (byte)BitConverter.ToChar(buffer, ParInfoIndex + 9);
                    info.ParameterStr = MECIF_Converter.GetString(buffer, ParInfoIndex + 10, 8, true);

                    this.ParListInfo.Add(info);

                    ParInfoIndex += 26;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in ctor.", ex);
            }
        }

        // PUBLIC PROPERTIES
        public byte Total { get; set; }
        public byte Actual { get; set; }
        /// <summary>
        /// Filled in buffer order; Build_NU_ParametersList takes a list like this and keeps its
        /// SpiNU entries.
        /// </summary>
        public List<MECIF_ParListInfo> ParListInfo { get; } = new List<MECIF_ParListInfo>();
        
        // private data
        private static ILog _logger = LogManager.GetLogger(typeof(MECIF_PAR_LIST_RSP));
    }

    public class MECIF_DETUNE_ALL_RSP : MECIF_RSP
    {
        /// <summary>
        /// The payload is three words from offset 0: TuneId, Response and DetunedMsgType.
        /// </summary>
        public MECIF_DETUNE_ALL_RSP(MECIF_Message message)
        {
            try
            {
                SetCommonData(message);

                byte[] buffer = message.MsgBuffer;
                int index = message.FirstDataOffset;

                this.TuneId = BitConverter.ToUInt16(buffer, index + 0);
                this.Response = BitConverter.ToUInt16(buffer, index + 2);
                this.DetunedMsgType = BitConverter.ToUInt16(buffer, index + 4);
            }
            catch (Exception ex)
            {
                _logger.Error("Error in ctor.", ex);
            }
        }

        // PUBLIC PROPERTIES
        public UInt16 TuneId { get; set; }
        public UInt16 Response { get; set; }
        public UInt16 DetunedMsgType { get; set; }
        
        // private data
        private static ILog _logger = LogManager.GetLogger(typeof(MECIF_DETUNE_ALL_RSP));
    }

    public class MECIF_TUNE_RSP : MECIF_RSP
    {
        public MECIF_TUNE_RSP(MECIF_Message message)
        {
            try
            {
                SetCommonData(message);

                byte[] buffer = message.MsgBuffer;
                int index = message.FirstDataOffset;

                this.TuneId = BitConverter.ToUInt16(buffer, index + 0);

                // Array of ParListInfo structs starts at index 2
                int ParInfoIndex = index + 2;

                // Records are 14 bytes in the layout Make_TUNE_REQ writes, except that the word at
                // 10, which the request sends as 0, is read back as TunedParamId. Bytes 8, 12 and
                // 13 are not read, and ParameterStr stays null. Example: Length 38 gives records
                // at 10 and 24.
                while (ParInfoIndex < message.Length)
                {
                    MECIF_ParListInfo info = new MECIF_ParListInfo();

                    info.SourceId = (SpiSourceIds)BitConverter.ToUInt16(buffer, ParInfoIndex + 0);
                    info.ChannelId = (SpiChannelIds)BitConverter.ToUInt16(buffer, ParInfoIndex + 2);
                    info.MsgType = (SpiMsgTypes)BitConverter.ToUInt16(buffer, ParInfoIndex + 4);
                    info.ChannelNo = (byte)BitConverter.ToChar(buffer, ParInfoIndex + 6);
                    info.SourceNo = (byte)BitConverter.ToChar(buffer, ParInfoIndex + 7);
                    info.Layer = (byte)BitConverter.ToChar(buffer, ParInfoIndex + 9);
                    info.TunedParamId = BitConverter.ToUInt16(buffer, ParInfoIndex + 10);

                    this.ParListInfo.Add(info);

                    ParInfoIndex += 14;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in ctor.", ex);
            }
        }

        // PUBLIC PROPERTIES
        public UInt16 TuneId { get; set; }
        public List<MECIF_ParListInfo> ParListInfo { get; } = new List<MECIF_ParListInfo>();
        
        // private data
        private static ILog _logger = LogManager.GetLogger(typeof(MECIF_TUNE_RSP));
    }

    public class MECIF_OVERFLOW_NOTIFICATION : MECIF_RSP
    {
        public MECIF_OVERFLOW_NOTIFICATION(MECIF_Message message)
        {
            try
            {
                SetCommonData(message);

                // The first payload word is cast to CMS_Overflow without a range check.
                this.ErrorCode = (CMS_Overflow)BitConverter.ToUInt16(message.MsgBuffer, message.FirstDataOffset);
            }
            catch (Exception ex)
            {
                _logger.Error("Error in ctor.", ex);
            }
        }

        // PUBLIC PROPERTIES
        public CMS_Overflow ErrorCode { get; set; }
        
        // private data
        private static ILog _logger = LogManager.GetLogger(typeof(MECIF_OVERFLOW_NOTIFICATION));
    }

    public class MECIF_ABORT_NOTIFICATION : MECIF_RSP
    {
        public MECIF_ABORT_NOTIFICATION(MECIF_Message message)
        {
            // An abort carries no decoded payload; only the header values are copied.
            SetCommonData(message);
        }
    }
}
