using System;

namespace TrackIt
{
    /// <summary>
    /// A byte link to a Trackit device (serial port, Bluetooth, FTDI): open/close, baud, reads and writes.
    /// </summary>
    public interface IDeviceCommunication
    {
        bool Open();
        bool Close();
        bool IsOpened();
        bool SetBaud(UInt32 baud);
        bool WaitForRX();
        UInt32 Read(byte[] buffer, UInt32 limit);
        UInt32 ReadDataWaiting();
        UInt32 Write(byte[] data);
        bool IsSerial();
    }
}
