using StratusClientLayer;
using ralvaTra.Signum.Data;
using log4net;
using SybeTix;
using Signum.VitalSigns.CMS;
using SelraLor.Packets;
using System;
using EBNeuro.Hardware.Device;
using System.Linq;
using System.Collections.Generic;
using ralvaTra.Signum.Data.Packets;
using Toolbox.Utils;
using ralvaTra.Signum.FileFormats.EDF.Trackit;
using System.Collections.Concurrent;
using SelraLor.Tools;
using System.Threading;
using ralvaTra.Patient.Extensions;
using AmplifierSetup = ralvaTra.Signum.Data.AmplifierSetup;

namespace ralvaTra.Signum.Amplifiers
{
    public class StratusDataHelper : IDisposable
    {
        public int ImpedanceThreshold { get; set; } = 5; //kohm
        protected ReaderWriterLockSlim _stratusAmpSetupLock = new ReaderWriterLockSlim();

        #region fields

        /// <summary>
        /// Cutoff frequency in Hz
        /// </summary>
        protected static Dictionary<int, double> _dcFilterTypeToValue = new Dictionary<int, double>()
        {
            {(int) InputDescriptionDCFilterTypes.AcDC, 0},
            {(int) InputDescriptionDCFilterTypes.WhiteNoiseCalibration, 0.016},
            {(int) InputDescriptionDCFilterTypes.ACEEG_CF05, 0.05},
            {(int) InputDescriptionDCFilterTypes.ACEEG_CF16, 0.16},
            {(int) InputDescriptionDCFilterTypes.ACEEG_SAT, 0.50},
            {(int) InputDescriptionDCFilterTypes.ACEEG_CF1, 1.00},
            {(int) InputDescriptionDCFilterTypes.BreathingFilter, 0.1},
            {(int) InputDescriptionDCFilterTypes.ACEEG_CF17, 0.15}
        };
        protected Guid _amplifierId = Guid.Empty; //use empty guid rather than null, DO Not USE IT directly use AmplifierId if you need it

        protected Dictionary<double, int> _dcFilterValueToType = new Dictionary<double, int>()
        {
            {_dcFilterTypeToValue[(int) InputDescriptionDCFilterTypes.AcDC], (int) InputDescriptionDCFilterTypes.AcDC},
            {_dcFilterTypeToValue[(int) InputDescriptionDCFilterTypes.WhiteNoiseCalibration], (int) InputDescriptionDCFilterTypes.WhiteNoiseCalibration},
            {_dcFilterTypeToValue[(int) InputDescriptionDCFilterTypes.ACEEG_CF05], (int) InputDescriptionDCFilterTypes.ACEEG_CF05},
            {_dcFilterTypeToValue[(int) InputDescriptionDCFilterTypes.ACEEG_CF16], (int) InputDescriptionDCFilterTypes.ACEEG_CF16},
            {_dcFilterTypeToValue[(int) InputDescriptionDCFilterTypes.ACEEG_SAT], (int) InputDescriptionDCFilterTypes.ACEEG_SAT},
            {_dcFilterTypeToValue[(int) InputDescriptionDCFilterTypes.ACEEG_CF1], (int) InputDescriptionDCFilterTypes.ACEEG_CF1},
            {_dcFilterTypeToValue[(int) InputDescriptionDCFilterTypes.BreathingFilter], (int) InputDescriptionDCFilterTypes.BreathingFilter},
            {_dcFilterTypeToValue[(int) InputDescriptionDCFilterTypes.ACEEG_CF17], (int) InputDescriptionDCFilterTypes.ACEEG_CF17}
        };

        protected StratusAmpBehaviour _ampBehaviour;
        protected AmplifierSetup _amplifierSetup;
        protected AmplifierSetupResponse _stratusAmplifierSetup;
        protected int _sampleSizeBytes;
        protected DataInterpretationEnum _dataInterpretation;
        protected int _amplifierSetup_StratusAmpModuleCount = 0;

        protected int _wrongInputCount = 0;
        protected int _inputCount = 0;

        protected ImpedanceCalculator _impedanceCalculator;
        protected ImpedanceCalculator _refImpedanceCalculator;
        protected ImpedanceCalculator _polyImpCalc;
        protected TELLERAImpedanceCalculator _telleraImpedanceCalculator;
        protected List<int> _samplesSinceLastBoundary;
        #endregion

        #region constants
        protected static ILog _logger = LogManager.GetLogger(typeof(StratusDataHelper));
        private static string _sampleCounter0Name_X24 = "DevUSC0";
        private static string _sampleCounter1Name_X24 = "DevUSC1";
        private static int _sampleCounter0HW_X24 = 0x41;
        private static int _sampleCounter1HW_X24 = 0x42;
        private static int _counterOffset_X24 = 0x8000;
        #endregion

        public StratusDataHelper()
        {
        }

        public void Dispose()
        {
            try
            {
                _stratusAmpSetupLock.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        #region Initialization

        public Guid AmplifierId
        {
            get { return _amplifierId; }
        }

        /// <summary>
        /// Sets AmplifierId and initializes the impedance calculators. Should be called before trying to get impedance data.
        /// </summary>
        /// <param name="amplifierId"></param>
        public void OnSetConnection(Guid amplifierId, StratusAmpBehaviour ampBehaviour)
        {
            _logger.Debug($"OnSetConnection : amplifierId={amplifierId}");
            _amplifierId = amplifierId;
            _ampBehaviour = ampBehaviour;
            _InitializeImpedanceCalculators();
        }

        public void OnSetDisconnect()
        {
            HasReceivedAmpSetupFromAmplifier = false;
        }
        #endregion

        #region Gettter/Setter
        public bool HasReceivedAmpSetupFromAmplifier { get; protected set; }

        public int ExpectedBytesPerSample { get; protected set; }

        public UInt16 SamplingRate { get; protected set; }

        public int OnChannelCount { get; protected set; }

        /// <summary>
        /// Returns true if the amplifier parameters changed
        /// </summary>
        /// <param name="setup"></param>
        /// <returns></returns>
        public bool SetAmplifierSetup(AmplifierSetup setup)
        {
            _stratusAmpSetupLock.EnterWriteLock();
            try
            {
                if (setup == null)
                {
                    return false;
                }

                _amplifierSetup = setup;
                OnChannelCount = _GetOnChannelCount();
                return _IsAmplifierSetupChanged(_ConvertAmplifierSetup());
            }
            finally
            {
                _stratusAmpSetupLock.ExitWriteLock();
            }
        }

        public bool _IsAmplifierSetupChanged(SelraLor.Packets.AmplifierSetup setup)
        {
            if (setup == null)
            {
                return false;
            }

            if (_stratusAmplifierSetup?.inputs == null ||
                _stratusAmplifierSetup.inputs.Count == 0 ||
                _stratusAmplifierSetup.header.input_count != setup.header.input_count ||
                _stratusAmplifierSetup.inputs.Count != setup.inputs.Count ||
                _stratusAmplifierSetup.header.sampling_rate != setup.header.sampling_rate ||
                _stratusAmplifierSetup.header.continuous_impedance_config != setup.header.continuous_impedance_config)
            {
                return true;
            }

            for (int i = 0; i < setup.inputs.Count; i++)
            {
                InputDescription setupInput = setup.inputs[i];
                InputResponseDescription cachedInput = _stratusAmplifierSetup.inputs[i];

                if (setupInput.hardware_input_id != cachedInput.hardware_input_id ||
                    !setupInput.label.SequenceEqual(cachedInput.label) ||
                    setupInput.dc_filter_type_id != cachedInput.dc_filter_type_id ||
                    setupInput.channel_sampling_rate != cachedInput.channel_sampling_rate ||
                    setupInput.gain != cachedInput.gain ||
                    setupInput.channel_options != cachedInput.channel_options)
                {
                    return true;
                }
            }

            return false;
        }

        protected int _GetOnChannelCount()
        {
            int onChannelCount = _amplifierSetup.OnChannels.Count;
            if (AmplifierConstants.StatX24 == _amplifierId)
            {
                ChannelDescription chanDescr = _amplifierSetup.OnChannels.SingleOrDefault(x => x.HardwareChannel == _sampleCounter0HW_X24 && x.Name.Equals(_sampleCounter0Name_X24));
                if (chanDescr != null)
                {
                    onChannelCount--;
                }
                chanDescr = _amplifierSetup.OnChannels.SingleOrDefault(x => x.HardwareChannel == _sampleCounter1HW_X24 && x.Name.Equals(_sampleCounter1Name_X24));
                if (chanDescr != null)
                {
                    onChannelCount--;
                }
            }
            return onChannelCount;
        }

        /// <summary>
        /// Returns true if the amplifier parameters changed
        /// </summary>
        /// <param name="setup"></param>
        /// <param name="amplifierSetup"></param>
        /// <returns></returns>
        public bool ProcessAmplifierSetupResponse(AmplifierSetupResponse setupResponse, AmplifierSetup amplifierSetup, out bool isResolutionOrOffsetChanged)
        {
            isResolutionOrOffsetChanged = false;
            _stratusAmpSetupLock.EnterWriteLock();
            try
            {
                var totalBytesPerSample = 0;
                var biggestBytesPerSample = 0;

                if (setupResponse.inputs == null)
                {
                    _logger.Error("AmplifierSetupResponse inputs is null");

                    ExpectedBytesPerSample = 0;
                    _sampleSizeBytes = 0;
                    return false;
                }
                var zeroChannelDataInterpretation = setupResponse.inputs.Count > 0 ? setupResponse.inputs[0].data_interpretation : (byte)0;
                var equalDataInterpretation = true;
                
                foreach (var setup in setupResponse.inputs)
                {
                    // Add up number of bytes for all the channels to know how big a sample package to expect
                    var bytesPerChannel = setup.bits_data / 8;
                    biggestBytesPerSample = Math.Max(bytesPerChannel, biggestBytesPerSample);
                    totalBytesPerSample += bytesPerChannel;

                    if (setup.data_interpretation != zeroChannelDataInterpretation)
                        equalDataInterpretation = false;
                }
                _dataInterpretation = (DataInterpretationEnum) zeroChannelDataInterpretation;
                if (!equalDataInterpretation)
                {
                    _logger.Error("All channels not of same data type (Int or NonInt)");
                }

                ExpectedBytesPerSample = totalBytesPerSample;
                _sampleSizeBytes = biggestBytesPerSample;

                _stratusAmplifierSetup = setupResponse;
                SamplingRate = _stratusAmplifierSetup.header.sampling_rate;
                _wrongInputCount = 0;
                _inputCount = _stratusAmplifierSetup.inputs.Count;

                foreach (var input in setupResponse.inputs)
                {
                    var chanDescr = amplifierSetup.OnChannels.SingleOrDefault(d => d.HardwareChannel == input.hardware_input_id);
                    if (chanDescr != null)
                    {
                        if (input.data_interpretation == (byte)DataInterpretationEnum.Int)
                        {
                            var newResolution = (input.physical_max - input.physical_min) / (double)(input.digital_max - input.digital_min);
                            var newOffset = ((input.digital_max * input.physical_min) - (input.digital_min * input.physical_max)) / (double)(input.digital_max - input.digital_min);
                            if (amplifierSetup.Amplifier?.UniqueId == "3f99bede-5628-4a16-943d-f2b123bf1917")
                            {
                                newResolution *= 10;
                            }
                            _UpdateResolutionAndOffset(chanDescr, newResolution, newOffset, ref isResolutionOrOffsetChanged);
                        }
                        else
                        {
                            var newResolution = (input.physical_max - input.physical_min) / Math.Pow(2, 32);
                            var newOffset = 0;
                            _UpdateResolutionAndOffset(chanDescr, newResolution, newOffset, ref isResolutionOrOffsetChanged);
                        }
                    }
                    else
                    {
                        var msg = $"hardware_input_id = {input.hardware_input_id} does not exist in Acquire amplifier setup";
                        _logger.Error(msg);
                    }
                }

                _amplifierSetup_StratusAmpModuleCount = _CountStratusAmpModules();
                _SpecialSampleCounterHandling(amplifierSetup);
                _amplifierSetup = amplifierSetup;
                OnChannelCount = _GetOnChannelCount();
                HasReceivedAmpSetupFromAmplifier = true;
                return true;
            }
            finally
            {
                _stratusAmpSetupLock.ExitWriteLock();
            }
        }

        protected static bool _UpdateResolutionAndOffset(ChannelDescription ampSetupInput, double newResolution, double newOffset, ref bool isResolutionOrOffsetChanged)
        {
            const double tolerance = 0.000000001;

            if (Math.Abs(ampSetupInput.Resolution - newResolution) > tolerance)
            {
                ampSetupInput.Resolution = newResolution;
                isResolutionOrOffsetChanged = true;
            }

            if (Math.Abs(ampSetupInput.Offset - newOffset) > tolerance)
            {
                ampSetupInput.Offset = newOffset;
                isResolutionOrOffsetChanged = true;
            }

            return isResolutionOrOffsetChanged;
        }

        /// <summary>
        /// Fix for StatX24 sample counter channel, so it retains its meaning from before sample counter was implemented
        /// </summary>
        /// <param name="amplifierSetup"></param>
        protected void _SpecialSampleCounterHandling(AmplifierSetup amplifierSetup)
        {
            if (AmplifierConstants.StatX24 == _amplifierId)
            {
                ChannelDescription chanDescr = amplifierSetup.OnChannels.SingleOrDefault(x =>
                                   x.HardwareChannel == _sampleCounter0HW_X24 &&
                                   x.Name.Equals(_sampleCounter0Name_X24));

                ChannelDescription chanDescr1 = amplifierSetup.OnChannels.SingleOrDefault(x =>
                    x.HardwareChannel == _sampleCounter1HW_X24 &&
                    x.Name.Equals(_sampleCounter1Name_X24));

                if (chanDescr != null)
                {
                    chanDescr.Resolution = 1;
                    chanDescr.Offset = _counterOffset_X24;
                }
                if (chanDescr1 != null)
                {
                    chanDescr1.Resolution = 1;
                    chanDescr1.Offset = _counterOffset_X24;
                }
            }
        }

        private int _CountStratusAmpModules()
        {
            if (AmplifierConstants.IsStratusAmplifier(_amplifierId))
            {
                var modules = 1;
                for (var i = 0; i < _stratusAmplifierSetup.inputs.Count; i++)
                {
                    if (_stratusAmplifierSetup.inputs.Count == (i + 1))
                    {
                        break;
                    }

                    var nextModule = (_stratusAmplifierSetup.inputs[i + 1].hardware_input_id & 0xF00) >> 8;
                    if (nextModule > modules)
                    {
                        modules++;
                    }
                }
                return modules;
            }
            return 0;
        }

        #endregion Gettter/Setter

        #region Amp Communication

        public SelraLor.Packets.AmplifierSetup GetSDK_AmplifierSetup()
        {
            _stratusAmpSetupLock.EnterReadLock();
            try
            {
                return _ConvertAmplifierSetup();
            }
            finally
            {
                _stratusAmpSetupLock.ExitReadLock();
            }
        }

        protected SelraLor.Packets.AmplifierSetup _ConvertAmplifierSetup()
        {
            if (_amplifierSetup == null)
            {
                return null;
            }

            AmplifierSetupHeader header = new AmplifierSetupHeader
            {
                input_count = (ushort) _amplifierSetup.OnChannels.Count,
                sampling_rate = (ushort)_amplifierSetup.CommonSamplingRate,
                continuous_impedance_config = (byte) (_amplifierSetup.ContinuousImpedanceOn ? 1 : 0)
            };

            List<InputDescription> inputs = new List<InputDescription>();
            foreach (var channelInSetup in _amplifierSetup.OnChannels)
            {
                int hwChannel = channelInSetup.HardwareChannel;
                if (_ChannelsNotSentToAmp(channelInSetup))
                {
                    header.input_count--;
                    continue;
                }

                InputDescription ampInput = new InputDescription { hardware_input_id = (ushort)hwChannel };
                if (channelInSetup.LabelName.Length > 6)
                {
                    ampInput.SetLabel(channelInSetup.LabelName.Substring(0, 6));
                }
                else
                {
                    ampInput.SetLabel(channelInSetup.LabelName);
                }

                ampInput.dc_filter_type_id = _SetDCFilterForInput(channelInSetup);
                ampInput.channel_sampling_rate = (ushort)0xFFFF;
                ampInput.gain = _SetGainForInput(channelInSetup);

                if (!_amplifierSetup.GainAfterDCFilter.HasValue)
                {
                    if ((_ampBehaviour & StratusAmpBehaviour.DoNotSetDefaultGainAfterDCFilterForInputs) == 0)
                    {
                        ampInput.gain_after_dc_filter = 1;
                    }
                }
                else
                {
                    ampInput.gain_after_dc_filter = _SetGainAfterDCfilterForInput(channelInSetup);
                }

                ampInput.channel_options = _GetChannelOptionsForAmplifierSetupChannel(channelInSetup);

                inputs.Add(ampInput);
            }

            SelraLor.Packets.AmplifierSetup ampSetup = new SelraLor.Packets.AmplifierSetup
            {
                header = header,
                inputs = inputs
            };
            return ampSetup;
        }

        protected bool _ChannelsNotSentToAmp(ChannelDescription cd)
        {
            if (AmplifierConstants.StatX24 == _amplifierId)
            {
                if (cd.HardwareChannel == _sampleCounter0HW_X24 && cd.Name.Equals(_sampleCounter0Name_X24))
                {
                    return true;
                }
                if (cd.HardwareChannel == _sampleCounter1HW_X24 && cd.Name.Equals(_sampleCounter1Name_X24))
                {
                    return true;
                }
            }
            return false;
        }

        protected byte _SetDCFilterForInput(ChannelDescription channelFromHostSetup)
        {
            if (AmplifierConstants.StatX24 == _amplifierId)
            {
                return ((byte)InputDescriptionDCFilterTypes.BreathingFilter);
            }
            else if (AmplifierConstants.IsTELLERAAmplifier(_amplifierId))
            {
                return ((byte)InputDescriptionDCFilterTypes.AcDC);
            }
            else if (AmplifierConstants.Morpheus == _amplifierId)
            {
                return ((byte)InputDescriptionDCFilterTypes.ACEEG_CF17);
            }
            else if (AmplifierConstants.IsStratusAmplifier(_amplifierId))
            {
                int hwChannel = channelFromHostSetup.HardwareChannel;
                if (_IsControlModuleChannel(hwChannel))
                {
                    return (byte)InputDescriptionDCFilterTypes.AcDC;
                }

                var input = channelFromHostSetup.AmplifierInput;
                if (input.Type.AcdcType == (int)AcDcType.Dc)
                {
                    byte setupValue = (byte) _dcFilterValueToType[_amplifierSetup.DCFilterValue.GetValueOrDefault()];
                    if ((byte) (_amplifierSetup.DCFilterType ?? (int)DcFilterType.Slow) == (byte) DcFilterType.One)
                    { // V1 DC filter
                        setupValue = (byte) (setupValue | 0x80);
                    }
                    return setupValue;
                }
                else
                {
                    return (byte)InputDescriptionDCFilterTypes.AcDC;
                }
            }

            throw new NotImplementedException("Need to handle other amplifier types");
        }

        protected byte _SetGainForInput(ChannelDescription channelFromHostSetup)
        {
            if (AmplifierConstants.IsStratusAmplifier(_amplifierId))
            {
                int hwChannel = channelFromHostSetup.HardwareChannel;
                if (_IsControlModuleChannel(hwChannel))
                {
                    return Gain.Unity;
                }

                if (_IsStratusM10_PolyChannel(hwChannel) ||
                    _IsStatusM48_PolyChannel(hwChannel))
                {
                    // do not use high gain for poly impedance channels as gain influences impedance values a lot
                    // (this condition if for Stratus M10/M48, but not for SleepTrace TELLERA3)
                    if (channelFromHostSetup.SD_ACDCType == (int)AcDcType.Dc)
                    {
                        return Gain.x384dc;
                    }

                    return Gain.x1; //poly devices need lower gain to avoid saturation in dc mode
                }
            }
            return (byte)(_amplifierSetup.Gain ?? (int)Gain.x384dc);
        }

        protected byte _SetGainAfterDCfilterForInput(ChannelDescription channelFromHostSetup)
        {
            if (AmplifierConstants.IsStratusAmplifier(_amplifierId) &&
                _IsControlModuleChannel(channelFromHostSetup.HardwareChannel))
            {
                return (byte)1;
            }
            return (byte)_amplifierSetup.GainAfterDCFilter;
        }

        protected UInt16 _GetChannelOptionsForAmplifierSetupChannel(ChannelDescription channel)
        {
            UInt16 retVal = 0;

            if (AmplifierConstants.M48 == _amplifierId)
            {
                int chanIdxInModule = (channel.HardwareChannel & 0xFF);
                if (GetStratusAmplifierModuleType(channel.HardwareChannel) == ModuleTypeEnum.M48 && (chanIdxInModule == 46 || chanIdxInModule == 47))
                {
                    SeriesDescription.AcquisitionType acqType = channel.AcquisitionType;
                    bool meas = acqType == SeriesDescription.AcquisitionType.Sensor ||
                                acqType == SeriesDescription.AcquisitionType.PositionSensor ||
                                acqType == SeriesDescription.AcquisitionType.RespDriftChestBelly;

                    // On M48, channel options 0 means ECG (channel 46&47) measurement, 1 means body part temperature measurement.
                    retVal &= 0xFFFE; // clear bit 0
                    retVal |= (UInt16)(meas ? 1 : 0);
                }
            }
            else if (AmplifierConstants.IsTELLERASleepAmplifier(_amplifierId))
            {
                if (channel.HardwareChannel == 22)
                {
                    // In a case of ACDC conflicting with SensorInput acqType in backend, channel options will be based on the SensorInput acqType
                    retVal = (UInt16)(channel.SD_ACDCType == (int)AcDcType.Acdc ? 1 : 0);
                }
            }

            return retVal;
        }

        public static AmplifierSetup MakeAmplifierSetup(string setupName, AmplifierDescription amplifier, AmplifierSetupResponse sdk_setup)
        {
            AmplifierSetup setup = AmplifierSetup.NewBlankAmplifierSetup(amplifier, setupName);

            if (sdk_setup.inputs.Count > 0)
            {
                var dcFilter = (InputDescriptionDCFilterTypes) sdk_setup.inputs[0].dc_filter_type_id;
                if (dcFilter != InputDescriptionDCFilterTypes.AcDC)
                {
                    setup.DCFilterValue = EnumToValueHelper.GetDCFilterValueCutoffFrequency(dcFilter);
                }
            }

            foreach (var inp in sdk_setup.inputs)
            {
                var ampInput = amplifier.AmplifierInputs.FirstOrDefault(ai => ai.HardwareChannel == inp.hardware_input_id);
                if (ampInput == null)
                {
                    throw new FenmerioException($"MakeAmplifierSetup failed. Input {inp} not found.");
                }

                ChannelDescription chanDescr = new ChannelDescription();
                chanDescr.LabelName = inp.GetLabel();
                chanDescr.AmplifierInput = ampInput;
                chanDescr.AmplifierInputId = ampInput.AmplifierInputId;
                chanDescr.HardwareChannel = inp.hardware_input_id;
                chanDescr.UseCommonSamplingRate = true;
                chanDescr.On = true;
                setup.Channels.Add(chanDescr);
            }
            setup.CommonSamplingRate = new SamplingRate(sdk_setup.header.sampling_rate);
            setup.RecordingMode = RecordingModes.Standard;
            var impValue = sdk_setup.header.continuous_impedance_config & 0x01;
            setup.ContinuousImpedanceOn = impValue != 0;
            return setup;
        }

        protected bool _IsControlModuleChannel(int hwChannel)
        {
            return _IsAnalogInputsChannel(hwChannel) || _IsXpodChannel(hwChannel) || _IsPhoticOrTriggerChannel(hwChannel);
        }

        protected bool _IsAnalogInputsChannel(int hwChannel)
        {
            //analog inputs channel nums: 0, 1, 2, 3, 4, 5
            return (hwChannel >= 0x00) && (hwChannel <= 0x05);
        }

        protected bool _IsXpodChannel(int hwChannel)
        {
            //xPOD channel nums: 8, 9, 10
            return (hwChannel >= 0x08) && (hwChannel <= 0x0A);
        }

        protected bool _IsPhoticOrTriggerChannel(int hwChannel)
        {
            //photic&trigger channel nums: 6, 7
            return (hwChannel >= 0x06) && (hwChannel <= 0x07);
        }

        protected bool _IsStratusM10_PolyChannel(int hwChannel)
        {
            //poly channel nums: 8, 9
            return (hwChannel >= 0x1108) && (hwChannel <= 0x1109);
        }

        protected bool _IsStatusM48_PolyChannel(int hwChannel)
        {
            //poly channel nums: 40 to 47
            int moduleType = hwChannel & 0xFF00;
            int channelInModule = hwChannel & 0xFF;

            return ((moduleType == 0x3100 || moduleType == 0x3200 ||
                     moduleType == 0x3300 || moduleType == 0x3400) &&
                    (channelInModule >= 0x28 && channelInModule <= 0x2F));
        }

        #endregion Amp Communication

        #region Recording

        /// <summary>
        /// returns true if there is data to add to the recording file. false if nothing to add (maybe bad data or amp setup)
        /// </summary>
        /// <param name="dataList"></param>
        /// <param name="timeAndDuration"></param>
        /// <param name="storage"></param>
        /// <returns></returns>
        public bool AddStorageSerieInt(List<StratusHeadboxData> dataList, TimeAndDuration timeAndDuration, StoragePacket storage, bool catchupSupport = false)
        {
            storage.CatchupSupport = catchupSupport;
            if (dataList == null || dataList.Count == 0)
            {
                return false;
            }

            _stratusAmpSetupLock.EnterReadLock();
            try
            {
                SelraLor.Packets.Data payload = dataList[0].Data;
                storage.SampleCounterFirst = payload.header.sample_counter;

                ChannelDescriptions channels = _amplifierSetup.OnChannels;
                List<List<int>> convertedValues_ChannelsXSamples = new List<List<int>>();

                for (int i = 0; i < dataList.Count; i++)
                {
                    payload = dataList[i].Data;
                    if (_CheckDataPacketLength(payload) == false)
                    {
                        return false;
                    }

                    var dataArray = payload.data_array;
                    var bytesPerSample = ExpectedBytesPerSample;
                    for (var sampleIndx = 0; sampleIndx < payload.header.number_of_samples; sampleIndx++)
                    {
                        List<int> output = new List<int>();
                        int array_start = sampleIndx * bytesPerSample;

                        _Convert(dataArray, array_start, bytesPerSample, output, OnChannelCount, channels);

                        convertedValues_ChannelsXSamples.Add(output);
                    }
                }

                for (short chIdx = 0; chIdx < OnChannelCount; chIdx++)
                {
                    var chanDescr = channels[chIdx];

                    if (Math.Abs(chanDescr.Resolution) < 0.0000000001)
                    {
                        throw new FenmerioException("Resolution not set from AmplifierSetupResponse");
                    }
                    double resolution = chanDescr.Resolution;
                    double offset = chanDescr.Offset;

                    AStorageSerie storageSerie = _CreateSerie(convertedValues_ChannelsXSamples, chIdx, resolution, offset, chanDescr);
                    storage.Add(storageSerie);
                }

                if (AmplifierConstants.StatX24 == _amplifierId)
                {
                    _AddX24CounterChannel(storage, dataList);
                }

                storage.Timestamp = timeAndDuration.TimeStamp;
                storage.Duration = timeAndDuration.Duration;
                storage.PCTime = dataList[0].PCTime;

                return true;
            }
            finally
            {
                _stratusAmpSetupLock.ExitReadLock();
            }
        }

        protected AStorageSerie _CreateSerie(List<List<int>> convertedValues_ChannelsXSamples, short chIdx, double resolution, double offset, ChannelDescription channelDescription)
        {
            if (_stratusAmplifierSetup.inputs[chIdx].bits_data == 16)
            {
                var storagePacketSerieShort = new StorageSerieShort(
                    channelDescription.LabelName,
                    chIdx,
                    channelDescription.SamplingRate,
                    offset,
                    resolution,
                    channelDescription.SeriesDescriptionId);
                
                    storagePacketSerieShort.Alloc(convertedValues_ChannelsXSamples.Count);
                    for (int j = 0; j < convertedValues_ChannelsXSamples.Count; j++)
                    {
                        int sampleVal = convertedValues_ChannelsXSamples[j][chIdx];
                        storagePacketSerieShort.SetSample(j, (Int16)sampleVal);
                    }
                return storagePacketSerieShort;
            }
            else
            {
                var storagePacketSerieInt = new StorageSerieInt(
                    channelDescription.LabelName,
                    chIdx,
                    channelDescription.SamplingRate,
                    offset,
                    resolution,
                    channelDescription.SeriesDescriptionId);
                
                storagePacketSerieInt.Alloc(convertedValues_ChannelsXSamples.Count);
                for (int j = 0; j < convertedValues_ChannelsXSamples.Count; j++)
                {
                    int sampleVal = convertedValues_ChannelsXSamples[j][chIdx];
                    storagePacketSerieInt.SetSample(j, sampleVal);
                }
                return storagePacketSerieInt;
            }
        }

        /// <summary>
        /// Adds a packet of data propperly converted to ints. Handles increasing bytes sizes per sample (whenAmp1 and amp2 channels are mixed in setup.
        /// </summary>
        /// <param name="output"></param>
        protected void _Convert(byte[] dataArray, int array_start, int array_length, List<int> output, int channelCount, ChannelDescriptions channelDescriptions)
        {
            var ptr = array_start;
            byte negativeValueCompare = 128; //0b1000_0000;
            for (var j = 0; j < channelCount; j++)
            {
                int bitsData = _GetBitsForChannel(j);
                int val;
                switch (bitsData)
                {
                    case 16:
                        val = (dataArray[ptr] << 8) | dataArray[ptr + 1];
                        if ((dataArray[ptr] & negativeValueCompare) > 0)
                        {
                            val = -1 * (65536 - val);
                        }
                        output.Add(val);
                        break;
                    case 24:
                        val = (dataArray[ptr] << 16) | (dataArray[ptr + 1] << 8) | dataArray[ptr + 2];
                        if ((dataArray[ptr] & negativeValueCompare) > 0)
                        {
                            val = -1 * (16777216 - val);
                        }
                        output.Add(val);
                        break;
                    case 32:
                        if (_dataInterpretation == DataInterpretationEnum.Int)
                        {
                            val = BitConverter.ToInt32(dataArray, ptr);
                            output.Add(val);
                        }
                        else
                        {
                            throw new FenmerioException("Float 32bit not supported.");
                        }
                        break;
                    case 64:
                        if (_stratusAmplifierSetup.inputs[j].data_interpretation == (byte)DataInterpretationEnum.NonInt)
                        {
                            val =
                                (int) Math.Round((BitConverter.ToDouble(dataArray, array_start + (j*8)) - channelDescriptions[j].Offset) / channelDescriptions[j].Resolution);
                            output.Add(val);
                        }
                        else
                        {
                            throw new FenmerioException("Data format not supported. Integer values can be 16 or 24 bits and nonint can be 64 bits.");
                        }
                        break;
                    default:
                        throw new FenmerioException("Data format not supported. Integer values can be 16 or 24 bits and nonint can be 64 bits.");
                }

                ptr += bitsData / 8;
            }
        }

        protected int _GetBitsForChannel(int index)
        {
            if (AmplifierConstants.StatX24 == _amplifierId)
            {
                if (index < _stratusAmplifierSetup.inputs.Count)
                {
                    return _stratusAmplifierSetup.inputs[index].bits_data;
                }
                return 16; //sample counter channels are always 16 bits wide, and not listed in setup
            }
            return _stratusAmplifierSetup.inputs[index].bits_data;
        }

        protected bool _CheckDataPacketLength(SelraLor.Packets.Data payload)
        {
            if (_inputCount == 0)
            {
                _wrongInputCount++;
                string errorMsg = "_StratusAmplifierSetup not set yet. Packets received with _StratusAmplifierSetup unset = " + _wrongInputCount;
                _logger.Error(errorMsg);
                _ThrowIfToleranceReached(_wrongInputCount, 100, errorMsg);

                return false;
            }

            var sr = SamplingRate;
            if (OnChannelCount != _inputCount)
            {
                _wrongInputCount++;
                string errorMsg = "Software channel count of " + OnChannelCount + " does not match the amplifier channel count of " + _inputCount;
                _logger.Error(errorMsg);
                _ThrowIfToleranceReached(_wrongInputCount, sr / 2, errorMsg);

                return false;
            }

            var expectedSize = ExpectedBytesPerSample * payload.header.number_of_samples;
            if (expectedSize != payload.data_array.Length)
            {
                _wrongInputCount++;
                string errorMsg = "Unexpected length of data packet from amplifier. Expected length: "
                    + expectedSize + ". Received length: " + payload.data_array.Length + " for " + payload.header.number_of_samples + " number of samples";
                _logger.Error(errorMsg);
                _ThrowIfToleranceReached(_wrongInputCount, sr / 2, errorMsg);

                return false;
            }

            _wrongInputCount = 0;
            return true;
        }

        private void _ThrowIfToleranceReached(int count, int tolerance, String errorMsg)
        {
            if (count > tolerance)
            {
                _wrongInputCount = 0;
                throw new FenmerioException(errorMsg);
            }
        }

        protected void _AddX24CounterChannel(StoragePacket storage, List<StratusHeadboxData> dataList)
        {
            long firstSampleCounter = (long) dataList.First().Data.header.sample_counter;
            int sampleCount = dataList.Sum(x => x.Data.header.number_of_samples);

            var counterChan0 = new StorageSerieShort(_sampleCounter0Name_X24, (short)_amplifierSetup.OnChannels.Count, _amplifierSetup.OnChannels[0].SamplingRate, _counterOffset_X24, 1, SeriesDescriptions.SampleInfo);

            var counterChan1 = new StorageSerieShort(_sampleCounter1Name_X24, (short)(_amplifierSetup.OnChannels.Count + 1), _amplifierSetup.OnChannels[0].SamplingRate, _counterOffset_X24, 1, SeriesDescriptions.SampleInfo);

            counterChan0.Alloc(sampleCount);
            for (int loop = 0; loop < sampleCount; loop++)
            {
                Int16 counterVal = (Int16)(firstSampleCounter + _counterOffset_X24 + loop);
                counterChan0.SetSample(loop, counterVal);
            }

            counterChan1.Alloc(sampleCount);
            for (int loop = 0; loop < sampleCount; loop++)
            {
                Int16 counterVal = (short)((((firstSampleCounter + loop) >> 16) & 0x7FF) + _counterOffset_X24);
                counterChan1.SetSample(loop, counterVal);
            }

            storage.Add(counterChan0);
            storage.Add(counterChan1);
        }

        public List<StratusHeadboxData> FlatlineFill(long counterFirstFill, List<StratusHeadboxData> list, long samplesMissing)
        {
            var fillList = new List<StratusHeadboxData>();
            StratusHeadboxData fillData = new StratusHeadboxData();
            var bytesPerSample = ExpectedBytesPerSample;
            if (list.Count == 0 || list.Sum(d => d.Data.header.number_of_samples) < 1)
            {
                //Fill in packets with only 0 for getting correct sample count
                fillData.Data.header.sample_counter = (UInt64)counterFirstFill;
                fillData.Data.header.number_of_samples = (Int16)samplesMissing;
                fillData.Data.data_array = new byte[samplesMissing * bytesPerSample];

                fillList.Add(fillData);
                return fillList;
            }

            //Fill in packets taken from first packet
            fillData.Data.header.sample_counter = (UInt64)counterFirstFill;
            fillData.Data.header.number_of_samples = (Int16)samplesMissing;

            //Get last packet and take last sample in packet
            SelraLor.Packets.Data lastPacket = list[list.Count - 1].Data;

            var startIndex = (lastPacket.header.number_of_samples - 1) * ExpectedBytesPerSample;
            List<byte> lastSample = new List<byte>();
            bytesPerSample = lastPacket.data_array.Length / lastPacket.header.number_of_samples;
            for (int i = 0; i < bytesPerSample; i++)
            {
                lastSample.Add(lastPacket.data_array[startIndex + i]);
            }

            //Make filler by repeating last sample samplesMissing times
            List<byte> fillerData = new List<byte>();
            for (int i = 0; i < samplesMissing; i++)
            {
                fillerData.AddRange(lastSample);
            }
            fillData.Data.data_array = fillerData.ToArray();
            fillList.Add(fillData);
            return fillList;
        }
        #endregion Recording

        #region ImpedanceMeasurement

        public ImpedanceLedState ProcessImpedanceData(SelraLor.Packets.Data dataValues, ConcurrentQueue<ImpedanceData> impedanceDataQueue)
        {
            _stratusAmpSetupLock.EnterReadLock();
            try
            {
                if (AmplifierConstants.IsStratusAmplifier(_amplifierId))
                {
                    bool ok = _CheckDataPacketLength(dataValues);
                    if (ok == false)
                    {
                        return null;
                    }

                    ImpedanceLedState ledValues = _ProcessStratusAmpImpedanceData(dataValues, impedanceDataQueue);
                    return ledValues;
                }

                if (AmplifierConstants.StatX24 == _amplifierId)
                {
                    _ProcessStatX24ImpedanceData(dataValues, impedanceDataQueue);
                }
                else if (AmplifierConstants.Morpheus == _amplifierId)
                {
                    _ProcessMorpheusImpedanceData(dataValues, impedanceDataQueue);
                }
                else if (AmplifierConstants.IsTELLERAAmplifier(_amplifierId))
                {
                    _ProcessTELLERAImpedanceData(dataValues, impedanceDataQueue);
                }
                else
                {
                    _ProcessImpedanceData(dataValues, impedanceDataQueue);
                }

                return null;
            }
            finally
            {
                _stratusAmpSetupLock.ExitReadLock();
            }
        }

        protected void _ProcessStatX24ImpedanceData(SelraLor.Packets.Data dataValues, ConcurrentQueue<ImpedanceData> impedanceDataQueue)
        {
            var cc = OnChannelCount + 1; //we are using 1 extra channel than we actually show for this particular amp (with sc0 and sc1) so we need to take that in to account
            var totSamples = dataValues.header.number_of_samples;
            for (var sampleIndex = 0; sampleIndex < totSamples; sampleIndex++)
            {
                List<int> output = new List<int>();
                var bytesPerSample = dataValues.data_array.Length / dataValues.header.number_of_samples;
                int array_start = sampleIndex * bytesPerSample;
                _Convert(dataValues.data_array, array_start, bytesPerSample, output, cc, _amplifierSetup.OnChannels);
                ImpedanceData impedanceData = new ImpedanceData();
                foreach (int val in output)
                {
                    impedanceData.Add(val);
                }
                impedanceDataQueue.Enqueue(impedanceData);
            }
        }

        protected void _ProcessMorpheusImpedanceData(SelraLor.Packets.Data dataValues, ConcurrentQueue<ImpedanceData> impedanceDataQueue)
        {
            var bytesPerSample = ExpectedBytesPerSample;
            int totSamples = dataValues.header.number_of_samples;
            for (var sampleIndex = 0; sampleIndex < totSamples; sampleIndex++)
            {
                List<int> output = new List<int>();
                var array_start = sampleIndex * bytesPerSample;
                _Convert(dataValues.data_array, array_start, bytesPerSample, output, OnChannelCount, _amplifierSetup.OnChannels);
                ImpedanceData impedanceData = new ImpedanceData();
                foreach (int val in output)
                {
                    impedanceData.Add(val * 0.1);
                }
                impedanceDataQueue.Enqueue(impedanceData);
            }
        }

        protected void _ProcessImpedanceData(SelraLor.Packets.Data dataValues, ConcurrentQueue<ImpedanceData> impedanceDataQueue)
        {
            var totSamples = dataValues.header.number_of_samples;
            for (var sampleIndex = 0; sampleIndex < totSamples; sampleIndex++)
            {
                List<int> output = new List<int>();
                var array_start = sampleIndex * ExpectedBytesPerSample;
                _Convert(dataValues.data_array, array_start, ExpectedBytesPerSample, output, OnChannelCount, _amplifierSetup.OnChannels);
                ImpedanceData impedanceData = new ImpedanceData();
                foreach (int val in output)
                {
                    impedanceData.Add(val);
                }
                impedanceDataQueue.Enqueue(impedanceData);
            }
        }

        protected ImpedanceLedState _MakeImpedanceLEDstatusPacket(ImpedanceData impedanceData)
        {
            var packet = new ImpedanceLedState
            {
                header = new ImpedanceLedStateHeader(),
                infos = new List<ImpedanceLedStateItem>()
            };
            packet.header.cmd_type = 3; //was "debugging" enum that no longer exists in SDK
            
            if (_stratusAmplifierSetup.inputs.Count > impedanceData.Values.Length)
            {
                _logger.Warn("Amplifier Setup input count is greater than impedance data values length");
            }

            for (var i = 0; i < _stratusAmplifierSetup.inputs.Count; i++)
            {
                bool isBad = Double.IsNaN(impedanceData.Values[i]) || impedanceData.Values[i] < 0 || impedanceData.Values[i] > ImpedanceThreshold;
                var ledItem = new ImpedanceLedStateItem
                {
                    hardware_input_id = _stratusAmplifierSetup.inputs[i].hardware_input_id,
                    led_state = (byte)(isBad ? LEDstatus.Red : LEDstatus.Green) 
                };

                packet.infos.Add(ledItem);
            }

            if (impedanceData.Values.Length > _stratusAmplifierSetup.inputs.Count)
            {
                var refImpedanceStartIndex = _stratusAmplifierSetup.inputs.Count;
                var moduleType = (UInt16)(_stratusAmplifierSetup.inputs[0].hardware_input_id & 0xF000); //Moduletype F=98hub, 2=control module, 1=M10, 3=M48.
                var moduleNumber = (UInt16)(_stratusAmplifierSetup.inputs[0].hardware_input_id & 0x0F00); //module index within module type.
                
                while (refImpedanceStartIndex < impedanceData.Values.Length)
                {
                    //ref imps are made using the last channel hw nr
                    var refHwChannel = (UInt16)(moduleType | moduleNumber | 0x00FF); //xxC1 C =module, 1=channel 
                    bool isBad = impedanceData.Values[refImpedanceStartIndex] < 0 || impedanceData.Values[refImpedanceStartIndex] > ImpedanceThreshold;
                    var ledItem = new ImpedanceLedStateItem
                    {
                        hardware_input_id = refHwChannel,
                        led_state = (byte)(isBad ? LEDstatus.Red : LEDstatus.Green)
                    };

                    packet.infos.Add(ledItem);
                    refImpedanceStartIndex++;
                    moduleNumber += 0x0100;
                }
            }

            packet.header.channel_count = (ushort)packet.infos.Count;
            return packet;
        }

        public int GetImpedanceChannelCount()
        {
            var totalChannelCount = OnChannelCount;
            if (AmplifierConstants.IsStratusAmplifier(_amplifierId))
            {
                totalChannelCount += _amplifierSetup_StratusAmpModuleCount;
            }
            else if (AmplifierConstants.StatX24 == _amplifierId)
            {
                totalChannelCount++;
            }

            return totalChannelCount;
        }

        public void AddRefToImpedanceResults(double[] impedance, ImpedanceResults impResults)
        {
            if (AmplifierConstants.IsStratusAmplifier(_amplifierId))
            {
                var cnt = impedance.Length - impResults.Channels.Count;
                for (int i = 0; i < cnt; i++)
                {
                    var val = impedance[impedance.Length - cnt + i];
                    if (i == 0)
                    {
                        impResults.AddorUpdate("Ref", val);
                    }
                    else
                    {
                        impResults.AddorUpdate("Ref" + (i + 1), val);
                    }
                }
                return;
            }
            else if (AmplifierConstants.StatX24 == _amplifierId)
            {
                if (impedance.Length > impResults.Channels.Count)
                {
                    double refVal = impedance[impedance.Length - 1];
                    impResults.AddorUpdate("Ref", refVal);
                }
            }
        }

        public void RemovePolyFromResultsIfAppropriate(ImpedanceResults impResults)
        {
            _stratusAmpSetupLock.EnterReadLock();
            try
            {
                if (AmplifierConstants.M48 == _amplifierId)
                {
                    for (int i = 0; i < OnChannelCount; i++)
                    {
                        ChannelDescription chanDescr = _amplifierSetup.OnChannels[i];
                        var hwChannel = chanDescr.HardwareChannel;
                        if (_Is_M48_ECGchannel(hwChannel))
                        {
                            impResults.Remove(chanDescr.LabelName);
                        }
                    }
                }
                else if (AmplifierConstants.StatX24 == _amplifierId)
                {
                    //poly channels > 21
                    for (int i = 0; i < OnChannelCount; i++)
                    {
                        ChannelDescription chanDescr = _amplifierSetup.OnChannels[i];
                        if (chanDescr.HardwareChannel > 21)
                        {
                            impResults.Remove(chanDescr.LabelName);
                        }
                    }
                }
            }
            finally
            {
                _stratusAmpSetupLock.ExitReadLock();
            }
        }

        protected double _defaultImpedanceTestSignalFrequency
        {
            get
            {
                // In the past, the detected imp noise was high in case driving frequency was too close to line frequency part of FENVEZA signal.
                // We decided in March 2015 by a team meeting that driving frequency should not be in frequency bands of FENVEZA (c.f. HW QA-plan section 5.4).
                // The result was to set the driving frequency to 7.8Hz.
                // 0.8851 < snr < 0.9032 for index ref2-28 for 2min of sleep fenveza with clip and 0.255Volt p-p and 512Hz.

                // Use double the frequency for smaller gain in the filters
                return 7.8;
            }
        }

        protected double _defaultImpedanceTestSignalCurrent => 0.048; // original driving current 24uA

        protected double _impedanceTestOutputResistance => 4700; // 4k7

        protected double _defaultPolyImpedanceTestSignalFrequency => 62.5;
        protected double _defaultPolyImpedanceTestSignalCurrent => 0.048;//24uA

        protected double _impedancePolyTestOutputResistance => 4700; //4k7


        protected void _InitializeImpedanceCalculators()
        {
            if (AmplifierConstants.IsStratusAmplifier(_amplifierId))
            {
                _impedanceCalculator = new ImpedanceCalculator(_defaultImpedanceTestSignalCurrent, _impedanceTestOutputResistance, _defaultImpedanceTestSignalFrequency);
                _polyImpCalc = new ImpedanceCalculator(_defaultPolyImpedanceTestSignalCurrent, _impedancePolyTestOutputResistance, _defaultPolyImpedanceTestSignalFrequency, true);
                _refImpedanceCalculator = new ImpedanceCalculator(_defaultImpedanceTestSignalCurrent, _impedanceTestOutputResistance, _defaultImpedanceTestSignalFrequency);
            }
            else if (AmplifierConstants.IsTELLERAAmplifier(_amplifierId))
            {
                _telleraImpedanceCalculator = new TELLERAImpedanceCalculator(0, 0, 20);
            }
        }

        /// <summary>
        /// Should be called before starting impedance measurements, and whenever the amplifier setup or sampling rate is changed.
        /// </summary>
        public void ConfigureImpedanceCalculators(NotchFrequency notchFrequency)
        {
            _stratusAmpSetupLock.EnterReadLock();
            try
            {
                var commonSampling = (int)_amplifierSetup.CommonSamplingRate;
                if (AmplifierConstants.IsTELLERAAmplifier(_amplifierId))
                {
                    _telleraImpedanceCalculator.Configure(OnChannelCount, commonSampling);
                    return;
                }

                var polyChannels = _GetOnPolyChannelCount();
                var nonPolyCount = OnChannelCount - polyChannels;
                _impedanceCalculator.Configure(nonPolyCount, commonSampling,null,null,notchFrequency);
                _polyImpCalc.Configure(polyChannels, commonSampling, null, commonSampling / 4);
                _refImpedanceCalculator.Configure(nonPolyCount, commonSampling,null, null, notchFrequency);
            }
            finally
            {
                _stratusAmpSetupLock.ExitReadLock();
            }
        }

        protected ImpedanceLedState _ProcessStratusAmpImpedanceData(SelraLor.Packets.Data dataValues, ConcurrentQueue<ImpedanceData> impedanceDataQueue)
        {
            var ledValues = (ImpedanceLedState)null;
            var ok = false;
            var bytesPerSample = ExpectedBytesPerSample;

            for (var sampleIndex = 0; sampleIndex < dataValues.header.number_of_samples; sampleIndex++)
            {
                List<int> output = new List<int>();
                int array_start = sampleIndex * bytesPerSample;
                _Convert(dataValues.data_array, array_start, bytesPerSample, output, _inputCount, _amplifierSetup.OnChannels);
                List<bool> isBoundaryValue = _ImpedanceValuesAtBoundariesOfPhysicalRange(output);
                List<double> outputValues = _ConvertToDoubleWithResolutionAndOffset(output);
                ImpedanceIndexBoundaryCombo nonPoly, poly;
                _SplitPolyAndNonPoly(outputValues, isBoundaryValue, out nonPoly, out poly);

                _polyImpCalc.Add(poly.Values.ToArray());
                if (dataValues.header.data_type == (int)HeadboxDataType.GuiRef)
                {
                    ok = _refImpedanceCalculator.Add(nonPoly.Values.ToArray());
                }
                else
                {
                    ok = _impedanceCalculator.Add(nonPoly.Values.ToArray());
                }

                if (ok)
                {
                    var nonPolyRes = _impedanceCalculator.GetResults();
                    var polyRes = _polyImpCalc.GetResults();
                    var refRes = _refImpedanceCalculator.GetResults();
                    ImpedanceData impedanceData = new ImpedanceData();

                    _CombinePolyAndNonPolyAndMarkBoundaryValues(nonPoly, poly, nonPolyRes, polyRes, impedanceData);
                    _InterpretRefImpAndAddToResults(impedanceData, refRes, nonPoly);

                    _ClearImpedanceData(impedanceDataQueue);
                    impedanceDataQueue.Enqueue(impedanceData);

                    //making a LedState, assuming that it only needs to be known 
                    //if at least one sample package has been calcutated & enqueued
                    if (ledValues == null)
                    {
                        ledValues = _MakeImpedanceLEDstatusPacket(impedanceData);
                    }
                }
            }

            return ledValues;
        }

        protected ImpedanceLedState _ProcessTELLERAImpedanceData(SelraLor.Packets.Data dataValues, ConcurrentQueue<ImpedanceData> impedanceDataQueue)
        {
            var bytesPerSample = ExpectedBytesPerSample;

            for (var sampleIndex = 0; sampleIndex < dataValues.header.number_of_samples; sampleIndex++)
            {
                List<int> output = new List<int>();
                int array_start = sampleIndex * bytesPerSample;
                _Convert(dataValues.data_array, array_start, bytesPerSample, output, _inputCount, _amplifierSetup.OnChannels);
                List<double> outputValues = _ConvertToDoubleWithResolutionAndOffset(output);

                if (_telleraImpedanceCalculator.Add(outputValues.ToArray()))
                {
                    var impedanceData = _telleraImpedanceCalculator.GetResults();

                    _ClearImpedanceData(impedanceDataQueue);
                    impedanceDataQueue.Enqueue(impedanceData);
                }
            }
            return null;
        }

        #region ImpedanceConversion
        protected List<bool> _ImpedanceValuesAtBoundariesOfPhysicalRange(List<int> values)
        {
            List<bool> markBoundary = new List<bool>();

            int valueMin;
            int valueMax;

            #pragma warning disable 162
            if (_sampleSizeBytes == 3)
            {
                valueMax = 8388607; // 2^23 - 1
                valueMin = 8388608;
            }
            else
            {
                valueMax = 32767; // 2^15 - 1
                valueMin = 32768;
            }
            #pragma warning restore 162

            if (_samplesSinceLastBoundary == null || _samplesSinceLastBoundary.Count != values.Count)
            {
                _samplesSinceLastBoundary = new List<int>();
                for (int i = 0; i < values.Count; i++)
                {
                    _samplesSinceLastBoundary.Add(_impedanceCalculator.TotalMemory_Samples);
                }
            }

            int index = 0;
            foreach (int value in values)
            {
                if (value > valueMax * 19 / 20 || -valueMin * 19 / 20 > value)
                {
                    _samplesSinceLastBoundary[index] = 0;
                }
                else _samplesSinceLastBoundary[index]++;
                index++;
            }

            index = 0;
            foreach (var value in values)
            {
                if (_samplesSinceLastBoundary[index] < _impedanceCalculator.TotalMemory_Samples)
                {
                    markBoundary.Add(true);
                }
                else
                {
                    markBoundary.Add(false);
                }
                index++;
            }
            return markBoundary;
        }

        protected List<double> _ConvertToDoubleWithResolutionAndOffset(List<int> output)
        {
            List<double> outputValues = new List<double>();
            var chans = _amplifierSetup.OnChannels;
            for (int i = 0; i < output.Count; i++)
            {
                outputValues.Add(output[i] * chans[i].Resolution + chans[i].Offset);
            }
            return outputValues;
        }

        protected void _InterpretRefImpAndAddToResults(ImpedanceData returnImp, ImpedanceData refImp, ImpedanceIndexBoundaryCombo nonPoly)
        {
            double refImpValue = double.MaxValue;//empty
            if (refImp == null || refImp.Values.Length == 0 || returnImp == null || returnImp.Values.Length == 0)
            {
                _AddRefImpValue(returnImp, refImpValue);
                return;
            }
            int moduleCounter = 1;
            for (var i = 0; i < nonPoly.Count; i++)
            {
                #region lowPass 35,7 addition
                //this method keeps the greatest value of the current reference index
                //this should make the ohm values a little lower, because the influence from the splitter (12uA/2) are not distorting the result anymore.
                if (returnImp.Values[nonPoly.Indices[i]] >= 0.01 &&
                    returnImp.Values[nonPoly.Indices[i]] < 95 && 
                    refImpValue > refImp.Values[i])
                {
                    refImpValue = refImp.Values[i];
                }
                #endregion lowPass 35,7 addition

                //all we need to is to see if the next channel is on a different module, in that case we add to returnImp and step up module counter to know witch module that the respectiv refValue is from.
                if (nonPoly.Indices.Count == i + 1) //there is no next channel, hence last channel of the list, just add and that's it
                {
                    _AddRefImpValue(returnImp, refImpValue);
                }
                else if (_GetStratusAmpModuleNumberForChannel(nonPoly.Indices[i + 1]) > moduleCounter) //list, not last channel and next channel is on the next module
                {
                    _AddRefImpValue(returnImp, refImpValue);
                    moduleCounter++;
                    refImpValue = double.MaxValue;
                }

                //else not last channel of module, but nothing to add and no need for step
            }
        }

        protected void _AddRefImpValue(ImpedanceData returnImp, double refImpValue)
        {
            if (refImpValue == double.MaxValue)
            {
                refImpValue = -_impedanceTestOutputResistance / 1000;
            }

            refImpValue = _ChangeNegativeImpedance(refImpValue);
            returnImp.Add(refImpValue);
        }


        protected void _ClearImpedanceData(ConcurrentQueue<ImpedanceData> impedanceDataQueue)
        {
            while (impedanceDataQueue != null && impedanceDataQueue.IsEmpty == false)
            {
                ImpedanceData value;
                impedanceDataQueue.TryDequeue(out value);
            }
        }

        protected int _GetStratusAmpModuleNumberForChannel(int chIdx)
        {
            return (_stratusAmplifierSetup.inputs[chIdx].hardware_input_id & 0xF00) >> 8;
        }

        protected int _GetOnPolyChannelCount()
        {
            if (!AmplifierConstants.IsStratusAmplifier(_amplifierId))
                throw new NotImplementedException();

            int onPolyChannelCount = 0;

            foreach (ChannelDescription channel in _amplifierSetup.OnChannels)
            {
                if (_IsPoly(channel.HardwareChannel))
                {
                    onPolyChannelCount++;
                }
            }

            return onPolyChannelCount;
        }

        public static ModuleTypeEnum GetStratusAmplifierModuleType(int hwChannel)
        {
            return (ModuleTypeEnum)(byte)(((UInt16)hwChannel & 0xF000) >> 12);
        }

        protected bool _IsPoly(int hwChannel)
        {
            UInt16 channelNumberInSamplePacket = (UInt16)(hwChannel & 0xFF);
            ModuleTypeEnum moduleTypeBits = GetStratusAmplifierModuleType(hwChannel);

            switch (moduleTypeBits)
            {
                case ModuleTypeEnum.M10:
                    return ((channelNumberInSamplePacket == 0x8) || (channelNumberInSamplePacket == 0x9));
                case ModuleTypeEnum.M48:
                    return ((0x27 < channelNumberInSamplePacket) && (channelNumberInSamplePacket < 0x30));
                case ModuleTypeEnum.ControlModule:
                    {
                        //not poly, default handling
                        break;
                    }
                default:
                    string errorMessage = "Hw channel not associated with known amplifier module.";
                    _logger.Error(errorMessage);
                    break;
            }

            return false;
        }

        protected bool _Is_M48_ECGchannel(int hwChannel)
        {
            if (GetStratusAmplifierModuleType(hwChannel) == ModuleTypeEnum.M48)
            {
                UInt16 channelNumberInSamplePacket = (UInt16)(hwChannel & 0xFF);
                return (0x2F < channelNumberInSamplePacket && channelNumberInSamplePacket < 0x34);
            }

            return false;
        }

        protected void _SplitPolyAndNonPoly(List<double> values,
            List<bool> isBoundary,
            out ImpedanceIndexBoundaryCombo nonPoly, out ImpedanceIndexBoundaryCombo poly)
        {
            nonPoly = new ImpedanceIndexBoundaryCombo();
            poly = new ImpedanceIndexBoundaryCombo();

            for (int chIdx = 0; chIdx < values.Count; chIdx++)
            {
                if (_IsPoly(_stratusAmplifierSetup.inputs[chIdx].hardware_input_id))
                {
                    poly.Add(chIdx, isBoundary[chIdx], values[chIdx]);
                }
                else
                {
                    nonPoly.Add(chIdx, isBoundary[chIdx], values[chIdx]);
                }
            }
        }

        protected void _CombinePolyAndNonPolyAndMarkBoundaryValues(ImpedanceIndexBoundaryCombo nonPoly, ImpedanceIndexBoundaryCombo poly,
            ImpedanceData imp, ImpedanceData polyImp, ImpedanceData returnImp)
        {
            int nonPolyItr = 0;
            int polyItr = 0;

            for (int i = 0; i < nonPoly.Values.Count + poly.Values.Count; i++)
            {
                var isAnyNonPolyLeft = nonPolyItr < nonPoly.Values.Count;
                var isAnyPolyLeft = polyItr < poly.Values.Count;

                var next = isAnyNonPolyLeft && isAnyPolyLeft && nonPoly.Indices[nonPolyItr] < poly.Indices[polyItr];

                if (!isAnyNonPolyLeft || !isAnyPolyLeft)
                {
                    next = isAnyNonPolyLeft;
                }

                if (next)
                {
                    _AddValuesAndOverrideBoundaries(nonPoly.Boundaries[nonPolyItr], imp.Values[nonPolyItr], returnImp);
                    nonPolyItr++;
                }
                else
                {
                    _AddValuesAndOverrideBoundaries(poly.Boundaries[polyItr], polyImp.Values[polyItr], returnImp);
                    polyItr++;
                }
            }
        }

        protected void _AddValuesAndOverrideBoundaries(bool boundary, double value, ImpedanceData returnImp)
        {
            if (boundary)
            {
                // Values are at the boundary of the measured/physical range.
                // Don't show these values as Ohms. Instead, mark them with a special value so they can be interpreted/shown correctly.
                returnImp.Add(-_impedanceTestOutputResistance / 1000);// Both imps calcs already grounded (reference) on offsets, use -4,7kOhm to indicate boundary
            }
            else
            {
                value = _ChangeNegativeImpedance(value); // change impedance to +value if between -imp < value < 0 , imp = 4.7kOhm * 80%
                returnImp.Add(value);
            }
        }

        public Boolean IsPolyChannel(int hardwareChannel)
        {
            return _IsPoly(hardwareChannel);
        }

        protected double _ChangeNegativeImpedance(double impedance)
        {
            // some negative values are valid if they're recognized as a boundary value in _ImpedanceValuesAtBoundariesOfPhysicalRange. However
            // some boundary values can pass to here, e.g. when the task thread is congested and the values are not all processed in time in _ImpedanceValuesAtBoundariesOfPhysicalRange.
            // Hence if a value is really close to the boundary value, we replace it with small value like 0.01kOhm.

            var imp = impedance;
            if (impedance < 0 && impedance > -(_impedanceTestOutputResistance * 0.8 / 1000))
            {
                imp = Math.Max(0.01, impedance); // Replace negative imps with positive. DO NOT DO THIS ON IMP CALC LEVEL
            }
            return imp;
        }
        #endregion
        #endregion ImpedanceMeasurement
    }
}
