// Stand-in for 32feet.NET (InTheHand.Net.Personal), which is not served. Only the members 026 calls.
// There is no Bluetooth radio here: discovery finds no devices and Connect fails.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        private readonly ulong _value;

        public BluetoothAddress(ulong address) { _value = address; }

        /// <summary>Parses 12 hex digits, with or without ':' / '-' separators.</summary>
        public static BluetoothAddress Parse(string s)
        {
            return new BluetoothAddress(ulong.Parse(s.Replace(":", "").Replace("-", ""), NumberStyles.HexNumber));
        }

        public ulong ToUInt64() { return _value; }

        public override string ToString() { return _value.ToString("X12"); }
    }
}

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public string DeviceName { get; set; }
        public BluetoothAddress DeviceAddress { get; set; }
    }

    public class BluetoothClient : IDisposable
    {
        public bool Connected { get { return false; } }
        public string RemoteMachineName { get { return null; } }
        public Socket Client { get; } = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        /// <summary>
        /// Discovery always gives an empty list here, where 32feet.NET searches for nearby devices
        /// with the radio.
        /// </summary>
        public IEnumerable<BluetoothDeviceInfo> DiscoverDevices() { return new BluetoothDeviceInfo[0]; }

        public void Connect(BluetoothAddress address, Guid service)
        {
            // Connect always fails here with HostUnreachable, where 32feet.NET opens a connection
            // to the device's service.
            throw new SocketException((int)SocketError.HostUnreachable);
        }

        public NetworkStream GetStream() { throw new InvalidOperationException("Not connected."); }

        public void Close() { Client.Close(); }

        public void Dispose() { Close(); }
    }
}
