/*
 * Drives an amplifier through an IHardwareCommunication device and turns what it reports into
 * packets. The device is opened, sent a channel preset built from the amplifier setup, and
 * switched between acquisition modes. Hardware callbacks put signal and impedance blocks into one
 * shared concurrent queue, which the _OnGenerate overrides drain; status changes go to
 * _packetQueue. When the status is Disconnected, _CheckAmplifierConnection runs
 * _ProcessAmplifierSetup and then _SendRecordingCommandToAmplifier again, waiting at least 3
 * seconds after each failed try. The class also drives the photic stimulator: it builds flash
 * programs, follows program items from rate-change callbacks and raises start and finish events,
 * logging hardware errors instead of throwing them.
 */
using log4net;
using EBNeuro.Hardware.Device;
using EBNeuro.Hardware.Device.Flash;
using EBNeuro.Hardware.Device.Preset;
using EBNeuro.Hardware.Device.USB;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Toolbox.Utils;

namespace ralvaTra.Signum.Amplifiers.EBNeuroAmp
{
    public class BEMicroAmplifier : AmplifierBase, IAmplifier, IHardwareDataReceiver, IPhotic, IDisposable, IPhoticPacketCallBack
    {
        /// <summary>
        /// Null when no device is open; _ReconnectEBNeuroAmp creates it, and _CloseDevice and
        /// StopAll set it back to null.
        /// </summary>
        protected IHardwareCommunication _ebNeuroDevice = null;
        /// <summary>
        /// Scratch buffer reused for every channel of every data packet. It only grows, to the
        /// largest sample count seen so far; it starts empty, so the first packet allocates it.
        /// </summary>
        private short[] _samplesbuffer = new short[0];
        /// <summary>
        /// Time of the last non-empty data packet, or of the last successful recording command; the
        /// 5-second silence check in _OnGenerateFENVEZAData measures from here.
        /// </summary>
        private DateTime _lastReceivedSamples;
        /// <summary>
        /// Not running means a reconnect may be tried at once; after a failed try it is restarted,
        /// so the next try waits more than 3000 ms.
        /// </summary>
        private Stopwatch _ampconnectionWatch = new Stopwatch();
        /// <summary>
        /// One entry per hardware input, rebuilt from a fixed table by _ProcessAmplifierSetup;
        /// Enabled marks the inputs mapped to an On channel.
        /// </summary>
        protected HwInput[] _preset=null;
        /// <summary>
        /// Hardware timestamp of the last accepted signal block; a callback carrying the same
        /// timestamp again is dropped.
        /// </summary>
        private DateTime _lastHwTime = DateTime.MinValue;

        protected PhoticHelper _photicHelper;
        private volatile bool _isplayingPhoticProgram;
        private volatile bool _isPhoticFlashing;
        private PhoticProgram _photicProgram;
        /// <summary>
        /// Index into _photicProgram.Items of the item playing, or -1 when none is; written by the
        /// photic callbacks and read by CurrentPlayingPhoticProgramItem.
        /// </summary>
        private volatile int _photicitemPlaying=-1;
        /// <summary>
        /// Last flash rate reported by the device. It is set to -1 on stop or start so that the
        /// next reported rate always counts as a change.
        /// </summary>
        private int _lastRate;

        private const string BEMICROAMPNAME = "BE Micro";

        /// <summary>
        /// Written by hardware callback threads and drained by packet generation. It holds both
        /// signal blocks and impedance blocks, so each drain step discards the kind it does not
        /// use.
        /// </summary>
        private ConcurrentQueue<EBNeuroDataSamples> _dataSamples = new ConcurrentQueue<EBNeuroDataSamples>();
        /// <summary>
        /// Setup that was actually applied to the device. Its OnChannels sets the expected channel
        /// count and the order of series in data packets.
        /// </summary>
        protected AmplifierSetup _amplierSetupOnAmplifier = new AmplifierSetup();

        public BEMicroAmplifier()
        {
        }

        public void Deblock()
        {
        }

        #region ADevice overrides...

        /// <summary>
        /// Called either to connect, or to disconnect, from the specified connection.
        /// </summary>
        /// <param name="connection">IConnection parameter</param>
        public void SetConnection(AmplifierConnection connection)
        {
            // Whatever connection is given, this method only closes an open device and reports
            // Disconnected. The reopen happens later, in _CheckAmplifierConnection, which reacts
            // to that Disconnected status.
            _lastConnection = connection;
            try
            {
                if ((_ebNeuroDevice != null) && _ebNeuroDevice.IsConnected)
                {
                    this._CloseDevice();
                }
            }
            catch (HwException hwexp)
            {
                _logger.ErrorFormat("Hw Exception: Error Code = {0}", hwexp.ErrorCode);
                _logger.Error(hwexp);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            // Runs even when closing threw, so the status always ends as Disconnected.
            this._SendAmStatusDisconnected();
        }

        protected void _SendAmStatusDisconnected()
        {
            // Clearing the queue and the time base first keeps blocks received before the
            // disconnection out of later packets.
            _clearDataqueue();
            ResetTime();
            AmplifierStatus amstatus = new AmplifierStatus();
            amstatus.ConnectionStatus = AmplifierConnectionStatuses.Disconnected;
            _amplifierStatus = amstatus;
            // A Disconnected status makes _CheckAmplifierConnection try to reconnect on its next
            // call.
            this._SendStatusPacket();
        }

        /// <summary>
        /// Puts the device in IDLE before closing it and then drops the reference. Unlike
        /// _CloseDevice, it does not detach the receiver and sends no status packet.
        /// </summary>
        public void StopAll(bool continueAmbulatoryRecording = false)
        {
            try
            {
                if (_ebNeuroDevice != null)
                {
                    _logger.Info( "_ebNeuroDevice.AcquisitionMode = eAcquisitionMode.IDLE");
                    _ebNeuroDevice.AcquisitionMode = eAcquisitionMode.IDLE;
                    _logger.Info("_ebNeuroDevice.Close()");
                    _ebNeuroDevice.Close();
                    _ebNeuroDevice = null;
                }
            }
            catch (HwException hwexp)
            {
                _logger.ErrorFormat("Hw Exception: Error Code = {0}", hwexp.ErrorCode);
                _logger.Error(hwexp);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Drains every queued block and merges them into one StoragePacket with one short series
        /// per On channel, in arrival order. A block is skipped when it has zero channels or a
        /// channel count other than the applied setup's, which drops impedance entries and blocks
        /// from an older setup. For example, three blocks of 20 samples on 4 channels give
        /// samplesuccount 60, and each of the 4 series gets 60 samples. Returns null when nothing
        /// usable was queued or when an exception is logged.
        /// </summary>
        protected override IPacket _OnGenerateFENVEZAData()
        {
            try
            {
                List<EBNeuroDataSamples> datasampleslist = new List<EBNeuroDataSamples>();
                int samplesuccount = 0;
                EBNeuroDataSamples dso;
                while (_dataSamples.TryDequeue(out dso))
                {
                    int channels = dso.ChannelCount;
                    if ((channels == 0) || (channels != _amplierSetupOnAmplifier.OnChannels.Count))
                    {
                        continue;
                    }
                    samplesuccount += dso.SampleCount;
                    datasampleslist.Add(dso);
                }
                if (samplesuccount == 0)
                {//Communication Fail
                    // Disconnected is reported only after more than 5 seconds without data. The
                    // timer is then restarted so the report is not repeated on every call of a
                    // silent period.
                    if ((TimeTools.Now - _lastReceivedSamples) > TimeSpan.FromSeconds(5))
                    {
                        _SendAmStatusDisconnected();
                        _lastReceivedSamples = TimeTools.Now;
                    }
                    return null;
                }
                _lastReceivedSamples = TimeTools.Now;

                if (samplesuccount > _samplesbuffer.Length)
                {
                    _samplesbuffer = new short[samplesuccount];
                }
                StoragePacket datapacket = new StoragePacket();
                // The packet takes the PC time of the oldest dequeued block; _CheckTime turns that
                // time and the total sample count into a timestamp and a duration.
                datapacket.PCTime = datasampleslist.First().PCTime;

                TimeAndDuration td = this._CheckTime(datapacket.PCTime, samplesuccount,false);
                datapacket.Timestamp = td.TimeStamp;
                datapacket.Duration = td.Duration;

                short maxintensity = short.MinValue;
                int index = 0;
                // index is both the position in OnChannels and the row in each block's
                // DataSamples. This only holds because _ValidateSetup checks that enabled preset
                // inputs follow the same order as OnChannels.
                foreach (ChannelDescription cd in _amplierSetupOnAmplifier.OnChannels)
                {
                    StorageSerieShort serie = new StorageSerieShort(cd.Name, cd.ChannelIndex, _amplifierSetup.CommonSamplingRate, 0.0, cd.Resolution, cd.SeriesDescriptionId);

                    // j restarts at 0 for each channel, so every series fills the same buffer from
                    // its start with samplesuccount values.
                    int j = 0;
                    for (int i = 0; i < datasampleslist.Count; i++)
                    {
                        float[] samples = datasampleslist[i].DataSamples[index];
                        for (int n = 0; n < samples.Length; n++)
                        {
                            // The float sample is cast to short, which drops any fractional part.
                            _samplesbuffer[j++] = (short)samples[n];
                            if (index == 0)
                                maxintensity = Math.Max(maxintensity, (short)samples[n]);
                        }
                    }
                    serie.Set(_samplesbuffer, 0, samplesuccount);

                    datapacket.Add(serie);
                    index++;
                }
                return datapacket;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Drains the whole queue but keeps only the newest block that carries impedance data;
        /// signal blocks dequeued here are lost. Each channel's value is the larger of its Positive
        /// and Negative readings. Missing values are padded with 0.0, so 17 readings for 19 On
        /// channels gain two zeros. With more readings than channels, c is negative, nothing is
        /// added, and the length check below returns null.
        /// </summary>
        protected override IPacket _OnGenerateImpedanceData()
        {
            try
            {
                ///// Process Impedance ///
                EBNeuroDataSamples ebNeuroDataSamples;
                EBNeuroDataSamples impedanceToSend = null;
                // While last enqueued data is Impedance data overload previous data with last.
                while (_dataSamples.TryDequeue(out ebNeuroDataSamples))
                {
                    if (ebNeuroDataSamples.ImpdanceData != null)
                    {
                        impedanceToSend = ebNeuroDataSamples;
                    }
                }

                if ((impedanceToSend == null) || (impedanceToSend.ImpdanceData == null))
                {
                    return null;
                }

                List<double> impedancevalues = impedanceToSend.ImpdanceData.Select(x => Math.Max(x.Positive, x.Negative)).ToList();

                if (impedancevalues.Count != _amplifierSetup.OnChannels.Count)
                {
                    int c = _amplifierSetup.OnChannels.Count - impedancevalues.Count;
                    for (int k = 0; k < c; k++)
                    {
                        impedancevalues.Add(0.0);
                    }
                }

                double[] impvalues = impedancevalues.ToArray();

                if (impvalues.Length != _amplifierSetup.OnChannels.Count)
                {
                    return null;
                }
                for (int i = 0; i < impvalues.Length; i++)
                {
                    if (impvalues[i] < 0.0)//so when impedance is negative it is displayed 99
                    {
                        impvalues[i] = 99.0;
                    }
                }
                return _CreateImpedancePacket(impvalues);

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Clears the queue, reopens the device, maps On channels onto a fresh preset by
        /// HardwareChannel, validates it and sends it. On any failure it reports Disconnected,
        /// sleeps one second and returns false; _CheckAmplifierConnection then restarts its
        /// 3-second wait.
        /// </summary>
        protected override bool _ProcessAmplifierSetup(AmplifierSetup amplifiersetup)
        {
            try
            {
                _clearDataqueue();
                this._ReconnectEBNeuroAmp();

                      // Taking the preset from the fixed table on every call means no changes from
                      // an earlier setup carry over.
                      _preset = HwInput.GetBemicroHwInput_21FENVEZA_Sat();
                for (int i=0;i<_preset.Length;i++)
                {
                    // Only a channel that is On and has this input's hardware index is mapped; an
                    // input without one is disabled below.
                    ChannelDescription cd = amplifiersetup.Channels.FirstOrDefault(x => x.HardwareChannel == _preset[i].HwIndex && x.On);

                    // Every input, enabled or not, gets the common sampling rate, truncated to an
                    // int.
                    _preset[i].SamplingRate = (int)(double)amplifiersetup.CommonSamplingRate;
                    if (cd == null)
                    {
                        _preset[i].Enabled = false;
                        continue;
                    }
                    _preset[i].Enabled = cd.On;
                    _preset[i].Name = cd.LabelName;

                    // Hardware inputs above index 15 used as bipolar channels are typed as FENVEZA.
                    // They are DC coupled only when the input type is PolyDc.
                    if (_preset[i].HwIndex > 15)
                    {
                        if (cd.Bipolar)
                        {
                            if (cd.AmplifierInput.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyDc)
                            {
                                _preset[i].Settings.Coupling = eCoupling.DC;
                            }
                            _preset[i].Type = eChannelType.FENVEZA;
                        }
                    }

                }
                // _ValidateSetup reads this field, so it has to be assigned before the check runs.
                _amplierSetupOnAmplifier = _amplifierSetup;
                this._ValidateSetup();
                _logger.Info("_ebNeuroDevice.SendAcquisitionPreset(_preset);");
                // The preset goes to the device only after validation passes; a thrown validation
                // error skips it and takes the failure path below.
                _ebNeuroDevice.SendAcquisitionPreset(_preset);
                return true;
            }
            catch (HwException hwexp)
            {
                _logger.ErrorFormat("Hw Exception: Error Code = {0}", hwexp.ErrorCode);
                _logger.Error(hwexp);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            this._SendAmStatusDisconnected();
            Thread.Sleep(1000);
            return false;
        }

        /// <summary>
        /// Walks the enabled preset entries in preset order and requires the n-th enabled entry to
        /// have the same hardware index as OnChannels[n]. That match is what lets data row n be
        /// stored as channel n. A mismatch throws, and so does having more enabled entries than On
        /// channels; _ProcessAmplifierSetup catches both as a failed setup.
        /// </summary>
        protected void _ValidateSetup()
        {
            int index = 0;
            for (int i = 0; i < _preset.Length; i++)
            {
                if (_preset[i].Enabled)
                {
                    ChannelDescription cd = _amplierSetupOnAmplifier.OnChannels[index];
                    if (_preset[i].HwIndex != cd.HardwareChannel)
                    {
                        //Verify that setup is a valid setup (ie not 19 sand 21 canal fro example)
                        throw new Exception("Error in Amplifier Setup sent to Amplfier");
                    }
                    index++;
                }
            }

        }

        /// <summary>
        /// Closes any device already held, then opens a new one and puts it in IDLE before
        /// reporting Connected. reopen stays true only when no device was held before, and only
        /// then are the hardware serial number and firmware release read into the version info. A
        /// reconnect over an existing device therefore keeps the earlier info.
        /// </summary>
        protected virtual void _ReconnectEBNeuroAmp()
        {
            _clearDataqueue();
            bool reopen = true;
            if (_ebNeuroDevice != null)
            {
                reopen = false;
                this._CloseDevice();
            }
            Thread.Sleep(100);
            _logger.Info( "_ebNeuroDevice = new BeMicroCommunication(this);");
            _ebNeuroDevice = new BeMicroCommunication(this);
            _logger.Info( "_ebNeuroDevice.Open(00000)");
                _ebNeuroDevice.Open("00000");
            _logger.Info( "_ebNeuroDevice.AcquisitionMode = eAcquisitionMode.IDLE");
            _ebNeuroDevice.AcquisitionMode = eAcquisitionMode.IDLE;
            Thread.Sleep(100);
            AmplifierStatus amstatus = new AmplifierStatus();
            amstatus.ConnectionStatus = AmplifierConnectionStatuses.Connected;
            _amplifierStatus = amstatus;
            this._SendStatusPacket();

            if (reopen)
            {
                _softwareVersionInfo.ConnectedAmplifierInfo.ConnectionType = AmplifierConnectionType.BEMicroEB;

                _logger.Info( "_ebNeuroDevice.Info");
                HardwareInfo info = (_ebNeuroDevice as BeMicroCommunication).Info;
                _logger.Info( "_ebNeuroDevice.Info.RecoderSerialNumber");
                _UpdateAmpVersionInfo(BEMICROAMPNAME, info.RecoderSerialNumber);
                _logger.Info( "_ebNeuroDevice.Info.RecorderFirmwareRelease");
                _UpdateAmpFirmwareVersionInfo(info.RecorderFirmwareRelease);
            }
        }

        /// <summary>
        /// Turns the recording command into a device acquisition mode. Calibration first sets the
        /// amplitude to 100, then to 50, then selects CALIBRATION. The mode is then read back up to
        /// five more times, 100 ms apart, until it maps to the requested mode; CALIBRATION maps to
        /// Signal, so a calibration request passes. On a mismatch it reports Disconnected and
        /// returns false. On success it publishes the status and restarts the silence timer from
        /// now.
        /// </summary>
        protected override bool _SendRecordingCommandToAmplifier()
        {
            try
            {
                _clearDataqueue();
                if (_ebNeuroDevice == null)
                {
                    _SendAmStatusDisconnected();
                    return false;
                }

                // A mode other than Signal, Impedance or Idle sends no command; the read-back loop
                // below then decides the result.
                if (_recordingCommand.AmplifierMode == AmplifierModes.Signal)
                {
                    if (_recordingCommand.CalibrationMode == true)
                    {
                        _logger.Info("_ebNeuroDevice.CalibrationAmplitude = 100");
                        _ebNeuroDevice.CalibrationAmplitude = 100;
                        Thread.Sleep(100);
                        _logger.Info( "_ebNeuroDevice.CalibrationAmplitude = 50");
                        _ebNeuroDevice.CalibrationAmplitude = 50;
                        Thread.Sleep(100);
                        _logger.Info( "_ebNeuroDevice.AcquisitionMode = EBNeuro.Hardware.Device.eAcquisitionMode.CALIBRATION");
                        _ebNeuroDevice.AcquisitionMode = eAcquisitionMode.CALIBRATION;
                    }
                    else
                    {
                        _logger.Info( "_ebNeuroDevice.AcquisitionMode = EBNeuro.Hardware.Device.eAcquisitionMode.COLLECTION;");
                        _ebNeuroDevice.AcquisitionMode = eAcquisitionMode.COLLECTION;
                    }
                }
                else if (_recordingCommand.AmplifierMode == AmplifierModes.Impedance)
                {
                    _logger.Info( "_ebNeuroDevice.AcquisitionMode = EBNeuro.Hardware.Device.eAcquisitionMode.OHMMETER");
                    _ebNeuroDevice.AcquisitionMode = eAcquisitionMode.OHMMETER;
                }
                else if (_recordingCommand.AmplifierMode == AmplifierModes.Idle)
                {
                    _logger.Info("_ebNeuroDevice.AcquisitionMode = EBNeuro.Hardware.Device.eAcquisitionMode.IDLE;");
                    _ebNeuroDevice.AcquisitionMode = eAcquisitionMode.IDLE;
                }
                int count = 0;
                _logger.Info( "_ebNeuroDevice.AcquisitionMode");
                AmplifierStatus amstatus = _GetAmpStatusFromDeviceMode(_ebNeuroDevice.AcquisitionMode);
                while ((amstatus.Mode != _recordingCommand.AmplifierMode) && (count < 5))
                {
                    count++;
                    Thread.Sleep(100);
                    _logger.Info( "_ebNeuroDevice.AcquisitionMode");
                    amstatus = _GetAmpStatusFromDeviceMode(_ebNeuroDevice.AcquisitionMode);
                }

                if (amstatus.Mode != _recordingCommand.AmplifierMode)
                {
                    _SendAmStatusDisconnected();
                    return false;
                }
                _logger.Info( "_ebNeuroDevice.AcquisitionMode");
                _SendStatus(_ebNeuroDevice.AcquisitionMode);
                _lastReceivedSamples = TimeTools.Now;
                return true;
            }
            catch (HwException hwexp)
            {
                _logger.ErrorFormat("Hw Exception: Error Code = {0}", hwexp.ErrorCode);
                _logger.Error(hwexp);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Empties the shared queue without processing anything; it is used whenever older blocks
        /// must not reach a new setup, mode or time base.
        /// </summary>
        protected void _clearDataqueue()
        {
            EBNeuroDataSamples ebNeuroDataSamples;
            while (_dataSamples.TryDequeue(out ebNeuroDataSamples))
            {
            }
        }

        #endregion

        #region IHardwareDataReceiver members

        /// <summary>
        /// Runs on the hardware callback under lock(this), the same lock the flash-rate callback
        /// uses, so the two never run at once. A block is queued only while the last status mode is
        /// Signal, which includes calibration. Blocks with a timestamp already seen, or with 100 or
        /// more samples, are dropped.
        /// </summary>
        public void SendReceivedSamples(float[][] matrix, DateTime currentHardwareTime)
        {
            lock (this)
            {
                try
                {
                    if (_amplifierStatus.Mode == AmplifierModes.Signal)
                    {
                        if (_lastHwTime.Equals(currentHardwareTime))
                        {
                            return;
                        }
                        _lastHwTime = currentHardwareTime;

                        EBNeuroDataSamples pck = new EBNeuroDataSamples(matrix, TimeTools.Now, currentHardwareTime);

                        if (pck.SampleCount < 100)
                        {
                            _dataSamples.Enqueue(pck);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Only logs; the acquisition state is not changed. Any error raised while logging is
        /// ignored.
        /// </summary>
        public void NotifyAcquisitionError(HwException hwexp)
        {
            try
            {
                _logger.ErrorFormat("Hw Exception: Error Code = {0}", hwexp.ErrorCode);
                _logger.Error(hwexp);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Impedance lists are queued only while the last status mode is Impedance. The entry
        /// carries no signal samples, so _OnGenerateFENVEZAData skips it by its channel count.
        /// </summary>
        public void SendImpedanceList(Impedance[] impedances)
        {
            try
            {
                if (_amplifierStatus.Mode == AmplifierModes.Impedance)
                {
                    _dataSamples.Enqueue(new EBNeuroDataSamples(impedances, TimeTools.Now));
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// A pressed push button adds a patient event marker to the packet queue. The status packet
        /// is republished on every call, replacing _amplifierStatus with the device's reported
        /// mode.
        /// </summary>
        public void SendStatus(HwStatus status)
        {
            try
            {
                if (status.PushButtonPressed)
                {
                    InfoPacket infopacket = new InfoPacket(new EventMarker(TimeTools.Now, TimeSpan.Zero, EventTypes.PatientEvent, null, "System", true));
                    _packetQueue.Enqueue(infopacket);
                }
                _SendStatus(status.AcquisitionMode);

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        protected void _SendStatus(eAcquisitionMode mode)
        {
            AmplifierStatus amstatus = _GetAmpStatusFromDeviceMode(mode);
            _amplifierStatus = amstatus;
            this._packetQueue.Enqueue(new AmplifierStatusPacket(_amplifierStatus));
        }

        /// <summary>
        /// Connection is always Connected and IsSendingDataToPC is always true. CALIBRATION maps to
        /// Signal with IsCalibrationMode set, and any other mode leaves Mode at its default.
        /// </summary>
        private static AmplifierStatus _GetAmpStatusFromDeviceMode(eAcquisitionMode mode)
        {
            AmplifierStatus amstatus = new AmplifierStatus();
            amstatus.ConnectionStatus = AmplifierConnectionStatuses.Connected;
            amstatus.IsSendingDataToPC = true;
            if (mode == eAcquisitionMode.IDLE)
            {
                amstatus.Mode = AmplifierModes.Idle;
            }
            else if (mode == eAcquisitionMode.COLLECTION)
            {
                amstatus.Mode = AmplifierModes.Signal;
            }
            else if (mode == eAcquisitionMode.OHMMETER)
            {
                amstatus.Mode = AmplifierModes.Impedance;
            }
            else if (mode == eAcquisitionMode.CALIBRATION)
            {
                amstatus.Mode = AmplifierModes.Signal;
                amstatus.IsCalibrationMode = true;
            }
            return amstatus;
        }

        /// <summary>
        /// Flash-rate callback used to follow the loaded program while it plays; a rate equal to
        /// the last one is ignored. With no item playing yet, the first item whose Frequency equals
        /// the new rate is taken. After that, each rate change moves to the next item in Items
        /// order, whatever the rate, and this index is not SequenceOrder. For items 5 Hz and 10 Hz:
        /// rate 5 starts item 0; rate 10 finishes item 0 and starts item 1; the next change gives
        /// index 2, which ends the play and finishes item 1.
        /// </summary>
        public void SendStimulationFlashParameters(FlashParameters flashparameters)
        {
            try
            {
                if (_isplayingPhoticProgram == false)
                    return;

                lock (this)
                {
                    int newrate = flashparameters.Rate;
                    if (newrate != _lastRate)
                    {
                        _lastRate = newrate;
                        int previousItem = _photicitemPlaying;
                        if (_photicitemPlaying < 0)
                        {
                            PhoticProgramItem pitem = _photicProgram.Items.FirstOrDefault(x => x.Frequency==newrate);
                            _photicitemPlaying = _photicProgram.Items.IndexOf(pitem);
                        }
                        else
                        {
                            _photicitemPlaying++;
                        }
                        // Moving past the last item ends the play, which raises
                        // PhoticProgramPlayFinished, and sets the rate back to -1.
                        if (_photicitemPlaying >= _photicProgram.Items.Count)
                        {
                            IsPlayingPhoticProgram= false;
                            _lastRate = -1;
                            if (FinishProcessingPhoticProgramItem != null)
                            {
                                PhoticProgramItem pppi = _photicProgram.Items.LastOrDefault();
                                this.FinishProcessingPhoticProgramItem( pppi );
                            }
                        }
                        else if (StartProcessingPhoticProgramItem != null && _photicitemPlaying>=0)
                        {
                            // The finished event is raised for the item that was playing before,
                            // if any.
                            PhoticProgramItem pppi = previousItem >= 0 ? _photicProgram.Items.ElementAt(previousItem) : null;
                            if (pppi != null)
                            {
                                FinishProcessingPhoticProgramItem(pppi);
                            }
                            pppi = _photicProgram.Items.ElementAt(_photicitemPlaying );
                            this.StartProcessingPhoticProgramItem( pppi );
                        }
                    }
                }
            
            }
            catch (HwException hwexp)
            {
                _logger.ErrorFormat("Hw Exception: Error Code = {0}", hwexp.ErrorCode);
                _logger.Error(hwexp);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

       #endregion
       
        /// <summary>
        /// Acts only while the status is Disconnected. The first try runs at once because the
        /// stopwatch is not running; after a failure the next try waits more than 3 seconds. On
        /// success the recording command is resent and the stopwatch stopped, so a later
        /// disconnection is retried at once.
        /// </summary>
        protected override void _CheckAmplifierConnection()
        {
            try
            {
                if (_amplifierStatus.ConnectionStatus == AmplifierConnectionStatuses.Disconnected)
                {//No Pc to Amp communication
                    if (_ampconnectionWatch.IsRunning == false || _ampconnectionWatch.ElapsedMilliseconds > 3000)
                    {// No need to try do process amp setup unless more than 3 seconds have passed since last try...
                        try
                        {
                            _hasAppliedAmplifierSetup = this._ProcessAmplifierSetup(_amplifierSetup);
                            if (_hasAppliedAmplifierSetup)
                            {
                                _SendRecordingCommandToAmplifier();
                                _ampconnectionWatch.Stop();
                            }
                            else
                            {
                                _ampconnectionWatch.Restart();
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                            _ampconnectionWatch.Restart();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        protected override void  _CheckAmpStatus()
        {
 	         base._CheckAmpStatus();
            
        }

        /// <summary>
        /// Any photic command creates the helper if there is none; the helper gets the current
        /// recording command, and a single-flash program is loaded on the device without being
        /// started. If a helper exists, DisconnectPhotic disposes it. The info then goes to the
        /// base class and, if a helper remains, to the helper too.
        /// </summary>
        public override void SetInfo(IInfoBase info)
        {
            try
            {
                if (info.InfoType == InfoTypes.PhoticCommandInfo)
                {
                    PhoticCommandInfo pci = info as PhoticCommandInfo;

                    if (this._photicHelper == null)
                    {
                        this._photicHelper = new PhoticHelper(this, this);
                        this._photicHelper.SetInfo(new RecordingCommandInfo(_recordingCommand));
                        this._CheckPhoticConnection();

                    }
                    else if (pci.Action == PhoticCommandAction.DisconnectPhotic)
                    {
                        this._photicHelper.Dispose();
                        this._photicHelper = null;
                    }
                }
                base.SetInfo(info);
                if (_photicHelper != null)
                {
                    _photicHelper.SetInfo(info);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Stops any flashing and loads a one-step program. It is not started, so loading it only
        /// checks that the stimulator accepts commands. HwException is logged here, and other
        /// exceptions reach the catch in SetInfo.
        /// </summary>
        private void _CheckPhoticConnection()
        {
            try
            {
                this.StopNow();
                _logger.DebugFormat("Processing flash command @ {0:o}", DateTime.Now);
                FlashProgram program = new FlashProgram();
                program.Energy = 50;
                program.Steps.Add(new FlashStepProgram(1, 1, TimeSpan.FromSeconds(1)));
                _ebNeuroDevice.SendStimulationFlashProgram(program);
            }
            catch (HwException hwe)
            {
                _logger.Error("Photic Connection not working correctly", hwe);
            }
        }

        public bool IsFlashing
        {
            get
            {
                return _isPhoticFlashing;
            }
        }

        /// <summary>
        /// Raises PhoticProgramPlayStarted when set to true and
        /// PhoticProgramPlayFinished when set to false.
        /// </summary>
        public bool IsPlayingPhoticProgram
        {
            get
            {
                return _isplayingPhoticProgram;
            }
            set
            {
                // Returning on an unchanged value makes the events fire only when the state
                // actually changes.
                if (value == _isplayingPhoticProgram)
                {
                    return;
                }
                _isplayingPhoticProgram = value;

                if (value)
                {
                    if (this.PhoticProgramPlayStarted != null)
                    {
                        this.PhoticProgramPlayStarted();
                    }
                }

                if (!value)
                {
                    if (this.PhoticProgramPlayFinished != null)
                    {
                        this.PhoticProgramPlayFinished();
                    }
                }
            }
        }

        /// <summary>
        /// -1 if no item is playing, the item's index when playing an item. 
        /// </summary>
        public int CurrentPlayingPhoticProgramItem
        {
            get
            {
                return _photicitemPlaying;
            }
        }

        /// <summary>
        /// Does nothing but log a warning when the stimulator is not enabled. Otherwise it stops
        /// any flashing, loads a one-step program at energy 50 and starts it.
        /// </summary>
        public void FlashOnce()
        {
            try
            {
                if (!_ebNeuroDevice.IsStimulatorFlashEnabled)
                {
                    _logger.Warn("EB Neuro Photic not enabled");
                    return;
                }

                this.StopNow();
                _logger.DebugFormat("Processing flash command @ {0:o}", DateTime.Now);
                FlashProgram program = new FlashProgram();
                program.Energy = 50;
                program.Steps.Add(new FlashStepProgram(1, 1, TimeSpan.FromSeconds(1)));
                _ebNeuroDevice.SendStimulationFlashProgram(program);

                _logger.Info( "ebNeuroDevice.SetStimulationFlashCommand(eFlashCommand.Start);");
                _ebNeuroDevice.SetStimulationFlashCommand(eFlashCommand.Start);
            }
            catch (HwException hwexp)
            {
                _logger.ErrorFormat("Hw Exception: Error Code = {0}", hwexp.ErrorCode);
                _logger.Error(hwexp);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// The local photic state is cleared before the device is reached, so it ends cleared even
        /// if the stop command throws. Setting IsPlayingPhoticProgram to false raises
        /// PhoticProgramPlayFinished when a program was playing.
        /// </summary>
        public void StopNow()
        {
            try
            {
                _lastRate = -1;
                _isPhoticFlashing = false;
                IsPlayingPhoticProgram = false;
                _photicitemPlaying = -1;

                _logger.Info( "_ebNeuroDevice.IsStimulatorFlashEnabled");
                if (_ebNeuroDevice.IsStimulatorFlashEnabled)
                {
                    _logger.Info( "_ebNeuroDevice.SetStimulationFlashCommand(eFlashCommand.Stop)");
                    _ebNeuroDevice.SetStimulationFlashCommand(eFlashCommand.Stop);
                }
            }
            catch (HwException hwexp)
            {
                _logger.ErrorFormat("Hw Exception: Error Code = {0}", hwexp.ErrorCode);
                _logger.Error(hwexp);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// A null program, or one equal to the loaded one, is ignored. A different one clears the
        /// playing flag, raising the finished event, but sends no stop to the device.
        /// </summary>
        public void LoadPhoticProgram(PhoticProgram program)
        {
            if (program!= null && !program.Equals(_photicProgram))
            {
                IsPlayingPhoticProgram = false;
                _photicProgram = program;
            }
        }

        /// <summary>
        /// Continues after only a warning when the stimulator is not enabled. It marks the program
        /// as playing, which raises the started event, and stops the device. It then sends one step
        /// per item in SequenceOrder, with Frequency for both rate arguments and Duration in
        /// seconds, and starts it. The item index and rate are reset so that the first rate the
        /// device reports picks the first item in SendStimulationFlashParameters.
        /// </summary>
        public void StartPauseLoadedPhoticProgram(bool isPlayingPhoticProgram, int currentPlayingPhoticProgramItem=0)
        {
            try
            {
                _logger.Info( "_ebNeuroDevice.IsStimulatorFlashEnabled");
                if (!_ebNeuroDevice.IsStimulatorFlashEnabled)
                {
                    _logger.Warn("EB Neuro Photic not enabled");
                }

                IsPlayingPhoticProgram = true;
                _isPhoticFlashing = false;


                _logger.Info( "__ebNeuroDevice.SetStimulationFlashCommand(eFlashCommand.Stop)");
                _ebNeuroDevice.SetStimulationFlashCommand(eFlashCommand.Stop);

                FlashProgram pgram = new FlashProgram();
                pgram.Energy = 50;


                foreach (PhoticProgramItem phpi in _photicProgram.Items.OrderBy(x => x.SequenceOrder))
                {
                    pgram.Steps.Add(new FlashStepProgram(phpi.Frequency, phpi.Frequency, TimeSpan.FromSeconds(phpi.Duration)));
                }

                _photicitemPlaying = -1;
                _lastRate = -1;
                _logger.Info( "_ebNeuroDevice.SendStimulationFlashProgram(pgram)");
                _ebNeuroDevice.SendStimulationFlashProgram(pgram);

                _logger.Info( " _ebNeuroDevice.SetStimulationFlashCommand(eFlashCommand.Start)");
                _ebNeuroDevice.SetStimulationFlashCommand(eFlashCommand.Start);

            }
            catch (HwException hwexp)
            {
                _logger.ErrorFormat("Hw Exception: Error Code = {0}", hwexp.ErrorCode);
                _logger.Error(hwexp);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public void ResetLoadedPhoticProgram()
        {
            this.StopNow();
        }

        /// <summary>
        /// Reports whether the stimulator is enabled; with no device, or when the query throws, it
        /// gives false.
        /// </summary>
        bool IPhotic.IsConnected
        {
            get
            {
                try
                {
                    // Return false if the amplifier hasn't been connected.
                    if (_ebNeuroDevice == null)
                    {
                        return false;
                    }
                    _logger.Info( "_ebNeuroDevice.IsStimulatorFlashEnabled");
                    return _ebNeuroDevice.IsStimulatorFlashEnabled;
                }
                catch (HwException hwexp)
                {
                    _logger.ErrorFormat("Hw Exception: Error Code = {0}", hwexp.ErrorCode);
                    _logger.Error(hwexp);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Continues after only a warning when the stimulator is not enabled. StopNow clears any
        /// program state first, then the free-run rate is sent at energy 50 and started.
        /// _isPhoticFlashing is set only after the start command succeeds.
        /// </summary>
        public void StartFlashingAtFrequency(int frequency)
        {
            try
            {
                _logger.Info( "_ebNeuroDevice.IsStimulatorFlashEnabled");
                if (!_ebNeuroDevice.IsStimulatorFlashEnabled)
                {
                    _logger.Warn("EB Neuro Photic not enabled");
                }

                this.StopNow();


                _logger.Info( "__ebNeuroDevice.SendStimulationFlashFreeRunParameters(new FlashParameters() { Rate = frequency, Energy = 50 });");
                _ebNeuroDevice.SendStimulationFlashFreeRunParameters(new FlashParameters() { Rate = frequency, Energy = 50 });

                _logger.Info( "SetStimulationFlashCommand(eFlashCommand.Start);");
                _ebNeuroDevice.SetStimulationFlashCommand(eFlashCommand.Start);

                _isPhoticFlashing = true;
            }
            catch (HwException hwexp)
            {
                _logger.ErrorFormat("Hw Exception: Error Code = {0}", hwexp.ErrorCode);
                _logger.Error(hwexp);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public void StartFlashingAtFrequency(int frequency, int intensity)
        {
            this.StartFlashingAtFrequency(frequency);
        }

        public void FlashOnce(int intensity)
        {
            this.FlashOnce();
        }

        public event Action PhoticProgramPlayStarted;

        public event Action PhoticProgramPlayFinished;


        /// <summary>
        /// Only clears the program-playing flag, raising the finished event if a program was
        /// playing; the device is not closed here.
        /// </summary>
        public void Dispose()
        {
            this.IsPlayingPhoticProgram = false;
        }

        public event Action ConnectionStatusChanged;

        public event Action<PhoticProgramItem> StartProcessingPhoticProgramItem;

        public event Action<PhoticProgramItem> FinishProcessingPhoticProgramItem;

        /// <summary>
        /// Packets given here join the same queue as status and event packets.
        /// </summary>
        public void SendPacket(IPacket packet)
        {
            this._packetQueue.Enqueue(packet);
        }

        /// <summary>
        /// Also drops queued blocks so that none received before the reset are timed against the
        /// new time base.
        /// </summary>
        public override void ResetTime()
        {
            base.ResetTime();
            this._clearDataqueue();
        }



        /// <summary>
        /// Puts the device in IDLE, waits, and detaches the receiver so no further callbacks reach
        /// this object before closing. The reference is set to null even when any of these steps
        /// throw.
        /// </summary>
        protected void _CloseDevice()
        {
            try
            {
                _SetDeviceToIdle();
                Thread.Sleep(200);
                _logger.Info( "_ebNeuroDevice.SetReceiver(null);");
                _ebNeuroDevice.SetReceiver(null);
                _logger.Info( "_ebNeuroDevice.Close()");
                _ebNeuroDevice.Close();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            _ebNeuroDevice = null;
        }


        /// <summary>
        /// Errors are ignored, so _CloseDevice goes on closing even when the mode cannot be read or
        /// set.
        /// </summary>
        protected void _SetDeviceToIdle()
        {
            try
            {
                if (_ebNeuroDevice.AcquisitionMode != eAcquisitionMode.IDLE)
                {
                    _logger.Info( "_ebNeuroDevice.AcquisitionMode = eAcquisitionMode.IDLE");
                    _ebNeuroDevice.AcquisitionMode = eAcquisitionMode.IDLE;
                }
            }
            catch (Exception)
            {
            }
        }

        #region IHardwareDataReceiver Members


        public void DisconnectPhotic()
        {
        }

        /// <summary>
        /// The explicit IAmplifier members forward straight to AmplifierBase, so the interface and
        /// the base class behave the same way.
        /// </summary>
        AmplifierConnection IAmplifier.GetLastConnection => base.GetLastConnection;

        AmplifierStatus IAmplifier.AmplifierStatus => base.AmplifierStatus;

        AmplifierSetup IAmplifier.AmplifierSetup => base.AmplifierSetup;

        RecordingCommand IAmplifier.CurrentRecordingCommand => base.CurrentRecordingCommand;

        IPacket IAmplifier.GetNextPacket()
        {
            return base.GetNextPacket();
        }

        void IAmplifier.SetupAmplifier(AmplifierSetup info)
        {
            base.SetupAmplifier(info);
        }

        void IAmplifier.SetRecordingCommand(RecordingCommand info)
        {
            base.SetRecordingCommand(info);
        }

        void IAmplifier.CheckAmplifierSetup()
        {
            base.CheckAmplifierSetup();
        }

        #endregion
    }
}
