/*
 * Tracks the IPv4 addresses of four named network interfaces (eth0, eth1, usb0, wlan0) and picks
 * which one to try next when connecting. Updates arrive as a list or as a NetworkStatusInfo and go
 * through ConnectionItem.UpdateIP, which marks each address valid or invalid via
 * Misc.IsIPaddressValid. In GetIPaddress, 60 seconds or more since its last call means a restart
 * from the highest-priority valid interface. A shorter gap means a rotation to another valid
 * interface, preferring untried ones and then the one tried longest ago. A USB-only flag narrows
 * every choice to usb0.
 */
using log4net;
using SelraLor.Packets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SelraLor
{
    public class ConnectionHelper
    {
        protected static ILog _logger = LogManager.GetLogger(typeof(ConnectionHelper));

        /// <summary>
        /// The list order is the priority used by _GetBestConnection and by the rotation. Each item
        /// starts with a null, invalid IP and no attempts, so nothing can be chosen until an update
        /// supplies a valid address.
        /// </summary>
        protected List<ConnectionItem> _items = new List<ConnectionItem>() {   //this order defines wired, wireless lan default order
                    new ConnectionItem(EthernetType.eth0){ },
                    new ConnectionItem(EthernetType.eth1){ },
                    new ConnectionItem(EthernetType.usb0){ },
                    new ConnectionItem(EthernetType.wlan0){ },
                };

        protected bool _isRestrictConnectionToUsbOnly; //look for amplifier USB-connection first and only that one
        /// <summary>
        /// Starts at DateTime.MinValue, so the first GetIPaddress call sees far more than 60
        /// seconds passed and picks the best connection.
        /// </summary>
        protected DateTime _lastCalledTime;
        protected EthernetType _lastConnectionType = EthernetType.none; //last connection used if more than one in _items

        public bool UpdateIPlist(List<IPaddrAndType> ip_list, bool isRestrictConnectionToUsbOnly)
        {
            try
            {
                // A changed address and a flipped USB-only flag both count as an update. The flag
                // is stored before _GetBestConnection runs, so the new choice honours it.
                bool isUpdated = _Update(ip_list) | (_isRestrictConnectionToUsbOnly != isRestrictConnectionToUsbOnly);
                _isRestrictConnectionToUsbOnly = isRestrictConnectionToUsbOnly;
                if (isUpdated)
                {
                    // Any change restarts the rotation: attempt history is cleared and the
                    // preferred interface is recomputed, which gives none if no address is valid.
                    _ResetAttemptCounts();
                    _lastConnectionType = _GetBestConnection();
                }
                return isUpdated;
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateIPlist failed. Error: ", ex);
            }
            return false;
        }

        /// <summary>
        /// Update _items IP sets from NetworkStatusPacket.
        /// </summary>
        public bool UpdateIPlist(NetworkStatusInfo nw_info)
        {
            bool isUpdated = false;
            try
            {
                _logger.Info("UpdateIPlist from NetworkStatusPacket - " + nw_info);

                // Unrecognised names map to none and are skipped. Unlike the list overload, this
                // one does not reset attempts or reselect _lastConnectionType. If one entry
                // throws, the changes already made stay and the accumulated result is returned.
                foreach (var net_info in nw_info.network_infos)
                {
                    EthernetType tp = _GetTypeFromName(net_info.GetName());
                    string ip = net_info.GetIP();
                    if (tp != EthernetType.none)
                    {
                        isUpdated |= _Update(tp, ip);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateIPlist failed. Error: ", ex);
            }
            return isUpdated;
        }

        /// <summary>
        /// Next available IP based on last used and timepassed since last call.
        /// </summary>
        public IPaddrAndType GetIPaddress()
        {
            try
            {
                EthernetType curType = _lastConnectionType;
                var timePassed = DateTime.Now - _lastCalledTime;
                _lastCalledTime = DateTime.Now;

                // Example: with eth0 and wlan0 valid, a first call returns eth0. A call 5 seconds
                // later rotates to the untried wlan0, and one 5 seconds after that returns to
                // eth0, whose attempt is now the oldest.
                if (timePassed >= TimeSpan.FromSeconds(60))
                {   //make a new suggestion from priority order
                    _ResetAttemptCounts();
                    curType = _GetBestConnection();
                }
                else
                {
                    curType = _GetNextConnection(curType);
                }

                if (curType != _lastConnectionType)
                {
                    _lastConnectionType = curType;
                }
                // Recording the attempt on the stored item is what lets _GetNextConnection later
                // rank candidates by LastAttempt.
                var ci = _items.FirstOrDefault(i => i.Type == _lastConnectionType);
                ci?.CountTryAttempt();

                return _items.First(i => i.Type == _lastConnectionType);
            }
            catch (Exception ex)
            {
                _logger.Error("GetIPaddress failed. Error: ", ex);
            }
            return new IPaddrAndType() { Type = EthernetType.none, IP = "0.0.0.0" };
        }

        public string GetIPlistString()
        {
            try
            {
                StringBuilder sb = new StringBuilder("(");
                foreach (var item in _items)
                {
                    sb.Append(string.Format("{0} {1}, ", item.Type, item.IP));
                }
                sb.Remove(sb.Length - 2, 2);
                sb.Append(")");
                return sb.ToString();
            }
            catch (Exception ex)
            {
                _logger.Error("GetIPlistString failed. Error: ", ex);
            }
            return "";
        }

        public EthernetType GetBestConnection()
        {
            try
            {
                return _GetBestConnection();
            }
            catch (Exception ex)
            {
                _logger.Error("GetBestConnection failed. Error: ", ex);
            }
            return EthernetType.none;
        }

        /// <summary>
        /// Returns a new object with the item's values, or null for a type not in the list,
        /// including none.
        /// </summary>
        public IPaddrAndType GetConnection(EthernetType type)
        {
            var item = _items.FirstOrDefault((i) => i.Type == type);
            if (item != null)
            {
                return new IPaddrAndType() { Type = item.Type, IP = item.IP };
            }
            return null;
        }

        /// <summary>
        /// First valid connection in priority order. If none is valid return none.
        /// </summary>
        protected EthernetType _GetBestConnection()
        {
            var list = _MakeValidIP_List_InPriorityOrder();
            if (list.Count <= 0) return EthernetType.none;
            return list[0].Type;
        }

        /// <summary>
        /// Candidates are the valid interfaces other than lastType. If only lastType is valid, or
        /// USB-only mode is on, the current choice is kept.
        /// </summary>
        protected EthernetType _GetNextConnection(EthernetType lastType)
        {
            var list = _MakeValidIP_List_InPriorityOrder(lastType);
            if (list.Count == 0 || _isRestrictConnectionToUsbOnly)
            {
                return lastType;
            }

            var item = list.FirstOrDefault(v => v.LastAttempt == null);
            if (item != null) return item.Type;

            // No candidate is untried at this point, so every LastAttempt has a value and the
            // earliest one wins.
            var itemMin = list.OrderBy(v => v.LastAttempt).ToList();  //return the oldest attempt
            return itemMin[0].Type;
        }

        /// <summary>
        /// In USB-only mode the except argument is ignored: the result is usb0 alone when its
        /// address is valid, otherwise empty.
        /// </summary>
        protected List<ConnectionItem> _MakeValidIP_List_InPriorityOrder(EthernetType except = EthernetType.none)
        {
            var list = new List<ConnectionItem>();
            if (_isRestrictConnectionToUsbOnly)
            {
                var valid = _items.FirstOrDefault(i => i.Type == EthernetType.usb0 && i.IsIPvalid);
                if (valid != null) list.Add(valid);
                return list;
            }

            foreach (var item in _items)
            {
                if (item.IsIPvalid && item.Type != except)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Update list. Returns true if there are updates.
        /// </summary>
        protected bool _Update(List<IPaddrAndType> ip_list)
        {
            bool isUpdated = false;
            foreach (var item in ip_list)
            {
                isUpdated |= _Update(item.Type, item.IP);
            }
            return isUpdated;
        }

        protected bool _Update(EthernetType type, string ip)
        {
            // Types not present in _items, such as none, are ignored and count as no change.
            var item = _items.FirstOrDefault((i) => i.Type == type);
            if (item != null)
            {
                return item.UpdateIP(ip);
            }
            return false;
        }

        protected void _ResetAttemptCounts()
        {
            foreach (var item in _items)
            {
                item.ResetAttemptCount();
            }
        }

        protected string _GetIPaddress(EthernetType type)
        {
            var item = _items.FirstOrDefault((i) => i.Type == type);
            if (item != null)
            {
                return item.IP;
            }
            return "0.0.0.0";
        }

        /// <summary>
        /// Exact, case-sensitive match on the interface name; anything else, including null, gives
        /// none.
        /// </summary>
        protected EthernetType _GetTypeFromName(string name)
        {
            if (name == "eth0") return EthernetType.eth0;
            if (name == "eth1") return EthernetType.eth1;
            if (name == "usb0") return EthernetType.usb0;
            if (name == "wlan0") return EthernetType.wlan0;
            return EthernetType.none;
        }


        /// <summary>
        /// Local class to keep suggestions from in order
        /// </summary>
        protected class ConnectionItem : IPaddrAndType
        {
            public ConnectionItem(EthernetType tp)
            {
                Type = tp;
            }

            public bool IsIPvalid { get; set; }
            public int AttemptCount { get; set; }
            public DateTime? LastAttempt { get; set; }

            /// <summary>
            /// Only a change of the string counts. It revalidates the address and clears the
            /// attempt history so the new address is treated as untried. Replacing the initial null
            /// IP writes no log entry.
            /// </summary>
            public bool UpdateIP(string new_ip)
            {
                if (IP != new_ip)
                {
                    if (IP != null)
                    {
                        _logger.Info($"{Type} IP address changed to: {new_ip} was: {IP}");
                    }
                    IP = new_ip;
                    IsIPvalid = Misc.IsIPaddressValid(IP);
                    AttemptCount = 0;
                    LastAttempt = null;
                    return true;
                }
                return false;
            }

            public void CountTryAttempt()
            {
                AttemptCount++;
                LastAttempt = DateTime.Now;
            }

            public void ResetAttemptCount()
            {
                AttemptCount = 0;
                LastAttempt = null;
            }
        }


    }    
}
