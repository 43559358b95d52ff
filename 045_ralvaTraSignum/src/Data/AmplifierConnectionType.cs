/*
 * Amplifier link kinds as bit flags, one bit per kind so that kinds can be combined; Off and Usb
 * are aliases of Unknown (0) and USB.
 */
using System;

namespace ralvaTra.Signum.Data
{
    [Flags]
    public enum AmplifierConnectionType
    {
        Unknown = 0,
        Wifi = 1,
        Bluetooth = 2,
        USB = 4,
        Internal = 8,
        Ethernet = 16,
        USB_Ethernet = 32,
        Off = Unknown,
        Usb = USB,
        USBSerial = 64,
        BluetoothLE = 128,
        FTDI = 256,
        BEMicroEB = 512,
        Net = 1024,
        USB_PCI = 2048,
        WiFi_Channel_1 = 4096,
        WiFi_Channel_2 = 8192,
        WiFi_Channel_3 = 16384,
        NDonglePreSdk6 = 32768,
        Isource1 = 65536,
        /// <summary>
        /// Invalid is -1, which has every bit set, so only an equality check tells it apart from
        /// other values.
        /// </summary>
        Invalid = -1
    }
}
