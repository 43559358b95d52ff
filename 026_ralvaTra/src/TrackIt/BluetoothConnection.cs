/*
 * Implements IDeviceCommunication over a Bluetooth serial-port service link to one device address.
 * A constructor stores the 64-bit address. Open then creates a BluetoothClient, connects, sets
 * stream timeouts and optional buffer sizes from app settings, and fetches the remote name into
 * ConnectedAmpInfo. Read, Write and WaitForRX work on the client's stream. Close disposes the
 * client and sets it to null, which IsOpened, WaitForRX and Write report as not connected.
 * Failures are logged and returned as false or 0 rather than thrown.
 */
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using ralvaTra.Signum.Data;
using log4net;
using System;
using System.Configuration;
using System.Threading;

namespace TrackIt
{
    public class BluetoothConnection : IDeviceCommunication
    {
        /// <summary>
        /// Kept as a number so Open can build a fresh BluetoothAddress on every attempt.
        /// </summary>
        UInt64 _deviceAddress;
        /// <summary>
        /// Null before Open and after Close; a new instance is created by each Open call.
        /// </summary>
        BluetoothClient _client;

        public ConnectedAmplifierInfo ConnectedAmpInfo
        {
            get;
            set;
        }
        private static readonly ILog _logger = LogManager.GetLogger(typeof(BluetoothConnection));
        /// <summary>
        /// Logs the name and stores the device address that Open connects to.
        /// </summary>
        public BluetoothConnection(BluetoothDeviceInfo device)
        {
            _logger.Info("Creating BluetoothDeviceInfo for device name: '" + device.DeviceName + "'");
            _deviceAddress = device.DeviceAddress.ToUInt64();
        }

        public BluetoothConnection(string address)
        {
            // Parse throws on text it cannot read as an address, so a bad string fails the
            // constructor itself.
            BluetoothAddress ba = BluetoothAddress.Parse(address);
            _logger.Info("Creating BluetoothDeviceInfo for device address: '" + address + "'");

            _deviceAddress = ba.ToUInt64();
        }

        public bool Open()
        {

            // Any failure below calls Close, so a failed Open always leaves _client null again.
            _client = new BluetoothClient();


            try
            {
                _logger.Info("Opening connection. Address:" + _deviceAddress.ToString());
                _client.Connect(new BluetoothAddress(_deviceAddress), BluetoothService.SerialPort);

                // Covers a Connect that returns without throwing yet leaves the client
                // unconnected.
                if (!_client.Connected)
                {
                    _logger.Info("Failed to connect to Amplifier, without any connect exception");
                    Close();
                    return false;
                }

                // With a 10 ms read timeout, a Read with nothing to receive soon fails; Read
                // catches that, logs it and returns 0.
                _client.GetStream().ReadTimeout = 10;
                _client.GetStream().WriteTimeout = 1000;
                _obtainDeviceName();
                int receiveBufferSize = 0;
                // Both buffer settings are optional: a missing or non-numeric value fails
                // TryParse, and the socket keeps its default size.
                if (Int32.TryParse(ConfigurationManager.AppSettings["BTReceiveBufferSize"], out receiveBufferSize))
                {
                    _client.Client.ReceiveBufferSize = receiveBufferSize;
                }

                int sendBufferSize = 0;
                if (Int32.TryParse(ConfigurationManager.AppSettings["BTSendBufferSize"], out sendBufferSize))
                {
                    _client.Client.SendBufferSize = sendBufferSize;
                }

                
                _logger.Info("BlueTooth Receive Buffer Size = " + _client.Client.ReceiveBufferSize);
                _logger.Info("BlueTooth Send Buffer Size = " + _client.Client.SendBufferSize);

                _logger.Info("Connected sucessfully");
                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Opening BluetoothConnection failed!", e);
                Close();

            }


            return false;
        }

        /// <summary>
        /// ConnectedAmpInfo is replaced only when the name lookup succeeds; on failure it keeps its
        /// earlier value, which is null if no lookup has ever worked.
        /// </summary>
        void _obtainDeviceName()
        {

            try
            {
                string name = _client.RemoteMachineName;
                ConnectedAmpInfo = new ConnectedAmplifierInfo();
                ConnectedAmpInfo.Name = name;

            }
            catch
            {
                _logger.Error("Unable to obtain device name");
            }


        }

        /// <summary>
        /// Nothing is sent to the device here; the call always reports success.
        /// </summary>
        public bool SetBaud(UInt32 baud)
        {
            return true;
        }

        /// <summary>
        /// Always returns true, even when _client is already null or closing throws.
        /// </summary>
        public bool Close()
        {
            if (_client != null)
            {

                _logger.Info("Closing Bluetooth connection." + _deviceAddress.ToString());

                try
                {
                    _client.Close();
                    _client.Dispose();
                    GC.Collect();
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to close Bluetooth", e);
                }

                // Nulling the client makes a second Close a no-op and makes IsOpened false.
                _client = null;
            }
            return true;


        }

        /// <summary>
        /// Polling helper: true only when the stream has bytes waiting.
        /// </summary>
        public bool WaitForRX()
        {
            if (_client == null)
            {
                return false;
            }
            if (!_client.Connected)
            {
                return false;
            }

            bool data = _client.GetStream().DataAvailable;
            if (!data)
            {
                // The 1 ms pause keeps a caller's polling loop from spinning at full speed while
                // idle.
                System.Threading.Thread.Sleep(1);
            }
            return data;
        }

        public bool IsOpened()
        {
            try
            {
                // Connected can throw once the client is disposed, so an exception is also read as
                // closed.
                return (_client != null && _client.Connected);
            }
            catch
            {
                return false;
            }

        }

        public UInt32 Read(byte[] buffer, UInt32 limit)
        {
            try
            {
                // Reads at most limit bytes into the start of buffer; the cast to int assumes
                // limit fits in Int32.
                return (UInt32)_client.GetStream().Read(buffer, 0, (int)limit);
            }
            catch (System.Exception e)
            {
                _logger.Error(e);
            }
            // Returned both for a failed read and when _client is null, since that null reference
            // is caught here too.
            return 0;
        }

        /// <summary>
        /// Always reports 0 bytes waiting; WaitForRX is the check that reads the stream.
        /// </summary>
        public UInt32 ReadDataWaiting()
        {
            return 0;
        }

        public UInt32 Write(byte[] data)
        {
            try
            {
                if (_client == null)
                {
                    return 0;
                }
                _client.GetStream().Write(data, 0, data.Length);
                // Success reports the full array length, because the stream writes everything or
                // throws.
                return (UInt32)data.Length;
            }
            catch (System.Exception e)
            {
                _logger.Error(e);
            }
            return 0;
        }

        public bool IsSerial()
        {
            return true;
        }


    }
}
