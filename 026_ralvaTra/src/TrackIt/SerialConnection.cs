/*
 * Talks to the device over a serial port. The port is either the name given to the constructor or,
 * when that name is empty, each WMI-listed port whose PNP ID contains BTHENUM, tried in turn. Open
 * picks the candidates, _OpenTrackitOnPort configures and opens each one, and a searched port is
 * kept only if _CheckIfTrackitPort sees a heartbeat reply. Received data only signals
 * _dataReceived; callers then pull bytes with WaitForRX, ReadDataWaiting and Read. A failed
 * attempt ends in Close, which leaves _serialPort null.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;

namespace TrackIt
{
    /// <summary>
    /// Describes one candidate port. Open hands only DeviceID to the port; PNPDeviceID is used only
    /// to filter searched ports.
    /// </summary>
    public class COMPortInfo
    {
        public COMPortInfo(string port = "")
        {
            DeviceID = port;
        }
        public string Name { get; set; }
        public string DeviceID { get; set; }
        public string PNPDeviceID { get; set; }
    }

    public class SerialConnection : IDeviceCommunication
    {
        /// <summary>
        /// Set by the DataReceived handler and consumed by WaitForRX; because it resets
        /// automatically, one signal releases one wait.
        /// </summary>
        private readonly AutoResetEvent _dataReceived = new AutoResetEvent(false);
        private SerialPort _serialPort;
        /// <summary>
        /// Empty means search. Once a searched port answers, this holds its name, so a later Open
        /// tries only that port and skips the heartbeat check.
        /// </summary>
        private string _port;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SerialConnection));

        public SerialConnection(string port)
        {
            _port = port;
        }

        public bool Open()
        {
            bool isopen = false;
            var ports = new List<COMPortInfo>();
            if (_port.Length > 0)
            {
                ports.Add(new COMPortInfo(_port));
            }
            else
            {
                var searcher = new ManagementObjectSearcher("Select * from WIN32_SerialPort");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    var info = new COMPortInfo("");
                    info.Name = queryObj["Name"] as string;
                    info.DeviceID = queryObj["DeviceID"] as string;
                    info.PNPDeviceID = queryObj["PNPDeviceID"] as string;
                    ports.Add(info);
                }
                // In search mode only ports whose PNP device ID contains BTHENUM are tried.
                ports = ports.Where(x => x.PNPDeviceID.Contains("BTHENUM")).ToList();
            }
            // Tries candidates from the end of the list, removing each one, and stops at the first
            // that opens. For example, with COM3 and COM5 listed, COM5 is tried first. An empty
            // list returns false.
            while (!isopen && ports.Count > 0)
            {
                var item = ports.Last();
                isopen = _OpenTrackitOnPort(item.DeviceID);
                ports.Remove(item);
            }
            return isopen;
        }

        private bool _OpenTrackitOnPort(string port)
        {
            try
            {
                _serialPort = new SerialPort(port);
                _serialPort.BaudRate = 115200;
                _serialPort.Parity = Parity.None;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = StopBits.One;
                _serialPort.ReadTimeout = 1000;
                _serialPort.WriteTimeout = 1000;
                _serialPort.Open();
                // Sets dwMaxBaud to 230400 in the stream's private commProp field and writes
                // commProp back. The write-back matters if the field is a value type, because
                // GetValue then returns a boxed copy. If either field is missing, the null from
                // GetField throws, and the catch closes the port.
                var commProp = _serialPort.BaseStream.GetType().GetField("commProp", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_serialPort.BaseStream);
                commProp.GetType().GetField("dwMaxBaud", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(commProp, 230400);
                _serialPort.BaseStream.GetType().GetField("commProp", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_serialPort.BaseStream, commProp);
                // A searched port must answer the Trackit heartbeat. A named port is taken as
                // configured (the WiFENVEZA module on it does not speak the Trackit protocol).
                if (_port.Length == 0)
                    return _CheckIfTrackitPort();
                // A named port attaches the handler here; a searched port attaches it in
                // _CheckIfTrackitPort, and only after it is accepted.
                _serialPort.DataReceived += _serialPort_DataReceived;
                return true;
            }
            catch (Exception e)
            {
                // Close leaves _serialPort null, so IsOpened reports false after any failed
                // attempt.
                Close();
                _logger.Error(e);
            }
            return false;
        }

        private bool _CheckIfTrackitPort()
        {
            var heartbeat = HeartbeatSend.Packet;
            Write(heartbeat);
            // The DataReceived handler is not attached yet, so this call only waits up to one
            // second and its result is ignored; BytesToRead is checked either way.
            WaitForRX();
            int numBytes = _serialPort.BytesToRead;
            if (numBytes > 0)
            {
                var input = new byte[numBytes];
                numBytes = _serialPort.Read(input, 0, numBytes);
                // The loop stops one byte short of the end so that input[i + 1] exists, and the
                // first 0x1C decides the outcome. For example, 00 1C 68 is accepted at i = 1,
                // while 1C 10 1C 68 is rejected at i = 0.
                for (int i = 0; i < numBytes - 1; i++)
                {
                    if (input[i] == 0x1C)
                    {
                        if (input[i + 1] == 0x68)
                        {
                            _port = _serialPort.PortName;
                            _serialPort.DataReceived += _serialPort_DataReceived;
                            return true;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            // When there is no reply, or the reply lacks the byte pair, the port is closed so that
            // Open can move on to the next candidate.
            Close();
            return false;
        }

        private void _serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            _logger.Debug("Serial Port Error: " + e.EventType.ToString());
        }

        public bool SetBaud(uint baud)
        {
            try
            {
                // Pending input and output are discarded first, so bytes already in flight are
                // lost. The method returns true only if the port reports the new rate; a missing
                // port or a rejected rate is logged and gives false.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _serialPort.BaudRate = (int)baud;
                return _serialPort.BaudRate == (int)baud;
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return false;
        }

        /// <summary>
        /// With no port, this returns true at once. Otherwise the result is whether the port
        /// reports closed after Dispose, and _serialPort is cleared in every case.
        /// </summary>
        public bool Close()
        {
            if (_serialPort == null)
                return true;
            _serialPort.DataReceived -= _serialPort_DataReceived;
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
            }
            _serialPort.Dispose();
            var status = !_serialPort.IsOpen;
            _serialPort = null;
            return status;
        }

        private void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            _dataReceived.Set();
        }

        public bool WaitForRX()
        {
            // Returns true only if a signal arrives within 1000 ms and bytes are then waiting. The
            // wait consumes the signal.
            return _dataReceived.WaitOne(1000) && ReadDataWaiting() != 0;
        }

        public bool IsOpened()
        {
            return _serialPort != null && _serialPort.IsOpen;
        }

        /// <summary>
        /// Returns the number of bytes actually read, at most limit. If nothing arrives within the
        /// 1000 ms ReadTimeout, the exception is logged and the method returns 0, as it does for
        /// any other error.
        /// </summary>
        public UInt32 Read(byte[] buffer, UInt32 limit)
        {
            try
            {
                return (uint)_serialPort.Read(buffer, 0, (int)limit);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return 0;
        }

        public UInt32 ReadDataWaiting()
        {
            // This is not guarded, so it throws when no port is open.
            return (uint)_serialPort.BytesToRead;
        }

        /// <summary>
        /// Returns data.Length once the whole buffer is written, or 0 after logging an error,
        /// including a write that exceeds the 1000 ms WriteTimeout.
        /// </summary>
        public UInt32 Write(byte[] data)
        {
            try
            {
                _serialPort.Write(data, 0, data.Length);
                return (uint)data.Length;
            }
            catch (Exception e)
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
