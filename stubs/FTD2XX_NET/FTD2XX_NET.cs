// Stand-in for FTDI's managed D2XX wrapper (FTD2XX_NET.dll over the native ftd2xx driver), which is not served.
// Only the members 026's FTDIConnection calls. There is no FTDI driver here: no device is listed and none opens.
using System.Threading;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_OTHER_ERROR = 17
        }

        public class FT_DEVICE_INFO_NODE
        {
            public uint Flags;
            public uint ID;
            public uint LocId;
            public string SerialNumber;
            public string Description;
        }

        public class FT_DATA_BITS { public const byte FT_BITS_8 = 8; }
        public class FT_STOP_BITS { public const byte FT_STOP_BITS_1 = 0; }
        public class FT_PARITY { public const byte FT_PARITY_NONE = 0; }
        public class FT_EVENTS { public const uint FT_EVENT_RXCHAR = 1; }
        public class FT_PURGE { public const byte FT_PURGE_RX = 1; public const byte FT_PURGE_TX = 2; }

        /// <summary>
        /// Always false here; in the D2XX wrapper it turns true once an open succeeds.
        /// </summary>
        public bool IsOpen { get { return false; } }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            // Counts no device here, where the wrapper asks the driver how many are attached.
            devcount = 0;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist) { return FT_STATUS.FT_OK; }
        /// <summary>
        /// Never opens here; the wrapper opens the device with this serial number through the
        /// driver.
        /// </summary>
        public FT_STATUS OpenBySerialNumber(string serialnumber) { return FT_STATUS.FT_DEVICE_NOT_FOUND; }
        public FT_STATUS SetBaudRate(uint baudRate) { return FT_STATUS.FT_DEVICE_NOT_OPENED; }
        public FT_STATUS SetDataCharacteristics(byte dataBits, byte stopBits, byte parity) { return FT_STATUS.FT_DEVICE_NOT_OPENED; }
        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout) { return FT_STATUS.FT_DEVICE_NOT_OPENED; }
        public FT_STATUS SetEventNotification(uint eventmask, EventWaitHandle eventhandle) { return FT_STATUS.FT_DEVICE_NOT_OPENED; }
        public FT_STATUS Purge(uint purgemask) { return FT_STATUS.FT_DEVICE_NOT_OPENED; }
        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue) { rxQueue = 0; return FT_STATUS.FT_DEVICE_NOT_OPENED; }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS Close() { return FT_STATUS.FT_OK; }
    }
}
