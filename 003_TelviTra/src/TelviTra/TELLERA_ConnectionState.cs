/*
 * Connection progress: not connected, connecting, then connected.
 */
namespace TelviTra
{
    public enum TELLERA_ConnectionState
    {
		NotConnected = 0x00,
        Connecting   = 0x01,
        Connected    = 0x02
    }
}
