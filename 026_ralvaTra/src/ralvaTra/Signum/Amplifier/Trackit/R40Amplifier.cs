/*
 * Drives the R40 headbox through the Trackit base class. Incoming 24-bit and 16-bit samples are
 * rescaled and optionally high-pass filtered per channel before being packed into storage packets.
 * The same filter frequency also decides whether samples are stored as short or int series.
 * Impedance handling pairs regular and reference impedance queues so that a Ref value can be
 * reported with each result, drives the front-panel LEDs from the latest results, and lets the
 * front-panel buttons cycle a fixed list of thresholds. Heartbeat handlers refresh the shared
 * Trackit status under _trackitStatusLock, and that status is what the impedance-data path checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using System.Diagnostics;
using System.Configuration;
using System.Globalization;
using ralvaTra.Signum.FileFormats.EDF;
using ralvaTra.Signum.FileFormats.EDF.Trackit;

namespace ralvaTra.Signum.Amplifier.Trackit
{
    /// <summary>
    /// Driver for the R40 headbox. FENVEZA samples are scaled and high-pass filtered into storage
    /// packets. It also drives the impedance LEDs, the front-panel threshold buttons and continuous
    /// impedance checking.
    /// </summary>
    public class R40Amplifier : TrackitAmplifier
    {
        #region Variables
        /// <summary>
        /// Fixed identifier for this amplifier type.
        /// </summary>
        public static Guid AmplifierId = new Guid("4CCA39FC-85F5-4EF8-90D0-C93CCFA85115");
        /// <summary>
        /// The impedance mode (relative or reference) last requested. _OnImpedanceData compares it
        /// with the mode the headbox reports and flips it after a sustained mismatch.
        /// </summary>
        protected volatile ImpedanceType _impedanceTypeCommand;
        /// <summary>
        /// Threshold used to light LEDs. A value of 0 means unset, and
        /// _SendCurrentImpedanceThreshold then falls back to the setup value.
        /// </summary>
        protected volatile int _impedanceThreshold;
        /// <summary>
        /// Threshold chosen by the front-panel buttons. When it differs from _impedanceThreshold,
        /// the next LED update adopts it and sends it to the headbox.
        /// </summary>
        protected volatile int _buttonImpedanceThreshold;

        /// <summary>
        /// One filter per on-channel index, created lazily in _ProcessValue. A null entry means
        /// filtering was off when that channel was first seen.
        /// </summary>
        private Dictionary<int, R40IIrFilter> _highpassFilter;
        private int _highPassOrder = 1;
        protected double _highpassFreq = 0.04;
        /// <summary>
        /// Ordered threshold steps that the back and forward buttons walk through, wrapping at both
        /// ends.
        /// </summary>
        private List<int> _thresholds = new List<int>() { 2, 5, 10, 20, 50 };
        /// <summary>
        /// Set once LED status has been sent, so that LEDs are blanked only when moving to
        /// NotAquiring after an impedance run.
        /// </summary>
        private bool _hasSentImpedanceLEDStatus;

        /// <summary>
        /// Minimum firmware Mid version that reports reference impedance.
        /// </summary>
        const int REF_IMP_R40_T4_FIRMWARE_SUPPORT = 51;
        /// <summary>
        /// Counts consecutive impedance-data calls whose mode disagrees with _impedanceTypeCommand.
        /// It is reset to 0 on any agreeing call.
        /// </summary>
        int _inImpedanceSwitchCount;
        /// <summary>
        /// Debounces button presses so that presses within 500 ms of the last accepted one are
        /// ignored.
        /// </summary>
        Stopwatch _impdanceLEDButtonStopWatch = new Stopwatch();
        #endregion

        public R40Amplifier()
            : base()
        {
            _highpassFilter = new Dictionary<int, R40IIrFilter>();
            // A failed TryParse writes 0 to the out field, so the default must be restored
            // explicitly. AllowDecimalPoint without AllowLeadingSign also rejects negative
            // settings, which then fall back to 0.04.
            if (!double.TryParse(ConfigurationManager.AppSettings["R40HighPass"], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _highpassFreq))
            {
                _highpassFreq = 0.04;
            }
            // With AllowDecimalPoint, an int parse accepts "2.0" but rejects "2.5" and any sign,
            // and both of those fall back to order 1.
            if (!int.TryParse(ConfigurationManager.AppSettings["R40HighPassOrder"], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _highPassOrder))
            {
                _highPassOrder = 1;
            }
        }

        protected override bool _ProcessAmplifierSetup(AmplifierSetup setup)
        {
            // The setup's DC filter value overrides the configured frequency. A null value becomes
            // -1, which turns filtering off and switches storage to int series. Clearing the
            // filters forces them to be rebuilt for the new frequency.
            _highpassFreq = setup.DCFilterValue ?? -1;
            _highpassFilter.Clear();
            return base._ProcessAmplifierSetup(setup);
        }

        protected override void _GetDigitalMinMax(out int min, out int max)
        {
            // FOR R40 24 bit FENVEZA channels 
            min = -8388608;
            // Signed 24-bit range, -2^23 to 2^23-1.
            max = 8388607;
        }

        protected override TrackIt.FTDIConnection _GetFTDIConnection()
        {
            return new TrackIt.R40FTDIConnection();
        }

        protected override void _GetPhysMinMax(ChannelDescription desc, out int min, out int max)
        {
            // Channels in these ranges are the 24-bit FENVEZA inputs. The same ranges select filtering
            // in _ProcessValue, so keep both lists in step.
            if ((desc.HardwareChannel >= 24 && desc.HardwareChannel <= 55) |
                (desc.HardwareChannel >= 08 && desc.HardwareChannel <= 15) |
                (desc.HardwareChannel >= 80 && desc.HardwareChannel <= 111))
            {
                //24 bit FENVEZA channels in microVolts
                min = -375000;
                // Physical range used for the filtered 24-bit channels.
                max = 375000;
            }
            else if (
                (desc.HardwareChannel >= 60 && desc.HardwareChannel <= 62) |
                desc.HardwareChannel == 65)//skip some 24bit channels
            {
                // These channels get physical range equal to digital range, so raw counts map 1:1.
                // This matches _ProcessValue returning them unchanged.
                _GetDigitalMinMax(out min, out max);
            }
            else //16 bit FENVEZA channels + Bat + some Accels
            {
                //16 bit FENVEZA channels in microVolts
                min = -1125000;
                // Physical range for all remaining channels, which _ProcessValue rescales by a
                // fixed factor.
                max = 1125000;
            }
        }

        protected override void _StartHeadbox()
        {
            _logger.Info("_StartHeadbox()");
            lock (_trackitStatusLock)
            {
                // Restarting under the lock means _GetHeadBoxOn reports on for 2 seconds after
                // start, even before any data arrives.
                _timeSinceGotData.Restart();
            }
            _ConfigureBaudRate();
            // Starts the headbox after the baud rate is configured, so the order of these two
            // calls matters.
            _trackit.SendHeadboxStart(5, 64);
            _trackit.SendFrontPanelHeartbeat(200); // send Amp Time change ack every 200 ms

        }

        protected override int _PreProcessHardwareChannel(int hwChannel)
        {
            //Convert Trackit Auxiliar Channel numberig back to Bioodi numbering for R40,
            // AUX1-2 Trackit are hardware Name "Aux" 4-5 but instead we need to match the hardwareIndex 22-23.
            // Trackit Internal FENVEZA ared harware Names Aux 16-20 and the cable/electrode are SD1-SD5.
            // so we need to match the electrode SD1-SD5 and hardware index 18-22
            if (hwChannel == 4 | hwChannel == 5)
            {
                // Example: Trackit channel 4 becomes 22, and 5 becomes 23. All other channels pass
                // through unchanged.
                hwChannel += 18;
            }

            return hwChannel;
        }

        protected override void _ConfigureHeader(int channels, EDFInfo info)
        {
            string recInfo = "24BIT";
            if (_trackitVersion != null)
            {
                // Produces "24BIT,<amplifier name>" once the Trackit version is known, and just
                // "24BIT" otherwise.
                recInfo = recInfo + "," + _GetAmplifierName();
            }
            // Specify EDF.BDF file header information
            info.ConfigureHeader(channels, "Patient", "ID", "?BIOSEMI", recInfo);
        }

        protected override StoragePacket _CreateStoragePacket(List<HeadboxData> dataList, TimeAndDuration timeAndDuration)
        {
            StoragePacket storage = new StoragePacket();
            // Series are built first. Timing comes from timeAndDuration, and PC time comes from
            // the first headbox packet, so dataList must be non-empty.
            _AddStorageSerie(dataList, storage);
            storage.Timestamp = timeAndDuration.TimeStamp;
            storage.Duration = timeAndDuration.Duration;
            storage.PCTime = dataList[0].PCTime;
            return storage;
        }

        protected override double _GetResolution(ChannelDescription desc)
        {
            // Resolution depends on the high-pass frequency as well as the channel.
            // _AddStorageSerie checks it against the setup's stored resolution.
            return AmplifierConstants.GetAmplifierResolution(desc.HardwareChannel, _highpassFreq, AmplifierConstants.R40AmplifierId);
        }

        protected override double _GetImpedanceResolution()
        {
            // Impedance uses the 24-bit FENVEZA resolution for every channel.
            return AmplifierConstants.R40Resolution_FENVEZA;
        }

        private void _AddStorageSerie(List<HeadboxData> dataList, StoragePacket storage)
        {
            // The channel count comes from the first packet, and index i is assumed to line up
            // with OnChannels[i].
            for (int i = 0; i < dataList[0].ChannelCount(); i++)
            {
                double resolution = _GetResolution(_amplifierSetup.OnChannels[i]);
                // Guards against a setup whose resolution was computed with a different filter
                // frequency. A difference above 1e-6 aborts the whole packet.
                if (Math.Abs(resolution - _amplifierSetup.OnChannels[i].Resolution) > 0.000001)
                {
                    throw new Exception("Unexpected Amplifer Setup resolution value");
                }

                // With filtering on, values are clamped to 16 bits and stored as short series.
                // With filtering off, the raw int values are stored as int series.
                if (_highpassFreq > 0)
                {
                    StorageSerieShort serieS = new StorageSerieShort(
                        _amplifierSetup.OnChannels[i].LabelName,
                        ((short)i), _amplifierSetup.OnChannels[i].SamplingRate, 0.0, resolution,
                        _amplifierSetup.OnChannels[i].SeriesDescriptionId);
                    serieS.Alloc(dataList.Count);

                    for (int j = 0; j < dataList.Count; j++)
                    {
                        // Example: a filtered value of 40000 is saturated to 32767 rather than
                        // wrapping.
                        short value = _ToInt16(_ProcessValue(dataList[j].GetSerieValue(i), i));
                        serieS.SetSample(j, value);
                    }

                    storage.Add(serieS);
                }
                else
                {
                    StorageSerieInt serieI = new StorageSerieInt(
                        _amplifierSetup.OnChannels[i].LabelName,
                        ((short)i), _amplifierSetup.OnChannels[i].SamplingRate, 0.0, resolution,
                        _amplifierSetup.OnChannels[i].SeriesDescriptionId);
                    serieI.Alloc(dataList.Count);

                    for (int j = 0; j < dataList.Count; j++)
                    {
                        int value = _ProcessValue(dataList[j].GetSerieValue(i), i);
                        serieI.SetSample(j, value);
                    }

                    storage.Add(serieI);
                }
            }
        }

        // Convert the 24 bit to uVolts and save it as an integer value
        protected override int _ProcessValue(int value, int channel)
        {
            // The lookup is by on-channel position, while the range checks below use the hardware
            // channel number.
            int hardwardChannel = _amplifierSetup.OnChannels[channel].HardwareChannel;
            if ((hardwardChannel >= 24 && hardwardChannel <= 55) |
                (hardwardChannel >= 08 && hardwardChannel <= 15) |
                (hardwardChannel >= 80 && hardwardChannel <= 111))
            {

                // Each channel's filter is built on first use with the current frequency and
                // common sampling rate. Its delay line then carries state across packets.
                if (!_highpassFilter.ContainsKey(channel))
                {
                    if (_highpassFreq > 0.0)
                    {
                        R40IIrFilter filter = new R40IIrFilter();
                        // The cutoff is normalised to the sampling rate. Example: 0.04 Hz at 256
                        // Hz gives 0.00015625.
                        filter.GenHighPass(_highpassFreq / _amplifierSetup.CommonSamplingRate, 0, _highPassOrder, Toolbox.PellaNix.SignalProc.IIRFilterType.RbJ);
                        filter.SetSamplingRate(_amplifierSetup.CommonSamplingRate);
                        _highpassFilter[channel] = filter;
                    }
                    else
                    {
                        _highpassFilter[channel] = null;
                    }
                }

                if (_highpassFreq > 0.0)
                {
                    // Rescales counts by the ratio of the two resolution constants before
                    // filtering, so the filter output is in the units expected by the 16-bit
                    // storage path.
                    double encValue = value * AmplifierConstants.R40Resolution_FENVEZA / AmplifierConstants.R40Resolution_16BitFENVEZA;
                    double filteredValue = _highpassFilter[channel].Filter(encValue);
                    int uvalue = _ToInt32(filteredValue);
                    return uvalue;
                }
                else
                {
                    // No Highpass filtering, just return the raw value
                    return value;
                }

            }
            else if (hardwardChannel == 60 || hardwardChannel == 61 || hardwardChannel == 62 || hardwardChannel == 65)//skip some 24bit channels
            {
                // These channels are always returned raw, whatever the filter setting.
                return value;
            }
            else
            {
                if (_highpassFreq > 0.0)
                {
                    // The remaining channels are only rescaled by this fixed factor, with no
                    // filtering.
                    double encValue = value * 0.13411045873 / 34.3327992676;
                    int uvalue = _ToInt32(encValue);
                    return uvalue;//16 bit FENVEZA channels + Bat + some Accels
                }
                else
                {
                    // No Highpass filtering, just return the raw value
                    return value;
                }
            }
        }


        /// <summary>
        /// Saturates to the int range. The cast truncates toward zero, so 12.7 becomes 12 and -12.7
        /// becomes -12.
        /// </summary>
        private int _ToInt32(double value)
        {
            if (value > 2147483647)
                return 2147483647;
            if (value < -2147483648)
                return -2147483648;

            return (int)value;
        }

        /// <summary>
        /// Saturates instead of wrapping, so 40000 becomes 32767 and -40000 becomes -32768.
        /// </summary>
        private Int16 _ToInt16(int value)
        {
            if (value > Int16.MaxValue)
                return Int16.MaxValue;

            if (value < Int16.MinValue)
                return Int16.MinValue;

            return (Int16)value;
        }

        protected override bool _ProcessRecorderCommand(RecordingCommand command)
        {
            if (command.AmplifierMode != _recordingCommand.AmplifierMode)
            {
                // Any change of amplifier mode discards all filter state, so filters restart with
                // empty delay lines when next used.
                _highpassFilter = new Dictionary<int, R40IIrFilter>();
            }

            return base._ProcessRecorderCommand(command);
        }

        protected override void _OnGetAmplifierStatus(AmplifierStatus statusToReturn)
        {
            base._OnGetAmplifierStatus(statusToReturn);
        }

        protected override bool _GetHeadBoxOn()
        {
            //Return the headboxstate but if no data received it does not have to mean pulled out
            lock (_trackitStatusLock)
            {
                // The headbox counts as on while data arrived within the last 2 seconds. Both
                // start and impedance data restart this timer.
                return _timeSinceGotData.Elapsed < TimeSpan.FromSeconds(2);
            }
        }

        public override void SetInfo(ralvaTra.Patient.Extensions.IInfoBase info)
        {
            base.SetInfo(info);

            if (info.InfoType == InfoTypes.ImpedanceThreshold)
            {
                ImpedanceThreshold impedanceThreshold = info as ImpedanceThreshold;
                // Stores the new threshold. It reaches the headbox immediately only in impedance
                // mode, and otherwise waits for the next impedance test start.
                _impedanceThreshold = impedanceThreshold.Threshold;
                if (AmplifierStatus.Mode == AmplifierModes.Impedance)
                {
                    _SendCurrentImpedanceThreshold();
                }
            }
            else if (info.InfoType == InfoTypes.DeblockCommand)
            {
                // Deblock clears every filter's delay line so that filtered channels recover from
                // a large offset without waiting for the high-pass to settle.
                _Deblock();

                // Internal event that states ACQ about the local filter state.
                InfoPacket pkt = new InfoPacket(new EventMarker(_CurrentTime, TimeSpan.Zero, EventTypes.Deblock, null, "System", false));
                _packetQueue.Enqueue(pkt);
            }
            else if (info.InfoType == InfoTypes.ImpedanceTypeInfo)
            {
                if ((info as ImpedanceTypeInfo).Type == ImpedanceViewType.Relative)
                {
                    // Records the requested mode before switching the headbox, so _OnImpedanceData
                    // can detect if the headbox does not follow.
                    _impedanceTypeCommand = ImpedanceType.Rel;
                    _trackit.SendSwitchToRegularImp();
                }
                else
                {
                    _impedanceTypeCommand = ImpedanceType.Ref;
                    _trackit.SendSwitchToRefImp();
                }
            }
        }

        private void _Deblock()
        {
            // Null entries exist for channels seen while filtering was off, so they are skipped.
            if (_highpassFilter != null && _highpassFilter.Count > 0)
            {
                foreach (var item in _highpassFilter)
                {
                    if (item.Value != null)
                    {
                        item.Value.ClearDelayLine();
                    }
                }
            }
        }

        protected override bool _SendRecordingCommandToAmplifier()
        {

            bool ret = base._SendRecordingCommandToAmplifier();
            // Runs after the base command is sent. Five zero bytes match the five-byte LED layout
            // and turn every LED off.
            if (_hasSentImpedanceLEDStatus && _recordingCommand.AmplifierMode == AmplifierModes.NotAquiring)
            {
                //Reset Impedance LED's if last command was Impedance
                _trackit.SendImpedanceLEDStatus(new byte[5]);
                _hasSentImpedanceLEDStatus = false;
            }

            return ret;
        }

        protected override void _SendCurrentImpedanceThreshold()
        {
            // Returns early before a Trackit connection exists.
            if (_trackit == null)
            {
                return;
            }
            if (_impedanceThreshold == 0)
            {
                _impedanceThreshold = _amplifierSetup.ImpedanceThreshold;
            }
            // Keeping the button value in step means the LED update sees no pending button change.
            _buttonImpedanceThreshold = _impedanceThreshold;
            _trackit.SendImpedanceThreshold(_impedanceThreshold);
        }

        protected override void _SendImpedanceLEDStatus(ImpedancePacket impedancePacket)
        {
            //No LED during Ref
            if (_amplifierStatus.ImpedanceType == ImpedanceType.Ref)
            {
                // Reference impedance mode never changes the LEDs.
                return;
            }
            int channelCount = _amplifierSetup.Channels.Count;//may contain Ref and PDS channels also
            List<byte> bytes = new List<byte>();
            byte val = 0;
            // Packs 40 channel positions into 5 bytes of 8 bits each, flushing a byte at every
            // multiple of 8. Example: ChannelIndex 10 is index 9, so it goes in byte 1 at bit 1
            // (value 2).
            for (int index = 0; index <= 39; index++)//First 40 channels are the FENVEZA channels
            {
                if (index > 0 && index % 8 == 0)
                {
                    bytes.Add(val);
                    val = 0;
                }

                // Channels are matched by ChannelIndex for the position and by label for the
                // impedance result. A position with no channel or no result leaves its bit clear.
                ChannelDescription desc = _amplifierSetup.Channels.Where(x => x.ChannelIndex == index + 1).FirstOrDefault();
                if (desc != null)
                {
                    Signum.Data.ImpedanceResults.ImpedanceChannel imp =
                       impedancePacket.ImpedanceResults.Channels.Where(x => x.LabelName.Equals(desc.LabelName)).FirstOrDefault();
                    // Only ChannelIndex 1 to 32 can light a bit, so the fifth byte is always sent
                    // as 0.
                    if (imp != null && desc.ChannelIndex < 33)
                    {
                        // A negative (failed) reading or a value above the threshold lights that
                        // channel's LED.
                        if (imp.Value < 0 || imp.Value > _impedanceThreshold)
                        {
                            val |= (byte)Math.Pow(2, index % 8);
                        }
                    }
                }
            }

            bytes.Add(val);
            _trackit.SendImpedanceLEDStatus(bytes.ToArray());

            //Check if Threshold has changed from previous readback (careful to avoid deadlock here)
            if (_buttonImpedanceThreshold != _impedanceThreshold)
            {
                // Adopts a threshold picked with the buttons and pushes it to the headbox. This
                // happens here, after the LED update, rather than in the button handler.
                _impedanceThreshold = _buttonImpedanceThreshold;
                _SendCurrentImpedanceThreshold();
            }
            _hasSentImpedanceLEDStatus = true;
        }

        protected override void _OnDeviceMessage(object sender, TrackIt.DeviceMessage msg)
        {
            base._OnDeviceMessage(sender, msg);

            // Button handling only applies to FTDI connections.
            if (_GetConnectionType() != AmplifierConnectionType.FTDI)
            {
                return;
            }

            if (msg.IMPThresholdBackButtonPressed)
            {
                _logger.Info("AMPLIFIER BACK BUTTON PRESSED");
                if (AmplifierStatus.Mode == AmplifierModes.NotAquiring)
                {
                    // While idle, a button press does not change the threshold. It queues a
                    // command to enter impedance mode instead.
                    RecordingCommand command = new RecordingCommand(_recordingCommand.RecordingMode, AmplifierModes.Impedance, null, false);
                    _packetQueue.Enqueue(new InfoPacket(new RecordingCommandInfo(command)));
                }
                else
                {
                    // Presses within 500 ms of the last accepted one are ignored.
                    if (!_impdanceLEDButtonStopWatch.IsRunning || _impdanceLEDButtonStopWatch.ElapsedMilliseconds > 500)
                    {
                        _impdanceLEDButtonStopWatch.Restart();

                        int index = _thresholds.IndexOf(_impedanceThreshold);
                        if (index < 0)
                        {
                            // Back step. An unknown threshold gives list[0] = 2, the first value
                            // at index 0 wraps to list[4] = 50, and otherwise the previous value
                            // is used (10 gives 5).
                            index = 1;
                        }
                        else if (index == 0)
                        {
                            index = _thresholds.Count;
                        }

                        // Only the button threshold and a queued info packet change here. The
                        // active threshold is updated later, in _SendImpedanceLEDStatus.
                        _buttonImpedanceThreshold = _thresholds[index - 1];
                        ImpedanceThreshold threshold = new ImpedanceThreshold();
                        threshold.Threshold = _buttonImpedanceThreshold;
                        _packetQueue.Enqueue(new InfoPacket(threshold));
                    }
                }
            }
            else if (msg.IMPThresholdFwButtonPressed)
            {
                _logger.Info("AMPLIFIER FWD BUTTON PRESSED");
                if (AmplifierStatus.Mode == AmplifierModes.NotAquiring)
                {
                    RecordingCommand command = new RecordingCommand(_recordingCommand.RecordingMode, AmplifierModes.Impedance, null, false);
                    _packetQueue.Enqueue(new InfoPacket(new RecordingCommandInfo(command)));
                }
                else
                {
                    if (!_impdanceLEDButtonStopWatch.IsRunning || _impdanceLEDButtonStopWatch.ElapsedMilliseconds > 500)
                    {
                        _impdanceLEDButtonStopWatch.Restart();

                        int index = _thresholds.IndexOf(_impedanceThreshold);
                        if (index < 0 || index == (_thresholds.Count - 1))
                        {
                            // Forward step. An unknown threshold or the last value (50) wraps to
                            // 2, and otherwise the next value is used (20 gives 50).
                            index = -1;
                        }
                        _buttonImpedanceThreshold = _thresholds[index + 1];
                        ImpedanceThreshold threshold = new ImpedanceThreshold();
                        threshold.Threshold = _buttonImpedanceThreshold;
                        _packetQueue.Enqueue(new InfoPacket(threshold));
                    }
                }
            }
        }

        protected override void _ChangeNegativeValues(ref double impedance)
        {
            // If the calulcated impedance is negative and 80% of the series resistance
            // is NOT greater than the negative impedance it means it is close to the ImpedanceMeasurementOffset
            // then we want to cater for this by min value (0.01mOhm)
            if (impedance < 0 && impedance > -(_ImpedanceTestOutputResistance * 0.8 / 1000.0))
            {
                impedance = Math.Max(0.01, impedance);
            }
        }

        protected override void _StartImpedanceTest()
        {
            // Impedance is stopped before the base start, and the threshold is sent only after it.
            _trackit.SendImpedanceStop();
            // Allow time for the impedance to stop. Also allow time for any pending EDF writes from older than 2 seconds before any impedance packets where added.
            Thread.Sleep(1000);
            base._StartImpedanceTest();
            _SendCurrentImpedanceThreshold();
        }

        protected virtual bool _ImpedanceRefFirmwareSupport()
        {
            if (_trackitVersion == null)
            {
                return false;
            }

            // Firmware below Mid 51, or an unknown version, reports no Ref value.
            if (_trackitVersion.Mid < REF_IMP_R40_T4_FIRMWARE_SUPPORT)
            {
                return false;
            }

            return true;
        }

        protected override void _OnImpedanceData(object sender, HeadboxData data)
        {
            // The requested mode and the headbox-reported mode disagree, so the data is dropped
            // while the headbox is presumably still switching.
            if ((_impedanceTypeCommand == ImpedanceType.Rel && _trackitStatus.IsRefImpedance) ||
                (_impedanceTypeCommand == ImpedanceType.Ref && !_trackitStatus.IsRefImpedance))
            {
                _inImpedanceSwitchCount++;
                int maximumSwitchTimeInSeconds = 2;
                // After exactly 2 × sampling rate mismatched calls in a row (512 at 256 Hz), the
                // requested mode is flipped to match. The next call then agrees and resets the
                // counter.
                if (_inImpedanceSwitchCount == maximumSwitchTimeInSeconds * (int)_amplifierSetup.CommonSamplingRate)
                {
                    //We seem to have been in the wrong impedance mode for a few seconds, switch back
                    if (_impedanceTypeCommand == ImpedanceType.Ref)
                    {
                        _impedanceTypeCommand = ImpedanceType.Rel;
                    }
                    else if (_impedanceTypeCommand == ImpedanceType.Rel)
                    {
                        _impedanceTypeCommand = ImpedanceType.Ref;
                    }
                }
                return;
            }

            _inImpedanceSwitchCount = 0;

            // Routes data to the regular or reference calculator and queue, according to what the
            // headbox reports.
            if (!_trackitStatus.IsRefImpedance)
            {
                _AddDataToImpedanceCalculator(data, _impedance, _lastImpedanceData, ImpedanceType.Rel);
            }
            else
            {
                _AddDataToImpedanceCalculator(data, _refImpedance, _lastRefImpedanceData, ImpedanceType.Ref);
            }

            lock (_trackitStatusLock)
            {
                // Only accepted impedance data keeps the headbox-on timer alive.
                _timeSinceGotData.Restart();
            }
        }

        protected override void _AddRefToImpedanceResults(double[] impedance, Data.ImpedanceResults impResults)
        {
            if (!_ImpedanceRefFirmwareSupport())
            {
                return;
            }

            var refData = _NewRefImpedanceDataExists();
            if (refData == null)
            {
                // With no new Ref data, the last forwarded Ref result is reused by peeking. With
                // none at all, Ref is reported as -1.
                _lastForwardedRefImpedanceData.TryPeek(out refData);
                if (refData == null)
                {
                    impResults.AddorUpdate("Ref", -1);
                    return;
                }
            }
            else
            {
                // New Ref data replaces whatever was last forwarded, so the queue holds at most
                // this one entry.
                _ClearImpedanceQueue(_lastForwardedRefImpedanceData);
                _lastForwardedRefImpedanceData.Enqueue(refData);
            }

            //We report the min value of Eling for Ref impedance
            double refValue = double.MaxValue;

            // Indexes refData by on-channel position. If no on-channel is in 24–55, refValue stays
            // double.MaxValue.
            for (int i = 0; i < _GetOnChannelCount(); ++i)
            {
                int hardwardChannel = _amplifierSetup.OnChannels[i].HardwareChannel;
                // Ref is the minimum over hardware channels 24–55, taking values by on-channel
                // position.
                if (hardwardChannel >= 24 && hardwardChannel <= 55)
                {
                    if (refValue > refData.Values[i])
                    {
                        refValue = refData.Values[i];
                    }
                }
            }

            _ChangeNegativeValues(ref refValue);

            impResults.AddorUpdate("Ref", refValue);
        }

        protected override ImpedanceData _NewImpedanceDataExists()
        {
            ImpedanceData data = base._NewImpedanceDataExists();

            if (data != null)
            {
                return data;
            }

            // Peeks without dequeuing, so _AddRefToImpedanceResults can still consume the new Ref
            // data. The last regular result is re-forwarded so that a result carries it.
            if (_NewRefImpedanceDataExists(false) != null)
            {
                _lastForwardedImpedanceData.TryPeek(out data);
                return data;
            }

            return null;
        }

        private ImpedanceData _NewRefImpedanceDataExists(bool remove = true)
        {
            // Returns null when the reference queue has not been created.
            if (_lastRefImpedanceData == null)
                return null;

            ImpedanceData data = null;

            if (remove)
            {
                _lastRefImpedanceData.TryDequeue(out data);
            }
            else
            {
                _lastRefImpedanceData.TryPeek(out data);
            }

            return data;
        }

        protected override void _StartContinousImpedance()
        {
            if (_CanStartContinuousImpedance())
            {
                // Stops any running impedance and waits 1 second before starting continuous mode.
                _trackit.SendImpedanceStop();
                Thread.Sleep(1000);
                _trackit.SendContinuousImpedanceStart();
            }
        }

        protected override void _ResetContinuousImpedance()
        {
            // Only acts while not acquiring. It starts continuous impedance when allowed and
            // otherwise stops impedance.
            if (AmplifierStatus.Mode != AmplifierModes.NotAquiring)
            {
                return;
            }

            if (_CanStartContinuousImpedance())
            {
                _trackit.SendContinuousImpedanceStart();
            }
            else
            {
                _trackit.SendImpedanceStop();
            }
        }

        private bool _CanStartContinuousImpedance()
        {
            if (AmplifierSetup == null || _recordingCommand == null)
            {
                return false;
            }

            _logger.Info($"Checking if can start Continuous");

            // Requires headbox recording mode, continuous impedance enabled, recording to PC, idle
            // mode and no calibration.
            return AmplifierSetup.RecordingMode == RecordingModes.Headbox &&
                AmplifierSetup.ContinuousImpedanceOn &&
                _recordingCommand.RecordToPC &&
               _recordingCommand.AmplifierMode == AmplifierModes.NotAquiring &&
                _recordingCommand.CalibrationMode != true;
        }

        protected override void _FrontPanelHeartbeatACK(TrackIt.FrontPanelHeartbeatResponse hbACK)
        {
            _OnDateTimeExternal(this, hbACK);
            // The timestamp is handled first, then the heartbeat is stored.
            _StoreFPHB(hbACK);
        }

        protected override void _HeartbeatACK(TrackIt.HeartbeatResponse hbACK)
        {
            lock (_trackitStatusLock)
            {
                // Status is rebuilt from the heartbeat under the lock that _GetHeadBoxOn and the
                // impedance path also use.
                _trackitStatus = new TrackIt.TrackitStatus(hbACK.Data, 0);
                if (_amplifierSetup != null && _amplifierSetup.ContinuousImpedanceOn &&
                    _recordingCommand.AmplifierMode != AmplifierModes.Impedance &&
                    _trackitStatus.IsImpedance)
                {
                    // During continuous impedance outside impedance mode, the headbox's impedance
                    // flag is overridden.
                    _trackitStatus.OverrideImpedanceStatus();
                    _logger.Debug($"After Overriding Impedance Mode for TrackitStatus: {_trackitStatus}");
                }
            }
        }

        protected override double _DefaultImpedanceTestSignalFrequency
        {
            // Default test-signal frequency for the impedance measurement.
            get { return 7.8; }
        }

        protected override double _DefaultImpedanceTestSignalCurrent
        {
            // Default test-signal current for the impedance measurement.
            get { return 0.048; }
        }

        protected override double _ImpedanceTestOutputResistance
        {
            // Series output resistance, which also sets the negative-value limit in
            // _ChangeNegativeValues.
            get { return 5000; }
        }

        protected override int _eventChannelOnValue
        {
            // Value written to the event channel while an event is active.
            get { return 10000; }
        }

        protected override int _eventChannelOffValue
        {
            // Value written to the event channel while no event is active.
            get { return 0; }
        }
    }
}
