/*
 * Picks which of an amplifier's up to four addresses (Eth0, Eth1, Usb, WiFi) a caller should try
 * next, and returns that address. On each call, GetIPaddress copies the connection's addresses
 * into per-link items. If any address changed, or 60 seconds or more passed since the previous
 * call, it restarts from the highest-priority valid link. Otherwise it stays on the current link
 * and, after enough calls, rotates to another valid one. Rotation favours links not yet tried
 * since the last reset, then the one tried longest ago.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.Utils;

namespace ralvaTra.Signum.Amplifiers
{
    public class StratusAmplifierConnectionHelper
    {

        protected static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(StratusAmplifierConnectionHelper));

        protected enum ConnectionType
        {
            None = 0,
            WiFi = 1,
            Eth0 = 2,
            Eth1 = 3,
            Usb = 4
        }

        /// <summary>
        /// Per-link state: the current address, whether it passed validation, and how often and
        /// when it was last handed out since the address changed or attempts were reset.
        /// </summary>
        protected class StratusAmplifierConnectionItem
        {

            public StratusAmplifierConnectionItem(ConnectionType tp)
            {
                ConnType = tp;
            }

            public ConnectionType ConnType { get; set; }
            public bool IsIPvalid { get; set; }
            public string IP { get; set; }
            public int AttemptCount { get; set; }
            public DateTime? LastAttempt { get; set; }

            /// <summary>
            /// Returns true only when the address actually differs. A change clears the attempt
            /// history, so the new address counts as untried. No change is logged when the previous
            /// address was still null.
            /// </summary>
            public bool UpdateIP(string ip)
            {
                if (IP != ip)
                {
                    if (IP != null)
                    {
                        _logger.Info(ConnType.ToString() + " IP address changed to: " + ip + " was: " + IP);
                    }

                    IP = ip;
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

        /// <summary>
        /// The list order is the priority: _GetBestConnection takes the first valid entry, and
        /// _GetNextConnection picks the first untried one in this order.
        /// </summary>
        protected List<StratusAmplifierConnectionItem> _items = new List<StratusAmplifierConnectionItem>
        { // caution: the order of these items is important.
            new StratusAmplifierConnectionItem(ConnectionType.Eth0),
            new StratusAmplifierConnectionItem(ConnectionType.Eth1),
            new StratusAmplifierConnectionItem(ConnectionType.Usb),
            new StratusAmplifierConnectionItem(ConnectionType.WiFi)
        };

        /// <summary>
        /// Starts at DateTime.MinValue, so the first call always meets the 60-second condition and
        /// selects the best link.
        /// </summary>
        protected DateTime _lastCalledTime;
        protected ConnectionType _lastConnectionType;
        /// <summary>
        /// Calls made on the current link; this is separate from each item's AttemptCount.
        /// </summary>
        protected int _attemptCount;

        public string GetIPaddress(ralvaTra.Signum.Data.AmplifierConnection connection)
        {
            if (connection == null)
            {
                _logger.Error("GetIPaddress - connection is null. This should never happen.");
                // Returns without changing any state.
                return "0.0.0.0";
            }

            ConnectionType newCon = _lastConnectionType;
            TimeSpan dif = DateTime.Now - _lastCalledTime;
            _lastCalledTime = DateTime.Now;
            // Example: only Eth0 and WiFi are valid. The first call picks Eth0, and calls 1 to 10
            // raise the counter to 10. Call 11 asks for the next link, gets WiFi because it has no
            // LastAttempt, and resets the counter to 1.
            if (_Update(connection) || dif >= TimeSpan.FromSeconds(60))
            {
                _ResetAttemptCounts();
                _attemptCount = 0;
                newCon = _GetBestConnection();
            }
            else
            {
                // The current connection is kept for about ten calls in a row before moving on;
                // once the counter reaches 10, every later call asks for the next connection.
                if (_attemptCount >= 10)
                {
                    ConnectionType tp = _GetNextConnection(newCon);
                    if (newCon != tp)
                    {
                        newCon = tp;
                    }
                }
            }

            if (newCon != _lastConnectionType)
            {
                _attemptCount = 0;
                _logger.Info("Try connecting to " + newCon.ToString() + " at IP: " + _GetIPaddress(newCon));
                _lastConnectionType = newCon;
            }

            _attemptCount++;

            var itm = _items.FirstOrDefault(i => i.ConnType == _lastConnectionType);
            itm?.CountTryAttempt();

            return _GetIPaddress(_lastConnectionType);
        }

        protected ConnectionType _GetBestConnection()
        {
            List<StratusAmplifierConnectionItem> ips = _MakeValidIP_List_InPriorityOrder();

            if (ips.Count <= 0)
            {
                return ConnectionType.None;
            }
            return ips[0].ConnType;
        }

        /// <summary>
        /// Excludes lastType. If no other valid link exists, it keeps lastType, so the call counter
        /// is not reset.
        /// </summary>
        protected ConnectionType _GetNextConnection(ConnectionType lastType)
        {
            List<StratusAmplifierConnectionItem> ips = _MakeValidIP_List_InPriorityOrder(lastType);

            if (ips.Count == 0) // not found a valid IP to try. Retry with the last one.
            {
                return lastType;
            }

            var noAttempts = ips.FirstOrDefault(v => !v.LastAttempt.HasValue);
            if (noAttempts != null)
            {
                return noAttempts.ConnType;
            }

            // Every remaining item has a LastAttempt here, so this picks the link tried longest
            // ago.
            return ips.OrderBy(v => v.LastAttempt).ToList()[0].ConnType;
        }

        private List<StratusAmplifierConnectionItem> _MakeValidIP_List_InPriorityOrder(ConnectionType except =ConnectionType.None)
        {
            List<StratusAmplifierConnectionItem> itms = new List<StratusAmplifierConnectionItem>();
            foreach (var itm in _items)
            {
                if (itm.IsIPvalid && itm.ConnType != except)
                {
                    itms.Add(itm); 
                }
            }

            return itms;
        }

        /// <summary>
        /// Uses |= rather than ||, so all four items are updated even after an earlier one reports
        /// a change. Address1 maps to Eth0, Address2 to Eth1, Address to WiFi and Address3 to Usb.
        /// </summary>
        protected bool _Update(ralvaTra.Signum.Data.AmplifierConnection connection)
        {
            bool retVal = false;

            retVal |= _items.First(i => i.ConnType == ConnectionType.Eth0).UpdateIP(connection.Address1);

            retVal |= _items.First(i => i.ConnType == ConnectionType.Eth1).UpdateIP(connection.Address2);

            retVal |= _items.First(i => i.ConnType == ConnectionType.WiFi).UpdateIP(connection.Address);

            retVal |= _items.First(i => i.ConnType == ConnectionType.Usb).UpdateIP(connection.Address3);

            return retVal;
        }

        protected void _ResetAttemptCounts()
        {
            foreach (var i in _items)
            {
                i.ResetAttemptCount();
            }
        }

        protected string _GetIPaddress(ConnectionType connectionType)
        {
            return _items.FirstOrDefault(i => i.ConnType == connectionType)?.IP ?? "0.0.0.0";
        }
    }
}
