/*
 * Builds the list of hardware signature strings that licence checks compare against. When the UWID
 * app setting is "1", the Windows ProductId read from the 64-bit registry view becomes the only
 * signature. Otherwise, or when that lookup fails or comes back empty, signatures are put together
 * from MAC addresses, processor id, fixed-disk serials and system UUID. GetHardwareStream returns
 * just the first entry of that list.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Microsoft.Win32;
using log4net;


namespace ralvaTra.Patient.Data
{

    /// <summary>
    /// Класс предстаавляет соой структуру данных для геенартора ключей
    /// </summary>
    public class HardwareStream : IHardwareStream
    {

        private static ILog _logger = LogManager.GetLogger(typeof(HardwareStream));

        /// <summary>
        /// Возвращает одну из аппаратных сигнатур. 
        /// </summary>
        /// <returns></returns>
        public string GetHardwareStream(bool simple = false)
        {
            // First() works because the list is never empty: every branch below adds at least one
            // entry, even when all of its parts are empty strings.
            return GetHardwareStreamArray(simple).First();
        }

        /// <summary>
        /// Возвращает список аппаратных сигнатур
        /// </summary>
        /// <returns></returns>
        public List<string> GetHardwareStreamArray(bool simple = false)
        {
            try
            {
                // Any exception in this block, such as a missing registry subkey, is logged, and
                // control falls through to the hardware-based signatures.
                if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["UWID"]) && System.Configuration.ConfigurationManager.AppSettings["UWID"].ToString() == "1")
                {
                    _logger.Info("Loading product id string");
                    var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    var productId = (string)key.OpenSubKey("SOFTWARE")
                                          .OpenSubKey("Microsoft")
                                          .OpenSubKey("Windows NT")
                                          .OpenSubKey("CurrentVersion")
                                          .GetValue("ProductId");
                    if (productId != null && !string.IsNullOrEmpty(productId.ToString()))
                    {
                        _logger.Info("Loading Windows Product Id: " + productId.ToString());
                        return new[] { productId.ToString() }.ToList();
                    }
                    
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            _logger.Debug("Loading hardware string");
            var macs = new MACAddress().GetLocalHostMACAddresses();

            var pId = "";
            var uuid = "";
            string[] diskDriveSerialNumber = { };
            // In simple mode with at least one MAC, the processor, disk and UUID lookups are
            // skipped and those parts stay empty, so each signature is just a MAC address.
            if (!simple || macs.Count == 0)
            {
                pId = HardwareIdentification.ProcessorId();
                diskDriveSerialNumber = HardwareIdentification.DiskDriveSerialNumber();
                uuid = HardwareIdentification.ComputerSystemProductUUID();
            }
            var ret = new List<string>();
            // Each signature is mac + pId + disk + uuid, with missing parts left out. For example,
            // 2 MACs and 3 disks give 6 strings, while no MACs and no disks give the single string
            // pId + uuid.
            if (macs.Count() == 0 && diskDriveSerialNumber.Count() == 0)
                ret.Add(pId + uuid);
            else if (macs.Count() == 0)
                foreach (var ds in diskDriveSerialNumber)
                    ret.Add(pId + ds + uuid);
            else if (diskDriveSerialNumber.Count() == 0)
                foreach (var mac in macs)
                    ret.Add(mac + pId + uuid);
            else
                foreach (var mac in macs)
                    foreach (var ds in diskDriveSerialNumber)
                        ret.Add(mac + pId + ds + uuid);

            return ret;
        }
        
    }
}
