/*
 * Converts between raw bytes and a wire form that sends each nibble as a separate byte offset by
 * 0x30. Decoding subtracts that offset, keeps the low four bits of each character and joins two,
 * three or four characters into a byte or short. EncodeToDoubleCharacter reverses the
 * two-character form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TrackIt
{
  public static class TrackitHelper
  {
    public static byte[] DecodeFromDoubleCharacter(byte[] data)
    {
      // Input length must be even, because two characters produce one output byte.
      var outta = new Byte[data.Length / 2];
      for (int i = 0; i < data.Length; i += 2)
      {
        outta[i / 2] = _Decode(data[i], data[i + 1]);
      }
      return outta;
    }

    public static byte DecodeByte(byte input)
    {
      // This public single-byte path subtracts 0x20, not 0x30.
      return _DecodeByte(input);
    }

    public static byte DecodeFromDoubleCharacter(byte hiNibble, byte loNibble)
    {
      return (_Decode(hiNibble, loNibble));
    }
    
    public static short DecodeFromTripleCharacter(byte hiNibble, byte midNibble, byte loNibble)
    {
      return (_Decode(hiNibble, midNibble, loNibble));
    }

    public static short DecodeFromQuadCharacter(byte msHiNibble, byte msLoNibble, byte lsHiNibble, byte lsLoNibble)
    {
      // Example: 0x31,0x32,0x33,0x34 decode to 0x12 and 0x34, giving 0x1234; a high byte of 0x80
      // or above yields a negative short.
      return (
        (short) (
        (short)(_Decode(msHiNibble, msLoNibble) << 8) 
        + 
        (short)(_Decode(lsHiNibble, lsLoNibble))
        )
        );
    }

    private static byte _DecodeByte(byte input, bool denc = false)
    {
       // The byte cast wraps, so inputs below the offset roll over instead of failing.
       return (Byte) (input - (denc ? 0x30 : 0x20));
    }

    private static Byte _Decode(Byte hiNibble, Byte loNibble)
    {
      return (Byte)(((_DecodeByte(hiNibble, true) & 0xF) << 0x4) + (_DecodeByte(loNibble, true) & 0xF));
    }

    private static Int16 _Decode(Byte hiNibble, Byte miNibble, Byte loNibble)
    {
      return (Int16)(((_DecodeByte(hiNibble, true) & 0xF) << 8) + ((_DecodeByte(miNibble, true) & 0xF) << 0x4) + (_DecodeByte(loNibble, true) & 0xF));
    }

    public static byte[] EncodeToDoubleCharacter(byte[] data)
    {
      List<byte> outta = new List<byte>();
      
      foreach ( byte b in data )
      {
               // Example: 0xA5 becomes 0x3A and 0x35, which _Decode turns back into 0xA5.
               byte hi = (byte)(((b & 0xf0) >> 4) + 0x30);
               byte lo = (byte)((b & 0x0f) + 0x30);

         outta.Add(hi);
         outta.Add(lo);
      }
      return outta.ToArray();
    }
  }
}
