/*
 * Runs a serial link to a monitor that speaks MECIF messages, using a write thread and a read
 * thread that share _cmsState, _cmsTxRxLogic and _frameCounter. The write thread wakes about every
 * 32 ms. It drives the startup requests (mirror, detune all, disconnect, directory, connect,
 * parameter list) and, once connected, subscribes, unsubscribes and polls parameters; after a
 * disconnect request it runs the shutdown requests. The read thread parses the replies, moves the
 * connect state to the matching "RspRcvd" state and turns tuned numeric data into NewSpiDataEvent
 * and StatusChangedEvent calls. States below S13_Connected are startup states and states at or
 * above U00_DisconnectRequested are shutdown states, so the code depends on the declaration order
 * of CMS_ConnectState.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;

using log4net;

using VitalSignsCommon;

namespace CMSData
{
    /// <summary>
    /// Overrides the base class's thread and serial hook methods; the two thread methods exchange
    /// information only through the shared state objects and the frame counter below.
    /// </summary>
    public class CMS_Comms : VitalSignsDeviceIObase, IVitalSignsDevice
    {
        /// <summary>
        /// Shared by both threads and the public accessors: it holds the connect state, the
        /// disconnect and unsubscribe flags, the server and parameter lists, the window size and
        /// the tuned parameter ids.
        /// </summary>
        protected CMS_State _cmsState = new CMS_State();
        /// <summary>
        /// Records each transmitted request and each received response with its frame number, and
        /// returns the next action in WhatToDoNext: retry, advance, lost connection, exit, or
        /// nothing.
        /// </summary>
        protected CMS_State_TxRxLogic _cmsTxRxLogic = new CMS_State_TxRxLogic();
        /// <summary>
        /// Serves as the time base: it is incremented once per write-loop pass and once per
        /// windowed chunk, and it is always read or incremented through Interlocked because both
        /// threads use it.
        /// </summary>
        protected long _frameCounter = 0;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CMS_Comms));

        /// <summary>
        /// Sets up the thread names and the line format: 38400 baud, 8 data bits, no parity, one
        /// stop bit, no handshake, with RTS and DTR both asserted.
        /// </summary>
        public CMS_Comms()
        {
            SerialTXthreadName = "CMS TX";
            SerialRXthreadName = "CMS RX";

            // Communication settings for PhilipsV24
            SerialIOsettings.BaudRate = 38400;
            SerialIOsettings.Parity = Parity.None;
            SerialIOsettings.DataBits = 8;
            SerialIOsettings.StopBits = StopBits.One;
            SerialIOsettings.Handshake = Handshake.None;
            SerialIOsettings.RtsEnable = true;
            SerialIOsettings.DtrEnable = true;
        }

        #region IVitalSignsDevice

        /// <summary>
        /// Get the type of the VitalSigns Device
        /// </summary>
        public VitalSignsDeviceType DeviceType
        {
            get
            {
                return VitalSignsDeviceType.PhilipsV24serial;
            }
        }

        /// <summary>
        /// Gets the connection status of the device.
        /// Callbacks registered for StatusChangedEvent
        /// are called when status chances.
        /// </summary>
        /// <returns>the current connection status</returns>
        public VS_StatusChanged GetStatus()
        {
            // Uses the same conversion as _RaiseConnectedStatusChangedEvent, so a polled status
            // matches the last event raised for the same state.
            return CMS_State.ConvertConnectState(_cmsState.GetConnectState());
        }

        public List<MECIF_ParListInfo> GetParametersList()
        {
            return _cmsState.GetParametersList();
        }
        #endregion

        public List<SpiNumericData> GetAllNumericParameters()
        {
            return _cmsState.GetAllNumericParameters();
        }

        public void SubScribe(List<SpiDataCode> subscribeToList)
        {
            // Only records the list in the state; the write thread later sends the TUNE_REQ, when
            // the state is S13_Connected and IsSubscribeNeeded returns true.
            _cmsState.SubScribe(subscribeToList);
        }

        /// <summary>
        /// Both events are raised on the serial threads, not on the caller's thread; any exception
        /// a handler throws is caught and logged.
        /// </summary>
        public event EventHandler<SpiDataEventArgs> NewSpiDataEvent;
        public event EventHandler<VitalSignsStatusChangedEventArgs> StatusChangedEvent;

        /// <summary>
        /// Enable/Disable Data Capture with this device
        /// </summary>
        /// <param name="enable">true, to enable, false to disable</param>
        public void EnableDataCapture(bool enable)
        {
            // Passes the device type name to the base class overload as the capture identifier.
            EnableDataCapture(DeviceType.ToString(), enable);
        }

        /// <summary>
        /// Thread method that writes to the CMS.
        /// </summary>
        protected override void _SerialWriteThread()
        {
            // Builds every request in this one buffer; TX_Retry writes the buffer again as it
            // stands, so the retry repeats whichever request was built last.
            MECIF_TX_Buffer txBuffer = new MECIF_TX_Buffer();
            bool inUse = true;

            // Ends after an ExitThread result or once the shutdown sequence reaches
            // U05_Disconnected.
            while (inUse)
            {
                CMS_ConnectState currentState, oldState;
                // Keeps oldState as the snapshot from the start of the pass, so the check at the
                // end can detect any change made during the pass.
                currentState = oldState = _cmsState.GetConnectState();

                // The state is moved into U00 only while it is still below it; once a shutdown
                // state is reached the flag is ignored, so the shutdown sequence is not restarted
                // on every pass.
                if (_cmsState.GetDisconectedRequestedFlag()
                    && currentState < CMS_ConnectState.U00_DisconnectRequested)
                {
                    // App or system can requested "shutdown"
                    _logger.Info("Disconnect requested");
                    currentState = oldState = CMS_ConnectState.U00_DisconnectRequested;
                    _cmsState.SetConnectState(oldState,false);
                }

                // Passes the current state and frame number; the switch below acts on the returned
                // CMS_LogicResult, and the state handlers further down act on the possibly updated
                // state.
                var logicResult = _cmsTxRxLogic.WhatToDoNext
                    (currentState, Interlocked.Read(ref _frameCounter));
                switch (logicResult)
                {
                    case CMS_LogicResult.TX_Retry:
                        // Sends the same bytes again with isRetry set, so the logic records a
                        // retry instead of a new request.
                        _Write(txBuffer, true);
                        break;
                    case CMS_LogicResult.SetNextConnectedState:
                        // Advances by exactly one enum value, for example from a "ReqSent" state
                        // to the following "RspRcvd" state, so the states must stay declared in
                        // protocol order.
                        currentState = oldState = currentState + 1;
                        _cmsState.SetConnectState(oldState,false);
                        // From new state, send message if needed
                        break;
                    case CMS_LogicResult.LostConnection:
                        // Dropping to S00 means that, later in this same pass,
                        // _DoStartupSequenceWrite clears the parameters and sends a fresh
                        // MIRROR_REQ.
                        currentState = oldState = CMS_ConnectState.S00_NotConnected;
                        _cmsState.SetConnectState(oldState,false);
                        // From new state, send message if needed
                        break;
                    case CMS_LogicResult.ExitThread:
                        // U05 is at or above U00, so the shutdown write below has no case for it
                        // and leaves it unchanged; the read thread also exits when it sees U05 and
                        // has nothing to read.
                        currentState = oldState = CMS_ConnectState.U05_Disconnected;
                        _cmsState.SetConnectState(oldState,false);
                        inUse = false;
                        break;
                    case CMS_LogicResult.ExpectedResponse:
                        // do nothing
                        break;
                    case CMS_LogicResult.UnexpectedResponse:
                        // do nothing
                        break;
                }

                // When connected, a single pass can send up to three requests in this order:
                // detune all, tune list, then one single-tune poll.
                if (currentState == CMS_ConnectState.S13_Connected)
                {
                    // Initiate when connected
                    if (_cmsState.GetUnSubscribeRequestedFlag())
                    {
                        // Sends the unsubscribe before any new subscription in the same pass; the
                        // flag is cleared as soon as the request is written, without waiting for
                        // DETUNE_ALL_RSP.
                        txBuffer.Make_DETUNE_ALL_REQ();
                        _Write(txBuffer);
                        _cmsState.SetUnSubscribeRequestedFlag(false);
                    }
                    if (_cmsState.IsSubscribeNeeded())
                    {
                        // PrepareToSubScribe returns the parameters to put into the TUNE_REQ; the
                        // subscribed flag is set later, when the TUNE_RSP arrives on the read
                        // thread.
                        List<MECIF_ParListInfo> parList = _cmsState.PrepareToSubScribe();
                        txBuffer.Make_TUNE_REQ(parList);
                        _Write(txBuffer);
                        _logger.Info("Subscribe to " + parList.Count + " parameters.");
                    }

                    // Polls at most one parameter per pass.
                    _UpdateAllParameters(ref txBuffer);
                }
                else if (currentState < CMS_ConnectState.S13_Connected)
                {
                    // Sends the request that follows the current "RspRcvd" state and returns the
                    // matching "ReqSent" state; in a "ReqSent" state it sends nothing and returns
                    // the state unchanged.
                    currentState = _DoStartupSequenceWrite(ref txBuffer, currentState);
                }
                else if (currentState >= CMS_ConnectState.U00_DisconnectRequested)
                {
                    currentState = _DoShutdownSequenceWrite(ref txBuffer, currentState);
                }
                // The write thread logs, stores and reports only those changes made by the
                // sequence handlers; changes from the switch above were already stored, and
                // because oldState moved with them they are not reported here.
                if (currentState != oldState)
                {
                    _logger.Info("Connected state changed: " + currentState + " (was: " + oldState + ")");
                    _cmsState.SetConnectState(currentState,false);
                    // Raise event if changed
                    _RaiseConnectedStatusChangedEvent(oldState, currentState);

                    // The shutdown write turns U04 into U05, which ends the loop after the change
                    // has been reported.
                    if (currentState == CMS_ConnectState.U05_Disconnected)
                    {
                        inUse = false;
                    }
                }
                // The 32 ms sleep paces the loop, so each frame number stands for roughly one 32
                // ms pass plus the time spent writing.
                Thread.Sleep(32);
                Interlocked.Increment(ref _frameCounter);
            }
        }

        /// <summary>
        /// One thread method for reading parameters
        /// </summary>
        private void _UpdateAllParameters(ref MECIF_TX_Buffer txBuffer)
        {
            // GetNextParameterForUpdate chooses, by frame number, which parameter to poll; a null
            // result means nothing is due and nothing is sent.
            MECIF_ParListInfo par = _cmsState.GetNextParameterForUpdate
                (Interlocked.Read(ref _frameCounter));
            if (par != null)
            {
                txBuffer.Make_SINGLE_TUNE_REQ(par);
                _Write(txBuffer);
            }
        }

        /// <summary>
        /// Writes data to the serial port and updates the internal state.
        /// </summary>
        /// <param name="txBuffer">the MECIF_TX_Buffer to write from</param>
        /// <param name="isRetry">true if the request is a retry</param>
        protected void _Write(MECIF_TX_Buffer txBuffer, bool isRetry = false)
        {
            try
            {
                // Splits the request into chunks of WindowSize bytes. For example, with 100 bytes
                // and WindowSize 40, it writes 40, 40 and then 20 bytes, sleeping 32 ms and
                // incrementing the frame counter after each chunk.
                if (txBuffer.DoWindowedWrite)
                {
                    // Find out the size to transmit in a loop (windows size could be less
                    // than total size). Wait 32ms after each transfer.
                    int total = txBuffer.NumBytesToTransmit;
                    for (int windowStart = 0; windowStart < total; windowStart += txBuffer.WindowSize)
                    {
                        int numBytesLeft = total - windowStart;
                        int numBytesToSend = numBytesLeft > txBuffer.WindowSize ?
                            txBuffer.WindowSize : numBytesLeft;
                        _WriteToSerialFromBuffer(txBuffer.Buffer, windowStart, numBytesToSend);
                        Thread.Sleep(32);
                        // Counts each chunk as a frame, so the frame numbers keep advancing while
                        // a long request is being written.
                        Interlocked.Increment(ref _frameCounter);
                    }
                }
                else
                {
                    _WriteToSerialFromBuffer
                        (txBuffer.Buffer, 0, txBuffer.NumBytesToTransmit);
                }
                // The logic is updated only after the last byte is written, so the recorded frame
                // includes any windowed chunks.
                if (isRetry)
                {
                    _cmsTxRxLogic.SetTX_Retry(Interlocked.Read(ref _frameCounter));
                }
                else
                {
                    // Records which request went out, at which frame, and which response type is
                    // expected.
                    _cmsTxRxLogic.SetTX_REQ
                        (txBuffer.TransmittedREQ,
                        Interlocked.Read(ref _frameCounter), txBuffer.ExpectedRSP);
                }
            }
            catch (VitalSigns_COMMS_Lost)
            {
                // waiting for data has been timeout
                _cmsState.ClearParameters();
                // Clears the parameters and resets to S00 so the write thread starts the startup
                // sequence again; only the COMMS_Lost status is raised, not a connect state change
                // event.
                _cmsState.SetConnectState(CMS_ConnectState.S00_NotConnected,false);
                _RaiseStatusChangeEvent(VS_StatusChanged.COMMS_Lost);
            }
            catch(Exception e)
            {
                // Any other failure is only logged; the connect state and the tx/rx logic stay as
                // they were.
                _logger.Error("Error in _Write.", e);
            }
        }

        /// <summary>
        /// try to read from the serial port and update the internal state.
        /// </summary>
        /// <param name="rxBuffer">the MECIF_RX_Buffer rxBuffer to read to</param>
        /// <returns>Number of bytes read</returns>
        protected int _Read(MECIF_RX_Buffer rxBuffer)
        {
            try
            {
                // Reads into the buffer at the current offset and then advances the offset by the
                // count, so bytes of a partial message build up across calls.
                int numBytesRead =_ReadToBufferFromSerialPort
                    (rxBuffer.RxBuffer, rxBuffer.Offset, rxBuffer.MaxBytesToRead);
                rxBuffer.AddToOffset(numBytesRead);
                return numBytesRead;
            }
            catch (VitalSigns_COMMS_Lost)
            {
                // waiting for data has been timeout
                _cmsState.ClearParameters();
                _cmsState.SetConnectState(CMS_ConnectState.S00_NotConnected,false);
                _RaiseStatusChangeEvent(VS_StatusChanged.COMMS_Lost);
            }
            catch (Exception e)
            {
                _logger.Error("_Read failed", e);
            }
            // Returns 0 after any exception, which the read thread handles as if nothing was read.
            return 0;
        }

        /// <summary>
        /// Thread method for reading from CMS
        /// </summary>
        protected override void _SerialReadThread()
        {
            // Reuses the buffer and message across passes, so a partial message left in rxBuffer
            // is completed by later reads.
            MECIF_RX_Buffer rxBuffer = new MECIF_RX_Buffer();
            MECIF_Message message = new MECIF_Message();
            bool inUse = true;

            while (inUse)
            {
                // Read the serial port if there is something to read
                int bytesRead = _Read(rxBuffer);
                // The state is read once per read call, and this same snapshot is passed with
                // every message in the batch.
                CMS_ConnectState oldState = _cmsState.GetConnectState();
                CMS_ConnectState newState = CMS_ConnectState.S00_NotConnected;

                // When nothing was read, the thread exits if the state is U05_Disconnected, or if
                // it is S00 with a disconnect requested, which covers a stop before any connection
                // was made.
                if (bytesRead > 0)
                {
                    // Drains every complete message; when TryGetNextMessage fails, the remaining
                    // bytes form an incomplete message kept for the next read.
                    do
                    {
                        if (!rxBuffer.TryGetNextMessage(ref message))
                            break;

                        // Process the received message and update CMS State
                        newState = _Process_RX_message(message, oldState);
                        if (newState != oldState)
                        {
                            _logger.Info("Connected state changed: " + newState + " (was: " + oldState + ")");

                            _cmsState.SetConnectState(newState,false);
                            _RaiseConnectedStatusChangedEvent(oldState, newState);

                            // Ends the read thread at U04; the write thread then turns U04 into
                            // U05 and ends too.
                            if (newState == CMS_ConnectState.U04_DisconnectRspRcvd)
                            {
                                // Exit as Connection has ended
                                inUse = false;
                                break;
                            }
                        }
                    } while (rxBuffer.HasData);
                }
                else if
                    ((oldState == CMS_ConnectState.S00_NotConnected
                      && _cmsState.GetDisconectedRequestedFlag())
                      || oldState == CMS_ConnectState.U05_Disconnected)
                {
                    // Exit if no more things to Disconnect
                    inUse = false;
                }
                // Polls every 10 ms, which is more often than the write thread's 32 ms pass, so
                // replies are handled promptly.
                Thread.Sleep(10);
            }
        }


        protected override void _OnComPortReconnected()
        {
            // COM port connected, new state NotConnected - start with connecting again
            try
            {
                // After the COM port reconnects, forcing S00 makes the write thread start the
                // startup sequence again; no event is raised if the state was already S00.
                CMS_ConnectState oldState = _cmsState.GetConnectState();
                CMS_ConnectState newState = CMS_ConnectState.S00_NotConnected;
                if (oldState != newState)
                {
                    _cmsState.SetConnectState(newState,false);
                    _RaiseConnectedStatusChangedEvent(oldState, newState);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error in _OnComPortReconnected.", e);
            }
        }

        /// <summary>
        /// Process raw data from CMS
        /// </summary>
        /// <param name="message">the MECIF_Message to be processed</param>
        /// <param name="connectedState">the CMS_ConnectState used for the processing</param>
        /// <returns>next CMS_ConnectedSTate produced when processing the message</returns>
        protected CMS_ConnectState _Process_RX_message
            (MECIF_Message message, CMS_ConnectState connectedState)
        {
            // Carries the result: it starts as the state passed in and is replaced by whatever the
            // chosen handler returns.
            CMS_ConnectState oldState = connectedState;
            try
            {
                // An overflow is only logged; the same message still goes through the state
                // handling below.
                if (message.MsgType == MECIF_req_rsp.OVERFLOW_NOTIFICATION)
                {
                    MECIF_OVERFLOW_NOTIFICATION overflow
                        = new MECIF_OVERFLOW_NOTIFICATION(message);
                    _logger.Error
                        ("OVERFLOW message received from CMS, error code: "
                        + overflow.ErrorCode);
                }
                else if (message.MsgType == MECIF_req_rsp.ABORT_NOTIFICATION)
                {
                    _logger.Error
                        ("ABORT notification message received from CMS, restarting connection.");
                    // Returns S00 at once without passing the message to any other handler; the
                    // read thread stores S00, so the write thread restarts the connection.
                    oldState = CMS_ConnectState.S00_NotConnected;
                    return oldState;
                }

                if (connectedState == CMS_ConnectState.S13_Connected)
                {
                    // normal message received when connected and ready to process data
                    long frameNumber = Interlocked.Read(ref _frameCounter);
                    // Messages with DestId 11 carry tuned data, and their MsgType holds the tuned
                    // parameter id; all other messages are handled as responses to requests.
                    if (message.DestId == 11)
                    {
                        // TUNED_DATA
                        _TunedDataMessageHandler(message);
                        // Records the frame of the tuned data arrival for the tx/rx logic.
                        _cmsTxRxLogic.SetTunedData_RX_RSP(frameNumber);
                    }
                    else
                    {
                        // Responses to other REQ than TUNED_DATA
                        _RspMessageHandler(message);
                        _cmsTxRxLogic.SetRX_RSP(message.MsgType, frameNumber);
                    }
                }
                else if (connectedState < CMS_ConnectState.S13_Connected)
                {
                    // Handle message received when Doing startup sequence RX
                    oldState = _DoStartupSequenceRead
                        (ref message, connectedState);
                }
                else if (connectedState >= CMS_ConnectState.U00_DisconnectRequested)
                {
                    // Handle message received when Disconnecting
                    oldState = _DoShutdownSequenceRead
                        (ref message, connectedState);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error in _Process_RX_message.", e);
            }
            // If an exception is thrown, returns the state determined so far.
            return oldState;
        }

        private void _TunedDataMessageHandler(MECIF_Message message)
        {
            try
            {
                // Connected and subscribed to Tuned parameters
                // Look up the parameter by its TunedParamId
                bool doNotifySpiData;
                // Looks up the parameter by its tuned id and, through the out flag, reports
                // whether a data event should be raised for it.
                MECIF_ParListInfo param = _cmsState.FindTunedParameter
                    (out doNotifySpiData, (ushort)message.MsgType);

                if (param == null)
                {
                    // Not a valid TunedPar, no parameter in Parameters already Tuned
                    // Just ignore (may have been later subscribed/unsubscribed/subscribed to again)
                    _logger.Warn(
                        "_TuneMessageHandler - tune message received that is not subscribed to." +
                        " TunedParamId: " + (ushort)message.MsgType);
                    return;
                }

                // Only TYP_SpiNU parameters are parsed; tuned messages of any other type are
                // dropped without a log entry.
                if (param.MsgType == SpiMsgTypes.TYP_SpiNU)
                {
                    // found something to update
                    SpiNumericData numericData = SpiParser.Parse_SpiNU_Message(message);
                    // Stamps the device type and slot on the data before it reaches any handler or
                    // the saved state.
                    numericData.DeviceType = DeviceType;
                    numericData.DeviceSlot = DeviceSlot;
                    if(doNotifySpiData)
                    {
                        // The data event depends on the flag, but the value is saved whether or
                        // not the event is raised.
                        _NotifyNewSpiData(numericData);
                    }
                    // A true result from SaveUpdatedParameter raises a ParameterStatus event that
                    // carries the numeric data.
                    if (_cmsState.SaveUpdatedParameter(numericData, param))
                    {
                        _logger.Info("Numeric Parameter status changed. SpiNumericData: "
                            + numericData + " - MECIF: " + param);
                        _RaiseStatusChangeEvent
                            (VS_StatusChanged.ParameterStatus, numericData);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error in _TunedDataMessageHandler.", e);
            }
        }

        /// <summary>
        /// Handle TUNE_RSP, SINGLE_TUNE_RSP and DETUNE_ALL_RSP
        /// </summary>
        private void _RspMessageHandler(MECIF_Message message)
        {
            // Subscribed or Single new parameter/tuned par response received
            // Save TunedParId and par info

            // Detune All response
            // Close detuned tuneIds

            try
            {
                switch (message.MsgType)
                {
                    case MECIF_req_rsp.TUNE_RSP:
                    case MECIF_req_rsp.SINGLE_TUNE_RSP:
                        MECIF_TUNE_RSP tuneRsp = new MECIF_TUNE_RSP(message);
                        // Saves the tuned id only when TuneId is 11; a SINGLE_TUNE_RSP records the
                        // id but, unlike a TUNE_RSP, does not mark the subscription as done.
                        if (tuneRsp.TuneId == 11)
                        {
                            _cmsState.SaveTunedParamId(tuneRsp.ParListInfo, message.MsgType);
                            if (message.MsgType == MECIF_req_rsp.TUNE_RSP)
                            {
                                _cmsState.SetIsSubscribed();
                            }
                        }
                        break;
                    case MECIF_req_rsp.DETUNE_ALL_RSP:
                        MECIF_DETUNE_ALL_RSP detuneAllRsp = new MECIF_DETUNE_ALL_RSP(message);
                        // Reports the detune to the state only when DestId is 10; other
                        // DETUNE_ALL_RSP messages are ignored here.
                        if (detuneAllRsp.DestId == 10)
                        {
                            _cmsState.DetuneAllRspReceived();
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error in _RspMessageHandler.", e);
            }
        }
        private void _NotifyNewSpiData(SpiNumericData numericData)
        {
            // Notify new data
            try
            {
                // Does nothing when there are no subscribers; exceptions from handlers are caught
                // so they do not end the read thread.
                NewSpiDataEvent?.Invoke(this,
                    new SpiDataEventArgs(DeviceType, DeviceSlot, numericData));
            }
            catch (Exception e)
            {
                _logger.Error
                    ("Unhandled Exception in NewSpiDataEvent handler", e);
            }
        }

        private void _NotifyStatusChanged(VitalSignsStatusChangedEventArgs statusChanged)
        {
            try
            {
                // Handler exceptions are caught and logged, so a failing subscriber cannot end the
                // serial thread that raised the event.
                StatusChangedEvent?.Invoke(this, statusChanged);
            }
            catch (Exception e)
            {
                _logger.Error(
                    "Unhandled Exception in CMS_StatusChangedEvent handler", e);
            }
        }

        /// <summary>
        /// numericData stays null for changes that concern no parameter, such as COMMS_Lost.
        /// </summary>
        protected void _RaiseStatusChangeEvent(VS_StatusChanged change, SpiNumericData numericData = null)
        {
            try
            {
                VitalSignsStatusChangedEventArgs statusChange
                    = new VitalSignsStatusChangedEventArgs(change, numericData);
                _NotifyStatusChanged(statusChange);
            }
            catch (Exception e)
            {
                _logger.Error("error in _RaiseStatusChangeEvent.", e);
            }
        }

        protected void _RaiseConnectedStatusChangedEvent(CMS_ConnectState oldState, CMS_ConnectState newState)
        {
            // Raise event to subscribers if connected status changed
            try
            {
                // Derives the event from newState alone; states that convert to NoChange raise no
                // event.
                VS_StatusChanged statusChanged = CMS_State.ConvertConnectState(newState);
                if (statusChanged != VS_StatusChanged.NoChange)
                {
                    VitalSignsStatusChangedEventArgs e = new VitalSignsStatusChangedEventArgs(statusChanged, null);
                    _NotifyStatusChanged(e);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error in _RaiseConnectedStatusChangedEvent.", e);
            }
        }

        /// <summary>
        /// Clears any earlier disconnect request and resets to S00, and raises the status for S00
        /// even though the old and new states are equal, so subscribers receive an initial status.
        /// </summary>
        protected override void _OnSerialCommsStarting()
        {
            // Start in not connected state
            _cmsState.SetDisconnectRequestedFlag(false);
            _cmsState.SetConnectState(CMS_ConnectState.S00_NotConnected, false);
            _RaiseConnectedStatusChangedEvent
                (CMS_ConnectState.S00_NotConnected, CMS_ConnectState.S00_NotConnected);
        }

        /// <summary>
        /// Only sets the flag; the write thread then moves to U00 and runs the shutdown sequence,
        /// and both threads end when it completes.
        /// </summary>
        protected override void _OnSerialCommsStopping()
        {
            // Disconnect
            _cmsState.SetDisconnectRequestedFlag(true);
        }

        protected override void _OnComPortChanging
            (string oldComPort, string newComPort)
        {
            // Reset and NotConnected
            CMS_ConnectState prevState;
            CMS_ConnectState newState = CMS_ConnectState.S00_NotConnected;
            // SetConnectState returns the previous state, which is used as the old state for the
            // event.
            prevState = _cmsState.SetConnectState(newState, true);
            _RaiseConnectedStatusChangedEvent(prevState, newState);
        }

        private CMS_ConnectState _DoStartupSequenceWrite(ref MECIF_TX_Buffer txBuffer,
            CMS_ConnectState connectedState)
        {
            // States that wait for a response fall through the switch and are returned unchanged.
            CMS_ConnectState newState = connectedState;
            try
            {
                switch (connectedState)
                {
                    // The parameters are cleared on every pass spent in S00, but MIRROR_REQ is
                    // sent only once the port is open; otherwise the state stays S00 and the step
                    // is tried again on the next pass.
                    case CMS_ConnectState.S00_NotConnected:
                        // Request = Mirror_req
                        _cmsState.ClearParameters();
                        if (IsSerialCommsOpen)
                        {
                            txBuffer.Make_MIRROR_REQ();
                            _Write(txBuffer);
                            newState = CMS_ConnectState.S01_MirrorReqSent;
                        }
                        break;
                    case CMS_ConnectState.S02_MirrorRspRcvd:
                        // Responded by Mirror_rsp
                        // Request == Detune_all
                        txBuffer.Make_DETUNE_ALL_REQ();
                        _Write(txBuffer);
                        newState = CMS_ConnectState.S03_DetuneAllReqSent;
                        break;
                    case CMS_ConnectState.S04_DetuneAllRspRcvd:
                        // Responded by Detune_all_rsp
                        // Request == Disconnect
                        txBuffer.Make_DISCONNECT_REQ();
                        _Write(txBuffer);
                        newState = CMS_ConnectState.S05_DisconnectReqSent;
                        break;
                    case CMS_ConnectState.S06_DisconnectRspRcvd:
                        // Responded by Disconnect_rsp
                        // Request == Directory_req
                        txBuffer.Make_DIRECTORY_REQ();
                        _Write(txBuffer);
                        newState = CMS_ConnectState.S07_DirectoryReqSent;
                        break;
                    // The server list saved from DIRECTORY_RSP is not consulted here; the connect
                    // request is always built with argument 0.
                    case CMS_ConnectState.S08_DirectoryRspRcvd:
                        // Responded by Directory_rsp with one or more ServerInfo
                        // Request == Connect_par_srv
                        txBuffer.Make_CONNECT_REQ(0);
                        _Write(txBuffer);
                        newState = CMS_ConnectState.S09_ConnectParSrvReqSent;
                        break;
                    // The window size from CONNECT_RSP is copied into the buffer before
                    // PAR_LIST_REQ is built, so _Write can split this request and later ones into
                    // windows of that size.
                    case CMS_ConnectState.S10_ConnectParSrvRspRcvd:
                        // Responded by Connect_par_srv_rsp
                        // Request == _par_list
                        txBuffer.WindowSize = _cmsState.WindowSize;
                        txBuffer.Make_PAR_LIST_REQ();
                        _Write(txBuffer);
                        newState = CMS_ConnectState.S11_ParListReqSent;
                        break;
                    // Reaching S12 moves straight to S13_Connected without sending anything;
                    // subscription and polling start on the next pass.
                    case CMS_ConnectState.S12_ParListRspRcvd:
                        // Responded by Par_list_rsp with one or more MECIF_ParListInfo
                        newState = CMS_ConnectState.S13_Connected;
                        break;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error in _DoStartupSequenceWrite.", e);
            }
            return newState;
        }
        private CMS_ConnectState _DoStartupSequenceRead(ref MECIF_Message message,
            CMS_ConnectState connectedState)
        {
            // Logs every message received during startup, including types that have no case below.
            _logger.Info("_DoStartupSequenceRead - " + message.MsgType + " received.");
            CMS_ConnectState newState = connectedState;
            try
            {
                switch (message.MsgType)
                {
                    case MECIF_req_rsp.MIRROR_RSP:
                        // The "less than" guard ignores duplicate or late responses once the state
                        // has passed this step, so the state never moves backward.
                        if (connectedState < CMS_ConnectState.S02_MirrorRspRcvd)
                        {
                            MECIF_MIRROR_RSP mirrorRsp = new MECIF_MIRROR_RSP(message);
                            newState = CMS_ConnectState.S02_MirrorRspRcvd;
                        }
                        break;
                    case MECIF_req_rsp.DETUNE_ALL_RSP:
                        if (connectedState < CMS_ConnectState.S04_DetuneAllRspRcvd)
                        {
                            MECIF_DETUNE_ALL_RSP detuneAllRsp
                                = new MECIF_DETUNE_ALL_RSP(message);
                            newState = CMS_ConnectState.S04_DetuneAllRspRcvd;
                        }
                        break;
                    case MECIF_req_rsp.DISCONNECT_RSP:
                        if (connectedState < CMS_ConnectState.S06_DisconnectRspRcvd)
                        {
                            MECIF_DISCONNECT_RSP disconnectRsp
                                = new MECIF_DISCONNECT_RSP(message);
                            newState = CMS_ConnectState.S06_DisconnectRspRcvd;
                        }
                        break;
                    case MECIF_req_rsp.DIRECTORY_RSP:
                        // A directory listing can arrive in several responses; the servers from
                        // each one are saved, and the state advances only on the response whose
                        // Actual equals Total.
                        MECIF_DIRECTORY_RSP directoryRsp
                            = new MECIF_DIRECTORY_RSP(message);
                        // Save the received servers in the list
                        _cmsState.SaveServerList
                            (directoryRsp.ServerInfo, directoryRsp.NumServerInfo);
                        if (directoryRsp.Actual == directoryRsp.Total
                            && connectedState < CMS_ConnectState.S08_DirectoryRspRcvd)
                        {
                            newState = CMS_ConnectState.S08_DirectoryRspRcvd;
                        }
                        break;
                    case MECIF_req_rsp.CONNECT_RSP:
                        // A repeated CONNECT_RSP after S10 is ignored, so it cannot overwrite the
                        // window size already stored.
                        if (connectedState < CMS_ConnectState.S10_ConnectParSrvRspRcvd)
                        {
                            MECIF_CONNECT_RSP connectRsp
                                = new MECIF_CONNECT_RSP(message);
                            newState = CMS_ConnectState.S10_ConnectParSrvRspRcvd;
                            // The reported window size is kept only when ReturnValue is zero.
                            // Otherwise the previous window size remains.
                            if (connectRsp.ReturnValue == 0)
                            {
                                _cmsState.WindowSize =
                                     connectRsp.WindowSize;
                            }
                        }
                        break;
                    case MECIF_req_rsp.PAR_LIST_RSP:
                        MECIF_PAR_LIST_RSP parListRsp
                            = new MECIF_PAR_LIST_RSP(message);
                        // Save the received par info in the par list
                        _cmsState.SaveParameterList(parListRsp.ParListInfo);
                        // Like the directory, the parameter list can span several responses; once
                        // Actual equals Total, the list is marked complete and every parameter is
                        // logged.
                        if (parListRsp.Actual == parListRsp.Total
                            && connectedState < CMS_ConnectState.S12_ParListRspRcvd)
                        {
                            newState = CMS_ConnectState.S12_ParListRspRcvd;
                            _cmsState.CompleteParametersListReceived();
                            StringBuilder sb = new StringBuilder(2000);
                            foreach (var par in _cmsState.GetParametersList())
                            {
                                sb.AppendLine("Parameter : " + par);
                            }
                            _logger.Info
                                ("CMS Parameter list received\r\n" + sb.ToString());
                        }
                        break;
                }
                // Only message types below 0x23 are reported to the tx/rx logic as responses to
                // requests.
                if ((ushort)message.MsgType < 0x23)
                {
                    // Only notify if it is a response to some general request
                    _cmsTxRxLogic.SetRX_RSP(message.MsgType, Interlocked.Read(ref _frameCounter));
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error in _DoStartupSequenceRead.", e);
            }
            return newState;
        }
        private CMS_ConnectState _DoShutdownSequenceWrite(ref MECIF_TX_Buffer txBuffer,
            CMS_ConnectState connectedState)
        {
            // U00 sends a detune, U02 sends a disconnect and U04 becomes U05 with nothing sent;
            // U01 and U03 wait for their responses.
            CMS_ConnectState newState = connectedState;
            try
            {
                switch (connectedState)
                {
                    case CMS_ConnectState.U00_DisconnectRequested:
                        // Request = Detune_all
                        txBuffer.Make_DETUNE_ALL_REQ();
                        _Write(txBuffer);
                        newState = CMS_ConnectState.U01_DetuneAllReqSent;
                        break;
                    case CMS_ConnectState.U02_DetuneAllRspRcvd:
                        // Responded by Detune_all_rsp
                        // Request == Disconnect
                        txBuffer.Make_DISCONNECT_REQ();
                        _Write(txBuffer);
                        newState = CMS_ConnectState.U03_DisconnectReqSent;
                        break;
                    case CMS_ConnectState.U04_DisconnectRspRcvd:
                        // Responded by Disconnect_rsp
                        newState = CMS_ConnectState.U05_Disconnected;
                        break;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error in _DoShutdownSequenceWrite.", e);
            }
            return newState;
        }
        private CMS_ConnectState _DoShutdownSequenceRead(ref MECIF_Message message,
            CMS_ConnectState connectedState)
        {
            _logger.Info("_DoShutdownSequenceRead - " + message.MsgType + " received.");
            CMS_ConnectState newState = connectedState;
            try
            {
                switch (message.MsgType)
                {
                    // Unlike the startup read, these cases have no state guard, so a matching
                    // response sets the shutdown state directly, whatever the current shutdown
                    // state is.
                    case MECIF_req_rsp.DETUNE_ALL_RSP:
                        MECIF_DETUNE_ALL_RSP detuneRsp = new MECIF_DETUNE_ALL_RSP(message);
                        newState = CMS_ConnectState.U02_DetuneAllRspRcvd;
                        break;
                    case MECIF_req_rsp.DISCONNECT_RSP:
                        MECIF_DISCONNECT_RSP disconnectRsp = new MECIF_DISCONNECT_RSP(message);
                        newState = CMS_ConnectState.U04_DisconnectRspRcvd;
                        break;
                }
                // Applies the same 0x23 rule as the startup read, so responses during shutdown
                // still reach the tx/rx logic.
                if ((ushort)message.MsgType < 0x23)
                {
                    // Only notify if it is a response to some general request
                    _cmsTxRxLogic.SetRX_RSP(message.MsgType, Interlocked.Read(ref _frameCounter));
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error in _DoShutdownSequenceRead.", e);
            }
            return newState;
        }
    }
}
