/*
 * Collects the MAC addresses of network adapters judged to be physical, in a preferred order.
 * GetLocalHostMACAddresses runs a fixed pipeline: list interfaces with a non-empty hardware
 * address, look up each one's PnP instance id in the registry, drop those without one, filter by
 * the Characteristics value of the matching registry entry, then sort so PCI Ethernet adapters
 * come first. Each stage catches and logs its own errors and keeps adapters rather than failing
 * the whole call. The protected virtual methods wrap the registry and interface access, so a
 * subclass can replace them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using log4net;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Класс адаптера
    /// </summary>
    public class Adapter
    {
        /// <summary>
        /// Имя адаптера
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// Идентификатор
        /// </summary>
        public String Id { get; set; }
        /// <summary>
        /// MAC адрес
        /// </summary>
        public String MAC { get; set; }
        /// <summary>
        /// Plug and Play 
        /// </summary>
        public string PnP { get; set; }
        /// <summary>
        /// Тип интерфейса(Ethrnet, Wi-fi итд)
        /// </summary>
        public InterfaceType InterfaceType { get; set; }

    }
    /// <summary>
    /// Класс, работающи с MAC адрессом
    /// </summary>
    public class MACAddress
    {
        private static ILog _logger = LogManager.GetLogger(typeof(MACAddress));

        #region Trace

        /// <summary>
        /// The header is written at Debug level but each adapter line at Info, so adapter details
        /// appear even when debug logging is off.
        /// </summary>
        private void _TraceAdapters(List<Adapter> macs, string header)
        {
            _logger.Debug(header);
            foreach (var m in macs)
            {
                _logger.Info(m.Name + " " + m.MAC + " " + m.Id + " " + m.PnP);
            }
        }

        #endregion
        
        /// <summary>
        /// Возвращает список MAC адресов физических адаптеров локальной машины
        /// </summary>
        /// <returns></returns>
        public List<string> GetLocalHostMACAddresses()
        {
            var macs = _GetValidNetworkInterfaces();
            _GetPnPInstanceID(macs);
            // Adapters with no PnP id found keep PnP null and are dropped here, before the
            // registry filter runs.
            macs = macs.Where(m => m.PnP != null && m.PnP.Length > 0).ToList();
            macs = _FilterOutVirtuals(macs);
            // _OrderAdapters sorts the list in place, so its return value is not needed.
            _OrderAdapters(macs);

            return macs.Select(m => m.MAC).ToList();
        }
        
        /// <summary>
        /// Возвращает список сетевых карт
        /// </summary>
        /// <returns></returns>
        protected virtual List<Adapter> _GetValidNetworkInterfaces()
        {
            var macs = new List<Adapter>();
            
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                try
                {
                    // Interfaces with an empty hardware address are skipped, and a failure on one
                    // interface is logged while the remaining interfaces are still read.
                    if (nic.GetPhysicalAddress().GetAddressBytes().Length != 0)
                    {
                        // MAC holds PhysicalAddress.ToString(), which is uppercase hex with no
                        // separators, e.g. 001A2B3C4D5E.
                        macs.Add(new Adapter { Name = nic.Name, Id = nic.Id, MAC = nic.GetPhysicalAddress().ToString(), InterfaceType = _GetInterfaceType(nic) });
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
            return macs;
        }

private InterfaceType _GetInterfaceType(NetworkInterface nic)
{
// All Ethernet variants map to InterfaceType.Ethernet, which _CompareAdapters uses to rank
// adapters; every other type except Wi-Fi becomes Other.
switch (nic.NetworkInterfaceType)
{
        case NetworkInterfaceType.Ethernet:
        case NetworkInterfaceType.Ethernet3Megabit:
        case NetworkInterfaceType.FastEthernetT:
        case NetworkInterfaceType.FastEthernetFx:
        case NetworkInterfaceType.GigabitEthernet:
            return InterfaceType.Ethernet;
        case NetworkInterfaceType.Wireless80211: return InterfaceType.Wifi;
        default: return InterfaceType.Other;
}
}
        
        private void _GetPnPInstanceID(List<Adapter> macs)
        {
            foreach (var m in macs)
            {
                try
                {
                    // Only a non-empty PnP id is stored; otherwise PnP stays null and the adapter
                    // is dropped later.
                    string property = _GetPNP(m.Id);
                    if (property != null && property.Length > 0)
                    {
                        m.PnP = property;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("PnpInstanceID error: ", e);
                }
            }
        }

        /// <summary>
        /// Возвращает PNP из реестра
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        protected virtual string _GetPNP(string id)
        {
            // The adapter's Id names the subkey; a missing key gives null and a missing value
            // gives an empty string, and both count as having no PnP id.
            var location = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + id + @"\Connection";
            var connection = Registry.LocalMachine.OpenSubKey(location, false);
            if (connection == null)
            {
                return null;
            }
            return connection.GetValue("PnpInstanceID", "").ToString();
        }

        /// <summary>
        /// Убирает виртуальные адаптеры по параметрам из реестра
        /// </summary>
        /// <returns></returns>
        private List<Adapter> _FilterOutVirtuals(List<Adapter> macs)
        {
            try
            {
                // If any exception escapes the filter, the unfiltered list is returned, so
                // filtering only narrows the result when it succeeds.
                return _GetFilteredAdapters(macs);
            }
            catch (Exception e)
            {
                _logger.Error("Global Characteristics error: ", e);
            }
            return macs;
        }
        
        /// <summary>
        /// Убирает из отобранных сетевых карт кроме предпочительных не физические
        /// </summary>
        /// <param name="macs"></param>
        /// <returns></returns>
        private List<Adapter> _GetFilteredAdapters(List<Adapter> macs)
        {
            var ret = new List<Adapter>();
            foreach (var a in macs)
            {
                try
                {
                    _CheckAdapters(a, ref ret);
                }
                catch (Exception e)
                {
                    _logger.Error("Local Characteristics error: ", e);
                    // When checking an adapter fails, the adapter is still kept unless one with
                    // the same Id (compared case-insensitively) was already added, so an error
                    // never removes an adapter.
                    if (ret.Count(r => string.Compare(r.Id, a.Id, true) == 0) == 0)
                    {
                        ret.Add(a);
                    }
                }

            }
            return ret;
        }

        /// <summary>
        /// Проверяет валидность адаптера
        /// </summary>
        /// <param name="a"></param>
        /// <param name="ret"></param>
        protected virtual void _CheckAdapters(Adapter a, ref List<Adapter> ret)
        {
            // Scans every subkey of this class key for the one whose NetCfgInstanceId matches the
            // adapter Id.
            var location = @"SYSTEM\CurrentControlSet\control\class\{4D36E972-E325-11CE-BFC1-08002BE10318}";
            RegistryKey network = Registry.LocalMachine.OpenSubKey(location, false);
            var added = false;
            foreach (var key in network.GetSubKeyNames())
            {
                if (_KeyFound(network, key, a))
                {
                    var ch = _GetSafeCharasteristics(network, key);
                    // A matched adapter is kept only if bit 0x0004 of Characteristics is set and
                    // bit 0x0001 is clear; e.g. 0x84 keeps it, while 0x05 or 0x01 drops it. Either
                    // way, the search stops at the first match.
                    if ((ch & 0x0004) == 0x0004 && (ch & 0x0001) != 0x0001)
                    {
                        ret.Add(a);
                    }
                    added = true;
                    break;
                }
            }
            // An adapter with no matching subkey is kept, so the filter only drops adapters it has
            // found in the registry.
            if (!added)
            {
                ret.Add(a);
            }
        }

        /// <summary>
        /// Проверка того, что найден подходящий ключ
        /// </summary>
        /// <param name="network"></param>
        /// <param name="key"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        protected virtual bool _KeyFound(RegistryKey network, string key, Adapter a)
        {
            try
            {
                // A subkey that cannot be opened or read is logged and treated as no match, so one
                // bad subkey does not stop the scan.
                return string.Compare((string)network.OpenSubKey(key, false).GetValue("NetCfgInstanceId", ""), a.Id, true) == 0;
            }
            catch (Exception e)
            {
                _logger.Error("_KeyFound error: ", e);
            }
            return false;
        }

        /// <summary>
        /// Безопасное получение ключа Caracteristics
        /// </summary>
        /// <param name="network"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private int _GetSafeCharasteristics(RegistryKey network, string key)
        {
            try
            {
                return _GetCharasteristics(network, key);
            }
            catch (Exception e)
            {
                _logger.Error("Getting Characteristics error: ", e);
            }
            // When Characteristics cannot be read, the fallback 0x04 passes the test in
            // _CheckAdapters, so the adapter is kept.
            return 0x04;
        }

        protected virtual int _GetCharasteristics(RegistryKey network, string key)
        {
            // A missing value returns the string default, and casting that string to int throws,
            // which sends control to the fallback in _GetSafeCharasteristics.
            return (int)network.OpenSubKey(key, false).GetValue("Characteristics", "");
        }

        /// <summary>
        /// Ордерирует адаптеры Pci адаптеры идут первыми
        /// Ehernet  идет первым из массива сетевых карт занесенных в реестр
        /// </summary>
        /// <param name="macs"></param>
        /// <returns></returns>
        private List<Adapter> _OrderAdapters(List<Adapter> macs)
        {
            try
            {
                // If the comparer throws, the error is logged and the list is returned in whatever
                // order Sort left it.
                macs.Sort(_CompareAdapters);
            }
            catch (Exception e)
            {
                _logger.Error("Order error: ", e);
            }
            return macs;
        }

        /// <summary>
        /// Метод устанавливает сравнение для сет. карт
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private int _CompareAdapters(Adapter x, Adapter y)
        {
            // The first rule that applies decides the order. Equal PnP ids (compared
            // case-insensitively) tie; a PCI Ethernet adapter on either side goes first; then any
            // PCI adapter; then an adapter whose PnP starts with ROOT goes last. For example, x =
            // PCI Wi-Fi and y = USB Ethernet gives -1, since y is not PCI.
            if (x != null && y != null && string.Compare(x.PnP, y.PnP, true) == 0)
            {
                return 0;
            }
            var xPci = x != null && x.PnP != null && x.PnP.Length >= 3 && string.Compare(x.PnP.Substring(0, 3), "PCI", true) == 0;
            bool xIsEthernet;
            var xRoot = x != null && x.PnP != null && x.PnP.Length >= 4 && string.Compare(x.PnP.Substring(0, 4), "ROOT", true) == 0;
           
            xIsEthernet = x.InterfaceType == InterfaceType.Ethernet;
            var yPci = y != null && y.PnP != null && y.PnP.Length >= 3 && string.Compare(y.PnP.Substring(0, 3), "PCI", true) == 0;
            var yRoot = y != null && y.PnP != null && y.PnP.Length >= 4 && string.Compare(y.PnP.Substring(0, 4), "ROOT", true) == 0;
            var yIsEthernet = y.InterfaceType == InterfaceType.Ethernet;
            if (xPci && xIsEthernet)
            {
                return -1;
            }
            if (yPci && yIsEthernet)
            {
                return 1;
            }
            if (xPci)
            {
                return -1;
            }
            if (yPci)
            {
                return 1;
            }
            if (xRoot)
            {
                return 1;
            }
            if (yRoot)
            {
                return -1;
            }
            return 0;
        }
    }
}
