/*
 * Runs the serial link to a monitor on two loops: a write loop and a read loop. The write loop is
 * a state machine. From NotConnected or COMMS_Lost it sends an association request and enters
 * Connecting. It then waits for the MDS create event that the read loop hands over through
 * _pendingMdsCreate, replies, and becomes Connected, where it sends the priority lists once and an
 * extended poll each second. The read loop assembles frames, stamps _lastRxTicks and parses each
 * message, updating the shared _mdsState and turning poll results into SpiNumericData events.
 * Outgoing payloads are built big-endian byte by byte and wrapped by _MakeFrame.
 */
using IntelliVue;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using VitalSignsCommon;

namespace MDS_Data
{
    /// <summary>
    /// Philips IntelliVue MP series over the MIB/RS232 Data Export protocol: association, MDS
    /// create event, priority lists and a numerics extended poll once a second.
    /// </summary>
    public class MDS_Comms : VitalSignsDeviceIObase, IVitalSignsDevice
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MDS_Comms));

        /// <summary>
        /// Shared by both loops and the public API. The connect state lives here, so each loop pass
        /// reads it afresh instead of caching it.
        /// </summary>
        protected MDS_State _mdsState = new MDS_State();

        /// <summary>
        /// The write loop sleeps 32 ms per pass, so polls go out on the first pass at least 1000 ms
        /// after the previous one.
        /// </summary>
        private const int PollPeriodMs = 1000;
        /// <summary>
        /// How long Connecting waits for the MDS create event before falling back to NotConnected.
        /// The request is then resent on the next pass.
        /// </summary>
        private const int AssociationTimeoutMs = 5000;
        /// <summary>
        /// Receive silence longer than this while Connected moves the state to COMMS_Lost, which
        /// the write loop treats like NotConnected and re-associates.
        /// </summary>
        private const int CommsLostTimeoutMs = 10000;

        /// <summary>
        /// Held as ticks in a long so Interlocked.Read and Exchange can share it between the two
        /// loops. It starts at construction time.
        /// </summary>
        private long _lastRxTicks = DateTime.UtcNow.Ticks;
        /// <summary>
        /// Copied from every non-association message and echoed in each remote operation header. It
        /// stays 0 until the first such message.
        /// </summary>
        private ushort _contextId;
        /// <summary>
        /// Post-incremented per set and poll. It wraps from 65535 to 0 in the default unchecked
        /// context.
        /// </summary>
        private ushort _invokeId;
        private ushort _pollNumber;
        /// <summary>
        /// Replaced by the write loop from the subscription list and read by the read loop to
        /// filter poll results. Only the reference is swapped, never the list contents.
        /// </summary>
        private List<SpiDataCode> _polledCodes = new List<SpiDataCode>();
        /// <summary>
        /// Single-slot handoff from the read loop to the write loop. Both sides use
        /// Interlocked.Exchange, so a report is taken exactly once.
        /// </summary>
        private CreateEventReport _pendingMdsCreate;

        // Fixed parts of the association request and release request (session and presentation
        // layers), as the Data Export protocol defines them.
        private static readonly byte[] _aarqSessionData = { 0x05, 0x08, 0x13, 0x01, 0x00, 0x16, 0x01, 0x02, 0x80, 0x00, 0x14, 0x02, 0x00, 0x02 };
        /// <summary>
        /// Copied unchanged into the presentation part between its length indicator and the user
        /// info in _MakeAssociationRequest.
        /// </summary>
        private static readonly byte[] _aarqPresentation =
        {
            0x31, 0x80, 0xA0, 0x80, 0x80, 0x01, 0x01, 0x00, 0x00, 0xA2, 0x80, 0xA0, 0x03, 0x00, 0x00, 0x01,
            0xA4, 0x80, 0x30, 0x80, 0x02, 0x01, 0x01, 0x06, 0x04, 0x52, 0x01, 0x00, 0x01, 0x30, 0x80, 0x06,
            0x02, 0x51, 0x01, 0x00, 0x00, 0x00, 0x00, 0x30, 0x80, 0x02, 0x01, 0x02, 0x06, 0x0C, 0x2A, 0x86,
            0x48, 0xCE, 0x14, 0x02, 0x01, 0x00, 0x00, 0x00, 0x01, 0x01, 0x30, 0x80, 0x06, 0x0C, 0x2A, 0x86,
            0x48, 0xCE, 0x14, 0x02, 0x01, 0x00, 0x00, 0x00, 0x02, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x61, 0x80, 0x30, 0x80, 0x02, 0x01, 0x01, 0xA0, 0x80, 0x60, 0x80, 0xA1, 0x80, 0x06, 0x0C, 0x2A,
            0x86, 0x48, 0xCE, 0x14, 0x02, 0x01, 0x00, 0x00, 0x00, 0x03, 0x01, 0x00, 0x00, 0xBE, 0x80, 0x28,
            0x80, 0x06, 0x0C, 0x2A, 0x86, 0x48, 0xCE, 0x14, 0x02, 0x01, 0x00, 0x00, 0x00, 0x01, 0x01, 0x02,
            0x01, 0x02, 0x81
        };
        /// <summary>
        /// A complete session-level payload, so _Write only has to frame it.
        /// </summary>
        private static readonly byte[] _releaseRequest =
        {
            (byte)SessionHeaderType.FN_SPDU_SI, 0x18, 0xC1, 0x16, 0x61, 0x80, 0x30, 0x80, 0x02, 0x01, 0x01, 0xA0, 0x80,
            0x62, 0x80, 0x80, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        public MDS_Comms()
        {
            SerialTXthreadName = "MDS TX";
            SerialRXthreadName = "MDS RX";

            // MIB/RS232 settings of the IntelliVue monitors
            SerialIOsettings.BaudRate = 115200;
            SerialIOsettings.Parity = Parity.None;
            SerialIOsettings.DataBits = 8;
            SerialIOsettings.StopBits = StopBits.One;
            SerialIOsettings.Handshake = Handshake.None;
            SerialIOsettings.RtsEnable = false;
            SerialIOsettings.DtrEnable = false;
        }

        #region IVitalSignsDevice

        public VitalSignsDeviceType DeviceType { get { return VitalSignsDeviceType.PhilipsMPseries; } }

        public event EventHandler<SpiDataEventArgs> NewSpiDataEvent;
        public event EventHandler<VitalSignsStatusChangedEventArgs> StatusChangedEvent;

        public VS_StatusChanged GetStatus()
        {
            // Derived from the current connect state on each call; no status is cached here.
            return MDS_State.ConvertConnectState(_mdsState.GetConnectState());
        }

        public List<SpiNumericData> GetAllNumericParameters()
        {
            // Returns what _mdsState holds; poll handling fills it through SaveUpdatedParameter.
            return _mdsState.GetParameters();
        }

        public void SubScribe(List<SpiDataCode> subscribeToList)
        {
            List<SpiDataCode> added, removed;
            // The added and removed lists are discarded. The write loop picks up the change
            // through IsSubscribeNeeded before its next poll.
            _mdsState.SubScribe(subscribeToList, out added, out removed);
        }

        public void EnableDataCapture(bool enable)
        {
            // The device type name is passed as the key for the capture.
            EnableDataCapture(DeviceType.ToString(), enable);
        }

        #endregion

        #region Serial comms

        protected override void _OnSerialCommsStarting()
        {
            // Clears any earlier disconnect request and forces NotConnected, so the write loop
            // sends an association request once the port is open.
            _mdsState.ResetDisconnect();
            _SetConnectState(MDS_ConnectState.NotConnected);
        }

        protected override void _OnSerialCommsStopping()
        {
            // Only raises the flag. The write loop then sends the release if associated and sets
            // Disconnected, and both loops end after that.
            _mdsState.SetDisconnect();
        }

        protected override void _OnComPortChanging(string oldComPort, string newComPort)
        {
            // Forcing NotConnected makes the write loop associate again on the new port.
            _SetConnectState(MDS_ConnectState.NotConnected);
        }

        protected override void _OnComPortReconnected()
        {
            _SetConnectState(MDS_ConnectState.NotConnected);
        }

        /// <summary>
        /// Drives the association: request, wait for the MDS create event, then priority lists and
        /// polls while connected; on a disconnect request a release request ends the association.
        /// </summary>
        protected override void _SerialWriteThread()
        {
            // Holds the time of the last association request, and later of the last poll. Example:
            // a request at t0 and a create event at t0+300 ms give Connected, and the first poll
            // goes out once t0+1000 ms has passed.
            DateTime lastRequest = DateTime.MinValue;
            bool inUse = true;

            while (inUse)
            {
                MDS_ConnectState state = _mdsState.GetConnectState();
                DateTime now = DateTime.UtcNow;
                TimeSpan sinceRx = now - new DateTime(Interlocked.Read(ref _lastRxTicks), DateTimeKind.Utc);

                try
                {
                    // Disconnected is the only state that ends this loop.
                    if (state == MDS_ConnectState.Disconnected)
                    {
                        inUse = false;
                    }
                    else if (_mdsState.IsDisconnectRequested())
                    {
                        // Close waits only briefly for this thread, so the release is sent without
                        // waiting for its response.
                        if (state == MDS_ConnectState.Connected || state == MDS_ConnectState.Connecting)
                        {
                            // The release is sent only where an association may exist. In either
                            // case the state becomes Disconnected, which ends both loops.
                            _Write(_releaseRequest);
                        }
                        _SetConnectState(MDS_ConnectState.Disconnected);
                    }
                    else if (state == MDS_ConnectState.NotConnected || state == MDS_ConnectState.COMMS_Lost)
                    {
                        // With the port closed the state stays put, and the check repeats every
                        // pass.
                        if (IsSerialCommsOpen)
                        {
                            _Write(_MakeAssociationRequest());
                            lastRequest = now;
                            // Restarting the silence timer here matters. Otherwise a stale time
                            // from before COMMS_Lost could exceed CommsLostTimeoutMs as soon as
                            // the state turns Connected.
                            Interlocked.Exchange(ref _lastRxTicks, now.Ticks);
                            _SetConnectState(MDS_ConnectState.Connecting);
                        }
                    }
                    else if (state == MDS_ConnectState.Connecting)
                    {
                        // Takes the report and clears the slot atomically, so each create event is
                        // answered once.
                        CreateEventReport mdsCreate = Interlocked.Exchange(ref _pendingMdsCreate, null);
                        if (mdsCreate != null)
                        {
                            // The reply to the MDS create event is what completes the association;
                            // receiving AC alone does not.
                            _Write(_MakeMdsCreateResult(mdsCreate));
                            _SetConnectState(MDS_ConnectState.Connected);
                        }
                        else if ((now - lastRequest).TotalMilliseconds > AssociationTimeoutMs)
                        {
                            _logger.Warn("No association with the monitor, retrying.");
                            _SetConnectState(MDS_ConnectState.NotConnected);
                        }
                    }
                    else if (state == MDS_ConnectState.Connected)
                    {
                        // Silence is checked before polling, so no poll is sent on the pass that
                        // declares COMMS_Lost.
                        if (sinceRx.TotalMilliseconds > CommsLostTimeoutMs)
                        {
                            _logger.Warn("No data from the monitor for " + sinceRx.TotalSeconds + " s.");
                            _SetConnectState(MDS_ConnectState.COMMS_Lost);
                        }
                        else if ((now - lastRequest).TotalMilliseconds >= PollPeriodMs)
                        {
                            lastRequest = now;
                            if (_mdsState.IsSubscribeNeeded())
                            {
                                _polledCodes = _mdsState.GetSubscriptionList();
                            }
                            // PriorityListCmdsSent is set even when both lists are empty and
                            // nothing was sent, so the lists are written again only after
                            // something clears the flag.
                            if (!_mdsState.PriorityListCmdsSent)
                            {
                                // The boolean picks which labels MDS_Helpers returns for each
                                // list: true for the numeric list and false for the real-time
                                // sample array list.
                                _WritePriorityList(AttributeIDs.NOM_ATTR_POLL_NU_PRIO_LIST, MDS_Helpers.GetLabelIds(_polledCodes, true));
                                _WritePriorityList(AttributeIDs.NOM_ATTR_POLL_RTSA_PRIO_LIST, MDS_Helpers.GetLabelIds(_polledCodes, false));
                                _mdsState.PriorityListCmdsSent = true;
                            }
                            // The poll also keeps the association alive.
                            _Write(_MakeExtendedPoll());
                        }
                    }
                }
                catch (VitalSigns_COMMS_Lost)
                {
                    // A lost link only changes the state; the next pass re-associates.
                    _SetConnectState(MDS_ConnectState.COMMS_Lost);
                }
                catch (Exception e)
                {
                    // Other errors are logged and the loop carries on, so one bad pass does not
                    // stop the link.
                    _logger.Error("Error in _SerialWriteThread.", e);
                }

                Thread.Sleep(32);
            }
        }

        protected override void _SerialReadThread()
        {
            // The buffer lives across reads, so a frame split over several reads is completed
            // later.
            MDS_RX_Buffer rxBuffer = new MDS_RX_Buffer();
            bool inUse = true;

            while (inUse)
            {
                try
                {
                    // Frames are extracted only when bytes arrived and assembly reports complete
                    // frames. The connect state is passed to the assembler.
                    if (_SerialRead(rxBuffer) > 0 && rxBuffer.AssembleMDSframes(_mdsState.GetConnectState()))
                    {
                        MDS_Msg msg;
                        while ((msg = rxBuffer.GetNextFrame()) != null)
                        {
                            // Any complete frame counts as a sign of life, whatever its content,
                            // including ones _ProcessMessage ignores.
                            Interlocked.Exchange(ref _lastRxTicks, DateTime.UtcNow.Ticks);
                            _ProcessMessage(msg);
                        }
                    }
                }
                catch (VitalSigns_COMMS_Lost)
                {
                    _SetConnectState(MDS_ConnectState.COMMS_Lost);
                }
                catch (Exception e)
                {
                    _logger.Error("Error in _SerialReadThread.", e);
                }

                // Checked after each pass, so a pass already under way still finishes after
                // Disconnected is set.
                inUse = _mdsState.GetConnectState() != MDS_ConnectState.Disconnected;
                Thread.Sleep(10);
            }
        }

        #endregion

        #region RX processing

        /// <summary>
        /// Handles one received message payload.
        /// </summary>
        protected void _ProcessMessage(MDS_Msg msg)
        {
            // Messages that fail to parse, or that arrive after Disconnected, are dropped before
            // any state changes.
            if (!msg.BeginParse() || _mdsState.GetConnectState() == MDS_ConnectState.Disconnected)
            {
                return;
            }

            // Association messages return here without touching _contextId. Refuse, abort and
            // released go back to NotConnected so the write loop associates again. AC and others
            // are only logged.
            if (msg.Association != null)
            {
                _logger.Info("Association message: " + msg.Association.Type);
                switch (msg.Association.Type)
                {
                    case SessionHeaderType.RF_SPDU_SI:
                    case SessionHeaderType.AB_SPDU_SI:
                    case SessionHeaderType.DN_SPDU_SI:
                        _SetConnectState(MDS_ConnectState.NotConnected);
                        break;
                }
                return;
            }

            // Stored before dispatch so replies and later requests carry the monitor's latest
            // context id.
            _contextId = msg.ContextId;

            switch (msg.ROtype)
            {
                case RemoteOperationHeader.ROIV_APDU:
                    // Only confirmed event reports are read; other invokes are ignored.
                    if (msg.CommandType == Commands.CMD_CONFIRMED_EVENT_REPORT)
                    {
                        CreateEventReport report = _ReadEventReport(msg);
                        report.InvokeId = msg.InvokeId;
                        if (report.EventType == ObjectClasses.NOM_NOTI_MDS_CREAT)
                        {
                            // The device info is stored before the report is handed to the write
                            // loop, so it is already set when the association completes.
                            msg.CreateEventInfo = report;
                            _mdsState.SetDeviceInfo(report);
                            Interlocked.Exchange(ref _pendingMdsCreate, report);
                        }
                    }
                    break;

                case RemoteOperationHeader.RORS_APDU:
                case RemoteOperationHeader.ROLRS_APDU:
                    // An action result here is the reply to an extended poll, and a set result is
                    // the reply to a priority list.
                    if (msg.CommandType == Commands.CMD_CONFIRMED_ACTION)
                    {
                        _ReadPollResult(msg);
                    }
                    else if (msg.CommandType == Commands.CMD_CONFIRMED_SET)
                    {
                        _ReadSetResult(msg);
                    }
                    break;

                case RemoteOperationHeader.ROER_APDU:
                    _logger.Warn("Remote operation error: " + msg.ErrorType);
                    _mdsState.MDS_ErrorNotify(msg.ErrorType);
                    break;
            }
        }

        /// <summary>
        /// Reads the report fields in wire order. Only for an MDS create event does it go on to the
        /// attribute list, where it keeps the attribute ids and skips each value by its length. For
        /// any other event the rest of the message stays unread.
        /// </summary>
        private static CreateEventReport _ReadEventReport(MDS_Msg msg)
        {
            CreateEventReport report = new CreateEventReport();
            report.ManagedObject = msg.ReadManagedObjectId();
            report.EventTime = msg.ReadU32();
            report.EventType = msg.ReadObjectClass();
            msg.ReadU16();                      // length
            if (report.EventType == ObjectClasses.NOM_NOTI_MDS_CREAT)
            {
                // The object id and the list's byte length are read only to advance; the count
                // alone drives the loop.
                msg.ReadManagedObjectId();
                ushort count = msg.ReadU16();
                msg.ReadU16();
                for (int i = 0; i < count; i++)
                {
                    report.Attributes.Add(msg.ReadAttributeId());
                    msg.SkipBytes(msg.ReadU16());
                }
            }
            return report;
        }

        /// <summary>
        /// Reads the attribute list of a set result; a priority list in it is the list the monitor accepted.
        /// </summary>
        private void _ReadSetResult(MDS_Msg msg)
        {
            // The object id and the list byte length are read only to advance; the count alone
            // drives the loop.
            msg.ReadManagedObjectId();
            ushort count = msg.ReadU16();
            msg.ReadU16();
            for (int i = 0; i < count; i++)
            {
                AttributeIDs attributeId = msg.ReadAttributeId();
                ushort length = msg.ReadU16();
                // End is fixed before the value is read, so the skip below lands on the next
                // attribute however much was parsed. Example: length 16 at offset 40 gives end 56,
                // and a priority list with three ids reads 4+12 bytes, leaving a skip of 0.
                int end = msg.CurrentOffset + length;
                if (attributeId == AttributeIDs.NOM_ATTR_POLL_NU_PRIO_LIST || attributeId == AttributeIDs.NOM_ATTR_POLL_RTSA_PRIO_LIST)
                {
                    PriorityListResult result = new PriorityListResult() { Attribute = attributeId };
                    // Entry count, then the list's byte length, which is ignored. Each entry is a
                    // U32.
                    ushort ids = msg.ReadU16();
                    msg.ReadU16();
                    for (int j = 0; j < ids; j++)
                    {
                        result.TextIdList.Add(msg.ReadU32());
                    }
                    // The list returned in the set result is passed to the state object.
                    _mdsState.ProcessPriorityListResult(result);
                }
                msg.SkipBytes((ushort)(end - msg.CurrentOffset));
            }
        }

        /// <summary>
        /// Reads an extended poll result: per context and object the numeric observed values
        /// (single or compound, e.g. systolic/diastolic/mean), one SpiNumericData per code.
        /// </summary>
        private void _ReadPollResult(MDS_Msg msg)
        {
            // Header fields are read only to reach the data. Results for other actions or for
            // object classes other than numerics are left unparsed.
            msg.ReadManagedObjectId();
            ObjectClasses actionType = msg.ReadObjectClass();
            msg.ReadU16();                      // length
            if (actionType != ObjectClasses.NOM_ACT_POLL_MDIB_DATA_EXT)
            {
                return;
            }
            msg.ReadU16();                      // poll number
            msg.ReadU16();                      // sequence number
            msg.ReadU32();                      // relative time
            msg.ReadAbsoluteTime();
            msg.ReadPartitionId();
            if (msg.ReadObjectClass() != ObjectClasses.NOM_MOC_VMO_METRIC_NU)
            {
                return;
            }
            msg.ReadU16();                      // attribute group

            // Keyed by data code, so the systolic, diastolic and mean parts of one compound value
            // fill a single SpiNumericData. A code seen again in another object updates the same
            // entry.
            Dictionary<SpiDataCode, SpiNumericData> values = new Dictionary<SpiDataCode, SpiNumericData>();
            ushort contexts = msg.ReadU16();
            msg.ReadU16();
            // Each nesting level carries a count followed by a byte length. The count drives the
            // loop and the length is ignored.
            for (int c = 0; c < contexts; c++)
            {
                msg.ReadU16();                  // context id
                ushort observations = msg.ReadU16();
                msg.ReadU16();
                for (int o = 0; o < observations; o++)
                {
                    msg.ReadU16();              // object handle
                    ushort attributes = msg.ReadU16();
                    msg.ReadU16();
                    for (int a = 0; a < attributes; a++)
                    {
                        AttributeIDs attributeId = msg.ReadAttributeId();
                        ushort length = msg.ReadU16();
                        int end = msg.CurrentOffset + length;
                        if (attributeId == AttributeIDs.NOM_ATTR_NU_VAL_OBS)
                        {
                            _ReadNuObservedValue(msg, values);
                        }
                        else if (attributeId == AttributeIDs.NOM_ATTR_NU_CMPD_VAL_OBS)
                        {
                            // A compound value is a count and byte length followed by that many
                            // plain observed values.
                            ushort count = msg.ReadU16();
                            msg.ReadU16();
                            for (int i = 0; i < count; i++)
                            {
                                _ReadNuObservedValue(msg, values);
                            }
                        }
                        // Moves to the attribute end computed above, which also skips attributes
                        // that are not parsed here.
                        msg.SkipBytes((ushort)(end - msg.CurrentOffset));
                    }
                }
            }

            foreach (SpiNumericData data in values.Values)
            {
                // Every value gets the receive time of the whole message, not a time read from the
                // result.
                data.TimeStamp = msg.RX_TimeUTC;
                // Values outside the polled codes are dropped here, after all of them have been
                // parsed.
                if (!_polledCodes.Contains(data.DataType))
                {
                    continue;
                }
                _NotifyNewData(new SpiDataEventArgs(DeviceType, DeviceSlot, data));
                // Each polled value raises NewSpiDataEvent, but a status change is raised only
                // when the state object reports that the stored parameter changed.
                if (_mdsState.SaveUpdatedParameter(data))
                {
                    _NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(VS_StatusChanged.ParameterStatus, data));
                }
            }
        }

        private void _ReadNuObservedValue(MDS_Msg msg, Dictionary<SpiDataCode, SpiNumericData> values)
        {
            // Always reads the fixed ten bytes (id, state, unit, value) before any early return,
            // so the stream stays aligned for the next value.
            AlertSource physioId = (AlertSource)msg.ReadU16();
            MeasurementState state = (MeasurementState)msg.ReadU16();
            UnitCode unit = (UnitCode)msg.ReadU16();
            uint rawValue = msg.ReadU32();

            SpiDataCode code = MDS_Helpers.MdsDataCodeToSpiDataCode(physioId);
            if (code == SpiDataCode.NONE)
            {
                return;
            }

            SpiNumericData data;
            if (!values.TryGetValue(code, out data))
            {
                // The first value seen for a code creates the entry with its unit. Later values
                // for that code keep this unit but overwrite precision and status.
                data = new SpiNumericData(code, MDS_Helpers.MdsUnitCodeToSpiUnitCode(unit)) { DeviceType = DeviceType, DeviceSlot = DeviceSlot };
                values.Add(code, data);
            }

            double value = MDS_Helpers.FloattypeToValue(rawValue);
            // Systolic and diastolic parts go to their own fields. Means and single values go to
            // Value, so a later plain value for the same code replaces an earlier one.
            switch (MDS_Helpers.GetBPtype(physioId))
            {
                case MDS_Helpers.BPtype.Systolic: data.SystolicValue = value; break;
                case MDS_Helpers.BPtype.Diastolic: data.DiastolicValue = value; break;
                default: data.Value = value; break;
            }
            // Precision is derived from the same raw 32-bit value as the number itself.
            data.Precision = MDS_Helpers.FloattypePrecision(rawValue);
            // Passed by ref so the helper can set the status fields on the stored object.
            MDS_Helpers.SetSpiStatus(state, ref data);
        }

        #endregion

        #region TX messages

        /// <summary>
        /// Frames a payload: BOF 0xC0, header (protocol 0x11, message type 0x01, length), payload,
        /// FCS (low byte first), EOF 0xC1; 0xC0, 0xC1 and 0x7D inside are escaped as 0x7D, byte ^ 0x20.
        /// </summary>
        private static byte[] _MakeFrame(byte[] payload)
        {
            // Six bytes beyond the payload: a four-byte header and a two-byte FCS. Example: a
            // 20-byte payload gives a 26-byte frame with length bytes 0x00, 0x14.
            byte[] frame = new byte[payload.Length + 6];
            frame[0] = 0x11;
            frame[1] = 0x01;
            frame[2] = (byte)(payload.Length >> 8);
            frame[3] = (byte)payload.Length;
            Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);
            // The FCS covers header and payload only and is computed before escaping.
            ushort fcs = MDS_CRC.CalculateCRC(frame, 0, payload.Length + 4);
            frame[payload.Length + 4] = (byte)fcs;
            frame[payload.Length + 5] = (byte)(fcs >> 8);

            // BOF and EOF are added outside the loop, so they are the only unescaped 0xC0 and 0xC1
            // bytes. Example: a data byte 0xC1 goes out as 0x7D 0xE1.
            List<byte> stuffed = new List<byte>(frame.Length + 8) { 0xC0 };
            foreach (byte b in frame)
            {
                if (b == 0xC0 || b == 0xC1 || b == 0x7D)
                {
                    stuffed.Add(0x7D);
                    stuffed.Add((byte)(b ^ 0x20));
                }
                else
                {
                    stuffed.Add(b);
                }
            }
            stuffed.Add(0xC1);
            return stuffed.ToArray();
        }

        private void _Write(byte[] payload)
        {
            // Every write in this class passes through here, and all of them come from the write
            // loop.
            byte[] frame = _MakeFrame(payload);
            _WriteToSerialFromBuffer(frame, 0, frame.Length);
        }

        /// <summary>
        /// The length indicator is one byte below 255, otherwise 0xFF followed by a big-endian U16.
        /// Example: 300 is written as FF 01 2C.
        /// </summary>
        private static void _WriteLI(BinaryWriter w, int length)
        {
            if (length < 255)
            {
                w.Write((byte)length);
            }
            else
            {
                w.Write((byte)0xFF);
                _WriteU16(w, length);
            }
        }

        private static void _WriteU16(BinaryWriter w, int value)
        {
            // BinaryWriter writes multi-byte values little-endian, so values are split into bytes
            // here to get big-endian order. Only the low 16 bits are written.
            w.Write((byte)(value >> 8));
            w.Write((byte)value);
        }

        private static void _WriteU32(BinaryWriter w, uint value)
        {
            // The high half goes first, keeping the U32 big-endian.
            _WriteU16(w, (int)(value >> 16));
            _WriteU16(w, (int)(value & 0xFFFF));
        }

        /// <summary>
        /// Runs a writer over a fresh memory stream and returns its bytes, letting each message
        /// part be built and measured before its length field is written.
        /// </summary>
        private static byte[] _Bytes(Action<BinaryWriter> write)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                write(w);
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Association request with the MDSE user info: client, cold start, poll profile with the
        /// extended poll option for 1 s numerics.
        /// </summary>
        private static byte[] _MakeAssociationRequest()
        {
            // Built inside out: the user info length goes into the presentation length, and the
            // presentation length into the session length. The user info is 76 bytes, so its
            // length indicator takes one byte.
            byte[] userInfo = _Bytes(w =>
            {
                _WriteU32(w, 0x80000000);           // protocol version
                _WriteU32(w, 0x40000000);           // nomenclature version
                _WriteU32(w, 0);                    // functional units
                _WriteU32(w, 0x80000000);           // system type: client
                _WriteU32(w, 0x20000000);           // startup mode: cold start
                _WriteU16(w, 0); _WriteU16(w, 0);   // option list
                // The 44 covers the 4-byte id and length of the poll profile plus its 40 content
                // bytes. Likewise, 12 below is 4 plus the 8-byte extension.
                _WriteU16(w, 1); _WriteU16(w, 44);  // supported application profiles
                _WriteU16(w, 0x0001); _WriteU16(w, 40);     // NOM_POLL_PROFILE_SUPPORT
                _WriteU32(w, 0x80000000);           // poll profile revision 0
                _WriteU32(w, 8000);                 // min poll period (1/8 ms): 1 s
                _WriteU32(w, 1000);                 // max mtu rx
                _WriteU32(w, 1000);                 // max mtu tx
                _WriteU32(w, 0xFFFFFFFF);           // max bw tx
                _WriteU32(w, 0x60000000);           // dynamic create/delete objects
                _WriteU16(w, 1); _WriteU16(w, 12);  // optional packages
                _WriteU16(w, 0xF001); _WriteU16(w, 8);      // NOM_ATTR_POLL_PROFILE_EXT
                _WriteU32(w, 0x88000000);           // 1 s numerics, real time sample arrays
                _WriteU16(w, 0); _WriteU16(w, 0);   // ext attributes
            });
            byte[] presentation = _Bytes(w =>
            {
                w.Write((byte)0xC1);
                // The +1 is the user info's one-byte length indicator and the 16 covers the
                // trailing zero bytes, so the total counts everything written after this length.
                _WriteLI(w, _aarqPresentation.Length + 1 + userInfo.Length + 16);
                w.Write(_aarqPresentation);
                _WriteLI(w, userInfo.Length);
                w.Write(userInfo);
                w.Write(new byte[16]);
            });
            return _Bytes(w =>
            {
                w.Write((byte)SessionHeaderType.CN_SPDU_SI);
                // The session length covers the fixed session data plus the presentation built
                // above.
                _WriteLI(w, _aarqSessionData.Length + presentation.Length);
                w.Write(_aarqSessionData);
                w.Write(presentation);
            });
        }

        /// <summary>
        /// Length data+6 covers the three U16 that follow it: invoke id, command and data length.
        /// Example: 22 data bytes give 28. The context id is the one last received.
        /// </summary>
        private byte[] _MakeRemoteOperation(RemoteOperationHeader roType, ushort invokeId, Commands command, byte[] data)
        {
            return _Bytes(w =>
            {
                _WriteU16(w, 0xE100);               // session id
                _WriteU16(w, _contextId);
                _WriteU16(w, (int)roType);
                _WriteU16(w, data.Length + 6);
                _WriteU16(w, invokeId);
                _WriteU16(w, (int)command);
                _WriteU16(w, data.Length);
                w.Write(data);
            });
        }

        private static void _WriteMdsObject(BinaryWriter w)
        {
            // The MDS object: its class with context and handle both 0.
            _WriteU16(w, (int)ObjectClasses.NOM_MOC_VMS_MDS);
            _WriteU16(w, 0);
            _WriteU16(w, 0);
        }

        private byte[] _MakeMdsCreateResult(CreateEventReport report)
        {
            // Echoes the invoke id, managed object and event time of the received report, followed
            // by the event type and an empty reply.
            return _MakeRemoteOperation(RemoteOperationHeader.RORS_APDU, report.InvokeId, Commands.CMD_CONFIRMED_EVENT_REPORT, _Bytes(w =>
            {
                _WriteU16(w, (int)report.ManagedObject.ObjClass);
                _WriteU16(w, report.ManagedObject.ObjInst.ContextId);
                _WriteU16(w, report.ManagedObject.ObjInst.Handle);
                _WriteU32(w, report.EventTime);
                _WriteU16(w, (int)ObjectClasses.NOM_NOTI_MDS_CREAT);
                _WriteU16(w, 0);
            }));
        }

        private void _WritePriorityList(AttributeIDs listId, List<NuLabelId> labels)
        {
            // An empty list sends nothing, and no invoke id is used.
            if (labels.Count == 0)
            {
                return;
            }
            _Write(_MakeRemoteOperation(RemoteOperationHeader.ROIV_APDU, _invokeId++, Commands.CMD_CONFIRMED_SET, _Bytes(w =>
            {
                _WriteMdsObject(w);
                _WriteU32(w, 0);                    // scope
                _WriteU16(w, 1);                    // one modification
                // The modification length is 10 + 4n: operator, attribute id, attribute length,
                // count and byte length (2 bytes each) plus 4 bytes per label. Example: n = 3
                // gives 22, then 16, 3 and 12.
                _WriteU16(w, 10 + 4 * labels.Count);
                _WriteU16(w, 0);                    // replace
                _WriteU16(w, (int)listId);
                _WriteU16(w, 4 + 4 * labels.Count);
                _WriteU16(w, labels.Count);
                _WriteU16(w, 4 * labels.Count);
                foreach (NuLabelId label in labels)
                {
                    _WriteU32(w, (uint)label);
                }
            })));
        }

        private byte[] _MakeExtendedPoll()
        {
            return _MakeRemoteOperation(RemoteOperationHeader.ROIV_APDU, _invokeId++, Commands.CMD_CONFIRMED_ACTION, _Bytes(w =>
            {
                _WriteMdsObject(w);
                _WriteU32(w, 0);                    // scope
                _WriteU16(w, (int)ObjectClasses.NOM_ACT_POLL_MDIB_DATA_EXT);
                // Twelve bytes follow: poll number, partition, class, attribute group and two zero
                // words, each a U16.
                _WriteU16(w, 12);
                _WriteU16(w, _pollNumber++);
                _WriteU16(w, (int)PartitionIDs.NOM_PART_OBJ);
                _WriteU16(w, (int)ObjectClasses.NOM_MOC_VMO_METRIC_NU);
                _WriteU16(w, 0);                    // all attribute groups
                _WriteU16(w, 0); _WriteU16(w, 0);   // no extra attributes
            }));
        }

        #endregion

        #region Events

        private void _SetConnectState(MDS_ConnectState newState)
        {
            // The old state is read first so that logging and the status event happen only on a
            // real change.
            MDS_ConnectState oldState = _mdsState.GetConnectState();
            _mdsState.SetConnectState(newState);
            if (oldState != newState)
            {
                _logger.Info("Connected state changed: " + newState + " (was: " + oldState + ")");
                VS_StatusChanged status = MDS_State.ConvertConnectState(newState);
                // States that convert to NoChange change silently, without an event.
                if (status != VS_StatusChanged.NoChange)
                {
                    _NotifyStatusChanged(new VitalSignsStatusChangedEventArgs(status, null));
                }
            }
        }

        private void _NotifyStatusChanged(VitalSignsStatusChangedEventArgs statusChanged)
        {
            // Called from both loops. A throwing handler is logged so it cannot reach the loop's
            // own catch.
            try
            {
                StatusChangedEvent?.Invoke(this, statusChanged);
            }
            catch (Exception ex)
            {
                _logger.Error("Unhandled Exception in StatusChangedEvent handler", ex);
            }
        }

        private void _NotifyNewData(SpiDataEventArgs newDataArgs)
        {
            // Raised on the read loop for each polled value; handler exceptions are logged and
            // then dropped.
            try
            {
                NewSpiDataEvent?.Invoke(this, newDataArgs);
            }
            catch (Exception ex)
            {
                _logger.Error("Unhandled Exception in NewSpiDataEvent handler", ex);
            }
        }

        #endregion
    }
}
