namespace ralvaTra.Signum.FileFormats.EDF.Trackit
{
    /// <summary>
    /// Collection of const-fields that are used in the TPU patientside.
    /// 
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Markerbyte at the beginning of packages sent from/to TPU
        /// </summary>
        public const byte SOP = 0x1C;
        /// <summary>
        /// Markerbyte at the end of packages sent from/to TPU
        /// </summary>
        public const byte EOP = 0x0D;
        /// <summary>
        /// Byte at index 3 in packages sent to TPU
        /// </summary>
        public const byte ENC = 0x20;
        /// <summary>
        /// Byte at index 3 in packages sent by TPU
        /// </summary>
        public const byte DENC = 0x30;
        /// <summary>
        /// Byte at index 4 in packages sent by TPU
        /// </summary>
        public const byte DD = 0x64;

        /// <summary>
        /// Single-letter and two-letter command bytes used as the fourth byte of outgoing packets;
        /// write packets built in EDFHeaderSend use WD.
        /// </summary>
        public const byte HB = 0x68;
        public const byte OD = 0x70;
        public const byte HD = 0x71;
        public const byte RD = 0x72;
        public const byte WD = 0x77;

        /// <summary>
        /// Reply codes for positive and negative acknowledgement.
        /// </summary>
        public const byte ACK = 0x61;
        public const byte NACK = 0x6E;

        // Package characteristics for send package from T3PU (In)
        /// <summary>
        /// Package-type, TPU Start/Stop data acquisition
        /// </summary>
        public const byte ACQUIRE = 0x01;
        /// <summary>
        /// Package-type, TPU Write Datetime
        /// </summary>
        public const byte DATETIME = 0x03;
        /// <summary>
        /// Package-type, TPU File-operation
        /// </summary>
        public const byte RECORD = 0x04;
        /// <summary>
        /// Package-type, TPU EDF-header
        /// </summary>
        public const byte MISC = 0x11;
        /// <summary>
        /// Package-type, TPU EDF-headerbox
        /// </summary>
        public const byte HEADBOX = 0x12;
        /// <summary>
        /// Package-type, TPU Request Settings
        /// </summary>
        public const byte SETTINGS = 0x13;
        /// <summary>
        /// Package-type, TPU Change speed
        /// </summary>
        public const byte FAST_BAUD = 0x17;

        // Package characteristics for receiving package from T3PU (Out)
        /// <summary>
        /// Package from TPU - Version
        /// </summary>
        public const byte VERSION = 0x00;
        /// <summary>
        /// Package from TPU - Check Battery
        /// </summary>
        public const byte BATTERY_STATUS = 0x01;
        /// <summary>
        /// Package from TPU - Check Bluetooth
        /// </summary>
        public const byte BT_STATUS = 0x08;
        /// <summary>
        /// Some outgoing and incoming codes share a value with another constant, for example
        /// CALIBRATION and BT_STATUS, IMPEDANCE and DATETIME_REQUEST, so the meaning depends on the
        /// packet direction and position.
        /// </summary>
        public const byte FRONT_PANEL_HEARTBEAT = 0x09;
        public const byte FRONT_PANEL_HEARTBEAT_B = 0x0a;
        public const byte NUMBER_ONGOINGS = 0x05;
        public const byte ONGOINGS_OFFSET = 0x06;
        /// <summary>
        /// Package from TPU - Z-Data
        /// </summary>
        public const byte IMPEDANCE = 0x07;
        /// <summary>
        /// Package from TPU - Calibration
        /// </summary>
        public const byte CALIBRATION = 0x08;
        /// <summary>
        /// Outgoing code with the same value as the EOP marker byte.
        /// </summary>
        public const byte TRACKIT_OFF = 0x0d;
        public const byte DATETIME_REQUEST = 0x07;

        // Header switch-case
        /// <summary>
        /// Package type, Header
        /// </summary>
        public const byte EDF_HEADER = 0x01;
        /// <summary>
        /// Package type, Attribute Label
        /// </summary>
        public const byte EDF_LABEL = 0x02;
        /// <summary>
        /// Package type, Attribute Transducer
        /// </summary>
        public const byte EDF_TRANS = 0x03;
        /// <summary>
        /// Package type, Attribute Dimension
        /// </summary>
        public const byte EDF_DIM = 0x04;
        /// <summary>
        /// Package type, Attribute Physcial Minimum
        /// </summary>
        public const byte EDF_PHYMIN = 0x05;
        /// <summary>
        /// Package type, Attribute Physcial Maximum
        /// </summary>
        public const byte EDF_PHYMAX = 0x06;
        /// <summary>
        /// Package type, Digital Minimum
        /// </summary>
        public const byte EDF_DIGMIN = 0x07;
        /// <summary>
        /// Package type, Atrribute Digital Maximum
        /// </summary>
        public const byte EDF_DIGMAX = 0x08;
        /// <summary>
        /// Package type, Attribute Prefilter
        /// </summary>
        public const byte EDF_PREFILTER = 0x09;
        /// <summary>
        /// Package type, Attribute Impedance LEDs
        /// </summary>
        public const byte IMP_LEDS = 0x17;
        /// <summary>
        /// Package type, Differential Amplifier Diagnostics
        /// </summary>
        public const byte DIAGNOSTICS = 0x19;
        
        // Signal switch-case
        /// <summary>
        /// Package type, Attribute Sample Rate
        /// </summary>
        public const byte EDF_SR = 0x0a;
        
        // File switch-case
        /// <summary>
        /// Package type, Reserved 2 for EDF Header
        /// </summary>
        public const byte EDF_RES2 = 0x0b;

        /// <summary>
        /// Package type, Partial EDF Header
        /// </summary>
        public const byte EDF_PART_HEADER = 0x0f;

        // TPU behaviour
        /// <summary>
        /// TPU Baudrate - 115200 bits per second
        /// </summary>
        public const uint BAUD_115200 = 0x01C200;
        /// <summary>
        /// TPU Baudrate - 230400 bits per second
        /// </summary>
        public const uint BAUD_230400 = 0x038400;
        /// <summary>
        /// TPU Baudrate - 460800 bits per second
        /// </summary>
        public const uint BAUD_460800 = 0x070800;
        /// <summary>
        /// TPU Baudrate - 921600 bits per second
        /// </summary>
        public const uint BAUD_921600 = 0x0E1000;

        /// <summary>
        /// Battery readings below this threshold are treated as low.
        /// </summary>
        public const int BATTERY_LOWER_LIMIT = 0x70; // 112
    }
}
