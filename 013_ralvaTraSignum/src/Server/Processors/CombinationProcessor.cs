/*
 * Adds combination traces to incoming data packets: each combination label in the current montage
 * becomes a new series that is a weighted average of its member series. Labels flagged AAR also go
 * through the common channel filters and a per-sample outlier selection. Non-data packets pass
 * through unchanged. `_Process` drives everything through shared state: `_labelCollection`,
 * `_montage`, `_acc`, `_combinationLabels` and `_filters`. `_ExtractCombinationLabels` must set
 * `_montage` and the label list before `_GenerateFilters` and `_CalculatePacket` run. In
 * unmodified as-recorded playback, a packet that spans several montages is cut into one output
 * segment per montage.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Toolbox.PellaNix;
using Toolbox.Utils.ExtensionMethods;
using Label = ralvaTra.Signum.Data.Label;
using InfoTypes = ralvaTra.Signum.Data.InfoTypes;

namespace ralvaTra.Signum.Server.Processors
{
    /// <summary>
    /// Creates"Combination, Weighted, Average Referential Traces" and "AAR Trace" based on given labels
    /// </summary>
    public class CombinationProcessor : MontageProcessorBase
    {

        #region Private Attributes

        /// <summary>
        /// Trace, weight pairs of labels configured for creating combinations
        /// </summary>
        private List<Label> _combinationLabels = new List<Label>();
        /// <summary>
        /// Holds the label definitions used for both scaling and member lookup. `_Process` fetches
        /// it lazily, and `_OnNewInfo` replaces it and subscribes to its `LabelsChanged` event.
        /// </summary>
        private LabelCollection _labelCollection;
        /// <summary>
        /// Availablechannels for using them in combination labels
        /// </summary>
        private AllChannelControl _acc;

        /// <summary>
        /// Number of standard deviations for AAR selection
        /// </summary>
        private int _numberofStandardDeviations;

        /// <summary>
        /// An epsilon to separate floating point numbers through given amount of digits
        /// </summary>
        private double epsilon = 1e-6;
        /// <summary>
        /// Collection of filters, associates with trace IDs
        /// </summary>
        private readonly List<FilterSingleChannel> _filters;

        /// <summary>
        /// When true, filters keep their state from one packet to the next. Otherwise, during
        /// unmodified as-recorded processing, they are reset after every filtered packet.
        /// </summary>
        private bool _isLive;

        /// <summary>
        /// One static logger serves all instances, and `_GetLogger` hands it to the base.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(CombinationProcessor));

        #endregion Private Attributes

        /// <summary>
        /// Uses no info packets and non-live mode.
        /// </summary>
        public CombinationProcessor() : this(false, false) { }
        /// <summary>
        /// Empty constructor needed for process invocation
        /// </summary>
        public CombinationProcessor(bool useInfoPackets, bool isLive = false) :
            base(useInfoPackets)
        {
            _preProcessDefault = "ralvaTra.Signum.Server.Processors.ArtifactRemoverProcessor";
            _filters = new List<FilterSingleChannel>();
            _isLive = isLive;
        }

        /// <summary>
        /// Returns the packets to forward. The order is: any info packets that changed first, then
        /// the data packet with its combination series appended. Every return path assigns
        /// `packetsOut` itself, replacing whatever the base call put there.
        /// </summary>
        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            base._Process(packetIn, out packetsOut);

            try
            {
                if (packetIn.PacketType != PacketTypes.DataPacket)
                {
                    packetsOut = new IPacket[] { packetIn };
                    return true;
                }

                var dataIn = (DataPacket)packetIn;

                //Info outs will go with data out
                var infosOut = new List<IPacket>();

                // when switching montage. In this time montage packet will be expired. 
                // getting valid montage and send it with data packet to hub. So, when new recived montage info packet, web will get it's montage info with the data packet, too.
                if (_labelCollection == null)
                {
                    // The label collection is looked up at the current wall-clock time, not the
                    // packet time. It is fetched only once, and its info packet rides along with
                    // this data output.
                    _labelCollection = _infoManager.GetInfo(InfoTypes.LabelInfo, DateTime.Now) as LabelCollection;
                    infosOut.Add(new InfoPacket(_labelCollection));
                }
                // Marks a freshly fetched montage, so that it is forwarded below even when its
                // `ChangeTime` matches `_montage`.
                bool montageSend = false;
                if (_montage == null)
                {
                    _montage = _infoManager.GetInfo(InfoTypes.MontageInfo, dataIn.Timestamp) as Montage;
                    montageSend = true;
                }

                // Segmenting by recorded montages applies only during as-recorded playback that
                // has not been modified.
                var asRecordedProcessing = (_infoManager.InAsRecorded && !_infoManager.IsAsRecordedModified);

                if (asRecordedProcessing)
                {
                    var infoSegmentList = new List<IPacket>();
                    var dataTimeEnd = dataIn.Timestamp + dataIn.Duration;

                    var montageData = _infoManager.AsRecordedMontage.GetMontages(_montage.DisplayId, dataIn.Timestamp, dataIn.Duration).ToList();
                    // With zero or one montage over the span, control falls through to the normal
                    // single-montage path below.
                    if (montageData?.Count > 1)
                    {
                        for (int i = 0; i < montageData?.Count; i++)
                        {
                            // `from` and `to` are the seconds cut from the start and end of the
                            // clone. For a 10 s packet at T with a 2 s left margin and montages
                            // changing at T and T+4: segment 0 gets `from` 0 and `to` 6, and
                            // segment 1 gets `from` max(0, 4 - 2) = 2 and `to` 0. The int casts
                            // drop fractional seconds.
                            var dataCloned = dataIn.Clone() as DataPacket;
                            int from = 0;
                            if (i != 0)
                            {
                                var startDiff = montageData[i]?.ChangeTime - dataIn.Timestamp;
                                from = Math.Max(0, (int)(startDiff?.TotalSeconds).Value - (int)dataIn.LeftMargin.TotalSeconds);
                            }

                            int to = i == montageData.Count - 1 ? 0 : (int)(dataTimeEnd - montageData[i + 1].ChangeTime).TotalSeconds;
                            dataCloned.Pad(TimeSpan.FromSeconds(-from), TimeSpan.FromSeconds(-to));
                            // After `Pad`, segments other than the first get the incoming packet's
                            // left margin back.
                            if (i > 0)
                            {
                                dataCloned.LeftMargin = dataIn.LeftMargin;
                            }

                            // A segment shorter than its left margin plus half a second produces
                            // no output at all, not even its montage info.
                            var totalCroppedSeconds = dataCloned.LeftMargin + TimeSpan.FromSeconds(0.5);
                            if (dataCloned.Duration >= totalCroppedSeconds)
                            {
                                var montage = montageData[i];
                                // This order matters. `_ExtractCombinationLabels` sets `_montage`,
                                // and `_GenerateFilters` needs both `_montage` and `_acc` before
                                // it can rebuild filters for this segment.
                                _ExtractCombinationLabels(montage);
                                _acc = montage.AllChannelControl;
                                _GenerateFilters();
                                // The segment clone is the source, and this second clone becomes
                                // the output that the combination series are added to.
                                var clonedDataForCombinationProcess = dataCloned.Clone() as DataPacket;

                                // Each kept segment emits three packets in this order: its
                                // montage, its channel control, then its computed data packet.
                                infoSegmentList.Add(new InfoPacket(montage));
                                infoSegmentList.Add(new InfoPacket(montage.AllChannelControl));
                                infoSegmentList.Add(_CalculatePacket(dataCloned, clonedDataForCombinationProcess));
                            }
                        }
                        packetsOut = infoSegmentList.ToArray();
                        return true;
                    }
                }

                // On the normal path the montage is looked up again at the packet time. If it is
                // new or its `ChangeTime` differs, it is forwarded and the combination labels are
                // re-extracted, which also replaces `_montage`.
                var montageToCheck = _infoManager.GetInfo(InfoTypes.MontageInfo, dataIn.Timestamp) as Montage;
                if (montageToCheck != null)
                {
                    if (montageSend || montageToCheck.ChangeTime != _montage.ChangeTime)
                    {
                        infosOut.Add(new InfoPacket(montageToCheck));
                        _ExtractCombinationLabels(montageToCheck);
                    }
                }

                var acccheck = _infoManager.GetInfo(InfoTypes.AllChannelInfo, dataIn.Timestamp) as AllChannelControl;
                // Channel control is forwarded only when it is not equal to the cached one.
                // Filters are not rebuilt here.
                if (acccheck != null && !acccheck.Equals(_acc))
                {
                    _acc = acccheck;
                    infosOut.Add(new InfoPacket(acccheck));
                }
                // Scaling happens in place before cloning, so the source and the output both carry
                // scaled values.
                _AddLabelResolutionAndOffset(dataIn);
                var dataCloned2 = dataIn.Clone() as DataPacket;
                infosOut.Add(_CalculatePacket(dataIn, dataCloned2));
                packetsOut = infosOut.ToArray();
                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so no output is produced for this packet.
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Scales each series in place by its label's `UnitsPerMicroVolt` and then adds the label's
        /// `Offset`. For example, with factor 0.5 and offset 10, a sample of 100 becomes 60. Series
        /// with no matching label, or with a zero factor, keep their values.
        /// </summary>
        private void _AddLabelResolutionAndOffset(DataPacket dataIn)
        {
            foreach (var item in dataIn.Items)
            {
                // Empty series, raw FENVEZA and FENVEZA reference series are never rescaled.
                if (item.Count == 0 || item.SeriesDescriptionId == SeriesDescriptions.FENVEZAReference || item.SeriesDescriptionId == SeriesDescriptions.FENVEZA)
                {
                    continue;
                }

                var label = _labelCollection.GetLabel(item.Name);
                if (label == null || Math.Abs(label.UnitsPerMicroVolt) <= Double.Epsilon)
                {
                    continue;
                }
                // Only an exact identity (factor 1, offset 0) is skipped. If the offset alone is
                // set, the multiplication by 1 still runs.
                if (Math.Abs(label.UnitsPerMicroVolt - 1) > Double.Epsilon || Math.Abs(label.Offset) > Double.Epsilon)
                {
                    item.Samples.MulC(label.UnitsPerMicroVolt);
                    item.Samples.AddC(label.Offset);
                }
            }
        }

        /// <summary>
        /// Calculates combinations and applies AAR algorithm
        /// </summary>
        /// <param name="dataIn"></param>
        /// <param name="dataOut"></param>
        /// <returns></returns>
        private DataPacket _CalculatePacket(DataPacket dataIn, DataPacket dataOut)
        {
            // Walks the combination labels in their current order and appends one series per label
            // to `dataOut`. The first AAR label filters the whole input into a new packet, which
            // replaces the passed clone as `dataOut`. After that, later non-AAR labels read from
            // the filtered packet instead of `dataIn`. Without any AAR label, the output is the
            // input clone plus combination series.
            var filterDone = false;
            foreach (var label in _combinationLabels)
            {
                if (label.LabelFlag == LabelFlags.AAR)
                {
                    // `_GenerateFilters` builds filters only when an AAR label exists, so the list
                    // can still be empty here after a montage or channel change.
                    if (_filters.Count == 0) //if combination and arr traces is configured filters are not generated
                    {
                        _GenerateFilters();
                    }
                    // Filtering runs at most once per call, however many AAR labels there are.
                    if (_filters.Count > 0 && !filterDone)
                    {
                        var dpt = new DataPacket();
                        _FilterPacket(dataIn, dpt);
                        dataOut = dpt;
                        filterDone = true;
                    }
                    //if combination, weighted average signal
                    var comb = _CalcSerie(label, dataOut);
                    //stdev of each signal combination
                    var stDev = _CalcStDev(label, dataOut);
                    //calculated as reference so is found AAR trace.
                    var aar = _CalcAARSerie(label, dataOut, stDev, comb);
                    // The AAR series is computed from the filtered packet, using the plain
                    // weighted average and spread only to pick which members count at each sample.
                    dataOut.Add(aar);
                }
                else
                {
                    var combinationSerie = _CalcSerie(label, filterDone ? dataOut : dataIn);
                    dataOut.Add(combinationSerie);
                }
            }
            return dataOut;
        }

        /// <summary>
        /// Calculates combinations
        /// </summary>
        /// <param name="label"></param>
        /// <param name="dataIn"></param>
        /// <returns></returns>
        private DataSerie _CalcSerie(Label label, DataPacket dataIn)
        {
            // The first member present with samples supplies the sampling rate and length. If no
            // member has samples, the result is a one-sample series at rate 1.
            DataSerie serie = null;
            var i = 0;
            while (serie == null && i < label.LabelCombination.Items.Count)
            {
                serie = dataIn.Find(label.LabelCombination.Items[i++].LabelName) as DataSerie;
                if (serie != null && serie.Count == 0)
                {
                    serie = null;
                }
            }
            var dest = new DataSerie()
            {
                Name = label.Name,
                SamplingRate = serie?.SamplingRate ?? new SamplingRate(1),
                SeriesDescriptionId = label.SeriesDescriptionId,
            };
            dest.Alloc(serie?.Count ?? 1);
            var destVal = dest.Samples;
            if (destVal == null || destVal.Length == 0)
            {
                return dest;
            }

            // The denominator sums the absolute weights of only the members present with samples,
            // so missing members do not shrink the result. For weights 1 and -1 with both present,
            // the denominator is 2 and the result is 0.5·a − 0.5·b. If b is missing, the result is
            // just a.
            var denom = 0.0d;
            foreach (var item in label.LabelCombination.Items) //get denominator
            {
                var sor = dataIn.Find(item.LabelName) as DataSerie;
                if (sor != null && sor.Count > 0)
                {
                    denom += Math.Abs(item.Weight);
                }
            }

            //calculation of weighted average signal
            foreach (var item in label.LabelCombination.Items)
            {
                var sor = dataIn.Find(item.LabelName) as DataSerie;
                if (sor != null && sor.Count > 0)
                {
                    destVal.AddProductC(sor.Samples, item.Weight / denom);
                }
            }
            return dest;
        }

        /// <summary>
        /// Calculates standard deviation for given label
        /// </summary>
        /// <param name="label"></param>
        /// <param name="dataIn"></param>
        /// <returns></returns>
        private double[] _CalcStDev(Label label, DataPacket dataIn)
        {
            // The length comes from the first non-empty series anywhere in the packet, not
            // necessarily a member of this label.
            var stdev = new double[dataIn.FirstOrDefault(x => x.Count > 0).Samples.Length];
            if (stdev.Length == 0)
            {
                return stdev;
            }
            var yvals = new List<double[]>(stdev.Length);
            //series which contribute into combination result
            foreach (var item in label.LabelCombination.Items)
            {
                var sor = dataIn.Find(item.LabelName) as DataSerie;
                if (sor != null && sor.Count > 0)
                {
                    yvals.Add(sor.Samples);
                }
            }
            //calculate stdev of each element of signal
            stdev = yvals.ToArray().StdDev();
            return stdev;
        }

        /// <summary>
        /// Applies AAR algorithm for each label
        /// </summary>
        /// <param name="label"></param>
        /// <param name="dataIn"></param>
        /// <param name="stDev"> standard deviation of signals </param>
        /// <param name="comb"> weighted average signal </param>
        /// <returns></returns>
        private DataSerie _CalcAARSerie(Label label, DataPacket dataIn, double[] stDev, DataSerie comb)
        {
            // Length and sampling rate come from the first non-empty series in the packet. A
            // packet with none returns null.
            var serie = dataIn.FirstOrDefault(x => x.Count > 0);
            if (serie == null)
            {
                return serie;
            }

            var dest = new DataSerie()
            {
                Name = label.Name,
                SamplingRate = serie?.SamplingRate ?? new SamplingRate(1),
                SeriesDescriptionId = label.SeriesDescriptionId,
            };
            dest.Alloc(serie?.Count ?? 1);
            var destVal = dest.Samples;

            if (destVal == null || destVal.Length == 0)
            {
                return dest;
            }

            // The threshold is read from configuration again on every call, so once per AAR label
            // per packet.
            _numberofStandardDeviations = _GetNumberofStandardDeviations();

            var weightsDic = new Dictionary<string, double[]>();
            var totalWeights = new double[destVal.Length];
            foreach (var item in label.LabelCombination.Items)
            {
                //Selection of Averageable Referential Traces
                var labelWeights = new double[destVal.Length];
                var partSerie = dataIn.Find(item.LabelName) as DataSerie;
                if (partSerie != null && partSerie.Count > 0)
                {
                    // At each sample, a member is dropped (weight 0) when its distance from the
                    // weighted average exceeds N standard deviations by more than epsilon.
                    // Otherwise it keeps its configured weight. With N = 2, deviation 5 and
                    // average 10, a value of 25 gives 15 − 10 = 5, so it is dropped, while 19
                    // gives 9 − 10 < 0, so it is kept. Each iteration writes only its own index.
                    Parallel.For(0, destVal.Length, i =>
                    {
                        if ((Math.Abs(partSerie[i] - comb[i]) - (_numberofStandardDeviations * stDev[i])) > epsilon)
                        {
                            labelWeights[i] = 0;
                        }
                        else
                        {
                            labelWeights[i] = item.Weight;
                        }
                    });

                    //Sum of AAR weights for each element of signal
                    totalWeights.Add(labelWeights);
                    weightsDic[item.LabelName] = labelWeights;
                }
            }

            //Applying AAR algorithm for each element of signal with different AAR trace data.
            foreach (var item in label.LabelCombination.Items)
            {
                var partSerie = dataIn.Find(item.LabelName) as DataSerie;
                if (partSerie != null && partSerie.Count > 0)
                {
                    var labelWeights = weightsDic[item.LabelName];
                    // Dividing in place by the per-sample total normalizes the kept weights. With
                    // three members of weight 1 and one dropped at a sample, the total is 2 and
                    // each kept member contributes half. Unlike `_CalcSerie`, these weights are
                    // not made absolute.
                    labelWeights.Div(totalWeights);
                    destVal.AddProduct(partSerie.Samples, labelWeights);
                }
            }
            return dest;
        }

        /// <summary>
        /// Standard number of deviations for AAR algorithm selection 
        /// </summary>
        /// <returns></returns>
        private int _GetNumberofStandardDeviations()
        {
            try
            {
                //Gets from db
                string param;
                // The configuration connection is opened only to read this one parameter and is
                // disposed right after.
                using (var conf = new ConfigDomain(Data.ConnectionStringHelper.ConfigConnectionString))
                {
                    param = conf.GetParameter(Config.Data.ParameterIds.NumberOfStandardDeviations);
                }
                // An unparsable or empty parameter, or a failure reading the configuration,
                // yields the value 2.
                if (int.TryParse(param, out int deviationNumber))
                {
                    return deviationNumber;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            //Default value
            return 2;
        }

        /// <summary>
        /// Clears nothing: labels, montage, channel control and filters all survive a reset.
        /// </summary>
        public override void Reset()
        {
        }

        /// <summary>
        /// Labels and filters are rebuilt for the current montage only once a label collection is
        /// known. This happens before the base handler runs.
        /// </summary>
        protected override void _OnMontageChanged()
        {
            if (_labelCollection != null && _montage != null)
            {
                _ExtractCombinationLabels(_montage);
                _GenerateFilters();
            }
            base._OnMontageChanged();
        }

        protected override void _OnNewInfo(Patient.Extensions.IInfoBase info)
        {
            base._OnNewInfo(info);
            try
            {
                // A new channel control replaces the cached one and rebuilds the filters.
                // `_GenerateFilters` does nothing while no montage is set.
                if (info.InfoType == InfoTypes.AllChannelInfo)
                {
                    _acc = info as AllChannelControl;
                    _GenerateFilters();
                }
                else if (info.InfoType == InfoTypes.LabelInfo)
                {
                    // An equal collection is ignored, which also keeps the `LabelsChanged` handler
                    // from being attached twice.
                    if (_labelCollection != null && _labelCollection.Equals(info as LabelCollection))
                        return;
                    // The handler is moved from the old collection to the new one, so only the
                    // current collection triggers re-extraction.
                    if (_labelCollection != null) _labelCollection.LabelsChanged -= _LabelsChanged;
                    _labelCollection = info as LabelCollection;
                    _labelCollection.LabelsChanged += _LabelsChanged;
                    if (_montage != null)
                    {
                        _ExtractCombinationLabels(_montage);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// A change within the label collection re-extracts the combination labels for the current
        /// montage. Filters are left as they are.
        /// </summary>
        private void _LabelsChanged(object sender, EventArgs e)
        {
            if (_montage != null)
            {
                _ExtractCombinationLabels(_montage);
            }
        }

        /// <summary>
        /// Filters labels having combination trace defined in current montage
        /// </summary>
        /// <param name="montage"></param>
        private void _ExtractCombinationLabels(Montage montage)
        {
            // As a side effect this makes the given montage current, which is why the segment path
            // in `_Process` calls it before `_GenerateFilters`. The list is rebuilt from scratch
            // each time.
            _montage = montage;
            _combinationLabels = new List<Label>();
            //combination traces saved into montage
            foreach (var trace in montage.VisibleTraces)
            {
                foreach (var comb in trace.Combinations)
                {
                    Label label;
                    try
                    {
                        // Names are matched ordinal and case-insensitive. More than one matching
                        // label makes `SingleOrDefault` throw, and that combination is skipped.
                        label = _labelCollection.SingleOrDefault(x => x.Name.EqualsOrdinalIgnoreCase(comb.LabelName));
                        if (label == null) continue;
                    }
                    catch
                    {
                        continue; //SingleOrDefault has thrown in exception.
                    }
                    // Only FENVEZA combination labels are kept, each name once, with the first
                    // occurrence winning.
                    if (label.SeriesDescriptionId != SeriesDescriptions.FENVEZACombination)
                        continue;
                    if (_combinationLabels.Count(x => x.Name.EqualsOrdinalIgnoreCase(label.Name)) > 0)
                        continue; // this label has been added already
                    _combinationLabels.Add(label);
                }
            }
            if (_ContainsAARTrace())
            {
                // The sort happens only when an AAR label exists. `OrderByDescending` is stable,
                // so labels with equal flags keep their montage order.
                _combinationLabels = _combinationLabels.OrderByDescending(l => l.LabelFlag).ToList();
            }

        }

        private bool _ContainsAARTrace()
        {
            var aars = _combinationLabels?.FirstOrDefault(l => l.LabelFlag == LabelFlags.AAR);
            return aars != null;
        }

        private List<FilterSingleChannel> _GetFiltersForTrace(Guid traceId)
        {
            // A copy is returned under the lock so callers can iterate it without holding the
            // lock.
            lock (_filters)
            {
                return _filters.Where(item => item.TraceId == traceId).ToList();
            }
        }

        /// <summary>
        /// Combines multiple filters acting on same trace into valid filters in a valid order to apply 
        /// </summary>
        /// <param name="traceFilters"></param>
        /// <returns></returns>
        private static List<Filter> _CombineFilters(IEnumerable<Filter> traceFilters)
        {
            // `SingleOrDefault` throws when a type appears more than once, so at most one filter
            // of each of these three types is allowed. A low-pass plus a high-pass collapse into
            // one band-pass that takes the high-pass position. For example, high-pass 0.5 and
            // low-pass 70 become band-pass 0.5 to 70. Other filters, such as notch, keep their
            // places.
            var filters = traceFilters.ToList();

            var lowpass = filters.SingleOrDefault(x => x.FilterTypeId == FilterTypes.LowPass);
            var highpass = filters.SingleOrDefault(x => x.FilterTypeId == FilterTypes.HighPass);
            var bandpass = filters.SingleOrDefault(x => x.FilterTypeId == FilterTypes.BandPass);

            if (bandpass != null)
            {
                if (lowpass != null || highpass != null)
                {
                    throw new Exception("Invalid fiter settings. BandPass & (HighPass or LowPass)");
                }
            }

            if (lowpass != null && highpass != null)
            {
                filters.Remove(lowpass);
                var combined =
                        new Filter(FilterTypes.BandPass, //FilterType
                            highpass.Lower, //lower
                            lowpass.Upper //upper
                        );
                var index = filters.FindIndex(x => x == highpass);
                filters[index] = combined;
            }

            return filters;
        }

        /// <summary>
        /// Generates filters for channels from filter configurations of traces
        /// </summary>
        private void _GenerateFilters()
        {
            // Existing filters are disposed and cleared first, and new ones are built only if an
            // AAR label exists. With no AAR label the list ends up empty. Every visible trace that
            // is not special gets the same common channel filters.
            if ((_acc == null) || (_montage == null))
                return;

            lock (_filters)
            {
                //disposes old filters
                foreach (var filter in _filters)
                {
                    filter.Dispose();
                }
                _filters.Clear();
                // if there is a combination with average reference. It is common for each labels. Only Trace filters differ
                if (_ContainsAARTrace())
                {
                    foreach (var trace in _montage.VisibleTraces.Where(t => !t.Special))
                    {
                        _ApplyCommonFilters(trace);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Runs inside `_GenerateFilters`' lock and adds to `_filters` directly.
        /// </summary>
        private void _ApplyCommonFilters(MontageTrace trace)
        {
            if (_acc == null)
            {
                _ApplyIdentityFilter(trace);
                return;
            }
            else if (_acc.Filters.Count == 0)
            {
                _ApplyIdentityFilter(trace);
                return;
            }
            else if (_acc.Filters.Count == 1)
            {
                // Unlike the two cases above, no return follows here, so an identity filter is
                // added first and the single notch filter is then added after it.
                if (_acc.Filters[0].FilterTypeId.Equals(FilterTypes.Notch))
                {
                    _ApplyIdentityFilter(trace);
                }
            }
            var traceFilters = _CombineFilters(_acc.Filters);
            foreach (var filter in traceFilters)
            {
                _logger.DebugFormat("Applying Common Filter, lower = {0}, upper = {1}",
                filter.Lower, filter.Upper);
                var filterSingle = new FilterSingleChannel()
                {
                    Filter = filter,
                    TraceId = trace.TraceId
                };
                _filters.Add(filterSingle);
            }
        }

        /// <summary>
        /// Adds a filter of type `Identity` for the trace. The caller holds the lock on `_filters`.
        /// </summary>
        private void _ApplyIdentityFilter(MontageTrace trace)
        {
            var filter = new FilterSingleChannel();
            var identityFilter = new Filter
            {
                FilterTypeId = FilterTypes.Identity
            };
            filter.Filter = identityFilter;
            filter.TraceId = trace.TraceId;
            _filters.Add(filter); //add filter
        }

        /// <summary>
        /// Filters channel/traces in data packet using DSP filters
        /// </summary>
        /// <param name="dataIn"></param>
        /// <param name="filtered"></param>
        private void _FilterPacket(DataPacket dataIn, DataPacket filtered)
        {
            // Every input series gets an output series with the same description, header and
            // length. A series is matched to the first visible trace whose name contains the
            // series name. Series with no matching trace get no samples set.
            var traces = _montage.VisibleTraces.ToList();
            for (int i = 0; i < dataIn.Count; i++)
            {
                var src = dataIn[i];
                var dst = new DataSerie();
                filtered.Add(dst);

                //first copy over all metainfo
                dst.CopyDescriptionFrom(src);
                dst.CopyHeaderFrom(src);

                //allocate filtered values of same size
                dst.Alloc(src.Count);

                var trace = traces.FirstOrDefault(x => x.Name.Contains(src.Name));
                if (trace != null)
                {
                    var filters = _GetFiltersForTrace(trace.TraceId);

                    if (filters.Count == 0)
                    {
                        //in this case, we only set the original inplace (inplace setter will try to use references - change in Set(..., inplace:true) if needed)
                        dst.Set(src.Samples, 0, src.Samples.Count());
                    }
                    else
                    {
                        // Filters are chained. Each one reads a private copy of the previous
                        // result and writes into `dst`, and `dst` is then copied to feed the next
                        // filter. For two filters: f1 runs from the source copy into `dst`, then
                        // f2 runs from a copy of that `dst` back into `dst`.
                        var tempDataSeries = src.Clone() as DataSerie;
                        //Create Copy of serie
                        for (int j = 0; j < filters.Count; j++)
                        {
                            filters[j].FilterSerie(tempDataSeries, dst);
                            tempDataSeries.Dispose();
                            tempDataSeries = dst.Clone() as DataSerie;
                        }
                        tempDataSeries.Dispose();
                    }
                }
            }
            // Packet-level timing and sampling metadata are copied once all series are filtered.
            filtered.Timestamp = dataIn.Timestamp;
            filtered.Duration = dataIn.Duration;
            filtered.BaseSamplingRate = dataIn.BaseSamplingRate;
            filtered.LeftMargin = dataIn.LeftMargin;

            _CheckAndResetFiltersAfterProcessing();
        }

        private void _CheckAndResetFiltersAfterProcessing()
        {
            // Live processing keeps filter state across packets. In unmodified as-recorded
            // playback, filters are reset so the next packet does not continue from this packet's
            // state.
            if (_isLive) return;

            if (_infoManager.InAsRecorded && !_infoManager.IsAsRecordedModified)
            {
                lock (_filters)
                {
                    foreach (var filter in _filters)
                    {
                        filter.Reset();
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The own list is emptied and the shared labels are let go on explicit
                    // disposal. The fields are nulled even if base disposal throws.
                    if (_combinationLabels != null) _combinationLabels.Clear();
                    if (_labelCollection != null) _labelCollection.LabelsChanged -= _LabelsChanged;
                }
                // Any exception from this block, including one from base disposal, is swallowed.
                base.Dispose(disposing);
            }
            catch
            {
                // ignored
            }
            finally
            {
                _combinationLabels = null;
                _labelCollection = null;
            }
        }

        /// <summary>
        /// Gives the base the class's shared static logger.
        /// </summary>
        protected override ILog _GetLogger()
        {
            return _logger;
        }
    }
}
