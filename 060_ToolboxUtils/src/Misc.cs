/*
 * Static helpers for polar and Cartesian conversion, IPv4 addresses packed into 32 bits with the
 * first octet in the high byte, hex formatting of MAC addresses and byte arrays, and Wi-Fi signal
 * labels. GetIPaddress and GetIPaddressU32 reverse each other for valid addresses.
 * IsIPaddressValid relies on GetIPaddressU32 returning 0 for every parse failure.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Toolbox.Utils
{
    public static class Misc
    {
        public static readonly double SmallNumber = 4.94E-321;  // used when value is 0 to prevent log base 10 of zero
        public static readonly double RadToDeg = 180d / Math.PI;
        public static readonly double DegToRad = Math.PI / 180d;
        public static void CartToPolar(double x, double y, out double r, out double theta)
        {
            r = Math.Sqrt(Math.Pow(x, 2d) + Math.Pow(y, 2d));
            theta = 0;
            // Theta lands in [0, 2π). Atan only covers (-π/2, π/2), so quadrant IV adds 2π and x <
            // 0 adds π; for example, (-1, -1) gives π/4 + π = 5π/4. The origin leaves theta at 0.
            if(x > 0 && y >= 0)
                theta = Math.Atan(y / x);
            else if(x > 0 && y < 0)
                theta = Math.Atan(y / x) + 2 * Math.PI;
            else if(x < 0)
                theta = Math.Atan(y / x) + Math.PI;
            else if(x == 0 && y > 0)
                theta = Math.PI / 2;
            else if(x == 0 && y < 0)
                theta = 3 * Math.PI / 2;
        }

        /// <summary>
        /// Reverses CartToPolar, with theta in radians; any angle is accepted.
        /// </summary>
        public static void PolarToChart(double r, double theta, out double x, out double y)
        {
            x = r * Math.Cos(theta);
            y = r * Math.Sin(theta);
        }

        public static string GetIPaddress(uint ip)
        {
            byte ipbyte1 = (byte)(ip >> 24);
            byte ipbyte2 = (byte)((ip & 0x00ff0000) >> 16);
            byte ipbyte3 = (byte)((ip & 0x0000ff00) >> 8);
            byte ipbyte4 = (byte)(ip & 0x000000ff);

            return ipbyte1.ToString() + "." + ipbyte2.ToString() + "." + ipbyte3.ToString() + "." + ipbyte4.ToString();
        }

        public static uint GetIPaddressU32(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip))
                return 0;

            string[] iplist = ip.Split(new char[] { '.' });
            if (iplist.Length != 4)
                return 0;

            int[] octets = new int[4];

            for (int i = 0; i < 4; i ++)
            {
                // There must be exactly four parts, each an int from 0 to 255; any failure makes
                // the whole result 0.
                if (!Int32.TryParse(iplist[i], out octets[i]) || octets[i] < 0 || octets[i] > 255)
                    return 0;
            }

            int temp = (octets[0] << 24) | (octets[1] << 16) | (octets[2] << 8) | (octets[3]);

            return (uint)temp;
        }

        public static bool IsIPaddressValid(string ip)
        {
            uint val = GetIPaddressU32(ip);
            if (val == 0)
                return false;

            return true;
        }

        public static string GetMacAddress(byte[] mac)
        {
            string macAddr = "";

            for (int i = 0; i < mac.Length; i++)
            {
                // Bytes become lowercase hex pairs separated by colons, with none after the last;
                // {0x00, 0x1A} gives "00:1a", and an empty array gives "".
                macAddr += mac[i].ToString("x2");
                if (i < mac.Length -1)
                    macAddr += ":";
            }

            return macAddr;
        }

        public static string GetWifiSignalStrengthMeaning(int signal_dBm)
        {
            // from https://www.fccid.io/blog/2015-04-13-wi-fi-signal-how-many-bars/

            if (signal_dBm == 0)
                return "NoSignal";
            // Thresholds are tested from strongest downward, so each label covers the band down to
            // the next threshold; -55 fails > -50 but passes > -60 and returns "Good". Both 0 and
            // values at or below -90 return "NoSignal".
            if (signal_dBm > -30)
                return "Maximum";
            if (signal_dBm > -50)
                return "Excellent";
            if (signal_dBm > -60)
                return "Good";
            if (signal_dBm > -67)
                return "Reliable";
            if (signal_dBm > -70)
                return "NotStrong";
            if (signal_dBm > -80)
                return "Unreliable";
            if (signal_dBm > -90)
                return "ExtreamlyWeek";
            return "NoSignal";
        }

        public static string ByteArrayToString(byte[] ba, int offset = 0, int num_bytes = int.MaxValue)
        {
            // An offset equal to the length is an empty tail and returns ""; only a larger offset
            // triggers the debug assertion.
            if (offset == ba.Length)
                return "";

            if (offset > ba.Length)
            {
                Debug.Assert(false, "ByteArrayToString - parameters invalid");
                return "";
            }

            int size_available = ba.Length - offset;

            // num_bytes defaults to int.MaxValue, so by default the rest of the array is used. For
            // example, a 10-byte array with offset 4 and num_bytes 3 formats bytes 4 to 6 as three
            // "xx " groups, ending with a trailing space.
            int bytes2read = (num_bytes < size_available) ? num_bytes : size_available;

            int end = offset + bytes2read;

            int capacity = bytes2read * 3;  // 2 chars / byte + space
            StringBuilder hex = new StringBuilder(capacity);

            for (int i = offset; i < end; i++)
                hex.AppendFormat("{0:x2} ", ba[i]);

            return hex.ToString();
        }
    }
}
