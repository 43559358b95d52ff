using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using log4net;
using VitalSignsCommon;

namespace CMSData
{
  // this class converts from MECIF/SPI Rx buffer to MECIF_Message
  public class MECIF_RX_Buffer : VitalSignsIO_RX_BufferBase
  {
    // PUBLIC METHODS

    public bool TryGetNextMessage(ref MECIF_Message message)
    {
      try
      {
        message.Clear();
        // Discarding bytes first guarantees that index 0 is a frame start whenever one is
        // buffered.
        _Discard_RX_rubbish();

        ReadOnlyCollection<byte> readOnlyBuffer = Array.AsReadOnly(_readBuffer);
        int numBytesInReadBuffer = _readBufferOffset;

        // Seven bytes is the 0x1B marker plus a 6-byte minimum; a 0xFF in position 1 means this is
        // escaped data, not a frame start.
        if ((numBytesInReadBuffer < 7) ||
          (readOnlyBuffer[0] != 0x1B) ||
          (readOnlyBuffer[1] == 0xFF))
        {
          return false;
        }

        // We think we have a message in the read buffer, so go thru the buffer 
        // world-converting inserted escape characters back to normal characters
        // and copy each byte into the message buffer.
        bool foundEndOfPacket = false;
        bool foundValidMessage = true;
        byte[] msgBuffer = message.MsgBuffer;
        int msgBufferIdx = 0;
        int buffIdx = 1; // skip the first start-of-packet

        while (buffIdx < numBytesInReadBuffer)
        {
          byte ch = readOnlyBuffer[buffIdx];

          if (ch == 0x1B) // found the next possible start of packet
          {
            // A 0x1B as the last buffered byte cannot be classified yet, so nothing is consumed.
            if (buffIdx == numBytesInReadBuffer - 1)
            {
              // End of Data! - Exit and wait for more
              return false;
            }

            if (readOnlyBuffer[buffIdx + 1] == 0xFF)
            {
              // NOT the next Start of Packet sequence, just an '\E' character - skip the buffIdx++ below
              ++buffIdx;
            }
            else
            {
              // We have reached the next (possible) Start of Packet
              foundEndOfPacket = true;

              // no need to look any further
              break;
            }
          }

          // A frame longer than the message buffer is dropped, and the bytes scanned so far are
          // consumed.
          if (msgBufferIdx >= msgBuffer.Length)
          {
            foundValidMessage = false;
            break; // overflow of the message buffer - no need to look any further
          }

          msgBuffer[msgBufferIdx++] = ch; // copy the character into the message buffer
          ++buffIdx;
        }

        int message_num_bytes = msgBufferIdx;

        // Add special condition if we find the next message has not fully arrived
        if (message_num_bytes < 6)
        {
          foundValidMessage = false;
        }

        // With fewer than 6 bytes this reads leftovers; the check below then ignores the value
        // because foundValidMessage is false.
        UInt16 msgLength = BitConverter.ToUInt16(msgBuffer, 0);

        if (foundValidMessage)
        {
          if ((msgLength != message_num_bytes) && foundEndOfPacket)
          {
            foundValidMessage = false;
          }
          else if ((msgLength != message_num_bytes) && (msgLength < 600))
          {
            // the code that calculated msgLength below will 'not'assume this message has arrived complete and
            // so we will wait for the next bytes of this message to arrive.
            return false;
          }
        }

        // Everything up to the next frame start, or the scan end, is consumed whether or not the
        // frame turns out valid.
        _PopBytes(buffIdx);

        // A length of 600 or more is treated as corrupt and dropped without waiting for more
        // bytes.
        if ((msgLength >= 600) || !foundValidMessage)
        {
          return false;
        }

        // We have a valid message in the message buffer - ensure that the length word
        // (the first word in the message body) is equal to the number of bytes in the buffer
        return message.Validate(msgBufferIdx);
      }
      catch (Exception ex)
      {
        // Any unexpected error resets the whole receive buffer so that parsing cannot stall on the
        // same bytes.
        _logger.Error("Error in TryGetNextMessage. Discarding all RX bytes (" + _readBufferOffset.ToString() + ").", ex);

        _readBufferOffset = 0;
        return false;
      }
    }

    // PRIVATE Methods

    private void _Discard_RX_rubbish()
    {
      try
      {
        // look for the beginning of a packet

        int idx = -1;
        for (int i = 0; i < _readBufferOffset; i++)
        {
          // The i+1 bound check means a trailing lone 0x1B is not taken as a frame start.
          if ((_readBuffer[i] == 0x1B) && 
            (_readBufferOffset > (i+1)) && 
            (_readBuffer[i+1] != 0xFF))
          {
            idx = i;
            break;
          }
        }

        if (idx > 0)
        {
          _logger.Debug("_Discard_RX_rubbish - " + idx.ToString() + "bytes discarded.");
          _PopBytes(idx);
        }
      }
      catch (Exception ex)
      {
        _logger.Error("error in _Discard_RX_rubbish.", ex);
      }
    }

    // private data
    private static ILog _logger = LogManager.GetLogger(typeof(MECIF_RX_Buffer));
    }

  // This class converts from MECIF/SPI Tx buffer to byte[]
  public class MECIF_TX_Buffer
  {
    public MECIF_TX_Buffer()
    {
      _tx_buffer = new byte[1000];
    }

    /// <summary>
    /// Starts a new frame: the 0x1B start marker followed by the header words. trans_len counts
    /// unescaped payload bytes including the header, so IsLengthValid confirms that what was
    /// written matches the declared length.
    /// </summary>
    public void Initialize(MECIF_Trans_hd header, MECIF_req_rsp req, MECIF_req_rsp expectedResponse)
    {
      _transmittedREQ = req;
      _expectedRSP = expectedResponse;

      this.DoWindowedWrite = false;

      _tx_buffer[0] = 0x1B;
      _nextIdx = 1;
      _actual_len = 0;
      _trans_len = header.trans_len;

      WriteWord(header.trans_len);
      WriteWord(header.dest_id);
      WriteWord(header.src_id);
      WriteWord((UInt16)req);
    }

    public byte[] Buffer { get { return _tx_buffer; } }
    public int NumBytesToTransmit { get { return _nextIdx; } }
    public bool IsLengthValid { get { return _trans_len == _actual_len; } }
    public MECIF_req_rsp TransmittedREQ { get { return _transmittedREQ; } }
    public MECIF_req_rsp ExpectedRSP { get { return _expectedRSP; } }
    /// <summary>
    /// A value of 0, the default, means a window of 7.
    /// </summary>
    public int WindowSize { get { return (_windowSize == 0) ? 7 : _windowSize; } set { _windowSize = value; } }
    public bool DoWindowedWrite { get; set; } = false;

    /// <summary>
    /// Written little-endian, with each byte escaped separately. The 1000-byte buffer has no bounds
    /// check, so payloads of roughly 490 words or more can overflow it.
    /// </summary>
    public void WriteWord(UInt16 word)
    {
      byte low_byte = (byte)(word & 0x00FF);
      byte high_byte = (byte)(word >> 8);

      _tx_buffer[_nextIdx++] = low_byte;

      if (low_byte == 0x1B)
      {
        _tx_buffer[_nextIdx++] = 0xff;
      }

      _tx_buffer[_nextIdx++] = high_byte;

      if (high_byte == 0x1B)
      {
        _tx_buffer[_nextIdx++] = 0xff;
      }

      // Counts unescaped bytes only; the escape bytes are not part of the declared length.
      _actual_len += 2;
    }

    public void WriteByte(byte u8)
    {
      _tx_buffer[_nextIdx++] = u8;

      if (u8 == 0x1B)
      {
        _tx_buffer[_nextIdx++] = 0xff;
      }

      _actual_len++;
    }

    public void Make_CONNECT_REQ(UInt16 lifeTick)
    {
      MECIF_Trans_hd header = new MECIF_Trans_hd(10, 32865, 10);

      Initialize(header, MECIF_req_rsp.CONNECT_REQ, MECIF_req_rsp.CONNECT_RSP);

      WriteWord(lifeTick);
    }

    public void Make_DISCONNECT_REQ()
    {
      MECIF_Trans_hd header = new MECIF_Trans_hd(8, 32865, 10);

      Initialize(header, MECIF_req_rsp.DISCONNECT_REQ, MECIF_req_rsp.DISCONNECT_RSP);

      this.DoWindowedWrite = true; // cms doesnt respond to us unless it drains its output buffer
    }

    public void Make_MIRROR_REQ()
    {
      MECIF_Trans_hd header = new MECIF_Trans_hd(16, 2, 10);

      Initialize(header, MECIF_req_rsp.MIRROR_REQ, MECIF_req_rsp.MIRROR_RSP);

      // The last word, 0x001B, forces an escape byte, which exercises the escaping in both
      // directions.
      WriteWord(0x0001);
      WriteWord(0x0002);
      WriteWord(0x0004);
      WriteWord(0x001B);
    }

    public void Make_DIRECTORY_REQ()
    {
      MECIF_Trans_hd header = new MECIF_Trans_hd(8, 2, 10);

      Initialize(header, MECIF_req_rsp.DIRECTORY_REQ, MECIF_req_rsp.DIRECTORY_RSP);
    }

    public void Make_PAR_LIST_REQ()
    {
      MECIF_Trans_hd header = new MECIF_Trans_hd(8, 32865, 10);

      Initialize(header, MECIF_req_rsp.PAR_LIST_REQ, MECIF_req_rsp.PAR_LIST_RSP);

      this.DoWindowedWrite = true; // cms doesnt respond to us unless it drains its output buffer
    }

    public void Make_DETUNE_ALL_REQ()
    {
      MECIF_Trans_hd header = new MECIF_Trans_hd(12, 32865, 10);

      Initialize(header, MECIF_req_rsp.DETUNE_ALL_REQ, MECIF_req_rsp.DETUNE_ALL_RSP);
      
      WriteWord(0); // TuneId
      WriteWord(7); // Flags must be 0x7

      this.DoWindowedWrite = true; // cms doesnt respond to us unless it drains its output buffer
    }

    public void Make_TUNE_REQ(List<MECIF_ParListInfo> parameterList)
    {
      // 8-byte header plus 2-byte TuneId plus 14 bytes per entry; for example, 3 parameters give
      // 52.
      int messageLength = 10 + (parameterList.Count * 14);
      MECIF_Trans_hd header = new MECIF_Trans_hd((ushort)messageLength, 32865, 10);

      Initialize(header, MECIF_req_rsp.TUNE_REQ, MECIF_req_rsp.TUNE_RSP);

      WriteWord(11);   // TuneId

      foreach (MECIF_ParListInfo info in parameterList)
      {
        WriteWord((ushort)info.SourceId);
        WriteWord((ushort)info.ChannelId);
        WriteWord((ushort)info.MsgType);
        WriteByte(info.ChannelNo);
        WriteByte(info.SourceNo);
        WriteByte(0); // Reserved
        WriteByte(info.Layer);
        WriteWord(0); // Value (not used for tuning)
        WriteByte(0);  // Reserved
        WriteByte(0);  // Reserved
      }

      this.DoWindowedWrite = true; // cms doesnt respond to us unless it drains its output buffer
    } 

    public void Make_SINGLE_TUNE_REQ(MECIF_ParListInfo parameter)
    {
      // 8 header bytes, 2 TuneId bytes and one 14-byte entry.
      int messageLength = 24;
      MECIF_Trans_hd header = new MECIF_Trans_hd((ushort)messageLength, 32865, 10);

      Initialize(header, MECIF_req_rsp.SINGLE_TUNE_REQ, MECIF_req_rsp.SINGLE_TUNE_RSP);

      WriteWord(11);   // TuneId

      WriteWord((ushort)parameter.SourceId);
      WriteWord((ushort)parameter.ChannelId);
      WriteWord((ushort)parameter.MsgType);
      WriteByte(parameter.ChannelNo);
      WriteByte(parameter.SourceNo);
      WriteByte(0); // Reserved
      WriteByte(parameter.Layer);
      WriteWord(0); // Value (not used for tuning)
      WriteByte(0);  // Reserved
      WriteByte(0);  // Reserved

      this.DoWindowedWrite = true; // cms doesnt respond to us unless it drains its output buffer
    }

    // private data
    private byte[] _tx_buffer;
    private int _nextIdx;
    private UInt16 _trans_len;
    private UInt16 _actual_len;
    private MECIF_req_rsp _transmittedREQ;
    private MECIF_req_rsp _expectedRSP;
    private int _windowSize;
  }
    public struct MECIF_Trans_hd
    {
        public MECIF_Trans_hd(ushort length, ushort destId, ushort srcId)
        {
            this.trans_len = length;
            this.dest_id = destId;
            this.src_id = srcId;
        }

        public UInt16 trans_len;
        public UInt16 dest_id;
        public UInt16 src_id;
}

  // This class converts from MECIF/SPI Rx buffer to MECIF_Message
  public class MECIF_Message
  {
    private byte[] _buffer = new byte[1000];

    public UInt16 Length { get; set; }
    public UInt16 DestId { get; set; }
    public UInt16 SrcId { get; set; }
    public MECIF_req_rsp MsgType { get; set; }

    public byte[] MsgBuffer { get { return _buffer; } }

    /// <summary>
    /// The 8-byte header holds four words: length, destination, source and message type.
    /// </summary>
    public int FirstDataOffset { get { return 8; } }

    public void Clear()
    {
      Array.Clear(_buffer, 0, _buffer.Length);

      Length = DestId = SrcId = 0;
      MsgType = (MECIF_req_rsp)0;
    }

    /// <summary>
    /// Header fields are filled only when the length word equals the unescaped byte count;
    /// otherwise they keep their cleared values.
    /// </summary>
    public bool Validate(int numBytesInBuffer)
    {
      Length = BitConverter.ToUInt16(_buffer, 0);

      if (Length != numBytesInBuffer)
      {
        // NOTE - in debug we want to break out here so we can check the byte array
        _logger.Error("Message length not equal to bytes in buffer, message discarded");
        return false;
      }

      DestId = BitConverter.ToUInt16(_buffer, 2);
      SrcId = BitConverter.ToUInt16(_buffer, 4);
      MsgType = (MECIF_req_rsp)BitConverter.ToUInt16(_buffer, 6);

      return true;
    }

    // private data
    private static ILog _logger = LogManager.GetLogger(typeof(MECIF_Message));
    }
}
