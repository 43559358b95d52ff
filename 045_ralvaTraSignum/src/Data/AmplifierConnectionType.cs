using System;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Flag bits, so a value can name several transport types together.
    /// </summary>
    [Flags]
    public enum AmplifierConnectionType
    {
        Unknown = 0,
        Wifi = 1,
        Bluetooth = 2,
        USB = 4,
        Internal = 8,
        Ethernet = 16,
        USB_Ethernet = 32
    }
}
