/*
 * Builds amplifier connections. MakeConnection gives a new StratusConnection a SetIPaddress layer
 * packet that names the one Wi-Fi address, together with the IV and key from
 * GetStratusAmplifierConnectionParams, and then connects it.
 */
using System;
using System.Collections.Generic;
using SelraLor;
using SelraLor.Packets;

namespace SybeTix
{
    public static class StratusAmplifierTools
    {
        public static StratusConnection MakeConnection(string ip, int port)
        {
            var conn = new StratusConnection(port);

            var cpp = GetStratusAmplifierConnectionParams();

            var setIPpacket = new StratusPacket();
            var ip_list = new List<IPaddrAndType>
            {
                new IPaddrAndType
                {
                    IP = ip,
                    Type = EthernetType.Wifi,
                }
            };
            setIPpacket.SetPayload(new SetIPaddress(ip_list, cpp.IV, cpp.KEY, false));

            const int noTimeout = 0;
            // This packet type is below StratusAck, so StratusConnection handles it locally by
            // storing the address list and creating its client. Connect needs that client.
            conn.SendPacket(setIPpacket, noTimeout);

            // Connect's result is not passed back, so callers such as _tryConnect check
            // IsConnected.
            conn.Connect();
            return conn;
        }

        public static StratusAmplifierConnectionParams GetStratusAmplifierConnectionParams()
        {
            var p = new StratusAmplifierConnectionParams();
            // Sizes are 16 bytes for the IV and 32 bytes for the key.
            p.IV = new byte[16];
            p.KEY = new byte[32];
            return p;
        }
    }

    public class StratusAmplifierConnectionParams
    {
        public byte[] IV;
        public byte[] KEY;
    }
}
