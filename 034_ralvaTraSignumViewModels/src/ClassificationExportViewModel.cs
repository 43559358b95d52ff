/*
 * Builds machine-learning training samples from recorded signal. Read loads raw packets for a time
 * window through a new data supplier and places a selection inside the first packet.
 * _ExecuteExport turns the FENVEZA and EKG channels of that selection into a TrainingSample and
 * stores it through _PatientData. _ExecuteAllExport repeats Read and export for each event of the
 * chosen event type that has a context montage. Packets, MontageTrace, ExportMontage and the
 * selection times are shared between these steps, so Read must succeed before an export; message
 * boxes, State.Error and the ExportSucceeded and ExportFailed events report the outcome.
 */
namespace ralvaTra.Signum.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    using ralvaTra.Patient.Data;
    using ralvaTra.Patient.ViewModels;
    using ralvaTra.Signum.Data;
    using ralvaTra.Signum.Data.Packets;
    using ralvaTra.Signum.MachineLearning.Data;

    using Toolbox.Utils;
    using Toolbox.Utils.Interfaces;
    using Toolbox.Utils.ExtensionMethods;
    using Toolbox.Utils.UITools;

    /// <summary>
    /// Reads a stretch of signal around a time and exports the FENVEZA and EKG channels of the selected
    /// range as a training sample.
    /// </summary>
    public class ClassificationExportViewModel : SignumViewModelBase
    {
        #region Field Declarations
        private TimeSpan _selectedStartTime;
        private ClassificationType _selectedClassificationType;
        private EventType _selectedEventType;
        #endregion

        #region Class Life Cycle

        /// <summary>
        /// The reader state supplies events, segments, configuration and the data reader;
        /// patientData receives the inserted samples.
        /// </summary>
        public ClassificationExportViewModel(ReaderStateManager state, IPatientData patientData, PatientStateManager patientStatePatientState)
            : base(state, patientData, patientStatePatientState)
        {
            // Static Definition - type of Commands
            ExportCommand = new Command(_CanExecuteExport, _ExecuteExport);
            // _CanExportAll needs both a classification type and an event type.
            ExportAllCommand = new Command(_CanExportAll, _ExecuteAllExport);

            // Initialization
            PacketStartTime = TimeSpan.Zero;
            PacketDuration = TimeSpan.Zero;
            SelectedDuration = TimeSpan.Zero;
            // Goes through the clamping setter; with both durations zero the start clamps to zero.
            SelectedStartTime = TimeSpan.Zero;

            _SendPropertyChanged("ClassificationTypes");
            // Preselects the FENVEZA classification type; null when the patient state is not a proxy
            // or has no such type.
            SelectedClassificationType = (from f in ClassificationTypes where f.ClassificationTypeId == ralvaTra.Signum.MachineLearning.Data.ClassificationTypes.FENVEZA select f).FirstOrDefault();
            state.ExamOpened += _OnExamOpened;
        }

        #endregion

        private void _OnExamOpened()
        {
            // Announces both lists again and reselects the FENVEZA type from the current list, or
            // null if it is absent.
            _SendPropertyChanged("EventExportTypes");
            _SendPropertyChanged("ClassificationTypes");
            SelectedClassificationType = (from f in ClassificationTypes
                                          where f.ClassificationTypeId == ralvaTra.Signum.MachineLearning.Data.ClassificationTypes.FENVEZA
                                          select f).FirstOrDefault();
        }

        #region Properties
        /// <summary>
        /// Hides the base State with a cast; null when the base state is not a ReaderStateManager.
        /// </summary>
        public ReaderStateManager State
        {
            get { return base.State as ReaderStateManager; }
        }

        public IPacket[] Packets { get; private set; }

        /// <summary>
        /// Throws when Packets is null or empty and yields null when the first packet is not a
        /// DataPacket, so Read must have filled Packets first.
        /// </summary>
        private DataPacket _Packet
        {
            get
            {
                return Packets.First() as DataPacket;
            }
        }

        public MontageTrace MontageTrace { get; private set; }

        public TimeSpan PacketStartTime { get; private set; }

        // Duration of the packet(s) loaded from DS
        public TimeSpan PacketDuration { get; private set; }

        // Duration of the selected range
        public TimeSpan SelectedDuration { get; private set; }

        // Start time of the selected range related to the start time of the packet(s)
        public TimeSpan SelectedStartTime
        {
            get
            {
                return _selectedStartTime;
            }
            set
            {
                // Clamps to 0 ≤ start ≤ PacketDuration − SelectedDuration, with the upper bound
                // applied first. For example, PacketDuration 20 s, SelectedDuration 8 s and a
                // request of 15 s give 12 s; a packet shorter than the selection gives 0.
                _selectedStartTime = Tools.Min(value, PacketDuration - SelectedDuration);
                _selectedStartTime = Tools.Max(TimeSpan.Zero, _selectedStartTime);

                // When the request was clamped down, a value 1 ms earlier is announced before the
                // real one. Bindings that just pushed the larger value then see a change and read
                // the clamped value.
                if (_selectedStartTime < value)
                {
                    TimeSpan temp = _selectedStartTime;
                    _selectedStartTime = _selectedStartTime.Add(TimeSpan.FromMilliseconds(-1));
                    _SendPropertyChanged("SelectedStartTime");
                    _selectedStartTime = temp;
                }
                _SendPropertyChanged("SelectedStartTime");
            }
        }
        #endregion

        #region Commands

        public ICommand ExportCommand { get; private set; }

        public ICommand ExportAllCommand { get; private set; }

        /// <summary>
        /// Raised after a sample is stored; ExportFailed is raised when Read's minimum-span check
        /// fails or an export throws.
        /// </summary>
        public event Action ExportSucceeded;

        public event Action ExportFailed;

        #endregion

        public bool Sources
        {
            get
            {
                if (State == null || State.ConfigCache == null || State.ConfigCache.Labels == null)
                {
                    return false;
                }

                if (MontageTrace == null)
                {
                    return false;
                }

                // SingleOrDefault throws if more than one label matches the active trace name
                // ignoring case; during an export that exception reaches the export's catch
                // blocks.
                Label label = State.ConfigCache.Labels.SingleOrDefault(x => x.Name.EqualsOrdinalIgnoreCase(MontageTrace.ActiveName));
                if (label == null)
                {
                    return false;
                }

                // True only when the active trace's label is an FENVEZA source; this picks Mode 1 in
                // the exported sample.
                return label.SeriesDescriptionId == SeriesDescriptions.FENVEZASource;

            }
        }

        public Montage ExportMontage { get; set; }

        IReviewDisplay _Display
        {
            get
            {
                return State.ReviewDisplay;
            }
        }

        public ClassificationType[] ClassificationTypes
        {
            get
            {
                // Yields an empty array when the patient state is not a PatientStateManagerProxy,
                // which leaves the FENVEZA preselection null and disables both commands.
                PatientStateManagerProxy proxy = _PatientState as PatientStateManagerProxy;
                if (proxy != null)
                {
                    return proxy.ClassificationTypes;
                }
                else
                {
                    return new ClassificationType[] { };
                }
            }
        }

        /// <summary>
        /// An export needs a trace and packets from a successful Read, plus a classification type.
        /// </summary>
        private bool _CanExecuteExport()
        {
            return MontageTrace != null && Packets != null && SelectedClassificationType != null;
        }

        private bool _CanExportAll()
        {
            return SelectedClassificationType != null && SelectedEventType != null;
        }

        private void _ExecuteAllExport()
        {
            try
            {
                using (WaitCursor waitCursor = new WaitCursor(false))
                {
                    // Lowers the static minimum span checked in Read to 4 seconds; because the
                    // field is static, the value stays for later Read calls on any instance.
                    SelectionDuration = TimeSpan.FromSeconds(4);
                    List<EventMarker> evnts = State.Events.Where(x => x.EventTypeId == SelectedEventType.EventTypeId).ToList();
                    var labels = State.ConfigCache.Labels;
                    foreach (EventMarker eventMarker in evnts)
                    {
                        // Resets the selection for each event before its Read.
                        SelectedStartTime = TimeSpan.Zero;
                        SelectedDuration = TimeSpan.Zero;
                        if (eventMarker.Context != null && eventMarker.Context.Montage != null)
                        {
                            Montage montage = eventMarker.Context.Montage;
                            // A new montage with one trace per distinct electrode name from the
                            // event's montage: each trace's active name and its reference name,
                            // unless that is empty or "Ref" (ignoring case), with no references of
                            // their own. For example, traces A-B and B-Ref give traces A and B.
                            Montage exportMontage = new Montage("ReferenceMontage", Guid.NewGuid(), montage.DisplayId);
                            exportMontage.AllChannelControl = new AllChannelControl(30, double.MaxValue);
                            foreach (MontageTrace trace in montage.Traces)
                            {
                                if (exportMontage.Traces.FirstOrDefault(x => x.ActiveName == trace.ActiveName) == null)
                                {
                                    MontageTrace newTrace = new MontageTrace(trace.ActiveName);
                                    exportMontage.Traces.Add(newTrace);
                                }

                                if (trace.ReferenceName.Length > 0
                                    && exportMontage.Traces.FirstOrDefault(x => x.ActiveName == trace.ReferenceName) == null
                                    && trace.ReferenceName.Equals("Ref", StringComparison.OrdinalIgnoreCase) == false)
                                {
                                    MontageTrace newTrace = new MontageTrace(trace.ReferenceName);
                                    exportMontage.Traces.Add(newTrace);
                                }
                            }
                            // Cleared so an event whose Read fails or returns early is detected
                            // and skipped.
                            Packets = null;
                            Read(eventMarker.StartTime, eventMarker.Duration, exportMontage);
                            if (Packets == null)
                            {
                                continue;
                            }
                            // Duration is set before start, because the start setter clamps
                            // against SelectedDuration; the whole packet becomes the selection.
                            SelectedDuration = _Packet.Duration;
                            SelectedStartTime = TimeSpan.Zero;
                            // Each exported event shows its own success or error message and
                            // raises the matching event.
                            _ExecuteExport();
                        }
                    }
                }
            }
            catch (Exception newEx)
            {
                State.Error = newEx;
            }
        }

        private void _ExecuteExport()
        {
            try
            {
                using (WaitCursor waitCursor = new WaitCursor(false))
                {

                    TrainingSample trainingSample = new TrainingSample();
                    trainingSample.ClassifcationTypeId = SelectedClassificationType.ClassificationTypeId;
                    trainingSample.SampleRate = (double)_Packet.BaseSamplingRate;
                    if (Sources == false)
                    {
                        trainingSample.Mode = 0;
                    }
                    else
                    {
                        trainingSample.Mode = 1;
                    }
                    string montageTrace = MontageTrace.ActiveName;
                    if (MontageTrace.ReferenceName != null && MontageTrace.ReferenceName != string.Empty)
                    {
                        montageTrace = montageTrace + "-" + MontageTrace.ReferenceName;
                    }

                    // Filled below with the active names of the exported channels, joined by
                    // semicolons, e.g. "A;B".
                    trainingSample.LabelName = "";


                    List<byte> fenvezaSamples = new List<byte>();
                    int channels = 0;
                    // Packet channel i is labelled with trace i of ExportMontage, so the two are
                    // matched by position, and Traces needs at least as many entries as the packet
                    // has channels.
                    for (int i = 0; i < _Packet.Count; i++)
                    {
                        var trace = ExportMontage.Traces[i];
                        if (_Packet[i].SeriesDescriptionId == SeriesDescriptions.FENVEZA
                            || _Packet[i].SeriesDescriptionId == SeriesDescriptions.EKG)
                        {
                            double[] ar = (double[])_Packet[i].GetSamples(SelectedStartTime, SelectedDuration);
                            // A channel is kept only if it returns exactly seconds × rate samples;
                            // for example, 8 s at 256 Hz must return 2048 values.
                            if (ar.Length == SelectedDuration.TotalSeconds * (double)_Packet.BaseSamplingRate)
                            {
                                if(trainingSample.LabelName.Length > 0){
                                    trainingSample.LabelName +=";";
                                }
                                trainingSample.LabelName += ExportMontage.Traces[i].ActiveName;
                                for (int j = 0; j < ar.Length; j++)
                                {
                                    // Each sample becomes 8 bytes in the machine's byte order
                                    // through BitConverter. Channels are appended one after
                                    // another, so SampleData holds Channels × samples × 8 bytes.
                                    fenvezaSamples.AddRange(BitConverter.GetBytes(ar[j]));
                                }
                                channels++;
                            }
                        }
                    }

                    if (State.CurrentPatient != null)
                        trainingSample.PatientId = State.CurrentPatient.PatientId;
                    if (State.CurrentExam != null)
                        trainingSample.ExamId = State.CurrentExam.ExamId;
                    trainingSample.Channels = channels;
                    trainingSample.SampleData = fenvezaSamples.ToArray();
                    // Absolute start of the selection: the packet timestamp plus the offset within
                    // the packet.
                    trainingSample.TimeStamp = _Packet.Timestamp + SelectedStartTime;
                    trainingSample.Duration = SelectedDuration.TotalSeconds;


                    // A failure here skips the success message and goes to the catch blocks below.
                    _PatientData.InsertTrainingSample(trainingSample);
                }
                _GetService<IMessageBoxService>().ShowSucceedMessage(_LoadString("ExportDataSampleString"), _LoadString("ExportSuccessfulString"));

                if (ExportSucceeded != null)
                {
                    ExportSucceeded();
                }
            }
            catch (NotSupportedInStandaloneException ex)
            {
                // For a standalone setup, the exception message is shown in a box instead of being
                // sent to State.Error.
                _GetService<IMessageBoxService>().ShowErrorMessage(_LoadString("ExportFailedString"), ex.Message);
                if (ExportFailed != null)
                {
                    ExportFailed();
                }
            }
            catch (Exception ex)
            {
                State.Error = ex;
                if (ExportFailed != null)
                {
                    ExportFailed();
                }
            }
        }

        public ClassificationType SelectedClassificationType
        {
            get { return _selectedClassificationType; }
            set
            {
                _selectedClassificationType = value;
                _SendPropertyChanged("SelectedClassificationType");
            }
        }

        /// <summary>
        /// Example: a start of 10:00:05.300 with a duration of 2.5 s gives originalStart 10:00:05
        /// and dataDur 2.8 s, rounded to 3 s. A whole 3.0 s becomes 4 s, because one second is
        /// always added. The window is then clipped to the segment found for the start time. If
        /// less than SelectionDuration remains, an error is shown, ExportFailed is raised, and
        /// Packets, MontageTrace and the selection keep their earlier values.
        /// </summary>
        public void Read(DateTime dataStartTime, TimeSpan dataDuration, Montage montage)
        {
            try
            {
                using (WaitCursor waitCursor = new WaitCursor(false))
                {

                    // extend the start time to the beginning of the second
                    DateTime originalStart = new DateTime(dataStartTime.Year, dataStartTime.Month, dataStartTime.Day,
                                                          dataStartTime.Hour, dataStartTime.Minute, dataStartTime.Second);
                    TimeSpan dataDur = dataDuration + (dataStartTime - originalStart);

                    // round up to whole seconds
                    dataDur = TimeSpan.FromSeconds((int)dataDur.TotalSeconds + 1);

                    IReviewDataSupplier dataSupplier = State.Reader.NewDataSupplier(DataSupplierTypes.RawDataSupplier,
                                                                                    ContextTypes.MontageTypeId.
                                                                                        ReviewMontage);

                    // set the MontageTrace to an fenveza (only 1 montage trace)
                    ExportMontage = montage;
                    // Only the first trace becomes MontageTrace; a montage with no traces throws
                    // here, and the error goes to State.Error.
                    MontageTrace mt = ExportMontage.Traces[0];
                    // set the all channel control properties
                    AllChannelControl allChannelControl = _Display.GetAllChannelControl();

                    // get the recorded start time
                    int segmentIndex;
                    bool lastSegment;
                    // Finds the segment for the start time; the window is clipped to that
                    // segment's start and end.
                    State.Segments.GetLastSegment(dataStartTime, out segmentIndex, out lastSegment);
                    Segment seg = State.Segments[segmentIndex];
                    DateTime recordedStart = Tools.Max(seg.StartTime, originalStart);
                    TimeSpan recordedOrigin = State.Segments.DateTime2RecordedSeconds(originalStart);
                    // Any time between the truncated start and a later segment start, measured in
                    // recorded seconds, is subtracted from the duration.
                    var recordedOffset = State.Segments.DateTime2RecordedSeconds(recordedStart) - recordedOrigin;
                    dataDur -= recordedOffset;
                    var recordedEnd = Tools.Min(seg.EndTime, recordedStart + dataDur);

                    // Registered before the minimum-span check, so it stays registered even when
                    // Read returns early.
                    State.RegisterDataSupplier(dataSupplier);
                    DisplayInfo settings = DisplayInfo.CreateWithDefaults();
                    settings.SetDuration(dataDur);
                    dataSupplier.InfoManager.SetInfo(settings);
                    dataSupplier.InfoManager.SetInfo(ExportMontage);
                    dataSupplier.InfoManager.SetInfo(allChannelControl);
                    TimeSpan available = recordedEnd - recordedStart;
                    if (available < SelectionDuration)
                    {
                        _GetService<IMessageBoxService>().ShowErrorMessage(_LoadString("ExportErrorString"), string.Format(_LoadString("MinimumDurationForExportError"), SelectionDuration));
                        if (ExportFailed != null)
                            ExportFailed();
                        return;
                    }
                    // Reads from the truncated start, not from recordedStart.
                    IPacket[] packets = dataSupplier.Read(originalStart, available);
                    Packets = packets;

                    MontageTrace = mt;
                    _SendPropertyChanged("MontageTrace");
                    // Set before SelectedStartTime below, because the start setter clamps against
                    // PacketDuration.
                    PacketDuration = _Packet.Duration;
                    PacketStartTime = TimeSpan.Zero;
                    if (SelectedDuration == TimeSpan.Zero)
                    {
                        SelectedDuration = TimeSpan.FromSeconds(8);
                    }

                    // After Read the selection is always 8 s; _ExecuteAllExport then replaces it
                    // with the packet duration.
                    SelectedDuration = TimeSpan.FromSeconds(8);
                    // Offset of the requested start within the packet, clamped so the selection
                    // fits; for example, a packet stamped 10:00:05 read for 10:00:05.300 gives 300
                    // ms.
                    SelectedStartTime = dataStartTime - _Packet.Timestamp; 

                    _SendPropertyChanged("PacketDuration");
                    _SendPropertyChanged("PacketStartTime");
                    _SendPropertyChanged("SelectedDuration");
                    _SendPropertyChanged("Sources");
                    _SendPropertyChanged("Packets");



                }


            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        public bool SingleTrace { get; set; }

        public EventType[] EventExportTypes
        {
            get
            {
                // Null when no config cache is loaded, whereas ClassificationTypes falls back to
                // an empty array.
                if (State != null && State.ConfigCache != null)
                {
                    return State.ConfigCache.EventTypes.ToArray();
                }
                return null;
            }
        }

        public EventType SelectedEventType
        {
            get { return _selectedEventType; }
            set
            {
                _selectedEventType = value;
                _SendPropertyChanged("SelectedEventType");
            }
        }

        /// <summary>
        /// Minimum span of recorded data that Read requires before loading packets; public and
        /// static, so all instances share it.
        /// </summary>
        public static TimeSpan SelectionDuration = TimeSpan.FromSeconds(8);

        
    }
}
