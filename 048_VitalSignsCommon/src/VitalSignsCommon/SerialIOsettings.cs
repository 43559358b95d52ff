using System.IO.Ports;
using System.Runtime.Serialization;

namespace VitalSignsCommon
{
    /// <summary>
    /// <para>Class containing all the serial IO settings that will be used - nomince defaults to 38400,
    /// so is a member SerialIOsettings and can be changed to support (VS, NIRS)</para>
    /// <para>All Vital Signs controls use No Parity, 8-data bits, one stop bit, no handshaking,
    /// not DTR nor RTS enables.  Hence this is the default (current as of 2015)</para>
    /// <para>Changing to a new serial parametersl - make sure to set them before opening serial port.
    /// If serial port is open, close it and re-open it</para>
    /// </summary>
    [DataContract]
    public class SerialIOsettings
    {
        /// <summary>
        /// Constructor to set nominal default as specified above
        /// </summary>
        public SerialIOsettings()
        {
            // the following parameters won't be changeable in any 
            // supported Vital Signs amp configuration in the field
            // no time/resource to make dynamic
            BaudRate = 38400;
            // These defaults give 38400 baud, 8 data bits, no parity and no handshake. A change
            // only affects ports created after it is made.
            Parity = Parity.None;
            DataBits = 8;
            // StopBits.One is used because SerialPort rejects StopBits.None when it is assigned.
            StopBits = StopBits.One;
            Handshake = Handshake.None;
            DtrEnable = false;
            RtsEnable = false;
            // Timeouts are in milliseconds. A read or write that exceeds 500 ms makes Base mark
            // the port as lost.
            ReadTimeout = 500; 
            WriteTimeout = 500;
        }

        /// <summary>
        /// <para>BaudRate the serial port works at</para>
        /// <para>Nominal value 38400 but can be changed by higher layers</para>
        /// </summary>
        [DataMember]
        public int BaudRate { get; set; }

        /// <summary>
        /// Either SerialPortNone, SerialPortOdd, SerialPortEven, SerialPortMark, SerialPortSpace
        /// </summary>
        [DataMember]
        public Parity Parity { get; set; }

        /// <summary>
        /// Bits per byte
        /// </summary>
        [DataMember]
        public int DataBits { get; set; }

        /// <summary>
        /// Either SerialPortNone, SerialPortOne, SerialPortTwo, SerialPortOne5
        /// </summary>
        [DataMember]
        public StopBits StopBits { get; set; }

        /// <summary>
        /// Handshake setting
        /// </summary>
        [DataMember]
        public Handshake Handshake { get; set; }

        /// <summary>
        /// If pin is needed set it
        /// </summary>
        [DataMember]
        public bool DtrEnable { get; set; }

        /// <summary>
        /// If pin is needed set it
        /// </summary>
        [DataMember]
        public bool RtsEnable { get; set; }

        /// <summary>
        /// Read timeout for  serial port
        /// </summary>
        [DataMember]
        public int ReadTimeout { get; set; }

        /// <summary>
        /// Write timeout for  serial port
        /// </summary>
        [DataMember]
        public int WriteTimeout { get; set; }

        /// <summary>
        /// Make a readable table of the serial settings
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return
                "BaudRate: " + BaudRate.ToString() +
                ", DataBits: " + DataBits.ToString() +
                ", Parity: " + Parity.ToString() +
                ", StopBits: " + StopBits.ToString() +
                ", Handshake: " + Handshake.ToString() +
                ", DtrEnable: " + DtrEnable.ToString() +
                ", RtsEnable: " + RtsEnable.ToString() +
                ", ReadTimeout: " + ReadTimeout.ToString() + 
                ", WriteTimeout: " + WriteTimeout.ToString();
        }
    }
}
