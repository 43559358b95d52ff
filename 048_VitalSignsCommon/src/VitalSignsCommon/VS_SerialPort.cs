using log4net;
using System;
using System.IO.Ports;
using System.Text;
using Toolbox.Utils;


namespace VitalSignsCommon
{
    /// <summary>
    /// Encapsulation of serial IO to Vital Signs Amp
    /// </summary>
    public class VS_SerialPort
    {
        /// <summary>
        /// Nominal serial port (if not isStratusPort)
        /// </summary>
        protected SerialPort _serialPort = null;

        /// <summary>
        /// Nominal port name
        /// </summary>
        protected string _portName = null;

        /// <summary>
        /// SerialPort serial IO settings
        /// </summary>
        protected SerialIOsettings _serialIOsettings = null;

        /// <summary>
        /// Is Stratus port - used to determine whether to route to Stratus using
        /// NotifyEvent_PortOpenOrWrite event or nominal serial IO
        /// </summary>
        protected bool _isStratusPort = false;

        /// <summary>
        /// StratusVS indicates that it has received response from open
        /// </summary>
        protected bool _haveReceivedOpenPortResponse = false;

        /// <summary>
        /// Response received from StratusVS to the open port request
        /// </summary>
        protected bool _openPortResponse = false;

        /// <summary>
        /// Stratus RX buffer
        /// </summary>
        protected StratusRXbuffer _stratusRXbuffer = null;

        /// <summary>
        /// Forwarding event to transport Stratus over USB
        /// </summary>
        public event EventHandler<VS_StratusNotifyEventArgs> StratusNotifyEvent_PortOpenOrWrite;

        /// <summary>
        /// Port name (Stratus port name if Stratus port), null if no serial port
        /// </summary>
        public string PortName
        {
            get {
                // For Stratus, the name is the requested string, which StratusVS maps to a port
                // number.
                if (_isStratusPort)
                    return _portName;
                else if (_serialPort != null)
                    return _serialPort.PortName;
                else
                    return null;
            }
        }

        /// <summary>
        /// SerialPort constructor
        /// </summary>
        /// <param name="comPort">COM port name</param>
        /// <param name="serialIOsettings">serial IO settings</param>
        public VS_SerialPort(string comPort, SerialIOsettings serialIOsettings)
        {
            // If create with Stratus port then do USB comms
            if (StratusVS.IsStratusComPort(comPort))
            {
                // Stratus ports never create a SerialPort. All IO goes through events and the RX
                // buffer, so _serialPort stays null.
                _isStratusPort = true;
                _portName = comPort;
                _serialIOsettings = serialIOsettings;
                _stratusRXbuffer = new StratusRXbuffer();
            }
            // else create serial port object
            else
            {
                _isStratusPort = false;
                // The settings are copied into the port at construction, so later changes to
                // SerialIOsettings apply only to ports created afterwards.
                _serialPort = new SerialPort()
                {
                    PortName = comPort,
                    BaudRate = serialIOsettings.BaudRate,
                    Parity = serialIOsettings.Parity,
                    DataBits = serialIOsettings.DataBits,
                    StopBits = serialIOsettings.StopBits,
                    Handshake = serialIOsettings.Handshake,
                    DtrEnable = serialIOsettings.DtrEnable,
                    RtsEnable = serialIOsettings.RtsEnable,
                    ReadTimeout = serialIOsettings.ReadTimeout,
                    WriteTimeout = serialIOsettings.WriteTimeout,
                    Encoding = new ASCIIEncoding()
                };
            }
        }

        /// <summary>
        /// Serial port open
        /// </summary>
        public void Open()
        {
            _logger.Debug("Open port: " + PortName);
            if (_isStratusPort == true)
            {
                // A clone is sent so that an event subscriber holding the settings cannot see
                // later changes to the shared settings object.
                _NotifyOpenPort(Tools.Clone<SerialIOsettings>(_serialIOsettings));
            }
            else
            {
                // Closing first makes Open repeatable on the same object, as used when a lost port
                // is reopened.
                _serialPort.Close();
                _serialPort.Open();
            }
        }

        /// <summary>
        /// <para>Utility function to notify Stratus that port is opening.</para>
        /// </summary>
        /// <param name="serialIOsettings">Serial port settings (normally vital signs settings)</param>
        protected void _NotifyOpenPort(SerialIOsettings serialIOsettings)
        {
            VS_StratusNotifyEventArgs notifyArgs = new VS_StratusNotifyEventArgs();

            notifyArgs.NotifyType = VS_StratusNotifyEventArgs.StratusNotifyType.SetPort;
            notifyArgs.SerialIOport = StratusVS.GetStratusPortNumber(PortName);
            notifyArgs.SerialIOsettings = serialIOsettings;
            // The open request only raises an event. Success is reported later through
            // SetOpenStratusAmpPortResponse, not by this call.
            _StratusNotifyEventFwd(this, notifyArgs);
        }

        /// <summary>
        /// Port close
        /// </summary>
        public void Close()
        {
            _logger.Debug("Close port: " + PortName);
            // Clearing the response makes the next Stratus write resend the open request.
            _haveReceivedOpenPortResponse = false;
            _openPortResponse = false;

            if (_isStratusPort == true)
            {
                SerialIOsettings settings = Tools.Clone<SerialIOsettings>(_serialIOsettings);
                // A baud rate of 0 in the SetPort notification is how a Stratus port close is
                // signalled.
                settings.BaudRate = 0;
                _NotifyOpenPort(settings);
            }
            else
            {
                if (_serialPort != null)
                {
                    // The port object is kept, so Open can reopen it after Close.
                    _serialPort.Close();
                }
            }
        }
        
        /// <summary>
        /// Determine number of bytes available to read
        /// </summary>
        public int BytesToRead
        {
            get {
                if (_isStratusPort)
                    return _stratusRXbuffer.GetOffset();
                else
                    return _serialPort.BytesToRead;
            }
        }

        /// <summary>
        /// <para>Read data from Vital Signs</para>
        /// <para>If Stratus Amp route to Stratus VS listener</para>
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (_isStratusPort == true)
            {
                // route to rx buffer
                return _stratusRXbuffer.ReadFromBuffer(buffer, offset, count);
            }
            else
            {
                return _serialPort.Read(buffer, offset, count);
            }
        }

        /// <summary>
        /// <para>Write bytes to Vital Signs</para>
        /// <para>If Stratus Amp route to Stratus VS listener</para>
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public void Write(byte[] buffer, int offset, int count)
        {
            if (_isStratusPort == true)
            {
                // Check that we connected with a Stratus Amp
                if (_haveReceivedOpenPortResponse == false || _openPortResponse == false)
                {
                    _logger.Debug("Write - we don't have a response to open port - try open port again.");
                    _NotifyOpenPort(Tools.Clone<SerialIOsettings>(_serialIOsettings));
                }

                VS_StratusNotifyEventArgs notifyArgs = new VS_StratusNotifyEventArgs();
                notifyArgs.NotifyType = VS_StratusNotifyEventArgs.StratusNotifyType.Write;
                notifyArgs.SerialIOport = StratusVS.GetStratusPortNumber(PortName);
                // The bytes are copied so the caller can reuse its buffer after the event returns.
                notifyArgs.WriteBuffer = new byte[count];
                System.Buffer.BlockCopy(buffer, offset, notifyArgs.WriteBuffer, 0, count);
                _StratusNotifyEventFwd(this, notifyArgs);
            }
            else
            {
                _serialPort.Write(buffer, offset, count);
            }
        }

        /// <summary>
        /// Stratus response for call to open port interface to Stratus
        /// </summary>
        /// <param name="response"></param>
        public void SetOpenStratusAmpPortResponse(bool response)
        {
            _logger.Debug("SetOpenStratusAmpPortResponse - " + response.ToString());
            // The response can come from the USB side on another thread and is stored without a
            // lock.
            _haveReceivedOpenPortResponse = true;
            _openPortResponse = response;
        }

        /// <summary>
        /// Set recieved data from Stratus amp (forwarded to Stratus RX buffer class)
        /// </summary>
        /// <param name="buffer"></param>
        public void SetRecievedDataFromStratusAmp(byte[] buffer)
        {
            _stratusRXbuffer.AddToBuffer(buffer);
        }

        /// <summary>
        /// NotifyEvent_PortOpenOrOrWriteEvent  - to map to USB gui call
        /// </summary>
        /// <param name="e"></param>
        private void _StratusNotifyEventFwd(object sender, VS_StratusNotifyEventArgs e)
        {
            try
            {
                StratusNotifyEvent_PortOpenOrWrite?.Invoke(sender, e);
            }
            catch (Exception f)
            {
                _logger.Error("Unhandled Exception in StratusNotifyEvent handler", f);
            }
        }

        #region Logging

        /// <summary>
        /// Configure logging for this class and utilities
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(VS_SerialPort));

        #endregion

    }
}
