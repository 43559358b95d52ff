/*
 * Connects the photic layer to an amplifier through an IStratusPhoticCallBack. The first photic
 * command creates a StratusAmplifierPhoticDevice and a PhoticHelper over it. It then feeds the
 * helper the last stored recording command, and then the photic command itself; later commands go
 * straight to the helper. Calls coming back from the device or helper, such as connection checks,
 * frequency bytes and packets, are passed on to the callback, and their exceptions are logged
 * instead of thrown.
 */
using System;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using ralvaTra.Signum.Data.DataConverters;

namespace ralvaTra.Signum.Amplifiers
{
    public class StratusAmplifierPhotic : IPhoticPacketCallBack, IStratusPhoticDeviceCallBack, IDisposable
    {
        #region fields and properties
        protected static ILog _logger = LogManager.GetLogger(typeof(StratusAmplifierPhotic));
        /// <summary>
        /// Receives every call that the device and helper make outward; it is set once in the
        /// constructor.
        /// </summary>
        IStratusPhoticCallBack _photicCallBack;

        protected PhoticHelper _photicHelper = null;
        protected StratusAmplifierPhoticDevice _virtualPhoticDevice = null;

        //Store last recording command
        //This is used to handle the case that a photic command comes after recording was stopped (typically EndSegment before PhoticStop)
        //Therefore process the recording command with the relevant info the same way as if the recording was still running
        protected RecordingCommandInfo _lastRecordingCommandInfo = null;
        #endregion
        #region constructor
        public StratusAmplifierPhotic(IStratusPhoticCallBack photicPacketCallBack)
        {
            _photicCallBack = photicPacketCallBack;
        }
        #endregion

        #region public methods
        public void Dispose()
        {
            // Only the helper is released; a later photic command creates a new one.
            if (this._photicHelper != null)
            {
                this._photicHelper.Dispose();
                this._photicHelper = null;
            }
        }
        #endregion

        #region IPhoticPacketCallBack Members

        public void OnPhoticCommand(PhoticCommandInfo info)
        {
            try
            {
                if (this._photicHelper == null)
                {
                    // create virtual device and photic helper
                    if (this._virtualPhoticDevice == null || this._virtualPhoticDevice.IsDisposed)
                    {
                        // The device outlives the helper and is reused; it is replaced only when
                        // missing or disposed.
                        this._virtualPhoticDevice = new StratusAmplifierPhoticDevice(this);
                    }
                    this._photicHelper = new PhoticHelper(this._virtualPhoticDevice, this);
                    if (_lastRecordingCommandInfo != null)
                    {
                        // Applied before the current photic command, so the new helper starts from
                        // the stored recording state.
                        _photicHelper.SetInfo(_lastRecordingCommandInfo);
                    }
                }
                else
                {
                    // A disconnect disposes the helper and is not passed on; with no helper, even
                    // a disconnect creates one and is forwarded.
                    if (info.Action == PhoticCommandAction.SEND_DISCONNECT)
                    {
                        this._photicHelper.Dispose();
                        this._photicHelper = null;
                    }
                }
                if (this._photicHelper != null)
                {
                    this._photicHelper.SetInfo(info);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("_OnPhoticCommand failed. Error: ", ex); 
            }
        }
        public void OnRecordingCommand(RecordingCommandInfo info)
        {
            // Only the RecordingCommand is kept, in a new info object; an existing helper is not
            // told here.
            this._lastRecordingCommandInfo = new RecordingCommandInfo(info.RecordingCommand);
        }

        #endregion

        #region IStratusPhoticDeviceCallBack Members
        public bool IsPhoticConnected()
        {
            return this._photicCallBack.IsPhoticConnected();
        }
        /// <summary>
        /// Returns false when the callback throws, as well as when it reports failure.
        /// </summary>
        public bool SendPhoticCommandToAmplifier(Byte frequency)
        {
            try
            {
                return this._photicCallBack.SendPhoticCommandToAmplifier(frequency);
            }
            catch (Exception ex)
            {
                _logger.Error("SendPhoticCommandToAmplifier failed. Error: ", ex);
            }
            return false;
        }
        #endregion

        #region IPhoticPacketCallBack Members
        public void SendPacket(IPacket packet)
        {
            try
            {
                this._photicCallBack.SendPhoticPacket(packet);
            }
            catch (Exception ex)
            {
                _logger.Error("_photicPacketCallBack failed. Error: ", ex);
            }
        }
        #endregion
    }
}
