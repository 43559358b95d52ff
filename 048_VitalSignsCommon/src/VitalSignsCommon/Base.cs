using log4net;
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Toolbox.Utils;


/// <summary>
/// <para>Base class for Vital Signs comms and management</para>
/// <para>This class handles</para>
/// <para>    1) data capture to SD file</para>
/// <para>    2) serial IO of all serial comms operations</para>
/// <para>Derived classes supply the serial TX and RX thread functions</para>
/// </summary>
/// <remarks>
/// The Vital Signs firmware maintains a communication-time clock that is referenced to the
/// instant communication on a port is established.  The time clock is advanced by counting
/// the number of bytes (at the nominal baud rate).  All data messages from the Vital Signs
/// amplifier are time-stamped with the communications clock.  When data captures are stored,
/// the clock can be associated back to the instance the control device established communications.
/// </remarks>


namespace VitalSignsCommon
{
    /// <summary>
    /// <para>Manages communications with the Vital Signs device</para>
    /// <para>Uses serial IO channel to communicate with device.
    /// <see cref="VS_SerialPort"/> class encapsulates serial port IO.
    /// <see cref="VS_SerialPort"/> handles Vital Signs and Stratus (USB to nominal serial port adapter) devices.</para>
    /// <para>Serial IO functions</para>
    ///     <para>_ReadToBufferFromSerialPort - reads data from a specific serial port on demand.</para>
    ///     <para>_WriteToSerialFromBuffer - writes data to a specific serial port on demand.
    ///         Will check if port is open and try to reopen if not and port has been lost.</para>
    ///     <para>Open (with COM port name) - Opens COM port specified by name, closing any previously opened port</para>
    ///     <para>_StartSerialComms - spawns the TX and RX threads</para>
    ///     <para>_StopSerialComms - waits for the TX and RX threads to end (aborts them on time-out)</para>
    ///     <para>_TxThreadN - worker function for TX thread (calls _SerialWriteThread in a try/catch)</para>
    ///     <para>_RxThreadN - worker function for RX thread (calls _SerialReadThread in a try/catch)</para>
    /// <para>Some member objects of classes that are protected can be used directly by derived classes</para>
    ///     <para>DeviceSlot: the device slot and hence virtual port number for the connection</para>
    ///     <para>IsSerialCommsOpen: true if serial IO port is open (to be used for control of thread in derived
    ///         class _SerialWriteThread and _SerialReadThread functions)</para>
    ///     <para>SerialIOsettings: a structure of serial port settings that will be applied to the serial
    ///         port when it's opened.  A deriving class can change SerialIOsettings.BaudRate.
    ///         Can use default settings.</para>
    ///     <para>SerialTXthreadName/SerialRXthreadName: the name of the thread for serial read and write to be used
    ///         in debugging and logging </para>
    /// <para>Derived classes implement _SerialWriteThread (TX thread) and _SerialReadThread (RX thread)</para>
    /// </summary>
    /// <changes>
    /// (Jan 25 2017) Updated to support multiple serial ports
    /// (Jun 27 2018) Added handling of serial error calls from other layers in stack to
    ///  support External control
    /// </changes>
    public abstract class VitalSignsDeviceIObase
    {
        /// <summary>
        /// <para>The serial port that Vital Signs is connected on over a UI-determined specific USB port</para>
        /// <para>Any device that can look like a nominal COM port can be used,  could be the standard Windows accessible 
        /// serial port (COMx),  an external USB port (FTDI or ACTIVE SILCON on Windows), a network server that replicates
        /// multiple serial ports, could be Bluetooth standard stack connection,  could even be WiFi that looks like a nominal
        /// serial port. The object above is created with a serial port object that encapsulates real serial Tx/Rx in this
        /// class and a USB connection for Stratus</para>
        /// </summary>
        private VS_SerialPort _comPort = null;

        /// <summary>
        /// Indicates if COM port has been lost (such as from hot-plugging USB to COM port device)
        /// </summary>
        private bool _isCOMportLost = false;

        /// <summary>
        /// <para>Object used to write data capture packets in binary and a text log file</para>
        /// <para>If created, data capture is enabled and each packet from device and any write to device (if logging
        ///     enabled at device level) is written to the data capture SD file</para>
        /// </summary>
        private VS_DataCapture _dataCapture = null;
        /// <summary>
        /// Together with the filename base, this flag lets Open recreate the capture file after
        /// Close has released it, so capture survives a close and reopen cycle.
        /// </summary>
        private bool _isDataCaptureEnabled = false;
        private string _dataCaptureFilenameBase = null;
        private VS_SerialIO_Error _lastOpenResult = VS_SerialIO_Error.NoError;

        /// <summary>
        /// The handler for the serial TX thread (or null if not spawned)
        /// </summary>
        protected Thread _txThreadHandle = null;

        /// <summary>
        /// The handler for the serial RX thread (or null if not spawned)
        /// </summary>
        protected Thread _rxThreadHandle = null;

        #region Derived class to implement

        /// <summary>
        /// Derived class implemented pre-start and running functions
        /// </summary>
        protected abstract void _OnSerialCommsStarting();

        /// <summary>
        /// <para>Callback after serial comms are started</para>
        /// <para>Derived class implements these member functions, which are called before/after serial
        /// comms are started</para>
        /// <para>Used to add derived class specific init processing if required</para>
        /// <para>This should only be called after COM port is confirmed open</para>
        /// </summary>
        protected virtual void _OnSerialCommsStarted() { }

        /// <summary>
        /// Derived class implemented pre-stop and stopped functions
        /// </summary>
        protected abstract void _OnSerialCommsStopping();

        /// <summary>
        /// <para>Callback after serial comms are stopped</para>
        /// <para>Used to add derived class specific processing if required</para>
        /// </summary>
        protected virtual void _OnSerialCommsStopped() { }

        /// <summary>
        /// Called when port is changing (From VS_SerialPort class)
        /// </summary>
        /// <param name="oldComPort"></param>
        /// <param name="newComPort"></param>
        protected abstract void _OnComPortChanging(string oldComPort, string newComPort);

        /// <summary>
        /// Called from _TryReopenCOMport only after a lost port has been reopened successfully,
        /// while the port lock is still held by the read or write call that triggered it.
        /// </summary>
        protected abstract void _OnComPortReconnected(); 

        /// <summary>
        /// Serial write thread (TX thread) to be defined by derived class
        /// </summary>
        protected abstract void _SerialWriteThread();

        /// <summary>
        /// Serial read thread (RX thread) to be defined by derived class
        /// </summary>
        protected abstract void _SerialReadThread();

        #endregion

        /// <summary>
        /// indicates that Vital Signs proper is open at the serial level
        /// </summary>
        public bool IsSerialCommsOpen { get; private set; }

        /// <summary>
        /// <para>Enables/disables SD data capture to file</para>
        /// <para>If enabled then each packet captured will be written to file</para>
        /// </summary>
        /// <param name="enable">Enables/disables data capture. One of the following instructions is to be executed:
        /// <list type="bullet">
        /// <item>1) enable - create a new file and start data capture</item>
        /// <item>2) disable - close the capture file</item>
        /// </list>
        ///    </param>
        public void EnableDataCapture(string filenameBase, bool enable)
        {
            // Both values are stored even when the capture object already exists, so a later Open
            // after Close recreates the capture with the latest filename base.
            _isDataCaptureEnabled = enable;
            _dataCaptureFilenameBase = filenameBase;

            // Enabling while a capture is already open keeps the existing file and does not switch
            // to the new filename base.
            if (_dataCapture == null && enable)
            {
                _dataCapture = new VS_DataCapture(filenameBase);
            }
            // Disabling when no capture exists does nothing; the stored flag alone stops Open from
            // creating one.
            if (_dataCapture != null && !enable)
            {
                _dataCapture.Close();
                _dataCapture = null;
            }
        }

        #region Stratus related

        /// <summary>
        /// Event for Stratus AMP to communicate back to CMS that Stratus AMP is connected (port opened)
        /// </summary>
        public event EventHandler<VS_StratusNotifyEventArgs> StratusNotifyEvent;

        /// <summary>
        /// Called to set response from call to open serial port in Stratus AMP
        /// </summary>
        /// <param name="response"></param>
        public void SetOpenStratusAmpPortResponse(bool response)
        {
            // Throws NullReferenceException if called before Open has created a port or after
            // Close has released it.
            _comPort.SetOpenStratusAmpPortResponse(response);
        }

        /// <summary>
        /// Sets recieved data from Stratus Amp
        /// </summary>
        /// <param name="rx_data"></param>
        public void SetRecievedDataFromStratusAmp(ulong sampleCounter, byte[] rx_data)
        {
            // The sample counter is not forwarded; only the bytes reach the Stratus RX buffer.
            // This also needs an open port object.
            _comPort.SetRecievedDataFromStratusAmp(rx_data);
        }

        #endregion

        /// <summary>
        /// <para>Initiate the TX/RX on the serial port and start transmitting polls to the Vital Signs device</para>
        /// <para>Create the listener thread for data reception</para>
        /// <para>Create and open the serial port</para>
        /// <para>Spawns the worker threads to operate the USB Tx/Rx and the Event monitor</para>
        /// </summary>
        /// <param name="comPort">Sting form of the serial port ID e.g. "COM1"</param>
        /// <returns>True is success false otherwise they call GetLastOpenResult to determine the reason</returns>
        public VS_SerialIO_Error Open(VitalSignsDeviceSlot deviceSlot, string comPort)
        {
            // The slot is recorded before any checks, so it is set even when the open later fails
            // or returns early.
            DeviceSlot = deviceSlot;
            string exceptionType = "";
            _logger.Info("Open called for " + comPort + ".");

            // Create the data capture object ?
            if (_dataCapture == null && _isDataCaptureEnabled)
            {
                _dataCapture = new VS_DataCapture(_dataCaptureFilenameBase);
            }

            // If comm port already open with different serial number then close existing port
            if (_comPort != null)
            {
                // Is the port requestion the same as the port already open ?
                // If so nothing to do
                if (!String.IsNullOrWhiteSpace(comPort) && comPort == ComPort)
                {
                    _lastOpenResult = VS_SerialIO_Error.NoError;
                    _lastOpenResultErrorMessage = "";
                    return VS_SerialIO_Error.NoError;
                }

                // Possible changing port - couldn't change comm threads, but may be able to change port
                _OnComPortChanging(_comPort.PortName, comPort);
                // The port lock keeps the RX and TX threads from using the port object while it is
                // closed and released.
                lock (_portLock)
                {
                    try
                    {
                        _comPort.Close();
                        // The handler is detached so the old port can no longer raise events
                        // through this object.
                        _comPort.StratusNotifyEvent_PortOpenOrWrite -= _StratusNotifyEventFwd;
                        _comPort = null;
                        ComPort = "";
                        IsSerialCommsOpen = false;
                        // If Close throws here, the old port object is left in place and the open
                        // below replaces it anyway.
                        _isCOMportLost = false;
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Close COM port error.", e);
                    }
                }
            }

            // If serial number not specified and port not already open - just return no error
            // This could be the start case
            if (String.IsNullOrWhiteSpace(comPort))
            {
                _lastOpenResult = VS_SerialIO_Error.NoError;
                _lastOpenResultErrorMessage = "";
                return VS_SerialIO_Error.NoError;
            }

            // Now it's time to open the new COM port
            // If no error then we proceed
            VS_SerialIO_Error error = VS_SerialIO_Error.NoError;
            try
            {
                // Set these immediately so that any calls from the VS_SerialPort back to Stratus 
                // see the proper settings
                ComPort = comPort;

                _comPort = new VS_SerialPort(comPort, SerialIOsettings);
                _comPort.StratusNotifyEvent_PortOpenOrWrite += _StratusNotifyEventFwd;

                // If this is a Stratus port then the open is over USB so the calls might error but we still want
                // to return the error state - but we don't throw an exception from this class
                _comPort.Open();

                // Set these immediately
                IsSerialCommsOpen = true;
                // Clearing the lost flag here stops the first read or write from trying to reopen
                // a port that was just opened.
                _isCOMportLost = false;
            }
            catch (UnauthorizedAccessException uae)
            {
                _logger.Error("Open (COM port: " + comPort + ") failed. COM port in use.", uae);
                exceptionType = uae.Message;
                error = VS_SerialIO_Error.ComPortAlreadyOpen;
            }
            catch (ArgumentOutOfRangeException aore)
            {
                // One or more of the properties for this instance are invalid
                _logger.Error("Open (COM port: " + comPort + ") failed. One or more of the properties for this instance are invalid.", aore);
                exceptionType = aore.Message;
                error = VS_SerialIO_Error.ComPortPropertiesInvalid;
            }
            catch (ArgumentException ae)
            {
                _logger.Error("Open (COM port: " + comPort + ") failed. Name invalid.", ae);
                exceptionType = ae.Message;
                error = VS_SerialIO_Error.ComPortNameInvalid;
            }
            catch (IOException ioe)
            {
                // IOException looks like it can be generated if the port is in an invalid state
                // Return it to the caller
                _logger.Error("Open (COM port: " + comPort + ") failed. The port is in an invalid state.", ioe);
                exceptionType = ioe.Message;
                error = VS_SerialIO_Error.ComPortPropertiesInvalid;
            }
            catch (InvalidOperationException ioe)
            {
                _logger.Error("Open (COM port: " + comPort + ") failed. COM port in use.", ioe);
                exceptionType = ioe.Message;
                error = VS_SerialIO_Error.ComPortAlreadyOpen;
            }
            catch (Exception e)
            {
                _logger.Error("Open (COM port: " + comPort + ") failed. Unknown error condition.", e);
                exceptionType = e.Message;
                error = VS_SerialIO_Error.UnknownError;
            }

            // The message and error code are stored on every path, so GetLastOpenResult always
            // reflects this call, with an empty message on success.
            _lastOpenResultErrorMessage = exceptionType;
            _lastOpenResult = error;

            if (error != VS_SerialIO_Error.NoError)
            {
                // Closing this port instance forces any state variables to non-open
                if (_comPort != null)
                {
                    // On failure ComPort keeps the requested name even though no port object
                    // remains.
                    _comPort.StratusNotifyEvent_PortOpenOrWrite -= _StratusNotifyEventFwd;
                }
                _comPort = null;
                return error;
            }

            // Start worker threads for TX/RX serial port operations
            if (_rxThreadHandle == null)
            {
                _StartSerialComms();
            }


            // All good - no save what we used
            return VS_SerialIO_Error.NoError;
        }

        /// <summary>
        /// <para>Stops the threads managing the preset channel combination of control packets</para>
        /// <para>Closes the capture file if enabled</para>
        /// </summary>
        public void Close()
        {
            // close data capture file
            if (_dataCapture != null)
            {
                _dataCapture.Close();
                _dataCapture = null;
            }

            // If no serial port and no threads then already closed and nothing to do
            if (_comPort == null && _txThreadHandle == null && _rxThreadHandle == null)
            {
                DeviceSlot = VitalSignsDeviceSlot.NoSlotAssigned;
                return;
            }

            _logger.Info("Close called.");

            // Stop serial comms if they are running
            _StopSerialComms();

            try
            {
                DeviceSlot = VitalSignsDeviceSlot.NoSlotAssigned;

                // Close the comm port
                if (_comPort != null)
                {
                    lock (_portLock)
                    {
                        _comPort.Close();
                        _comPort.StratusNotifyEvent_PortOpenOrWrite -= _StratusNotifyEventFwd;
                        ComPort = "";
                        IsSerialCommsOpen = false;
                        _isCOMportLost = false;
                        _comPort = null;
                    }
                }
            }
            catch
            {
                if (_comPort != null)
                {
                    _comPort.StratusNotifyEvent_PortOpenOrWrite -= _StratusNotifyEventFwd;
                }
                _comPort = null;
            }
        }

        /// <summary>
        /// We presume that the port transitioned from OPEN to CLOSED.  We will TWYR to re-open
        /// If we fail to reopen, the problem probably still exists, so we will not be able to communicate
        /// with the amp :(
        /// </summary>
        private bool _TryReopenCOMport()
        {
            try
            {
                // Callers already hold _portLock. The lock is re-entrant for the same thread, so
                // this nested lock does not deadlock.
                lock (_portLock)
                {
                    _comPort.Open();
                }
                _logger.Info("_TryReopenCOMport - COM port (" + _comPort.PortName + ") opened successfully.");
                IsSerialCommsOpen = true;
                _isCOMportLost = false;
                // The derived reconnect hook runs inside the caller's port lock, so it must not
                // wait on another thread that needs the port.
                _OnComPortReconnected();
                return true;
            }
            catch (Exception e)
            {
                _logger.Error("_TryReopenCOMport failed. Error: ", e);
                return false;
            }
        }

        /// <summary>
        /// <para>Writes to serial port.  
        /// If write fails and port is lost, it will attempt to re-establish port and try again
        /// If port is lost then will terminate write</para>
        /// <para>If port is lost it will call derived class handler to perform derived class handling
        /// of port lost - to RX/TX threads can be shutdown at device level</para>
        /// </summary>
        /// <param name="buffer">Buffer of byte array to write</param>
        /// <param name="offset">Offset in buffer to start write</param>
        /// <param name="numBytesToTX">Number of bytes to write</param>
        protected void _WriteToSerialFromBuffer(byte[] buffer, int offset, int numBytesToTX)
        {
            lock (_portLock)
            {
                // If no serial port then do nothing
                // Will get here if device no longer available (USB plugged out)
                if (_comPort == null)
                {
                    // A null port means Close or a failed Open has run, so writes are silently
                    // dropped.
                    return;
                }

                if (_isCOMportLost == true)
                {
                    // Try to reopen port
                    if (_TryReopenCOMport() == false)
                    {
                        // do nothing - can't reopen port
                        return;
                    }
                }

                try
                {
                    _comPort.Write(buffer, offset, numBytesToTX);

                    // Write to data capture
                    if (_dataCapture != null)
                    {
                        // Only bytes that Write accepted without throwing are recorded,
                        // timestamped with local time.
                        _dataCapture.WriteDataChunk(VS_DataCapture.ChunkType.TX, DateTime.Now, buffer, offset, numBytesToTX);
                    }
                    return;
                }
                catch (InvalidOperationException ioe)
                {
                    _logger.Error("_WriteFromBuffer - COM port is not open (USB adapter removed).", ioe);
                    _isCOMportLost = true;
                    IsSerialCommsOpen = false;
                    throw new VitalSigns_COMMS_Lost(ioe.Message);
                }
                catch (TimeoutException te)
                {
                    _logger.Error("_WriteFromBuffer - timeout writing to port.", te);
                    _isCOMportLost = true;
                    IsSerialCommsOpen = false;
                    throw new VitalSigns_COMMS_Lost(te.Message);
                }
                catch (Exception ioe)
                {
                    _logger.Error("_WriteFromBuffer failed.", ioe);
                    return;
                }
            }
        }

        /// <summary>
        /// Read from the serial port into the specified buffer
        /// </summary>
        /// <param name="rxBuffer">Buffer to read bytes into</param>
        /// <returns>number of bytes read</returns>
        protected int _SerialRead(VitalSignsIO_RX_BufferBase rxBuffer)
        {
            int numBytesRead = _ReadToBufferFromSerialPort(rxBuffer.RxBuffer, rxBuffer.Offset, rxBuffer.MaxBytesToRead);

            // Update offset to reflect new read
            rxBuffer.AddToOffset(numBytesRead);
            return numBytesRead;
        }

        /// <summary>
        /// <para>	Reads available serial data into the specified buffer.</para>
        /// <para>Will treat RX buffer as a serial data barrel, adding new bytes to the end of the buffer
        /// and advancing the write pointer.</para>
        /// <para>Returns if the barrel overflows or if no new RX chars since the last read call</para>
        /// </summary>
        /// <param name="buffer">buffer reads data into (starting at offset)</param>
        /// <param name="offset">where in buffer read starts</param>
        /// <param name="maxBytes">request size of read</param>
        /// <returns>number of characters read - zero if nothing to read - can return  less than request</returns>
        protected int _ReadToBufferFromSerialPort(byte[] buffer, int offset, int maxBytes)
        {
            int bytesRead = 0;			// the number of bytes to return - fewer than request if port empty
            lock (_portLock)
            {
                // If no serial port then do nothing
                if (_comPort == null)
                {
                    return 0;
                }

                if (_isCOMportLost == true)
                {
                    if (_TryReopenCOMport() == false)
                    {
                        return 0;
                    }
                }


                try
                {
                    // Using BytesToRead throws exception if we are no longer there
                    // which lets us deal with it at the right point to keep the models in sync
                    bytesRead = _comPort.BytesToRead;
                }
                catch (InvalidOperationException ioe)
                {
                    _logger.Error("_ReadToBuffer - COM port is not open (USB adapter removed).", ioe);
                    _isCOMportLost = true;
                    IsSerialCommsOpen = false;
                    throw new VitalSigns_COMMS_Lost(ioe.Message);
                }

                if (bytesRead > maxBytes)
                {
                    // Example: 120 bytes waiting with maxBytes 100 gives a read of 100; the other
                    // 20 stay in the port for the next call.
                    bytesRead = maxBytes; // limit data read to maximum bytes requested
                }

                if (bytesRead > 0)
                {
                    try
                    {
                        // Read may return fewer bytes than requested, so the return value replaces
                        // the requested count.
                        bytesRead = _comPort.Read(buffer, offset, bytesRead);

                        // Write to data capture
                        if (_dataCapture != null)
                        {
                            _dataCapture.WriteDataChunk(VS_DataCapture.ChunkType.RX, DateTime.Now, buffer, offset, bytesRead);
                        }
                    }
                    catch (InvalidOperationException ioe)
                    {
                        _logger.Error("_ReadToBuffer - COM port is not open (USB adapter removed).", ioe);
                        _isCOMportLost = true;
                        IsSerialCommsOpen = false;
                        throw new VitalSigns_COMMS_Lost(ioe.Message);
                    }
                    catch (TimeoutException te)
                    {
                        _logger.Error("_ReadToBuffer - timeout reading from port.", te);
                        _isCOMportLost = true;
                        IsSerialCommsOpen = false;
                        throw new VitalSigns_COMMS_Lost(te.Message);
                    }
                    catch (Exception ex)
                    {
                        // Other read failures are swallowed, and no bytes are reported as read.
                        _logger.Error("_ReadToBuffer failed.", ex);
                        bytesRead = 0;
                    }
                }
            }

            return bytesRead;
        }



        /// <summary>
        /// <para>Starts TX and RX serial comms threads</para>
        /// </summary>
        protected void _StartSerialComms()
        {
            _logger.Info("_StartComms called.");

            // allow derived class to do it's own preparations
            _OnSerialCommsStarting();

            try
            {
                // create and start the RX thread
                _logger.Info("Spawning RX thread.");

                // create and start RX thread
                _rxThreadHandle = new Thread(_RxThreadN);
                _rxThreadHandle.Name = SerialRXthreadName;
                // The instance is passed as the thread argument because the static thread entry
                // has no this.
                _rxThreadHandle.Start(this);

                // give the reader a head start
                Thread.Sleep(50);

                _logger.Info("Spawning TX thread.");

                // create and start TX thread
                _txThreadHandle = new Thread(_TxThreadN);
                _txThreadHandle.Name = SerialTXthreadName;
                _txThreadHandle.Start(this);
            }
            catch (Exception e)
            {
                // If thread creation fails, the started hook below still runs, and the handles may
                // be partly set.
                _logger.Error("Error creating threads.", e);
            }

            // allow derived class to do it's own post-start operations
            _OnSerialCommsStarted();
        }


        /// <summary>
        /// <para>Stops the serial communications threads (TX/RX)</para>
        /// </summary>
        protected void _StopSerialComms()
        {
            _logger.Info("_StopComms called.");

            // allow derived class to do pre-stop operations like close serial port to terminate the IO loops
            _OnSerialCommsStopping();

            try
            {
                // TX is stopped before RX so the reader can keep draining replies while the writer
                // winds down.
                _WaitForThreadExitOrAbort(ref _txThreadHandle);
                _WaitForThreadExitOrAbort(ref _rxThreadHandle);
            }
            catch (Exception e)
            {
                _logger.Error("Error waiting for threads to end.", e);
            }

            // allow derived class to do it's own post operations
            _OnSerialCommsStopped();

            _logger.Info("_StopComms finished.");
        }

        /// <summary>
        /// Waits for thread to exit or aborts it if not exited
        /// </summary>
        /// <param name="thread">The thread to manage</param>
        private static void _WaitForThreadExitOrAbort(ref Thread thread)
        {
            // The wait polls every 50 ms for up to 300 ms, about six checks, before forcing an
            // abort.
            int sleepInterval = 50;
            int timeOut = 300;

            if (thread != null)
            {
                _logger.Info("Wait for thread [" + thread.Name + "] to end.");
                int waitTime = 0;
                while (waitTime < timeOut)
                {
                    if (!thread.IsAlive)
                    {
                        _logger.Info("Thread [" + thread.Name + "] has ended.");
                        break;
                    }
                    Thread.Sleep(sleepInterval);
                    waitTime += sleepInterval;
                }

                // Time-out - try and abort the thread
                if (thread.IsAlive)
                {
                    _logger.Error("Waiting for thread [" + thread.Name + "] to end timed out. Aborting thread.");
                    // Thread.Abort raises ThreadAbortException in the worker. The wrapper's catch
                    // logs it, and the exception is rethrown at the end of that catch.
                    thread.Abort();
                }

                // The handle is cleared by ref, so _rxThreadHandle becomes null and a later Open
                // starts new threads.
                thread = null;
            }

        }

        /// <summary>
        /// Thread creation function for the TX thread - this encapsulates the virtual function call in try/catch
        /// </summary>
        /// <param name="thisInstance">The VitalSignsDeviceIObase object triggering the TX thread function call</param>
        private static void _TxThreadN(object thisInstance)
        {
            _logger.Info("TX thread starting.");

            try
            {
                VitalSignsDeviceIObase instanceId = thisInstance as VitalSignsDeviceIObase;
                // On a type mismatch this only logs. The call below then fails with a null
                // reference, which the surrounding catch records.
                if (thisInstance is VitalSignsDeviceIObase == false)
                {
                    _logger.Error("VitalSigns object not of expected type: " + thisInstance.GetType().Name);
                }
                instanceId._SerialWriteThread();
            }
            catch (Exception e)
            {
                _logger.Error("Unhandled exception in _TxThreadN", e);
            }
            _logger.Info("TX thread ends.");
        }

        /// <summary>
        /// Thread creation function for the RX thread - this encapsulates the virtual function call in try/catch
        /// </summary>
        /// <param name="thisInstance">The VitalSignsDeviceIObase object triggering the RX thread function call</param>
        private static void _RxThreadN(object thisInstance)
        {
            _logger.Info("RX thread starting.");

            try
            {
                VitalSignsDeviceIObase instanceId = thisInstance as VitalSignsDeviceIObase;
                instanceId._SerialReadThread();
            }
            catch (Exception e)
            {
                _logger.Error("Unhandled exception in _RxThreadN", e);
            }
            _logger.Info("RX thread ends.");
        }

        /// <summary>
        /// Notify event forwarder - encapsulated in try/catch
        /// </summary>
        private void _StratusNotifyEventFwd(object sender, VS_StratusNotifyEventArgs e)
        {
            try
            {
                // Handler exceptions are caught so a faulty subscriber cannot break Open or Write
                // on the port.
                StratusNotifyEvent?.Invoke(this, e);
            }
            catch (Exception f)
            {
                _logger.Error("Unhandled Exception in StratusNotifyEvent handler", f);
            }
        }

        #region Attributes

        /// <summary>
        /// Indicates what virtual serial port (device slot) that this control connection is associated with
        /// </summary>
        public VitalSignsDeviceSlot DeviceSlot { get; private set; }

        /// <summary>
        /// Object containing all the serial IO settings to be used when the serial port is opened (NIRS and VS default)
        /// </summary>
        public SerialIOsettings SerialIOsettings { get; } = new SerialIOsettings();

        /// <summary>
        /// The name of serial TX thread
        /// </summary>
        public string SerialTXthreadName { get; set; } = "Serial TX";

        /// <summary>
        /// The name of serial RX thread
        /// </summary>
        public string SerialRXthreadName { get; set; } = "Serial RX";

        /// <summary>
        /// Readable string form of the COM port (or "" if none)
        /// </summary>
        public string ComPort { get; private set; } = "";

        // Additional Vital Signs objects
        private object _portLock = new object();        // lock object for serial port
        /// <summary>
        /// This holds the exception message from the last Open, or "" on success or when no port
        /// name was given.
        /// </summary>
        private string _lastOpenResultErrorMessage = "";    // same error but in string form

        #endregion
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        protected VitalSignsDeviceIObase() {
        }

        #endregion
        #region Logging

        /// <summary>
        /// Configure logging for this class and utilities
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(VitalSignsDeviceIObase));

        #endregion

        /// <summary>
        /// Returns reason why last attempt to open this object failed
        /// </summary>
        public VS_SerialIO_Error GetLastOpenResult(out string errorMessage)
        {
            // Both values describe the most recent Open only and are never cleared by Close.
            errorMessage = _lastOpenResultErrorMessage;
            return _lastOpenResult;
        }

    }

}
