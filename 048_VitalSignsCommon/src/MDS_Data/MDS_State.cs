/*
 * Holds per-connection state shared between callers under one lock, _lockThis: the subscription
 * list, cached numeric parameters and wave specs, priority-list progress and the connect state.
 * SubScribe changes the list and clears the priority-list flags; IsSubscribeNeeded and then
 * GetSubscriptionList drive resubscription, and SaveUpdatedParameter both caches incoming values
 * and keeps the subscribed flag alive. Moving to Disconnected, COMMS_Lost or NotConnected through
 * SetConnectState clears cached data but keeps the subscription list, so the next connection
 * subscribes to the same codes.
 */
using IntelliVue;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VitalSignsCommon;

namespace MDS_Data
{
    public class MDS_State
    {
        /// <summary>
        /// The Used flags record whether the list holds numeric or wave codes; the Confirmed flags
        /// are set by ProcessPriorityListResult or the PriorityListCmdsSent setter.
        /// </summary>
        private bool _isPriorityListCmdsSent;
        private bool _isNuPriorityListUsed;
        private bool _isWavePriorityListUsed;

        private bool _isNuPriorityListConfirmed;
        private bool _isWavePriorityListConfirmed;
        private bool _isSubscribed;
        /// <summary>
        /// Refreshed by each SetIsSubscribed; it starts at default(DateTime), so the 5-second
        /// timeout in IsSubscribeNeeded is already past before the first call.
        /// </summary>
        private DateTime _lastSetIsSubscribedCall;
        /// <summary>
        /// Set when the list changes while subscribed, and by a reset; cleared only by
        /// GetSubscriptionList.
        /// </summary>
        private bool _isSubscriptionListChanged;

        private DateTime _timeOfLastError = DateTime.MinValue;
        private RemoteOpErrors _typeOfLastError = RemoteOpErrors.NONE;

        private bool _disconnectRequested;

        private MDS_ConnectState _connectState;
        private object _lockThis = new object();

        private static ILog _logger = LogManager.GetLogger(typeof(MDS_State));

        /// <summary>
        /// Codes currently wanted; a disconnect reset keeps this list.
        /// </summary>
        private List<SpiDataCode> _subscribedToList = new List<SpiDataCode>();
        /// <summary>
        /// Latest value per subscribed code, with at most one entry for each DataType.
        /// </summary>
        private List<SpiNumericData> _mdsParameters = new List<SpiNumericData>();
        private Dictionary<NuLabelId, WaveSpec> _waveSpecs = new Dictionary<NuLabelId, WaveSpec>();

        private CreateEventReport _mds_device_info;
        private ProductionSpecs _mds_prod_specs;

        public MDS_State()
        {
            _connectState = MDS_ConnectState.NotConnected;
            _disconnectRequested = false;
        }

        internal void MDS_ErrorNotify(RemoteOpErrors errorType)
        {
            lock (_lockThis)
            {
                _timeOfLastError = DateTime.UtcNow;
                _typeOfLastError = errorType;
            }
        }


        /// <summary>
        /// The setter writes the same value into both confirmed flags, so setting true makes
        /// IsPriorityListConfimed true at once and setting false clears confirmation.
        /// </summary>
        public bool PriorityListCmdsSent
        {
            get
            {
                lock (_lockThis)
                {
                    return _isPriorityListCmdsSent;
                }
            }
            set
            {
                lock (_lockThis)
                {
                    _isPriorityListCmdsSent = value;
                    _isNuPriorityListConfirmed = value;
                    _isWavePriorityListConfirmed = value;
                }
            }
        }

        /// <summary>
        /// False until the commands are marked as sent. When both kinds are used both must be
        /// confirmed; with neither used it falls through to the wave flag.
        /// </summary>
        public bool IsPriorityListConfimed
        {
            get
            {
                lock (_lockThis)
                {
                    if (_isPriorityListCmdsSent == false)
                    {
                        return false;
                    }

                    if (_isNuPriorityListUsed && _isWavePriorityListUsed)
                    {
                        return _isNuPriorityListConfirmed && _isWavePriorityListConfirmed;
                    }
                    else if (_isNuPriorityListUsed)
                    {
                        return _isNuPriorityListConfirmed;
                    }
                    else
                    {
                        return _isWavePriorityListConfirmed;
                    }
                }
            }
        }

        public bool IsSubscribed
        {
            get
            {
                lock (_lockThis)
                {
                    return _isSubscribed;
                }
            }
        }

        /// <summary>
        /// Called for each accepted parameter update through SaveUpdatedParameter; only the change
        /// from false to true is logged.
        /// </summary>
        public void SetIsSubscribed()
        {
            lock (_lockThis)
            {
                _lastSetIsSubscribedCall = DateTime.UtcNow;

                if (_isSubscribed == false)
                {
                    _logger.Info("Is subscribed to data flag changed from false to true");
                    _isSubscribed = true;
                }
            }
        }

        /// <summary>
        /// Has a side effect: more than 5000 ms since the last SetIsSubscribed drops _isSubscribed
        /// to false. Returns true only with a non-empty list and either no live subscription or a
        /// pending change, e.g. one listed code and no data for 6 s gives true.
        /// </summary>
        public bool IsSubscribeNeeded()
        {
            lock (_lockThis)
            {
                TimeSpan elapsed = (DateTime.UtcNow - _lastSetIsSubscribedCall);

                if (_isSubscribed && elapsed > TimeSpan.FromMilliseconds(5000))
                {
                    _logger.Info("Is subscribed to data flag changed from true to false");
                    _isSubscribed = false;
                }

                return _subscribedToList.Count > 0 && (!_isSubscribed || _isSubscriptionListChanged);
            }
        }

        /// <summary>
        /// added holds codes in the new list but not the current one, and removed holds the
        /// reverse; when both are empty the method returns early and leaves every flag as it was. A
        /// null list makes Where throw, which is caught and logged, leaving added and removed null.
        /// </summary>
        public void SubScribe(List<SpiDataCode> subscribeToList, out List<SpiDataCode> added, out List<SpiDataCode> removed)
        {
            added = null;
            removed = null;

            try
            {
                lock (_lockThis)
                {
                    added = subscribeToList.Where(s1 => _subscribedToList.Any(s2 => s2 == s1) == false).ToList();
                    removed = _subscribedToList.Where(s1 => subscribeToList.Any(s2 => s2 == s1) == false).ToList();

                    if (added.Count == 0 && removed.Count == 0)
                    {
                        return;
                    }

                    // When not connected or not yet subscribed, IsSubscribeNeeded already returns
                    // true through !_isSubscribed, so the change flag is only needed in this case.
                    if (_connectState == MDS_ConnectState.Connected && _isSubscribed)
                    {
                        _isSubscriptionListChanged = true;
                    }

                    _subscribedToList.Clear();
                    _subscribedToList.AddRange(subscribeToList);

                    // Drops cached values for unsubscribed codes so GetParameters no longer
                    // returns them.
                    foreach (SpiDataCode removedDataCode in removed)
                    {
                        _logger.Debug("Subscribe - removed item: " + removedDataCode.ToString());

                        SpiNumericData removedData = _mdsParameters.FirstOrDefault(p => p.DataType == removedDataCode);

                        if (removedData != null)
                        {
                            _logger.Debug("Removing item from _mdsParameters: " + removedDataCode.ToString());

                            int idx = _mdsParameters.IndexOf(removedData);

                            if (idx >= 0)
                            {
                                _mdsParameters.RemoveAt(idx);
                            }
                        }
                    }

                    // Codes below 0x20000 count as numeric and codes above it as wave; a code
                    // equal to 0x20000 sets neither flag.
                    _isNuPriorityListUsed = _subscribedToList.Any((d) => ((int)d < 0x20000)); ;
                    _isWavePriorityListUsed = _subscribedToList.Any((d) => ((int)d > 0x20000)); ;

                    // Clearing these keeps IsPriorityListConfimed false until the new lists are
                    // sent and confirmed.
                    _isPriorityListCmdsSent = false;
                    _isNuPriorityListConfirmed = false;
                    _isWavePriorityListConfirmed = false;

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Subscribe to data - list changed:");

                    foreach (var item in _subscribedToList)
                    {
                        sb.AppendLine(item.ToString());
                    }

                    _logger.Info(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in SubScribe.", ex);
            }
        }

        /// <summary>
        /// Returns a copy and clears the pending-change flag, so it belongs at the point where the
        /// list is actually sent after IsSubscribeNeeded returned true.
        /// </summary>
        public List<SpiDataCode> GetSubscriptionList()
        {
            lock (_lockThis)
            {
                List<SpiDataCode> list = new List<SpiDataCode>();

                list.AddRange(_subscribedToList);

                _isSubscriptionListChanged = false;

                return list;
            }
        }

        /// <summary>
        /// Confirms the list named by result.Attribute, and any other attribute changes nothing.
        /// Subscribed ids missing from the returned TextIdList are only logged as a warning; the
        /// list still counts as confirmed.
        /// </summary>
        public void ProcessPriorityListResult(PriorityListResult result)
        {
            lock (_lockThis)
            {
                if (result.Attribute == AttributeIDs.NOM_ATTR_POLL_NU_PRIO_LIST)
                {
                    _isNuPriorityListConfirmed = true;

                    List<NuLabelId> SubscribedToIds = MDS_Helpers.GetLabelIds(_subscribedToList, true);

                    foreach (uint labelIdVal in result.TextIdList)
                    {
                        NuLabelId labelId = (NuLabelId)labelIdVal;

                        if (SubscribedToIds.Any(nuLabelId => nuLabelId == labelId))
                        {
                            // Remove drops only the first matching id, so a duplicated id needs
                            // one match per copy.
                            SubscribedToIds.Remove(labelId);
                        }
                    }

                    if (SubscribedToIds.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("Numeric data that is subscribed to is not supported by this Philips Vital Signs Monitor, possible reason is that the module needed is not connected.");

                        foreach (NuLabelId nuLabelId in SubscribedToIds)
                        {
                            sb.AppendLine(nuLabelId.ToString());
                        }

                        _logger.Warn(sb.ToString());
                    }
                }
                else if (result.Attribute == AttributeIDs.NOM_ATTR_POLL_RTSA_PRIO_LIST)
                {
                    _isWavePriorityListConfirmed = true;

                    List<NuLabelId> SubscribedToIds = MDS_Helpers.GetLabelIds(_subscribedToList, false);

                    foreach (uint labelIdVal in result.TextIdList)
                    {
                        NuLabelId labelId = (NuLabelId)labelIdVal;

                        if (SubscribedToIds.Any(nuLabelId => nuLabelId == labelId))
                        {
                            SubscribedToIds.Remove(labelId);
                        }
                    }

                    if (SubscribedToIds.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("Wave data that is subscribed to is not supported by this Philips Vital Signs Monitor, possible reason is that the module needed is not connected.");

                        foreach (NuLabelId nuLabelId in SubscribedToIds)
                        {
                            sb.AppendLine(nuLabelId.ToString());
                        }

                        _logger.Warn(sb.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and stores nothing for a code that is not subscribed. Otherwise it
        /// refreshes the subscription timestamp, then updates the cached entry and returns the
        /// result of Update, or stores a copy and returns true. SetIsSubscribed takes the same lock
        /// again, which the lock statement allows on the same thread.
        /// </summary>
        public bool SaveUpdatedParameter(SpiNumericData nuData)
        {
            lock (_lockThis)
            {
                if (_subscribedToList.Any(s => s == nuData.DataType))
                {
                    SetIsSubscribed();

                    SpiNumericData found = _mdsParameters.FirstOrDefault(p => p.DataType == nuData.DataType);
                    if (found != null)
                    {
                        return found.Update(nuData);
                    }
                    else
                    {
                        _logger.Debug("_mdsParameters.Add - " + nuData.DataType.ToString());
                        _mdsParameters.Add(new SpiNumericData(nuData));
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Copies each entry, so callers cannot change the cached values through the returned list.
        /// </summary>
        public List<SpiNumericData> GetParameters()
        {
            lock (_lockThis)
            {
                List<SpiNumericData> parametersCopy = new List<SpiNumericData>();

                foreach (SpiNumericData mdsParameter in _mdsParameters)
                {
                    parametersCopy.Add(new SpiNumericData(mdsParameter));
                }

                return parametersCopy;
            }
        }

        /// <summary>
        /// The first spec for a label is stored as a copy, and later ones update that stored
        /// instance in place.
        /// </summary>
        public void AddOrUpdateWaveSpec(WaveSpec waveSpec)
        {
            if (_waveSpecs.ContainsKey(waveSpec.LabelId))
            {
                _waveSpecs[waveSpec.LabelId].Update(waveSpec);
            }
            else
            {
                WaveSpec copy = new WaveSpec(waveSpec);

                _waveSpecs.Add(copy.LabelId, copy);
            }
        }

        /// <summary>
        /// physioId is mapped to a label id through LabelIdLookup.Table; an unmapped id or a label
        /// with no stored spec gives null. The stored instance itself is returned, not a copy.
        /// </summary>
        public WaveSpec GetWaveSpec(AlertSource physioId)
        {
            WaveSpec waveSpec;
            NuLabelId labelId;

            if (LabelIdLookup.Table.TryGetValue(physioId, out labelId))
            {
                if (_waveSpecs.TryGetValue(labelId, out waveSpec))
                {
                    return waveSpec;
                }
            }
            return null;
        }

        internal void ResetDisconnect()
        {
            lock (_lockThis)
            {
                _disconnectRequested = false;
            }
        }

        internal void SetDisconnect()
        {
            lock (_lockThis)
            {
                _disconnectRequested = true;
            }
        }

        /// <summary>
        /// Any of the three down states clears cached data through _ResetStateData while the lock
        /// is still held.
        /// </summary>
        internal void SetConnectState(MDS_ConnectState connectState)
        {
            lock (_lockThis)
            {
                _connectState = connectState;

                if (connectState == MDS_ConnectState.Disconnected ||
                    connectState == MDS_ConnectState.COMMS_Lost ||
                    connectState == MDS_ConnectState.NotConnected)
                {
                    this._ResetStateData();
                }
            }
        }

        /// <summary>
        /// Must run under _lockThis, which its caller SetConnectState holds. Setting
        /// _isSubscriptionListChanged true and _isSubscribed false makes IsSubscribeNeeded return
        /// true whenever the list is non-empty.
        /// </summary>
        private void _ResetStateData()
        {
            _logger.Debug("_ResetStateData");

            _mds_device_info = null;
            _mds_prod_specs = null;
            _waveSpecs.Clear();
            _mdsParameters.Clear();
            _isSubscriptionListChanged = true;
            _isSubscribed = false;
            _lastSetIsSubscribedCall = DateTime.MinValue;
            _timeOfLastError = DateTime.MinValue;
            _typeOfLastError = RemoteOpErrors.NONE;
            // The used flags follow the subscription list, which a reset keeps.
            _isPriorityListCmdsSent = false;
            _isNuPriorityListConfirmed = _isWavePriorityListConfirmed = false;
        }

        internal MDS_ConnectState GetConnectState()
        {
            lock (_lockThis)
            {
                return _connectState;
            }
        }

        /// <summary>
        /// Compares the enum values as ints: true only when a disconnect was requested and the
        /// state ranks below Disconnected, so the request stops counting once the state is at or
        /// above that rank.
        /// </summary>
        internal bool IsDisconnectRequested()
        {
            lock (_lockThis)
            {
                return (_disconnectRequested && (int)_connectState < (int)MDS_ConnectState.Disconnected);
            }
        }

        /// <summary>
        /// Any state without a case in the switch maps to NoChange.
        /// </summary>
        public static VS_StatusChanged ConvertConnectState(MDS_ConnectState state)
        {
            VS_StatusChanged connectState = VS_StatusChanged.NoChange;

            switch (state)
            {
                case MDS_ConnectState.NotConnected:
                    {
                        connectState = VS_StatusChanged.NotConnected;
                        break;
                    }
                case MDS_ConnectState.Connected:
                    {
                        connectState = VS_StatusChanged.Connected;
                        break;
                    }

                case MDS_ConnectState.DisconnectRequested:
                    {
                        connectState = VS_StatusChanged.Disconnecting;
                        break;
                    }

                case MDS_ConnectState.Disconnected:
                    {
                        connectState = VS_StatusChanged.Disconnected;
                        break;
                    }

                case MDS_ConnectState.COMMS_Lost:
                    {
                        connectState = VS_StatusChanged.COMMS_Lost;
                        break;
                    }
            }

            return connectState;
        }

        /// <summary>
        /// Stored under the lock and set back to null by _ResetStateData.
        /// </summary>
        public void SetDeviceInfo(CreateEventReport mds_device_info)
        {
            lock (_lockThis)
            {
                _mds_device_info = mds_device_info;
            }
        }

        public void SetProductionSpecs(ProductionSpecs prod_specs)
        {
            lock (_lockThis)
            {
                _mds_prod_specs = prod_specs;
            }
        }
    }
}
