/*
 * Names and recognises the "S.com" serial ports of the Stratus amplifier bracket, and defines the
 * event arguments used for Stratus port notifications.
 */
using System;
using System.Collections.Generic;

namespace VitalSignsCommon
{
    public class StratusVS
    {
        public static string StratusCM1_SerialPortBaseName { get { return "S.com"; } }

        /// <summary>
        /// Returns three fixed pairs of port name and description, from ("S.com1", "...Serial
        /// Port1") to ("S.com3", "...Serial Port3").
        /// </summary>
        public static List<Tuple<string, string>> GetStratusCM1_SerialPortNames()
        {
            string baseName = StratusCM1_SerialPortBaseName;
            string description = "Stratus Amplifier bracket Serial Port";
            return new List<Tuple<string, string>>() 
            { 
                new Tuple<string,string>(baseName +"1", description +"1"),
                new Tuple<string,string>(baseName +"2", description +"2"),
                new Tuple<string,string>(baseName +"3", description +"3"),
            };
        }

        public static bool IsStratusComPort(string portName)
        {
            if (portName != null && portName.StartsWith(StratusCM1_SerialPortBaseName))
                return true;

            return false;
        }

        /// <summary>
        /// Takes the number after the "S.com" prefix, e.g. "S.com2" gives 2; returns -1 for null,
        /// for names without the prefix, and when the rest is not an integer, as with "S.com" alone
        /// or "S.comA".
        /// </summary>
        public static int GetStratusPortNumber(string portName)
        {
            if (portName != null && portName.StartsWith(StratusCM1_SerialPortBaseName))
            {
                string numberString = portName.Substring(StratusCM1_SerialPortBaseName.Length);
                int number;
                if (Int32.TryParse(numberString, out number))
                    return number;
            }

            return -1;
        }

    }

    /// <summary>
    /// Carries one notification: its kind, a port number, serial settings and bytes to write; the
    /// class itself ties no field to a particular NotifyType.
    /// </summary>
    public class VS_StratusNotifyEventArgs : EventArgs
    {
        public enum StratusNotifyType
        {
            Invalid,
            SetPort,
            Write
        }

        public StratusNotifyType NotifyType { get; set; }
        public int SerialIOport { get; set; }
        public SerialIOsettings SerialIOsettings { get; set; }
        public byte[] WriteBuffer { get; set; }
    }
}
