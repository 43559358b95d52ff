/*
 * Holds the lock-guarded state of one connection to a CMS server, and decides from frame counts
 * what the caller should do next. CMS_State tracks the connect state, the parameter list received
 * from the server, a numeric status object built from that list, and the data codes a caller
 * wants. SubScribe records those codes, PrepareToSubScribe turns them into parameter entries,
 * SaveTunedParamId attaches the ids the server assigns, and FindTunedParameter maps incoming ids
 * back to entries. CMS_State_TxRxLogic tracks one outstanding request at a time. SetTX_REQ starts
 * the request, SetRX_RSP records the reply, and WhatToDoNext, polled with the current frame count,
 * turns this into a retry, a success, a lost connection or nothing. Frame counts are the only
 * clock either class uses.
 */
using System;
using System.Text;
using System.Collections.Generic;
using log4net;
using System.Linq;
using VitalSignsCommon;

namespace CMSData
{
    /// <summary>
    /// Fields are read and written under _lockThis. The monitor is reentrant, so methods that call
    /// each other while holding it, such as SetConnectState calling ClearParameters, do not block
    /// themselves.
    /// </summary>
    public class CMS_State
    {
        /// <summary>
        /// Server entries are appended by SaveServerList and emptied only by ClearParameters.
        /// </summary>
        private List<MECIF_SrvInfo> _mecifServerList { get; } = new List<MECIF_SrvInfo>();
        /// <summary>
        /// Full parameter list, built up by SaveParameterList. GetParametersList copies from it and
        /// FindParameterInParametersList searches it.
        /// </summary>
        private List<MECIF_ParListInfo> _parametersList { get; } = new List<MECIF_ParListInfo>();
        /// <summary>
        /// Rebuilt from _parametersList by CompleteParametersListReceived. Its NU_List is searched
        /// first when resolving subscriptions and tuned ids.
        /// </summary>
        private SpiNU_ParametersStatus _numericParametersStatus { get; } = new SpiNU_ParametersStatus();
        /// <summary>
        /// Data codes the caller wants. Unlike the other lists it survives ClearParameters, so the
        /// same codes can be subscribed again after a reconnect.
        /// </summary>
        private List<SpiDataCode> _requestedSubscriptionList { get; } = new List<SpiDataCode>();
        /// <summary>
        /// Copies of the entries resolved for the current subscription; these copies receive the
        /// server's TunedParamId. Empty means nothing has been prepared.
        /// </summary>
        private List<MECIF_ParListInfo> _subscribedToList { get; } = new List<MECIF_ParListInfo>();

        private static ILog _logger = log4net.LogManager.GetLogger(typeof(CMS_State));
        private object _lockThis = new object();

        private CMS_ConnectState _connectState;
        private bool _disconnectRequested;
        private bool _isSubscribed;
        /// <summary>
        /// Set by SubScribe when the wanted codes change while connected and subscribed. The caller
        /// reads and resets it through the get/set pair below.
        /// </summary>
        private bool _unSubscribeRequested;

        public CMS_State()
        {
            _disconnectRequested = false;
            _connectState = CMS_ConnectState.S00_NotConnected;
            _isSubscribed = _unSubscribeRequested = false;
        }
        /// <summary>
        /// Drops everything learned from the server and marks the state unsubscribed. It leaves
        /// untouched the connect state, both request flags and _requestedSubscriptionList.
        /// Exceptions are logged, not thrown.
        /// </summary>
        public void ClearParameters()
        {
            try
            {
                lock (_lockThis)
                {
                    _parametersList.Clear();
                    _mecifServerList.Clear();
                    _numericParametersStatus.Clear();
                    _subscribedToList.Clear();
                    _isSubscribed = false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in Clear.", ex);
            }
        }

        public CMS_ConnectState GetConnectState()
        {
            lock (_lockThis)
            {
                return _connectState;
            }
        }
        /// <summary>
        /// Returns the replaced state so the caller can see the transition. Clearing happens after
        /// the new state is stored and inside the same lock, so no reader sees the new state
        /// together with old parameters.
        /// </summary>
        public CMS_ConnectState SetConnectState(CMS_ConnectState newState, bool clearParameters = false)
        {
            lock (_lockThis)
            {
                CMS_ConnectState prevState = _connectState;
                _connectState = newState;
                if (clearParameters)
                {
                    ClearParameters();
                }
                return prevState;
            }
        }
        public bool GetDisconectedRequestedFlag()
        {
            lock (_lockThis)
            {
                return _disconnectRequested;
            }
        }
        public void SetDisconnectRequestedFlag(bool flag)
        {
            lock (_lockThis)
            {
                _disconnectRequested = flag;
            }
        }

        public UInt16 WindowSize { get; set; }

        /// <summary>
        /// Appends the first numServerInfo entries, so numServerInfo must not exceed the array
        /// length. Earlier entries stay until ClearParameters runs.
        /// </summary>
        public void SaveServerList(MECIF_SrvInfo[] serverInfo, int numServerInfo)
        {
            lock (_lockThis)
            {
                for (int i = 0; i < numServerInfo; i++)
                {
                    _mecifServerList.Add(serverInfo[i]);
                }
            }
        }

        /// <summary>
        /// Appends rather than replaces, so repeated calls accumulate. Only ClearParameters empties
        /// the list.
        /// </summary>
        public void SaveParameterList(List<MECIF_ParListInfo> parListInfo)
        {
            lock (_lockThis)
            {
                _parametersList.AddRange(parListInfo);
            }
        }

        /// <summary>
        /// Returns new entries made by the copy constructor, not the stored ones. Until the state
        /// is S13_Connected the result is empty, even if parameters have been saved.
        /// </summary>
        public List<MECIF_ParListInfo> GetParametersList()
        {
            List<MECIF_ParListInfo> retVal = new List<MECIF_ParListInfo>();
            try
            {
                lock (_lockThis)
                {
                    if (_connectState == CMS_ConnectState.S13_Connected)
                    {
                        foreach (MECIF_ParListInfo param in _parametersList)
                        {
                            retVal.Add(new MECIF_ParListInfo(param));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in GetParametersList.", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Should run after the last SaveParameterList call. It rebuilds the numeric status from
        /// everything collected so far, then logs every entry.
        /// </summary>
        public void CompleteParametersListReceived()
        {
            lock (_lockThis)
            {
                _numericParametersStatus.Build_NU_ParametersList(_parametersList);
                if (_parametersList != null)
                {
                    _logger.Info("CompleteParametersListReceived");
                    foreach (MECIF_ParListInfo param in _parametersList)
                    {
                        _logger.Info(param.ToString());
                    }
                }
            }
        }

        public void SetIsSubscribed()
        {
            lock (_lockThis)
            {
                _isSubscribed = true;
            }
        }
        /// <summary>
        /// True only when no subscription is active, at least one code is wanted and nothing has
        /// been prepared. PrepareToSubScribe fills _subscribedToList, so this turns false as soon
        /// as preparation finds one entry, before SetIsSubscribed is called. DetuneAllRspReceived
        /// empties the list again.
        /// </summary>
        public bool IsSubscribeNeeded()
        {
            lock (_lockThis)
            {
                return (!_isSubscribed) && (_requestedSubscriptionList.Count > 0) && (_subscribedToList.Count() == 0);
            }
        }

        public bool GetUnSubscribeRequestedFlag()
        {
            lock (_lockThis)
            {
                return _unSubscribeRequested;
            }
        }
        public void SetUnSubscribeRequestedFlag(bool flag)
        {
            lock (_lockThis)
            {
                _unSubscribeRequested = flag;
            }
        }

        /// <summary>
        /// Replaces the wanted codes only if the new list differs from the old one as a set.
        /// Example: old [HR, SaO2] and new [SaO2, HR] give two empty differences, so the method
        /// returns early. New [HR] leaves SaO2 in the second difference, so the list is replaced.
        /// Order and duplicates do not count as a difference.
        /// </summary>
        public void SubScribe(List<SpiDataCode> subscribeToList)
        {
            try
            {
                lock (_lockThis)
                {
                    var notAlreadyRequested =
                        subscribeToList
                        .Where(s1 => !(_requestedSubscriptionList.Any(s2 => s2 == s1)))
                        .ToList();
                    // Codes in the current request that the new list drops.
                    var notAlreadySubscribedTo =
                        _requestedSubscriptionList
                        .Where(s1 => !(subscribeToList.Any(s2 => s2 == s1)))
                        .ToList();
                    if (notAlreadyRequested.Count == 0 && notAlreadySubscribedTo.Count == 0)
                    {
                        return;
                    }

                    // A live subscription to the old codes has to be ended first, and this flag
                    // asks the caller to do it. Once DetuneAllRspReceived has emptied
                    // _subscribedToList, IsSubscribeNeeded turns true for the new codes.
                    if (_connectState == CMS_ConnectState.S13_Connected && _isSubscribed)
                    {
                        _unSubscribeRequested = true;
                    }
                    // When not connected, or not subscribed, the new codes are only stored; the
                    // next PrepareToSubScribe picks them up.
                    _requestedSubscriptionList.Clear();
                    _requestedSubscriptionList.AddRange(subscribeToList);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in SubScribe.", ex);
            }
        }

        /// <summary>
        /// Rebuilds _subscribedToList from the wanted codes and returns that same list instance, so
        /// the caller sees later changes made under the lock. Codes that match nothing are logged
        /// and left out, so the result may be shorter than the request or empty.
        /// </summary>
        public List<MECIF_ParListInfo> PrepareToSubScribe()
        {
            try
            {
                lock (_lockThis)
                {
                    _subscribedToList.Clear();
                    _isSubscribed = false;
                    foreach (var dataCode in _requestedSubscriptionList)
                    {
                        // First look in the NumericParms list
                        MECIF_ParListInfo param = null;
                        // A pair matches when its numeric value's DataType equals the code. Pairs
                        // whose SpiNU is null carry no DataType and are skipped.
                        SpiNU_Param_Pair nuParam =
                            _numericParametersStatus.NU_List.FirstOrDefault(nu =>
                            {
                                var nuData = nu.SpiNU;
                                if (nuData == null)
                                {
                                    return false;
                                }
                                return nuData.DataType == dataCode;
                            });
                        if (nuParam == null)
                        {
                            // Not found in NumericParameters
                            // Look in ParameterList instead
                            param = FindParameterInParametersList(dataCode);
                        }
                        else
                        {
                            // Use param from NumericParameters
                            param = nuParam.Param;
                        }
                        if (param != null)
                        {
                            // Stores a new object, so the TunedParamId that SaveTunedParamId
                            // writes later is set on this copy and not on the object held in
                            // _parametersList or NU_List.
                            _subscribedToList.Add(new MECIF_ParListInfo(param));
                        }
                        else
                        {
                            _logger.Warn("Subscribed to parameter not found: " + dataCode.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in PrepareToSubScribe.", ex);
            }
            return _subscribedToList;
        }
        /// <summary>
        /// Empties the subscribed copies and clears the subscribed flag. If codes are still wanted,
        /// this makes IsSubscribeNeeded true again.
        /// </summary>
        public void DetuneAllRspReceived()
        {
            lock (_lockThis)
            {
                _logger.Info("Unsubscribe to " + _subscribedToList.Count.ToString() + " parameters.");
                _isSubscribed = false;
                _subscribedToList.Clear();
            }
        }
        /// <summary>
        /// Maps a data code to one fixed source and channel combination and returns the first
        /// stored entry that matches. Returns null for a code not listed or when nothing matches.
        /// Every case requires ChannelNo 1 and message type TYP_SpiNU.
        /// </summary>
        public MECIF_ParListInfo FindParameterInParametersList(SpiDataCode dataCode)
        {
            MECIF_ParListInfo retVal = null;
            try
            {
                lock (_lockThis)
                {
                    switch (dataCode)
                    {
                        case SpiDataCode.HR:
                            retVal = _parametersList.FirstOrDefault(p =>
                                (p.SourceId == SpiSourceIds.SRC_HeartModule) && (p.SourceNo == 1) &&
                                (p.ChannelId == SpiChannelIds.CHA_HeartRate) && (p.ChannelNo == 1) &&
                                (p.MsgType == SpiMsgTypes.TYP_SpiNU)
                                );
                            break;
                        case SpiDataCode.PULSE:
                            retVal = _parametersList.FirstOrDefault(p =>
                                (p.SourceId == SpiSourceIds.SRC_HeartModule) && (p.SourceNo == 1) &&
                                (p.ChannelId == SpiChannelIds.CHA_PulseRate) && (p.ChannelNo == 1) &&
                                (p.MsgType == SpiMsgTypes.TYP_SpiNU)
                                );
                            break;
                        case SpiDataCode.SaO2:
                            retVal = _parametersList.FirstOrDefault(p =>
                                (p.SourceId == SpiSourceIds.SRC_SaO2) && (p.SourceNo == 1) &&
                                (p.ChannelId == SpiChannelIds.CHA_OxygenSatur) && (p.ChannelNo == 1) &&
                                (p.MsgType == SpiMsgTypes.TYP_SpiNU)
                                );
                            break;
                        case SpiDataCode.RESP:
                            retVal = _parametersList.FirstOrDefault(p =>
                                (p.SourceId == SpiSourceIds.SRC_Resp) && (p.SourceNo == 1) &&
                                (p.ChannelId == SpiChannelIds.CHA_RespDetect) && (p.ChannelNo == 1) &&
                                (p.MsgType == SpiMsgTypes.TYP_SpiNU)
                                );
                            break;
                        case SpiDataCode.NBP:
                            retVal = _parametersList.FirstOrDefault(p =>
                                (p.SourceId == SpiSourceIds.SRC_NBP) && (p.SourceNo == 1) &&
                                (p.ChannelId == SpiChannelIds.CHA_PressNum) && (p.ChannelNo == 1) &&
                                (p.MsgType == SpiMsgTypes.TYP_SpiNU)
                                );
                            break;
                        case SpiDataCode.T1:
                            retVal = _parametersList.FirstOrDefault(p =>
                                (p.SourceId == SpiSourceIds.SRC_Temp) && (p.SourceNo == 1) &&
                                (p.ChannelId == SpiChannelIds.CHA_Temp) && (p.ChannelNo == 1) &&
                                (p.MsgType == SpiMsgTypes.TYP_SpiNU)
                                );
                            break;
                        // T2 differs from T1 only by SourceNo 2 instead of 1.
                        case SpiDataCode.T2:
                            retVal = _parametersList.FirstOrDefault(p =>
                                (p.SourceId == SpiSourceIds.SRC_Temp) && (p.SourceNo == 2) &&
                                (p.ChannelId == SpiChannelIds.CHA_Temp) && (p.ChannelNo == 1) &&
                                (p.MsgType == SpiMsgTypes.TYP_SpiNU)
                                );
                            break;
                        // NBP, CPP, PAWP, ABP and PAP all use CHA_PressNum, so the source id and
                        // number are what separate them.
                        case SpiDataCode.CPP:
                            retVal = _parametersList.FirstOrDefault(p =>
                                (p.SourceId == SpiSourceIds.SRC_Cpp) && (p.SourceNo == 1) &&
                                (p.ChannelId == SpiChannelIds.CHA_PressNum) && (p.ChannelNo == 1) &&
                                (p.MsgType == SpiMsgTypes.TYP_SpiNU)
                                );
                            break;
                        case SpiDataCode.PAWP:
                            retVal = _parametersList.FirstOrDefault(p =>
                                (p.SourceId == SpiSourceIds.SRC_Wedge) && (p.SourceNo == 1) &&
                                (p.ChannelId == SpiChannelIds.CHA_PressNum) && (p.ChannelNo == 1) &&
                                (p.MsgType == SpiMsgTypes.TYP_SpiNU)
                                );
                            break;
                        case SpiDataCode.ABP:
                            retVal = _parametersList.FirstOrDefault(p =>
                                (p.SourceId == SpiSourceIds.SRC_InvPress) && (p.SourceNo == 1) &&
                                (p.ChannelId == SpiChannelIds.CHA_PressNum) && (p.ChannelNo == 1) &&
                                (p.MsgType == SpiMsgTypes.TYP_SpiNU)
                                );
                            break;
                        // PAP shares SRC_InvPress with ABP and is told apart only by SourceNo 2.
                        case SpiDataCode.PAP:
                            retVal = _parametersList.FirstOrDefault(p =>
                                (p.SourceId == SpiSourceIds.SRC_InvPress) && (p.SourceNo == 2) &&
                                (p.ChannelId == SpiChannelIds.CHA_PressNum) && (p.ChannelNo == 1) &&
                                (p.MsgType == SpiMsgTypes.TYP_SpiNU)
                                );
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in FindParameterInParametersList.", ex);
            }
            return retVal;
        }
        /// <summary>
        /// Matches on six identity fields but not on TunedParamId, so it matches whether or not an
        /// id has been set. Returns the stored copy itself, which lets SaveTunedParamId change it
        /// in place.
        /// </summary>
        public MECIF_ParListInfo FindSubscribedParameter(MECIF_ParListInfo param)
        {
            try
            {
                lock (_lockThis)
                {
                    return _subscribedToList.FirstOrDefault(s =>
                    (s.SourceId == param.SourceId) &&
                    (s.ChannelId == param.ChannelId) &&
                    (s.MsgType == param.MsgType) &&
                    (s.ChannelNo == param.ChannelNo) &&
                    (s.SourceNo == param.SourceNo) &&
                    (s.Layer == param.Layer)
                    );
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in FindSubscribedParameter.", ex);
                return null;
            }
        }
        /// <summary>
        /// For SINGLE_TUNE_RSP the ids go to the numeric status. Any other message type is handled
        /// as a multi-tune response, whose entries are matched against _subscribedToList. Returns
        /// true only if every response entry was found, so an empty rspList gives true and logs
        /// zero.
        /// </summary>
        public bool SaveTunedParamId(List<MECIF_ParListInfo> rspList, MECIF_req_rsp msgType)
        {
            try
            {
                lock (_lockThis)
                {
                    if (msgType == MECIF_req_rsp.SINGLE_TUNE_RSP)
                    {
                        return _numericParametersStatus.SaveTunedParamId(rspList);
                    }
                    // Else MULTI_TUNE_JOIN_RSP
                    StringBuilder sb = new StringBuilder("SaveTunedParamId - parameter(s) from " + msgType.ToString() + " not found in ParametersList\r\n");
                    bool allFound = true;
                    int found = 0;
                    foreach (var recParam in rspList)
                    {
                        // The lock in FindSubscribedParameter is taken again by the same thread,
                        // which the monitor allows.
                        MECIF_ParListInfo param = FindSubscribedParameter(recParam);
                        if (param != null)
                        {
                            param.TunedParamId = recParam.TunedParamId;
                            found++;
                        }
                        else
                        {
                            allFound = false;
                            sb.AppendLine(recParam.ToString());
                        }
                    }
                    _logger.Info("Subscribed to " + found.ToString() + " parameters.");
                    if (!allFound)
                    {
                        _logger.Warn(sb.ToString());
                    }
                    return allFound;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in SaveTunedParamId.", ex);
                return false;
            }
        }

        /// <summary>
        /// Maps a tuned id from the server back to its parameter. Subscribed copies are searched
        /// first and set isSubscribedTo to true; otherwise NU_List entries are searched and it is
        /// false. No match, or an exception, returns null with isSubscribedTo false.
        /// </summary>
        public MECIF_ParListInfo FindTunedParameter(out bool isSubscribedTo, UInt16 tunedParamId)
        {
            try
            {
                lock (_lockThis)
                {
                    // First look in the SubScribedToList
                    MECIF_ParListInfo retVal = null;
                    retVal = _subscribedToList.FirstOrDefault(p => (p.TunedParamId == tunedParamId));
                    if (retVal != null)
                    {
                        isSubscribedTo = true;
                        return retVal;
                    }
                    // Look in the NU_List instead
                    SpiNU_Param_Pair nuPair = _numericParametersStatus.NU_List.FirstOrDefault(p => (p.Param.TunedParamId == tunedParamId));
                    if (nuPair != null)
                    {
                        isSubscribedTo = false;
                        return nuPair.Param;
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.Error("Error in FindTunedParameter.", ex);
            }
            // The out parameter must be assigned on every path. This covers both no match and the
            // exception path.
            isSubscribedTo = false;
            return null;
        }

        /// <summary>
        /// Returns the stored numeric values themselves, in NU_List order, and skips pairs that
        /// have no value.
        /// </summary>
        public List<SpiNumericData> GetAllNumericParameters()
        {
            List<SpiNumericData> retVal = new List<SpiNumericData>();
            try
            {
                lock (_lockThis)
                {
                    foreach (SpiNU_Param_Pair pair in _numericParametersStatus.NU_List)
                    {
                        if (pair.SpiNU != null)
                        {
                            retVal.Add(pair.SpiNU);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in GetParametersList.", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Asks the numeric status for its next parameter repeatedly and returns the first one that
        /// is not in the subscription. Returns null when the status has none left, or when every
        /// candidate in the allowed tries was subscribed.
        /// </summary>
        public MECIF_ParListInfo GetNextParameterForUpdate(Int64 framecount)
        {
            try
            {
                lock (_lockThis)
                {
                    int exit = 0;
                    int exitMax = _numericParametersStatus.NU_List.Count + 1;
                    // exit is compared before it is incremented, so every value from 0 through
                    // exitMax runs. With 3 entries, exitMax is 4 and the status is asked at most 5
                    // times, which bounds the loop when every candidate is subscribed.
                    while (exit++ <= exitMax)
                    {
                        MECIF_ParListInfo spiNU_param = _numericParametersStatus.GetNextParameterForUpdate(framecount);
                        if (spiNU_param == null)
                        {
                            return null;
                        }
                        if (FindSubscribedParameter(spiNU_param) == null)
                        {
                            return spiNU_param;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in GetNextParameterForUpdate.", ex);
            }
            return null;
        }

        public bool SaveUpdatedParameter(SpiNumericData spiNU, MECIF_ParListInfo param)
        {
            lock (_lockThis)
            {
                return _numericParametersStatus.SaveUpdatedParameter(spiNU, param);
            }
        }

        /// <summary>
        /// Maps the detailed handshake state to a coarser status. All S02 to S12 steps count as
        /// Connecting and all U00 to U04 steps as Disconnecting. Any state not listed, such as
        /// S15_Error, yields NoChange.
        /// </summary>
        public static VS_StatusChanged ConvertConnectState(CMS_ConnectState state)
        {
            VS_StatusChanged retVal = VS_StatusChanged.NoChange;
            switch (state)
            {
                case CMS_ConnectState.S00_NotConnected:
                    retVal = VS_StatusChanged.NotConnected;
                    break;
                case CMS_ConnectState.S01_MirrorReqSent:
                    retVal = VS_StatusChanged.TryConnecting;
                    break;
                case CMS_ConnectState.S02_MirrorRspRcvd:
                case CMS_ConnectState.S03_DetuneAllReqSent:
                case CMS_ConnectState.S04_DetuneAllRspRcvd:
                case CMS_ConnectState.S05_DisconnectReqSent:
                case CMS_ConnectState.S06_DisconnectRspRcvd:
                case CMS_ConnectState.S07_DirectoryReqSent:
                case CMS_ConnectState.S08_DirectoryRspRcvd:
                case CMS_ConnectState.S09_ConnectParSrvReqSent:
                case CMS_ConnectState.S10_ConnectParSrvRspRcvd:
                case CMS_ConnectState.S11_ParListReqSent:
                case CMS_ConnectState.S12_ParListRspRcvd:
                    retVal = VS_StatusChanged.Connecting;
                    break;
                case CMS_ConnectState.S13_Connected:
                    retVal = VS_StatusChanged.Connected;
                    break;
                case CMS_ConnectState.U00_DisconnectRequested:
                case CMS_ConnectState.U01_DetuneAllReqSent:
                case CMS_ConnectState.U02_DetuneAllRspRcvd:
                case CMS_ConnectState.U03_DisconnectReqSent:
                case CMS_ConnectState.U04_DisconnectRspRcvd:
                    retVal = VS_StatusChanged.Disconnecting;
                    break;
                case CMS_ConnectState.U05_Disconnected:
                    retVal = VS_StatusChanged.Disconnected;
                    break;
            }
            return retVal;
        }
    }
    /// <summary>
    /// Tracks a single outstanding request: its type, the response it expects, the reply received,
    /// the frames at which each happened and how many times it was sent. Callers start a request
    /// with SetTX_REQ, feed replies through SetRX_RSP, and poll WhatToDoNext with the current frame
    /// count.
    /// </summary>
    public class CMS_State_TxRxLogic
    {
        private object _lockThis = new object();
        private static ILog _logger = log4net.LogManager.GetLogger(typeof(CMS_State_TxRxLogic));

        /// <summary>
        /// A request is outstanding from SetTX_REQ until a matching reply, or _Clear, resets
        /// _TX_REQ to UNDEFINED.
        /// </summary>
        private bool _isWaitingForResponse
        {
            get { return (_TX_REQ != MECIF_req_rsp.UNDEFINED); }
        }

        private bool _HasResponse
        {
            get { return (_RX_RSP != MECIF_req_rsp.UNDEFINED); }
        }

        /// <summary>
        /// An UNDEFINED expectation never matches, so when no response is expected every reply
        /// counts as wrong.
        /// </summary>
        private bool _IsExpectedRSP
        {
            get { return ((_ExpectedRSP != MECIF_req_rsp.UNDEFINED) && (_ExpectedRSP == _RX_RSP)); }
        }

        private MECIF_req_rsp _TX_REQ;
        private MECIF_req_rsp _ExpectedRSP;
        private MECIF_req_rsp _RX_RSP;
        private Int64 _TX_FrameCount;
        private Int64 _RX_FrameCount;
        /// <summary>
        /// Frame of the latest reply of any kind, tuned data included. The idle watchdog in
        /// WhatToDoNext measures silence from this frame.
        /// </summary>
        private Int64 _Last_RX_FrameCount;

        /// <summary>
        /// Number of sends of the current request. It is 1 after SetTX_REQ and is raised by each
        /// SetTX_Retry.
        /// </summary>
        private int _TX_Counter;

        /// <summary>
        /// Checks run in this order: the idle watchdog when nothing is outstanding, then reply
        /// handling, then the request timeout. An outstanding request with no reply that is at most
        /// 9 frames old gives DoNothing, and so does an exception.
        /// </summary>
        public CMS_LogicResult WhatToDoNext(CMS_ConnectState connectedState, Int64 currentFramecount)
        {
            try
            {
                lock (_lockThis)
                {
                    if (!_isWaitingForResponse)
                    {
                        // Runs only while connected and idle: more than 60 frames since the last
                        // reply means a lost connection. Example: last reply at 30 and current 91
                        // give 61, so the result is LostConnection. At current 90 the gap is 60
                        // and the result is DoNothing.
                        if ((currentFramecount - _Last_RX_FrameCount > 60) && (connectedState == CMS_ConnectState.S13_Connected))
                        {
                            _logger.Warn("Lost connection to CMS, no response received in the last 2 seconds. Connected state was: " + connectedState.ToString());
                            _Clear();
                            return CMS_LogicResult.LostConnection;
                        }
                        return CMS_LogicResult.DoNothing;
                    }
                    // Is waiting for response
                    if (_HasResponse)
                    {
                        if (!_IsExpectedRSP)
                        {
                            _logger.Warn("Unexpeced RSP - " + _GetResponseString());
                            // Only the reply is discarded. The request, its send frame and its
                            // counter stay, so the timeout keeps running from the original send.
                            _RX_RSP = MECIF_req_rsp.UNDEFINED;
                        }
                        else
                        {
                            // A matching reply ends the request. _Last_RX_FrameCount is kept, so
                            // the idle watchdog continues counting from this reply.
                            _TX_REQ = _ExpectedRSP = _RX_RSP = MECIF_req_rsp.UNDEFINED;
                            _TX_FrameCount = _RX_FrameCount = 0;
                            _TX_Counter = 0;
                            return CMS_LogicResult.RX_RightRSP;
                        }
                        return CMS_LogicResult.RX_WrongRSP;
                    }
                    // No RSP yet - has it been too long?
                    if (currentFramecount - _TX_FrameCount > 9)
                    {
                        // While a disconnect has been requested, the request stays pending with no
                        // retry.
                        if (connectedState == CMS_ConnectState.U00_DisconnectRequested)
                        {
                            return CMS_LogicResult.DoNothing;
                        }
                        // Relies on enum order. Any state at or beyond S15_Error, other than U00
                        // handled above, ends the thread.
                        if (connectedState >= CMS_ConnectState.S15_Error)
                        {
                            // DetuneAll & Disconnect not going to succeed if CMS is not responding
                            _logger.Warn("RX timeout waiting for DetuneAllRsp, CMS not responding and disconnect was requested.");
                            return CMS_LogicResult.ExitThread;
                        }
                        // The mirror request is retried without limit, ahead of the counter check.
                        if (connectedState == CMS_ConnectState.S01_MirrorReqSent)
                        {
                            return CMS_LogicResult.TX_Retry;
                        }
                        // The counter starts at 1 and each SetTX_Retry raises it, so the request
                        // is sent at most three times before the checks below give up.
                        if (_TX_Counter < 3)
                        {
                            _logger.Info("Retry TX - " + _TX_REQ.ToString());
                            return CMS_LogicResult.TX_Retry;
                        }
                        // A missing detune-all or disconnect reply moves on to the next state
                        // rather than ending as a lost connection.
                        if (connectedState == CMS_ConnectState.S03_DetuneAllReqSent)
                        {
                            _logger.Warn("Giving up waiting for DETUNE_ALL_RSP");
                            return CMS_LogicResult.SetNextConnectedState;
                        }
                        if (connectedState == CMS_ConnectState.S05_DisconnectReqSent)
                        {
                            _logger.Warn("Giving up waiting for DISCONNECT_RSP");
                            return CMS_LogicResult.SetNextConnectedState;
                        }
                        _logger.Warn("Lost connection. Connected state was: " + connectedState.ToString());
                        _Clear();
                        return CMS_LogicResult.LostConnection;
                    }
                    // Wait some more...
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error in WhatToDoNext.", ex);
            }
            return CMS_LogicResult.DoNothing;
        }

        /// <summary>
        /// Resets every field to its start value, including the watchdog frame. Callers already
        /// hold _lockThis.
        /// </summary>
        private void _Clear()
        {
            _TX_REQ = _ExpectedRSP = _RX_RSP = MECIF_req_rsp.UNDEFINED;
            _TX_FrameCount = _RX_FrameCount = 0L;
            _TX_Counter = 0;
            _Last_RX_FrameCount = 0L;
        }
        /// <summary>
        /// Starts a new request and forgets any earlier reply. The counter is 1 for this first
        /// send.
        /// </summary>
        public void SetTX_REQ(MECIF_req_rsp txREQ, Int64 framecount, MECIF_req_rsp expectedRSP)
        {
            lock (_lockThis)
            {
                _TX_REQ = txREQ;
                _TX_FrameCount = framecount;
                _ExpectedRSP = expectedRSP;
                _TX_Counter = 1;
                _RX_RSP = MECIF_req_rsp.UNDEFINED;
                _RX_FrameCount = 0;
            }
        }
        /// <summary>
        /// Follows a TX_Retry result. It restarts the timeout from the new frame and counts the
        /// send.
        /// </summary>
        public void SetTX_Retry(Int64 framecount)
        {
            lock (_lockThis)
            {
                _TX_Counter++;
                _TX_FrameCount = framecount;
            }
        }

        /// <summary>
        /// Stores the reply for the next WhatToDoNext call and also feeds the idle watchdog.
        /// </summary>
        public void SetRX_RSP(MECIF_req_rsp rxRSP, Int64 framecount)
        {
            lock (_lockThis)
            {
                _RX_RSP = rxRSP;
                _RX_FrameCount = _Last_RX_FrameCount = framecount;
            }
        }

        /// <summary>
        /// Tuned data does not answer a request, so it only refreshes the watchdog frame.
        /// </summary>
        public void SetTunedData_RX_RSP(Int64 framecount)
        {
            lock (_lockThis)
            {
                _Last_RX_FrameCount = framecount;
            }
        }

        /// <summary>
        /// Builds the log text for a reply. It reads fields without locking, and its caller
        /// WhatToDoNext already holds the lock.
        /// </summary>
        private string _GetResponseString()
        {
            try
            {
                string retVal = "Response to REQ (" + _TX_REQ.ToString() +
                    " {sent at:" + _TX_FrameCount.ToString() + "}" +
                    ") received " +
                    "{at:" + _RX_FrameCount.ToString() + "}" +
                    " (" + _RX_RSP.ToString() + ")";
                if (!_IsExpectedRSP)
                {
                    retVal = retVal + ", expected(" + _ExpectedRSP.ToString() + ")";
                }
                return retVal;
            }
            catch (Exception ex)
            {
                _logger.Error("Error in .", ex);
                return "";
            }
        }
    }
}
