/*
 * Finds Bluetooth devices whose names contain a given hint, matching without regard to case. The
 * results can be filtered to devices that accept a serial-port connection, and devices can be
 * paired with Windows serial ports through WMI. Errors are logged rather than thrown, so callers
 * always get an array, possibly empty or partial.
 */
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;

namespace TrackIt
{
    public class BluetoothUtils
    {

        private static readonly ILog _logger = LogManager.GetLogger(typeof(BluetoothUtils));

        /// <summary>
        /// A device is returned only if a test connection to its serial-port service succeeds, so
        /// each returned device was reachable at scan time.
        /// </summary>
        public static BluetoothDeviceInfo[] EnumeratePairedConnectedDevices(string friendlyNameHint)
        {

            List<BluetoothDeviceInfo> res = new List<BluetoothDeviceInfo>();
            try
            {


                using (BluetoothClient client = new BluetoothClient())
                {
                    BluetoothDeviceInfo[] infos = client.DiscoverDevices().ToArray<BluetoothDeviceInfo>();

                    foreach (var info in infos)
                    {
                        // An empty hint matches every device; a null hint throws, and the outer
                        // catch then returns what has been gathered, which is empty.
                        if (info.DeviceName.ToLower().Contains(friendlyNameHint.ToLower()))
                        {
                            _logger.Debug("Found device with name: " + info.DeviceName);

                            try
                            {
                                using (BluetoothClient testClient = new BluetoothClient())
                                {
                                    // If Connect throws, the Add is skipped and the catch logs the
                                    // device, so unreachable devices drop out.
                                    testClient.Connect(info.DeviceAddress, BluetoothService.SerialPort);
                                    res.Add(info);

                                    testClient.Close();

                                }

                                // The half-second pause runs only after a successful probe, since
                                // a failed Connect jumps straight to the catch.
                                Thread.Sleep(500);

                            }
                            catch (Exception e)
                            {
                                _logger.Error("Failed connecting to device. Probably not in range or not turned on", e);
                            }



                        }
                    }

                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return res.ToArray();

        }


        /// <summary>
        /// Name filter only, with no connection test, so it returns faster than the
        /// paired-and-connected scan.
        /// </summary>
        public static BluetoothDeviceInfo[] EnumerateKnownDevices(string friendlyNameHint)
        {

            List<BluetoothDeviceInfo> res = new List<BluetoothDeviceInfo>();
            try
            {
                using (BluetoothClient client = new BluetoothClient())
                {
                    var devices = client.DiscoverDevices().ToArray<BluetoothDeviceInfo>();
                    for (int i = 0; i < devices.Length; i++)
                    {
                        BluetoothDeviceInfo bti = devices[i];
                        if (bti.DeviceName.ToLower().Contains(friendlyNameHint.ToLower()))
                        {
                            res.Add(bti);
                        }
                    }


                    // Normal exit; the return after the catch is reached only on an exception and
                    // gives the matches found so far.
                    return res.ToArray();
                }



            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return res.ToArray();

        }

        /// <summary>
        /// Pairs each device with the DeviceID (such as COM3) of every serial port whose
        /// PNPDeviceID contains that device's address text.
        /// </summary>
        public static Tuple<BluetoothDeviceInfo, string>[] MapBluetoothToCOMPort(BluetoothDeviceInfo[] infos)
        {
            List<Tuple<BluetoothDeviceInfo, string>> res = new List<Tuple<BluetoothDeviceInfo, string>>();
            try
            {
                // Queries the Win32_SerialPort WMI class, so this works only on Windows.
                ManagementObjectSearcher mos = new ManagementObjectSearcher(new SelectQuery("Win32_SerialPort"));

                foreach (ManagementObject mo in mos.Get())
                {
                    var d = mo.GetPropertyValue("DeviceID");
                    var pnpDevId = mo.GetPropertyValue("PNPDeviceID");

                    foreach (var info in infos)
                    {
                        // Comparison is lower-cased on both sides. A port whose PNPDeviceID is
                        // null throws here, ending the scan with the pairs found so far.
                        if (pnpDevId.ToString().ToLower().Contains(info.DeviceAddress.ToString().ToLower()))
                        {
                            res.Add(new Tuple<BluetoothDeviceInfo, string>(info, d.ToString()));
                            // Each port maps to at most one device, but a device can appear once
                            // for each matching port.
                            break;
                        }

                    }


                }
            }
            catch (Exception e)
            {

                _logger.Error(e);

            }


            return res.ToArray();
        }


    }
}
