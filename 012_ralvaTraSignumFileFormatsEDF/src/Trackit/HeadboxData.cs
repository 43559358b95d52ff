/*
 * Decodes one raw headbox packet into per-channel integer amplitudes and pairs it with the PC time
 * it was received. Every byte in the buffer is stored offset by 32, and each reader subtracts
 * that. Byte 1 is a subtype: its low three bits choose the payload layout (type 3 uses one byte
 * per channel, type 2 two, type 5 three), and bits 3–6 choose the amplitude scaling. Channel data
 * starts at byte 2. ChannelCount and GetSerieValue both depend on that layout, and
 * RemoveLastChannelFromHeadboxData shrinks the buffer by one channel's width.
 */
namespace ralvaTra.Signum.FileFormats.EDF.Trackit
{
  using System;

  using log4net;

  public class HeadboxData : EventArgs
  {
    public const byte RESOLUTION_MASK = 0x78;

    public const byte RESOLUTION0 = 0x00;

    public const byte RESOLUTION1 = 0x08;

    public const byte RESOLUTION2 = 0x10;

    public const byte RESOLUTION3 = 0x18;

    public const byte RESOLUTION4 = 0x20;

    public const byte RESOLUTION5 = 0x28;

    public const byte RESOLUTION6 = 0x30;

    public const byte RESOLUTION7 = 0x38;

    public const byte RESOLUTION8 = 0x40;

    public const byte TYPE_MASK = 0x07;

    public const byte TYPE_LORATE_HI_BYTE = 0x00;

    public const byte TYPE_LORATE_LO_BYTE = 0x01;

    public const byte TYPE_HIRATE_HI_LO_BYTE = 0x02;

    // headbox type 3 (hi-rate) :

    // in EXG, FENVEZA and Emgchannels; 

    // can ONLY be handle a 

    // 512, 1024, 2048 and 4096 Hz sampling rate.
    public const byte TYPE_HIRATE_HI_BYTE = 0x03;

    // headbox type 4 (lo-rate) :
    // NOT in EXG, FENVEZA and Emgchannels; 

    // can be handle a

    // 64, 128, 256, 512, 1024, 2048 and 4096 Hz sampling rate.
    public const byte TYPE_LORATE_HI_BYTE_1 = 0x04;

    // headbox type 5 (hi-rate) :

    // in EXG, FENVEZA and Emgchannels; 

    // can ONLY be handle a

    // 2048 and 4096 Hz sampling rate.
    public const byte TYPE_HIRATE_HI_MID_LO_BYTE = 0x05;

    private static ILog _logger = LogManager.GetLogger(typeof(HeadboxData));

    private const int HEADBOX_DATA_INDEX = 2;

    private byte[] _buffer;

    private HeadboxData()
    {
    }

    public HeadboxData(byte[] buffer, DateTime pcTime)
    {
      // Keeps the caller's array reference. RemoveLastChannelFromHeadboxData later swaps in a new,
      // shorter array instead of changing this one.
      this._buffer = buffer;
      this.PCTime = pcTime;
    }


    public DateTime PCTime { get; private set; }

    private byte _GetSubType()
    {
      // The byte cast wraps when byte 1 is below 32, so 20 gives 244.
      return (byte)(this._buffer[1] - 32);
    }

    private bool _IsType2()
    {
      return (this._GetSubType() & 0x07) == 0x02;
    }

    private bool _IsType3()
    {
      return (this._GetSubType() & 0x07) == 0x03;
    }

    private bool _IsType5()
    {
      return (this._GetSubType() & 0x07) == 0x05;
    }

    private byte _GetResolution()
    {
      // Keeps bits 3–6 (the RESOLUTION_MASK bits). Results of 0x40 and above match no case in
      // _CalculateAmplitude.
      return (byte)(this._GetSubType() & 0x78);
    }

    private int _CalculateType5Amplitude(byte Q1, byte Q2, byte R)
    {
      // Example: Q1=1, Q2=2, R=3 gives (40960+384+3)<<1 = 82694. Results above 8388607 (2^23−1)
      // have 2^24 subtracted, so the value reads as a signed 24-bit number.
      int value = ((Q1 * 40960) + (Q2 * 192) + R) << 1;
      if (value > 8388607)
      {
        value -= 16777216;
      }
      return value;
    }

    /// <summary>
    /// RESOLUTION0–3 combine Q and R, while RESOLUTION4–7 use only Q. The short cast keeps the low
    /// 16 bits, so large results wrap. RESOLUTION0 with Q=10, R=5 gives (640+5)&lt;&lt;4 = 10320,
    /// but Q=40 gives 40960, which is stored as −24576.
    /// </summary>
    private short _CalculateAmplitude(byte Q, byte R)
    {
      short amplitude = 0;
      switch (this._GetResolution())
      {
        case RESOLUTION0:
          amplitude = (short)((Q * 64 + R) << 4);
          break;

        case RESOLUTION1:
          amplitude = (short)((Q * 96 + R) << 3);
          break;

        case RESOLUTION2:
          amplitude = (short)((Q * 128 + R) << 2);
          break;

        case RESOLUTION3:
          amplitude = (short)((Q * 192 + R) << 1);
          break;

        case RESOLUTION4:
          amplitude = (short)(Q * 64 << 4);
          break;

        case RESOLUTION5:
          amplitude = (short)((Q * 64 << 4) / 16);
          break;

        case RESOLUTION6:
          amplitude = (short)(Q * 128 << 2);
          break;

        case RESOLUTION7:
          amplitude = (short)((Q * 128 << 2) / 16);
          break;

        // RESOLUTION8 and any other unlisted value log an error and leave the amplitude at 0.
        default:
          _logger.Error("Unknown resolution in headbox data");
          break;
      }

      return amplitude;
    }

    /// <summary>
    /// index must be below ChannelCount(), or the buffer read throws IndexOutOfRangeException. Type
    /// 3 passes R = 0, so under RESOLUTION0–3 only Q contributes.
    /// </summary>
    public int GetSerieValue(int index)
    {
      int amplitude = 0;
      if (this._IsType3())
      {
        byte q = (byte)(this._buffer[2 + index] - 32);
        amplitude = this._CalculateAmplitude(q, 0);
      }
      else if (this._IsType2())
      {
        byte q = (byte)(this._buffer[2 + (2 * index)] - 32);
        byte r = (byte)(this._buffer[2 + (2 * index) + 1] - 32);
        amplitude = this._CalculateAmplitude(q, r);
      }
      else if (this._IsType5())
      {
        byte q1 = (byte)(this._buffer[2 + (3 * index)] - 32);
        byte q2 = (byte)(this._buffer[2 + (3 * index) + 1] - 32);
        byte r = (byte)(this._buffer[2 + (3 * index) + 2] - 32);
        amplitude = this._CalculateType5Amplitude(q1, q2, r);
      }
      else
      {
        // An unrecognised layout yields 0 without reading the buffer.
        _logger.Info("Unknown type in headbox data");
      }

      return amplitude;
    }

    public int ChannelCount()
    {
      // With fewer than two bytes there is no subtype byte to read, so the method returns 0 before
      // any type check.
      if (this._buffer == null || this._buffer.Length < 2)
      {
        return 0;
      }

      int cnt = 0;
      if (this._IsType2())
      {
        cnt = (this._buffer.Length - 2) / 2;
      }
      else if (this._IsType3())
      {
        cnt = this._buffer.Length - 2;
      }
      else if (this._IsType5())
      {
        // Integer division drops a trailing partial channel. A 9-byte type-5 buffer gives (9−2)/3
        // = 2 channels, and unrecognised layouts give 0.
        cnt = (this._buffer.Length - 2) / 3;
      }

      return cnt;
    }

    public override string ToString()
    {
      string s = string.Empty;
      for (int i = 0; i < this.ChannelCount(); i++)
      {
        // Each value is followed by one space, so the string ends with a space and is empty when
        // there are no channels.
        s += this.GetSerieValue(i).ToString() + " ";
      }

      return s;
    }

    /// <summary>
    /// remove the last channel from <see cref="HeadboxData"/> and return the removed value in offset 0.
    /// </summary>
    /// <returns>the last channel removed from <see cref="HeadboxData"/> as offset 0.</returns>
    public int RemoveLastChannelFromHeadboxData()
    {
      // The value is read before the buffer shrinks. With an unrecognised type, ChannelCount is 0
      // and GetSerieValue(-1) returns 0 without indexing, so the buffer stays as it is.
      int retVal = this.GetSerieValue(this.ChannelCount() - 1);

      if (this._IsType2())
      {
        byte[] newBuffer = new byte[this._buffer.Length - 2];
        // Copies everything except the last channel's two bytes, so the header at bytes 0–1 is
        // kept.
        Buffer.BlockCopy(this._buffer, 0, newBuffer, 0, this._buffer.Length - 2);
        this._buffer = newBuffer;
        return retVal;
      }
      else if (this._IsType3())
      {
        byte[] newBuffer = new byte[this._buffer.Length - 1];
        Buffer.BlockCopy(this._buffer, 0, newBuffer, 0, this._buffer.Length - 1);
        this._buffer = newBuffer;
        return retVal;
      }
      else if (this._IsType5())
      {
        byte[] newBuffer = new byte[this._buffer.Length - 3];
        Buffer.BlockCopy(this._buffer, 0, newBuffer, 0, this._buffer.Length - 3);
        this._buffer = newBuffer;
        return retVal;
      }

      _logger.Error("Headbox data type not recognized.");
      return retVal;
    }
  }
}
