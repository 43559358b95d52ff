/*
 * Holds one amplifier's recording configuration as a data-contract object: its channel list,
 * common sampling rate, DC filter and gain settings, recording mode, impedance options and
 * template flags, with change notifications for most settings. Channels refer to amplifier inputs
 * by id until PopulateChannelsWithAmplifierInfo resolves each one against the attached
 * AmplifierDescription. The DC filter setter, montage building, equality, change logging and the
 * channel-type queries all need that resolution, and they perform it first when needed. Setting
 * the common sampling rate or the DC filter pushes the new value down into the channels, so these
 * setters must run while Channels holds the channels that should follow them. New setups are built
 * by NewBlankAmplifierSetup, CreateNewFromTemplate or CopyFromTemplate, and Equals and
 * GetChangesComparedTo compare two setups field by field.
 */
namespace ralvaTra.Signum.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;

    using ralvaTra.Patient.Data;

    using ralvaTra.Signum.Data.Templates;

    using log4net;

    /// <summary>
    /// Serialized through its DataMember fields and properties. The serializer writes backing
    /// fields directly, so a deserialized instance has skipped every setter below: its channels are
    /// not yet linked to amplifier inputs and no handler is attached to its amplifier.
    /// </summary>
    [DataContract]
    public class AmplifierSetup : SignumDataBase, ISettingsInfo, ISyncable
    {
        private static ILog _logger = LogManager.GetLogger(typeof(AmplifierSetup));

        private string _name;

        /// <summary>
        /// Serialized under explicit names that match the public properties rather than the field
        /// names.
        /// </summary>
        [DataMember(Name = "CommonSamplingRate")]
        private SamplingRate _commonSamplingRate;

        [DataMember(Name = "DCFilterValue")]
        private double? _dcFilter;

        [DataMember(Name = "DCFilterType")]
        private int? _dcFilterType;

        [DataMember(Name = "Gain")]
        private int? _gain;

        [DataMember(Name = "GainAfterDCFilter")]
        private int? _gainAfterDCFilter;

        /// <summary>
        /// Omitted from serialized output when null; GetChangesComparedTo copies it into the change
        /// record from the newer setup.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public string UserName { get; set; }

        [DataMember]
        public DateTime? ChangeTime { get; set; }

        [DataMember]
        private RecordingModes _recordingMode;
        
        /// <summary>
        /// Serialized as a field, so after deserialization the Amplifier setter's event hookup and
        /// channel linking have not run.
        /// </summary>
        [DataMember]
        private AmplifierDescription _amplifier;

        [DataMember]
        public Guid AmplifierSetupId { get; set; }

        /// <summary>
        /// Raises a change notification on every assignment, even when the value is unchanged.
        /// </summary>
        [DataMember]
        public string Name { get => _name;
            set { _name = value;                _SendPropertyChanged(nameof(Name));            } }

        [DataMember]
        public Guid AmplifierId { get; set; }

        [DataMember]
        public string AmplifierNode { get; set; }


        [DataMember]
        public string AmplifierAssemblyName { get; set; }


        [DataMember]
        public string AmplifierSetupViewClassName { get; set; }

        [DataMember]
        public string ExternalAssembly { get; set; }

        [DataMember]
        public string ExternalConnectionName { get; set; }

        [DataMember]
        public string ExternalCatchupConnectionName { get; set; }


        /// <summary>
        /// A new rate raises the notification and then is copied into every channel flagged
        /// UseCommonSamplingRate; channels with their own rate keep it. Assigning the current value
        /// returns before either step.
        /// </summary>
        public SamplingRate CommonSamplingRate
        {
            get => _commonSamplingRate;
            set
            {
                if (_commonSamplingRate == value)
                {
                    return;
                }

                _commonSamplingRate = value;

                _SendPropertyChanged(nameof(CommonSamplingRate));

                if (Channels != null)
                {
                    foreach (var channel in Channels.Where(c => c.UseCommonSamplingRate))
                    {
                        channel.SamplingRate = value;
                    }
                }
            }
        }

        /// <summary>
        /// A changed value first makes sure every channel is linked to its amplifier input, because
        /// the lookups below read each channel's input type. It then recomputes each channel's
        /// Resolution and Offset from this amplifier, the input type, the hardware channel and the
        /// filter, with null passed as 0; the current Offset is also handed to GetOffset. The
        /// notification is raised only after all channels are updated.
        /// </summary>
        public double? DCFilterValue
        {
            get => _dcFilter;
            set
            {
                if (_dcFilter == value)
                {
                    return;
                }

                _dcFilter = value;

                if (Channels != null)
                {
                    // Linking needs Amplifier set; if it is null while some channel is unlinked,
                    // PopulateChannelsWithAmplifierInfo throws InvalidOperationException after the
                    // field already holds the new value and before any notification.
                    if (Channels.Count(c => c.AmplifierInput == null) > 0)
                    {
                        PopulateChannelsWithAmplifierInfo();
                    }

                    foreach (ChannelDescription ch in Channels)
                    {
                        ch.Resolution = AmplifierBase.GetResolution(AmplifierId,  ch.AmplifierInput.Type.AmplifierInputTypeId, ch.HardwareChannel, _dcFilter.HasValue ? _dcFilter.Value : 0);
                        ch.Offset = AmplifierBase.GetOffset(AmplifierId, ch.AmplifierInput.Type.AmplifierInputTypeId, ch.HardwareChannel, _dcFilter.HasValue ? _dcFilter.Value : 0, ch.Offset);
                    }
                }

                _SendPropertyChanged(nameof(DCFilterValue));
            }
        }

        /// <summary>
        /// DCFilterType, Gain and GainAfterDCFilter only store the value and notify when it
        /// differs; unlike DCFilterValue they do not touch the channels.
        /// </summary>
        public int? DCFilterType
        {
            get => _dcFilterType;
            set
            {
                if (_dcFilterType == value)
                {
                    return;
                }

                _dcFilterType = value;
                _SendPropertyChanged(nameof(DCFilterType));
            }
        }

        public int? Gain
        {
            get => _gain;
            set
            {
                if (_gain == value)
                {
                    return;
                }

                _gain = value;
                _SendPropertyChanged(nameof(Gain));
            }
        }

        public int? GainAfterDCFilter
        {
            get => _gainAfterDCFilter;
            set
            {
                if (_gainAfterDCFilter == value)
                {
                    return;
                }

                _gainAfterDCFilter = value;
                _SendPropertyChanged(nameof(GainAfterDCFilter));
            }
        }

        /// <summary>
        /// Plain auto-property with no notification. UpdateInput, CopyFromTemplate and
        /// NewBlankAmplifierSetup assign a new sorted collection here, so code holding the old
        /// reference, or a query built over it, keeps seeing the old channels.
        /// </summary>
        [DataMember]
        public ChannelDescriptions Channels { get; set; }

        public RecordingModes RecordingMode
        {
            get => _recordingMode;
            set
            {
               if (_recordingMode == value) return;
                _recordingMode = value;
               _SendPropertyChanged(nameof(RecordingMode));
            }
        }

        /// <summary>
        /// Detaches the handler from the previous description, then attaches it to the new one and
        /// links channels to its inputs. Channels must already be non-null, because linking
        /// enumerates it, and each unlinked channel's input id must match exactly one input of the
        /// new amplifier. Assigning null only detaches, and no change notification is raised either
        /// way.
        /// </summary>
        public AmplifierDescription Amplifier
        {
            get => _amplifier;
            set
            {
                if (_amplifier != null) _amplifier.PropertyChanged -= _AmplifierPropertyChanged;
                _amplifier = value;
                if(_amplifier!=null)
                {
                    _amplifier.PropertyChanged += _AmplifierPropertyChanged;
                    PopulateChannelsWithAmplifierInfo();
                }
            }
        }

        /// <summary>
        /// Builds a new collection on each read, so adding to or removing from the result leaves
        /// Channels unchanged; returns an empty collection when Channels is null.
        /// </summary>
        public ChannelDescriptions OnChannels
        {
            get 
            {
                if (Channels == null)
                {
                    return new ChannelDescriptions();
                }

                return new ChannelDescriptions(Channels.Where(c => c.On));
            }
        }

        /// <summary>
        /// Returns a deferred query over the current Channels instance, matching LabelName against
        /// the 10-20 label list without regard to case. It runs when enumerated, so later edits to
        /// that collection show up, but a later replacement of Channels does not.
        /// </summary>
        public IEnumerable<ChannelDescription> TenTwentyChannels
        {
            get
            {
                if (Channels == null)
                {
                    return new ChannelDescription[0];
                }

                var labels = LabelSystems.TenTwentyLabels;
                return Channels.Where(c => labels.Contains(c.LabelName, StringComparer.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Any PropertyChanged raised by the attached amplifier description lands here and throws
        /// NotSupportedException back into the code that raised it, so the description must not be
        /// modified while it is attached to a setup.
        /// </summary>
        private void _AmplifierPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            throw new NotSupportedException("the Amplifier property is read-only!");
        }

        /// <summary>
        /// With amplifier name "A" and setup name "B" this gives "A - B"; without an amplifier it
        /// is just the setup name.
        /// </summary>
        public string NameWithAmpName =>
            Amplifier == null ? Name : $"{Amplifier.Name} - {Name}";

        public Guid InfoType => InfoTypes.AmplifierSetup;

        /// <summary>
        /// Formats the id with the "d" specifier, 32 hex digits in hyphen-separated groups; the
        /// explicit ISyncable.UniqueId below exposes the same id as a Guid.
        /// </summary>
        public string UniqueId => AmplifierSetupId.ToString("d");

        /// <summary>
        /// Fills AmplifierInput on each channel that lacks it, using the amplifier input with the
        /// same AmplifierInputId; channels already linked are left alone. Throws
        /// InvalidOperationException without an amplifier, and Single throws when an id matches no
        /// input or more than one. Channels must not be null.
        /// </summary>
        public void PopulateChannelsWithAmplifierInfo()
        {
            if (_amplifier == null)
                throw new InvalidOperationException("Amplifier hasn't been set");

            foreach (var channel in Channels.Where(c => c.AmplifierInput == null))
            {
                channel.AmplifierInput = _amplifier.AmplifierInputs.Single(i => i.AmplifierInputId == channel.AmplifierInputId);
            }
        }

        /// <summary>
        /// Checks only the first channel: if it is linked, all channels are assumed to be. A null
        /// or empty Channels always falls through to full linking, which still throws without an
        /// amplifier or when Channels is null.
        /// </summary>
        public void PopulateChannelsWithAmplifierInfoIfNeeded()
        {
            if (Channels != null && Channels.Count > 0 && Channels[0].AmplifierInput != null)
                return;

            PopulateChannelsWithAmplifierInfo();
        }

        public void PreApply()
        {
        }

        /// <summary>
        /// Finds the channel by input id and applies the label, reference, sampling rate and on
        /// state. A negative samplingRate means the common rate: -1 sets UseCommonSamplingRate and
        /// copies CommonSamplingRate, while 512 stores new SamplingRate(512). Unknown ids are
        /// ignored, and a call that would change nothing returns without notifying. An empty or
        /// null label removes the channel instead. Both remaining paths end with one "Inputs"
        /// notification.
        /// </summary>
        public void UpdateInput(Guid inputId, string inputLabel, string referenceLabel, int samplingRate, bool on, IEnumerable<Label> labels)
        {
            // SingleOrDefault throws if two channels share the input id.
            var channel = Channels.SingleOrDefault(i => i.AmplifierInputId == inputId);
            if (channel == null)
                return;

            var usecommonsamplingrate = samplingRate < 0;
            // see if there was any actual change so we don't over report SendPropertyChanged
            if (channel.AmplifierInputId == inputId &&
                channel.LabelName == inputLabel &&
                channel.InputReference == referenceLabel &&
                channel.UseCommonSamplingRate == usecommonsamplingrate &&
                (usecommonsamplingrate ? CommonSamplingRate == channel.SamplingRate : samplingRate == channel.SamplingRate) &&
                channel.On == on)
            {
                return;
            }

            // Removal rebuilds Channels from a list sorted by ChannelIndex rather than removing in
            // place, so Channels becomes a new instance.
            if (string.IsNullOrEmpty(inputLabel))
            {
                var channels = Channels.ToList();
                channels.Remove(channel);
                Channels = new ChannelDescriptions(channels.OrderBy(i => i.ChannelIndex));
            }
            else
            {
                // Captured before LabelName is overwritten. Series, acquisition type and AC/DC
                // type are re-derived only when the label actually changes, so edits to the
                // reference, rate or on state keep them.
                var reloadLabelProperties = channel.LabelName != inputLabel;

                channel.LabelName = inputLabel;
                channel.InputReference = referenceLabel;
                channel.UseCommonSamplingRate = samplingRate < 0;
                if (channel.UseCommonSamplingRate)
                    channel.SamplingRate = CommonSamplingRate;
                else
                    channel.SamplingRate = new SamplingRate(samplingRate);
                channel.On = on;

                if (reloadLabelProperties)
                {
                    // The two system labels are matched exactly and case-sensitively and get fixed
                    // series settings without consulting labels, so NewBlankAmplifierSetup can
                    // pass null labels when it adds the event channel.
                    if (inputLabel == "Event")
                    {
                        channel.SeriesDescriptionId = SeriesDescriptions.EventTrigger;
                        channel.AcquisitionType = SeriesDescription.AcquisitionType.PhoticOrTriggerInput;
                        channel.SD_ACDCType = 2;
                    }
                    else if (inputLabel == "SampleCounter")
                    {
                        channel.SeriesDescriptionId = SeriesDescriptions.SampleInfo;
                        channel.AcquisitionType = SeriesDescription.AcquisitionType.SystemInfo;
                        channel.SD_ACDCType = 0;
                    }
                    else
                    {
                        // With null labels, an ordinary label change keeps the channel's previous
                        // series, acquisition and AC/DC settings.
                        if (labels != null)
                        {
                            var label = new LabelCollection(labels).FindLabel(inputLabel);

                            channel.SeriesDescriptionId = label.SeriesDescriptionId;
                            channel.AcquisitionType = label.Description.TypeAcquisition;
                            channel.SD_ACDCType = (int)label.Description.TypeACDC;
                        }
                    }
                }
            }

            _SendPropertyChanged("Inputs");
        }

        /// <summary>
        /// Builds the default input montage from the channels that are on. Unlinked channels are
        /// linked first; then traces are appended group by group in a fixed order of input types,
        /// each group sorted by ChannelIndex, followed by one trace per vital-signs channel. Trace
        /// indices come from one counter shared across groups, so they run without gaps in that
        /// order: two FENVEZA channels and one PolyAc channel get 0, 1 and 2, and a vital-signs
        /// channel would then get 3.
        /// </summary>
        public Montage GetInputMontage()
        {
            if (Channels.Count(c => c.AmplifierInput == null) > 0)
            {
                PopulateChannelsWithAmplifierInfo();
            }

            // Each AddRange enumerates its query fully before the next begins, so the traceIndex++
            // inside each Select runs in group order.
            int traceIndex = 0;
            var traces = new List<MontageTrace>();

            // Only FENVEZA traces carry their input reference. Every other group is built with a null
            // reference.
            traces.AddRange(Channels.Where(i => i.On && i.AmplifierInput.Type.AmplifierInputTypeId == AmplifierInputTypes.FENVEZA).OrderBy(i => i.ChannelIndex).Select(i => new MontageTrace(i.LabelName, i.InputReference) { Index = traceIndex++ }));
            traces.AddRange(Channels.Where(i => i.On && i.AmplifierInput.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyAc).OrderBy(i => i.ChannelIndex).Select(i => new MontageTrace(i.LabelName, null) { Index = traceIndex++ }));
            traces.AddRange(Channels.Where(i => i.On && i.AmplifierInput.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyDc).OrderBy(i => i.ChannelIndex).Select(i => new MontageTrace(i.LabelName, null) { Index = traceIndex++ }));
            traces.AddRange(Channels.Where(i => i.On && i.AmplifierInput.Type.AmplifierInputTypeId == AmplifierInputTypes.PolyAcDc).OrderBy(i => i.ChannelIndex).Select(i => new MontageTrace(i.LabelName, null) { Index = traceIndex++ }));
            traces.AddRange(Channels.Where(i => i.On && i.AmplifierInput.Type.AmplifierInputTypeId == AmplifierInputTypes.ECGCombination).OrderBy(i => i.ChannelIndex).Select(i => new MontageTrace(i.LabelName, null) { Index = traceIndex++ }));
            traces.AddRange(Channels.Where(i => i.On && i.AmplifierInput.Type.AmplifierInputTypeId == AmplifierInputTypes.Aux).OrderBy(i => i.ChannelIndex).Select(i => new MontageTrace(i.LabelName, null) { Index = traceIndex++ }));
            traces.AddRange(Channels.Where(i => i.On && i.AmplifierInput.Type.AmplifierInputTypeId == AmplifierInputTypes.Xpod).OrderBy(i => i.ChannelIndex).Select(i => new MontageTrace(i.LabelName, null) { Index = traceIndex++ }));
            // This last group is chosen by IsAnalogInputType rather than by a single type id.
            traces.AddRange(Channels.Where(i => i.On && AmplifierInputTypes.IsAnalogInputType(i.AmplifierInput.Type.AmplifierInputTypeId)).OrderBy(i => i.ChannelIndex).Select(i => new MontageTrace(i.LabelName, null) { Index = traceIndex++ }));

            List<MontageTrace> vitalSignTraces = new List<MontageTrace>();
            // Each vital-signs trace gets a freshly generated id on every call, the same display
            // parameters, and a single combination over the channel name.
            foreach (var ch in GetVitalSignsOnChannels())
            {
                MontageDisplayParameter trace_display = new MontageDisplayParameter(70, 100, 80, ralvaTra.Signum.Data.DisplayTypes.DisplayTypeEnum.LCDMonitor, 0, 0, 0, 0, ralvaTra.Signum.Data.Polarity.PositiveDown, 0, false, 1);

                TraceCombination tc = new TraceCombination(ch.Name, 1);
                TraceCombination[] tcs = new TraceCombination[] { tc };
                MontageTrace traceVS1 = new MontageTrace(Guid.NewGuid(), traceIndex++, ch.Name, true, 0, true, true, false, trace_display, null, tcs);

                vitalSignTraces.Add(traceVS1);
            }
            traces.AddRange(vitalSignTraces);

            // The montage takes the setup's ChangeTime when one is set; otherwise it keeps what
            // its constructor gave it.
            var montage = new Montage("Input", Montage.InputMontageId, ContextTypes.MontageTypeId.ReviewMontage, traces.ToArray(), 0);
            if (ChangeTime.HasValue)
                montage.ChangeTime = ChangeTime.Value;
            return montage;
        }

        /// <summary>
        /// Maps three specific amplifier ids to 1, 2 and 3; every other amplifier gets 0.
        /// </summary>
        public int GetExpectedPCUType()
        {
            if (AmplifierId == AmplifierConstants.T4_32AmplifierId)
                return 1;
            else if (AmplifierId == AmplifierConstants.T4_68AmplifierId)
                return 2;
            else if (AmplifierId == AmplifierConstants.T4_ICUAmplifierId)
                return 3;
            return 0;
        }

        /// <summary>
        /// Compares the connection, identity and signal settings, the amplifier description and the
        /// channels. UserName, ChangeTime, LastUpdated, DaisyChainsModuleCount and
        /// OwnerPerspectiveId are not compared. Both sides have their channels linked to amplifier
        /// inputs first, so Equals changes both objects and can throw the same exceptions as
        /// PopulateChannelsWithAmplifierInfo.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            AmplifierSetup rhs = obj as AmplifierSetup;
            if (rhs == null)
                return false;

            // Exactly one side having an amplifier makes the setups unequal. After this check,
            // both amplifiers are null or both are non-null, which the Amplifier.Equals call below
            // relies on.
            if (this.Amplifier == null && rhs.Amplifier != null || this.Amplifier != null && rhs.Amplifier == null)
                return false;

            if (this.Amplifier != null)
            {
                this.PopulateChannelsWithAmplifierInfo();
            }
            if (rhs.Amplifier != null)
            {
                rhs.PopulateChannelsWithAmplifierInfo();
            }

            if (this.Channels == null && rhs.Channels != null || this.Channels != null && rhs.Channels == null)
                return false;

            // Channels are compared with SequenceEqual, which is order-sensitive, so the same
            // channels in a different order make the setups unequal.
            if (AmplifierAssemblyName != rhs.AmplifierAssemblyName ||
                 AmplifierId != rhs.AmplifierId ||
                 AmplifierNode != rhs.AmplifierNode ||
                 AmplifierSetupId != rhs.AmplifierSetupId ||
                 AmplifierSetupViewClassName != rhs.AmplifierSetupViewClassName ||
                 ExternalAssembly != rhs.ExternalAssembly ||
                 ExternalConnectionName != rhs.ExternalConnectionName ||
                 ExternalCatchupConnectionName != rhs.ExternalCatchupConnectionName ||
                 CommonSamplingRate != rhs.CommonSamplingRate ||
                 DCFilterValue != rhs.DCFilterValue ||
                 DCFilterType != rhs.DCFilterType ||
                 GainAfterDCFilter != rhs.GainAfterDCFilter ||
                 Gain != rhs.Gain ||
                 RecordingMode != rhs.RecordingMode ||
                 Name != rhs.Name ||
                 TemplateFlags != rhs.TemplateFlags ||
                 !(Amplifier == null && rhs.Amplifier == null || Amplifier.Equals(rhs.Amplifier)) ||
                 !(Channels == null && rhs.Channels == null || Channels.SequenceEqual(rhs.Channels)) ||
                 ContinuousImpedanceOn != rhs.ContinuousImpedanceOn ||
                 HighImpedanceThreshold != rhs.HighImpedanceThreshold ||
                 ImpedanceThreshold != rhs.ImpedanceThreshold)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses only the id; setups that are equal always share AmplifierSetupId, so equal objects
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return AmplifierSetupId.GetHashCode();
        }

        /// <summary>
        /// Sums twice each on channel's sampling rate and converts the total to ulong; channels
        /// that are off do not count.
        /// </summary>
        public ulong DataRate => (ulong)OnChannels.Sum(c => 2 * c.SamplingRate);

        [DataMember(EmitDefaultValue = false)]
        private DateTime? _lastUpdated;
        /// <summary>
        /// Plain storage with no notification; omitted from serialized output when null.
        /// </summary>
        public DateTime? LastUpdated
        {
            get => _lastUpdated;
            set
            {
                _lastUpdated = value;
            }
        }

        /// <summary>
        /// Bit flags stored in TemplateFlags; both can be set together, and a value of 3 sets both.
        /// </summary>
        [Flags]
        public enum TemplateFlagsEnum
        {
            Template                = 0x0001,
            DefaultTemplate         = 0x0002
        }

        [DataMember]
        public int TemplateFlags { get; set; }

        [DataMember]
        private bool _continuousImpedanceOn;

        /// <summary>
        /// Raises a notification on every set, even when the value is unchanged, unlike the
        /// threshold properties below.
        /// </summary>
        public bool ContinuousImpedanceOn
        {
            get => _continuousImpedanceOn;
            set
            {
                _continuousImpedanceOn = value;
                _SendPropertyChanged(nameof(ContinuousImpedanceOn));
            }
        }

        [DataMember(Name = "HighImpedanceThreshold")]
        private int? _highImpedanceThreshold;

        public int? HighImpedanceThreshold
        { 
            get => _highImpedanceThreshold;
            set
            {
                if (_highImpedanceThreshold != value)
                {
                    _highImpedanceThreshold = value;
                    _SendPropertyChanged(nameof(HighImpedanceThreshold));
                }
            }
        }

        [DataMember(Name = "ImpedanceThreshold")]
        private int _impedanceThreshold;

        public int ImpedanceThreshold
        { 
            get => _impedanceThreshold;
            set
            {
                if (_impedanceThreshold != value)
                {
                    _impedanceThreshold = value;
                    _SendPropertyChanged(nameof(ImpedanceThreshold));
                }
            }
        }

        [DataMember]
        public int DaisyChainsModuleCount { get; set; }

        /// <summary>
        /// Each tests its own bit, so TemplateFlags 3 makes both Template and DefaultTemplate true,
        /// and 0 makes both false.
        /// </summary>
        public bool Template => (TemplateFlags & (int)TemplateFlagsEnum.Template) == (int)TemplateFlagsEnum.Template;

        public bool DefaultTemplate => (TemplateFlags & (int)TemplateFlagsEnum.DefaultTemplate) == (int)TemplateFlagsEnum.DefaultTemplate;

        /// <summary>
        /// Sums the per-second size of each on channel. Each channel is told whether this amplifier
        /// supports 3-byte samples and is given the raw DC filter value, null included.
        /// </summary>
        public int CalculateFrameSizePerSecond()
        {
            return OnChannels.Sum(x => x.ChannelSizePerSecond(AmplifierConstants.Supports3ByteSampleSize(AmplifierId), _dcFilter));
        }

        /// <summary>
        /// For amplifiers with 3-byte sample support, a positive DC filter gives 2 and a null, zero
        /// or negative filter gives 4; every other amplifier gives 2. For example, a filter of 0.5
        /// on such an amplifier yields 2.
        /// </summary>
        public int DataSampleSize
        {
            get
            {
                if (AmplifierConstants.Supports3ByteSampleSize(AmplifierId))
                {
                    if (_dcFilter.HasValue && _dcFilter > 0)
                        return 2;
                    return 4;
                }
                return 2;
            }
        }

        /// <summary>
        /// True when some on channel's input id belongs to an amplifier input whose type is marked
        /// Nonin. A null amplifier, input list, input or type counts as no match, and the Nonin ids
        /// are recomputed for each on channel.
        /// </summary>
        public bool HasNonin => OnChannels.Any(c => 
        {
            var ampDescription = this.Amplifier;
            if (ampDescription == null) return false;
            var inputs = ampDescription.AmplifierInputs;
            return inputs?.Where(i => i?.Type?.IsNonin == true).Select(i => i.AmplifierInputId)?.Contains(c.AmplifierInputId) == true;
        });

        /// <summary>
        /// Explicit implementation that exposes the id as a Guid; assigning through the interface
        /// throws NotImplementedException.
        /// </summary>
        Guid ISyncable.UniqueId
        {
            get { return AmplifierSetupId; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Builds a change record of how this setup differs from other, with other's values as
        /// OldValue and this setup's as NewValue. A different AmplifierSetupId yields a single
        /// "Amplifier setup" entry and returns at once. Otherwise each differing name, rate,
        /// filter, gain, recording mode and impedance setting adds an entry, and then the channel
        /// collections are compared, with a null collection counted as empty.
        /// </summary>
        public AmplifierSetupChanges GetChangesComparedTo(AmplifierSetup other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            var changes = new AmplifierSetupChanges();

            changes.UserName = this.UserName;

            if (this.AmplifierSetupId != other.AmplifierSetupId)
            {
                changes.Changes.Add(new AmplifierSetupChange
                    {
                        PropertyName = "Amplifier setup",
                        OldValue = other.NameWithAmpName,
                        NewValue = this.NameWithAmpName
                    });
                return changes;
            }

            if (this.NameWithAmpName != other.NameWithAmpName)
            {
                changes.Changes.Add(new AmplifierSetupChange
                {
                    PropertyName = "Amplifier setup",
                    OldValue = other.NameWithAmpName,
                    NewValue = this.NameWithAmpName
                });
            }

            if (this.CommonSamplingRate != other.CommonSamplingRate)
            {
                changes.Changes.Add(new AmplifierSetupChannelFrequencyChange
                    {
                        PropertyName = "Common sampling rate",
                        OldValue = other.CommonSamplingRate,
                        NewValue = this.CommonSamplingRate
                    });
            }

            // Both sampling rate and DC filter changes use AmplifierSetupChannelFrequencyChange;
            // the other settings use the plain AmplifierSetupChange.
            if (this.DCFilterValue != other.DCFilterValue)
            {
                changes.Changes.Add(new AmplifierSetupChannelFrequencyChange
                    {
                        PropertyName = "DC filter",
                        OldValue = other.DCFilterValue, 
                        NewValue = this.DCFilterValue
                    });
            }

            if (this.DCFilterType != other.DCFilterType)
            {
                changes.Changes.Add(new AmplifierSetupChange
                {
                    PropertyName = "DC filter type",
                    OldValue = other.DCFilterType,
                    NewValue = this.DCFilterType
                });
            }

            if (this.GainAfterDCFilter != other.GainAfterDCFilter)
            {
                changes.Changes.Add(new AmplifierSetupChange
                {
                    PropertyName = "Gain after DC filter",
                    OldValue = other.GainAfterDCFilter,
                    NewValue = this.GainAfterDCFilter
                });
            }

            if (this.Gain != other.Gain)
            {
                changes.Changes.Add(new AmplifierSetupChange
                {
                    PropertyName = "Gain",
                    OldValue = other.Gain,
                    NewValue = this.Gain
                });
            }

            if (this.RecordingMode != other.RecordingMode)
            {
                changes.Changes.Add(new AmplifierSetupChange
                {
                    PropertyName = "Recording mode",
                    OldValue = other.RecordingMode,
                    NewValue = this.RecordingMode
                });
            }

            if (this.ContinuousImpedanceOn != other.ContinuousImpedanceOn)
            {
                changes.Changes.Add(new AmplifierSetupChange
                {
                    PropertyName = "ContinuousImpedanceOn",
                    OldValue = other.ContinuousImpedanceOn,
                    NewValue = this.ContinuousImpedanceOn
                });
            }

            if (this.HighImpedanceThreshold != other.HighImpedanceThreshold)
            {
                changes.Changes.Add(new AmplifierSetupChange
                {
                    PropertyName = "HighImpedanceThreshold",
                    OldValue = other.HighImpedanceThreshold,
                    NewValue = this.HighImpedanceThreshold
                });
            }

            // Only this setup's channels are linked before the channel comparison; other's
            // channels are compared as they are.
            if (this.Amplifier != null && this.Channels != null)
                this.PopulateChannelsWithAmplifierInfo();

            var thisChannels = this.Channels ?? new ChannelDescriptions();
            var otherChannels = other.Channels ?? new ChannelDescriptions();

            changes.ChannelChanges.AddRange(thisChannels.GetChangesComparedTo(otherChannels));

            return changes;
        }

        /// <summary>
        /// Clones the source and turns the copy into a standalone setup: new name and id,
        /// LastUpdated set to the current UTC time, and all template flags cleared. Returns null
        /// for a null source. The copy's amplifier must be set, because its channels are linked at
        /// the end.
        /// </summary>
        public static AmplifierSetup CreateNewFromTemplate(AmplifierSetup source, string newName)
        {
            if (source == null) return null;

            var newObject = Toolbox.Utils.Tools.Clone(source, source.GetType()) as AmplifierSetup;
            newObject.Name = newName;
            newObject.AmplifierSetupId = Guid.NewGuid();
            newObject.LastUpdated = DateTime.UtcNow;
            newObject.TemplateFlags = 0;

            // this should not need to be done but ... Actually we do store all information in the Xml
            newObject.PopulateChannelsWithAmplifierInfo();

            return newObject;
        }

        /// <summary>
        /// Overwrites this setup with the template's amplifier, connection settings, signal
        /// settings and channels, while keeping this setup's AmplifierSetupId. The name is
        /// replaced, ChangeTime and LastUpdated are cleared, and template flags are reset.
        /// </summary>
        public void CopyFromTemplate(AmplifierSetup template, string newName)
        {
            this.Name = newName;
            this.ChangeTime = null;
            this.LastUpdated = null;
            this.TemplateFlags = 0;

            // Assigning the cloned amplifier runs the Amplifier setter, which links whatever
            // channels this setup holds now. Channels must therefore be non-null, and its unlinked
            // input ids must exist in the template's amplifier.
            this.Amplifier = Toolbox.Utils.Tools.Clone(template.Amplifier, template.Amplifier.GetType()) as AmplifierDescription;
            // string.Copy throws ArgumentNullException on null, so AmplifierAssemblyName,
            // AmplifierNode and AmplifierSetupViewClassName must be set on the template, unlike
            // the three external names guarded below.
            this.AmplifierAssemblyName = string.Copy(template.AmplifierAssemblyName);
            if (template.ExternalAssembly != null)
                this.ExternalAssembly = string.Copy(template.ExternalAssembly);
            if (template.ExternalConnectionName != null)
                this.ExternalConnectionName = string.Copy(template.ExternalConnectionName);
            if (template.ExternalCatchupConnectionName != null)
                this.ExternalCatchupConnectionName = string.Copy(template.ExternalCatchupConnectionName);
            this.AmplifierId = new Guid(template.AmplifierId.ToString());
            this.AmplifierNode = string.Copy(template.AmplifierNode);
            this.AmplifierSetupViewClassName = string.Copy(template.AmplifierSetupViewClassName);
            // CommonSamplingRate and DCFilterValue go through their setters while the old channels
            // are still in place, so their channel updates land on those channels. The cloned
            // channels assigned afterwards keep the template's rates, resolutions and offsets.
            this.CommonSamplingRate = new SamplingRate(template.CommonSamplingRate.Numerator, template.CommonSamplingRate.Denominator); // => not a reference type

            this.DCFilterValue = template.DCFilterValue;
            this.DCFilterType = template.DCFilterType;
            this.Gain = template.Gain;
            this.GainAfterDCFilter = template.GainAfterDCFilter;

            var clonedChannels = Toolbox.Utils.Tools.Clone(template.Channels, template.Channels.GetType()) as ChannelDescriptions; // we need to create a new instance so that all efntity properties of the channels are reset (especially the EF Id)
            this.Channels = new ChannelDescriptions(clonedChannels.OrderBy(ch => ch.ChannelIndex)); // we need to sort them here in order to obtain the same sorting as after roundtrip with database
            // this should not need to be done but ... Actually we do store all information in the Xml
            this.PopulateChannelsWithAmplifierInfo();

            this.RecordingMode = template.RecordingMode;
            this.ContinuousImpedanceOn = template.ContinuousImpedanceOn;
            this.HighImpedanceThreshold = template.HighImpedanceThreshold;
            this.ImpedanceThreshold = template.ImpedanceThreshold;
        }

        /// <summary>
        /// For new factory-installed, factory-driven amplifiers with a setup UI, 
        /// we use values coming out of the driver's 'GetFactoryDefaultSetup' method.
        /// But for legacy amplifiers, in order to create a new blank amplifier
        /// setup, we get a starting point from default values queried through the TypeAcDc
        /// property of AmplifierInput children of AmplifierDescription.
        /// </summary>
        /// <param name="amplifier">An AmplifierDescription object (source of the basic info for this new setup)</param>
        public static AmplifierSetup NewBlankAmplifierSetup(AmplifierDescription amplifier, string Name)
        {
            // Generation support disabled due to lack of real amplifier to debug and test driver with
            if (amplifier.AmplifierDescriptionId == AmplifierConstants.Generation)
            {
                throw new Exception("Generation amplifier is not supported in released version");
            }

            var channels = new ChannelDescriptions();
            // Channels is listed before Amplifier in the initializer, so the Amplifier setter
            // enumerates an empty collection instead of a null one; the setup starts with no
            // channels.
            var setup = new AmplifierSetup
            {
                Name = Name,
                AmplifierSetupId = Guid.NewGuid(),
                Channels = channels,
                AmplifierId = amplifier.AmplifierDescriptionId,
                Amplifier = amplifier,
                AmplifierNode = amplifier.AmplifierNode,
                AmplifierAssemblyName = amplifier.AmplifierAssemblyName,
                AmplifierSetupViewClassName = amplifier.AmplifierSetupViewClassName,
                ExternalAssembly = amplifier.ExternalAssembly,
                ExternalConnectionName = amplifier.ExternalConnectionName,
                ExternalCatchupConnectionName = amplifier.ExternalCatchupConnectionName,
                CommonSamplingRate = new SamplingRate(amplifier.CommonSamplingRate),
                RecordingMode = amplifier.SupportedRecordingModes,
            };

            // Only this assignment depends on the Trackit test; the indented blocks below run for
            // every amplifier and apply their own checks.
            if (AmplifierConstants.IsTrackitAmplifier(amplifier.AmplifierDescriptionId))
                setup.RecordingMode = RecordingModes.PC;

                // The filter is set to 0 before the event channel is created, so the channel
                // description below is computed with that filter.
                if (AmplifierConstants.IsLifelinesAmplifier_R40orNewer(setup.AmplifierId))
                    setup.DCFilterValue = 0;

                if (AmplifierConstants.IsStratusAmplifier(setup.AmplifierId))
                {
                    setup.Gain = 12;
                    setup.DCFilterType = 2;
                    setup.GainAfterDCFilter = 253;
                }

                // Adds the input on hardware channel 3 as an event channel, or an empty
                // ChannelDescription when the amplifier has no such input. UpdateInput then gives
                // it the label "Event", reference "Ref", the common sampling rate (-1) and on,
                // which also applies the event-trigger series settings. Channels are re-sorted by
                // ChannelIndex afterwards.
                if (AmplifierConstants.IsLifelinesAmplifier_TrackitOrNewer(setup.AmplifierId))
                {
                    var channel = new ChannelDescription();
                    var eventInput = amplifier.AmplifierInputs.SingleOrDefault(c => c.HardwareChannel == 3);
                    if (eventInput != null)
                        channel = eventInput.GetChannelDescription(setup.AmplifierId, setup.DCFilterValue ?? 0);
                    setup.Channels.Add(channel);
                    setup.UpdateInput(channel.AmplifierInputId, "Event", "Ref", -1, true, null); // Add event channel by default to Lifelines amplifier
                    setup.Channels = new ChannelDescriptions(setup.Channels.OrderBy(ch => ch.ChannelIndex));
                }

            // The impedance defaults are set last, so they apply to every amplifier type.
            setup.ContinuousImpedanceOn = false;
            setup.ImpedanceThreshold = 5;

            return setup;
        }

        public Guid OwnerPerspectiveId { get; set; }

        /// <summary>
        /// Prefixes template setups with D and/or T between bars: TemplateFlags 3, name "X" and
        /// amplifier "A" give "|DT| X (A)". Without an amplifier the parentheses are empty.
        /// </summary>
        public override string ToString()
        {
            string template_str = "";
            if (TemplateFlags != 0)
            {
                template_str = "|"+(DefaultTemplate?"D":"")+(Template?"T":"")+"| ";
            }
            string ampName = Amplifier != null ? Amplifier.Name : "";
            return template_str + Name + " (" + ampName +")";
        }

        /// <summary>
        /// Links channels only when the first channel is unlinked, then filters all channels, on or
        /// off, by vital-signs input type.
        /// </summary>
        public List<ChannelDescription> GetVitalSignsChannels()
        {
            PopulateChannelsWithAmplifierInfoIfNeeded();
            return Channels.Where(i => AmplifierInputTypes.IsVitalSignsInputType(i.AmplifierInput.Type.AmplifierInputTypeId)).ToList();
        }

        /// <summary>
        /// Same as above but limited to channels that are on; GetInputMontage uses it for its
        /// vital-signs traces.
        /// </summary>
        public List<ChannelDescription> GetVitalSignsOnChannels()
        {
            PopulateChannelsWithAmplifierInfoIfNeeded();
            return OnChannels.Where(i => AmplifierInputTypes.IsVitalSignsInputType(i.AmplifierInput.Type.AmplifierInputTypeId)).ToList();
        }

        /// <summary>
        /// These two filter by an exact input type id, over all channels and over on channels
        /// respectively.
        /// </summary>
        public List<ChannelDescription> GetChannelsOfInputType(Guid inputTypeId)
        {
            PopulateChannelsWithAmplifierInfoIfNeeded();
            return Channels.Where(i => i.AmplifierInput.Type.AmplifierInputTypeId == inputTypeId).ToList();
        }

        public List<ChannelDescription> GetOnChannelsOfInputType(Guid inputTypeId)
        {
            PopulateChannelsWithAmplifierInfoIfNeeded();
            return OnChannels.Where(i => i.AmplifierInput.Type.AmplifierInputTypeId == inputTypeId).ToList();
        }

        /// <summary>
        /// Links channels if needed and reports whether any on channel has a vital-signs input
        /// type.
        /// </summary>
        public bool HasVitalSignsOnChannels
        {
            get
            {
                PopulateChannelsWithAmplifierInfoIfNeeded();
                return OnChannels.Where(i => AmplifierInputTypes.IsVitalSignsInputType(i.AmplifierInput.Type.AmplifierInputTypeId)).Count() > 0;
            }
        }

        /// <summary>
        /// The list of vital-signs on channels is built before removal starts, so removing from
        /// Channels does not disturb the enumeration; channels that are off stay.
        /// </summary>
        public void RemoveAllVitalSignsOnChannels()
        {
            PopulateChannelsWithAmplifierInfoIfNeeded();
            var vitalSignChannels = GetVitalSignsOnChannels();
            foreach (var channel in vitalSignChannels)
                Channels.Remove(channel);
        }

        /// <summary>
        /// Stores the filter without the DCFilterValue setter's work: no channel resolution or
        /// offset update and no change notification.
        /// </summary>
        public void SetDCFilter(System.Nullable<double> v)
        {
            _dcFilter = v;
        }
    }
}
