/*
 * Byte-sized amplifier link kinds; the capitalized members are aliases sharing the same three
 * values.
 */
namespace Toolbox.Utils.SelraLor
{
    public enum AmpNetworkType : byte
    {
        ethernet = 0x00,
        wifi = 0x01,
        usb_ethernet = 0x02,
        Ethernet = ethernet,
        WiFi = wifi,
        USBEthernet = usb_ethernet,
        ETHERNET = ethernet,
        WIRELESS = wifi,
        USB_ETHERNET = usb_ethernet
    }
}
