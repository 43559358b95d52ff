/*
 * Reads machine identifiers from the registry and WMI: the machine GUID, processor id, baseboard
 * serial, fixed-disk serials and system product UUID. All lookups except the machine GUID go
 * through _GetWMIProperty. That method returns the first non-null value of a property across the
 * instances of a Win32_ class and falls back to an empty string when nothing matches or an error
 * occurs. Results are cached in static fields, but an empty result counts as not yet loaded, so a
 * failed lookup is tried again on the next call.
 */
using System;
using System.Linq;
using System.Management;
using System.Collections.Generic;
using Microsoft.Win32;
using log4net;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Класс представляте средства для идентификации аппаратной части сервера
    /// </summary>
    public class HardwareIdentification
    {
        private static ILog _logger = LogManager.GetLogger(typeof(HardwareIdentification));

        private static string _processorId = string.Empty;
        private static string _boardSN = string.Empty;
        private static string[] _diskSN = { };
        private static string _computerUUID = string.Empty;

        public static string GetMachineGuid()
        {
            string location = @"SOFTWARE\Microsoft\Cryptography";
            var key = Registry.LocalMachine.OpenSubKey(location, false);

            // Hyphens are removed so the GUID comes back as bare hex, and a missing MachineGuid
            // value gives an empty string through the default argument.
            return key.GetValue("MachineGuid", "").ToString().Replace("-", "");
        }
        public static string ProcessorId()
        {
            if (_processorId.Length == 0)
            {
                _processorId = _GetWMIProperty("Processor", "ProcessorId");
            }
            return _processorId;
        }

        public static string BoardSerialNumber()
        {
            if (_boardSN.Length == 0)
            {
                _boardSN = _GetWMIProperty("BaseBoard", "SerialNumber");
            }
            return _boardSN;
        }

        public static string[] DiskDriveSerialNumber()
        {
            if (_diskSN.Length == 0)
            {
                int cnt = 0;
                var s = string.Empty;
                var fetchedList = new List<string>();

                // Drives are probed by index (PHYSICALDRIVE0, 1, 2 …), limited to fixed hard
                // disks, and probing stops at the first index that returns no serial. For example,
                // drives 0 and 1 found with 2 empty gives two serials, while an empty result at
                // index 1 would also hide drive 2.
                while (!string.IsNullOrEmpty(s = _GetWMIProperty(string.Format(@"DiskDrive where DeviceID='\\\\.\\PHYSICALDRIVE{0}' and MediaType='Fixed hard disk media'", cnt++), "SerialNumber")))
                {
                    fetchedList.Add(s);
                }
                if (fetchedList.Count > 0)
                {
                    // Sorting makes the order independent of probe order, so callers that join
                    // serials into strings get the same result on every run; if nothing is found,
                    // _diskSN stays empty and the probe runs again on the next call.
                    _diskSN = fetchedList.OrderBy(sn => sn).ToArray();
                }
            }
            return _diskSN;
        }

        public static string ComputerSystemProductUUID()
        {
            if (_computerUUID.Length == 0)
            {
                _computerUUID = _GetWMIProperty("ComputerSystemProduct", "UUID");
            }
            // The cache keeps the raw UUID, and hyphens are stripped on each return.
            return _computerUUID.Replace("-", ""); ;
        }
        
        private static string _GetWMIProperty(string className, string propName)
        {
            try
            {
                // Create a management object searcher object
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_" + className);

                // Go through each of the hardware object
                foreach (ManagementObject hardware in searcher.Get())
                {
                    // Look up the value of the property, or "" if not found
                    if (hardware[propName] != null)
                    {
                        // The method returns at the first instance whose property is non-null, so
                        // on a machine with several instances only one value is reported.
                        return hardware[propName].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return "";
        }
        
    }
}
