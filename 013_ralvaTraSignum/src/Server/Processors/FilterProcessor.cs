/*
 * Turns each data packet into a filtered copy, one output series per visible montage trace, by
 * running that trace's chain of filter channels one after another. Incoming info packets drive the
 * state: a new montage or new all-channel settings rebuilds the shared _filters list, label info
 * feeds label population and the averaging flag, and a deblock command clears filter history.
 * _GenerateFilters builds each trace's chain either from the global filter settings or from the
 * trace's own special filters, merging a high-pass and low-pass pair into one band-pass. _filters
 * is guarded by _filtersLock, and readers work on snapshots so a rebuild never alters a list being
 * iterated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using log4net;
using Toolbox.PellaNix.SignalProc;
using Toolbox.Utils;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Server.Processors
{
    // Uses fir filters (or iir high pass ?)
    public class FilterProcessor : MontageProcessorBase
    {
        /// <summary>
        /// Every filter channel of every trace, possibly several per trace, matched to traces by
        /// TraceId and replaced as a whole by _GenerateFilters.
        /// </summary>
        protected List<FilterSingleChannel> _filters;
        /// <summary>
        /// Global filter settings (common filters and notch frequency); no channels are built until
        /// both this and the montage are set.
        /// </summary>
        protected AllChannelControl _acc;
        protected LabelCollection _labelCollection;

        public FilterProcessor() : this(false, true) { }
        private readonly object _filtersLock = new object();
        protected bool _applyAveraging = true;
        public FilterProcessor(bool useInfoPackets = false, bool applyAveraging = true) : base(useInfoPackets)
        {
            this._applyAveraging = applyAveraging;

            LeftMargin = Tools.FromSeconds(4.0);
            Delay = Tools.FromSeconds(0.125);
            // Names the default pre-processing stage by its full type name; the channel list stays
            // empty until montage and channel settings have both arrived.
            this._preProcessDefault = "ralvaTra.Signum.Server.Processors.DerivationProcessor";
            this._filters = new List<FilterSingleChannel>();
        }

        private FilterProcessor(bool useInfoPackets = false) : this(useInfoPackets, true) { }
        #region From Montageprocessor
        protected override void _OnNewInfo(IInfoBase info)
        {
            // Only a different object counts as a change (reference comparison), so resending the
            // same montage or settings instance does not rebuild the channels.
            bool montageChanged = false;

            if (info.InfoType == InfoTypes.MontageInfo)
            {
                var montage = info as Montage;
                if (montage != _montage)
                {
                    _montage = montage;
                    montageChanged = true;
                }
            }
            else if (info.InfoType == InfoTypes.AllChannelInfo)
            {
                var chanCon = info as AllChannelControl;
                if (_acc != chanCon)
                {
                    _acc = chanCon;
                    montageChanged = true;
                }
            }
            else if (info.InfoType == InfoTypes.LabelInfo)
            {
                _labelCollection = info as LabelCollection;
                // Label info does not rebuild the channels itself; _GenerateFilters picks up
                // _labelCollection on the next rebuild. A SampleSize of 2 or less turns averaging
                // off.
                _applyAveraging = _labelCollection.SampleSize > 2;
            }

            // Whichever of montage and channel settings arrives second triggers the first build.
            if (montageChanged && _acc != null && _montage != null)
            {
                _GenerateFilters(_montage);
            }

            if (info.InfoType == InfoTypes.DeblockCommand)
                _Deblock();
        }

        /// <summary>
        /// Clears the delay lines of every channel on visible, switched-on traces, so history from
        /// earlier samples does not carry into the next ones; coefficients are kept. An empty chain
        /// is logged as an error but not thrown.
        /// </summary>
        protected void _Deblock()
        {
            var visTraces = _montage.VisibleTraces.ToList();
            for (int i = 0; i < visTraces.Count; i++)
            {
                if (visTraces[i].On == false) continue;

                var filters = _GetFiltersForTrace(visTraces[i].TraceId);

                if (filters.Count == 0) _logger.Error("No filter present, at least Identity filter must be added!");

                for (int j = 0; j < filters.Count; j++)
                {

                    var filt = filters[j];
                    _logger.DebugFormat("Deblock filter: lower = {0}, upper = {1}, IsFirFilter = {2}", filt.Filter.Lower, filt.Filter.Upper, filt.IsFirFilter);
                    filt.Reset();
                }
            }

        }

        /// <summary>
        /// Non-data packets pass through unchanged. A data packet must hold exactly one series per
        /// visible trace, in the same order, because series i is filtered with the chain of visible
        /// trace i.
        /// </summary>
        protected override bool _Process(IPacket packetIn, out IPacket[] packetsOut)
        {
            base._Process(packetIn, out packetsOut);

            if (packetIn.PacketType != PacketTypes.DataPacket)
            {
                packetsOut = new[] { packetIn };
                return true;
            }


            var dataIn = (DataPacket)packetIn;
            var visTraces = _montage.VisibleTraces.ToList();
            if (visTraces.Count != dataIn.Count)
                throw new InvalidOperationException("_montage.VisibleTraces.Count != dataIn.Count");

            var packetOut = new DataPacket();
            var lastTraceFilterIsFir = false;
            for (int i = 0; i < dataIn.Count; i++)
            {

                var serieIn = dataIn[i];

                var serieOut = new DataSerie();
                packetOut.Add(serieOut);
                serieOut.CopyDescriptionFrom(serieIn);
                serieOut.Alloc(serieIn.Count);

                // Switched-off traces keep the freshly allocated series; no input samples are
                // copied into it.
                if (!visTraces[i].On)
                {
                    continue;
                }

                var filters = _GetFiltersForTrace(visTraces[i].TraceId);

                // A trace with no channels (one skipped in _GenerateFilters as already filtered)
                // gets its raw samples copied.
                if (filters.Count == 0)
                {
                    serieOut.Set(serieIn.Samples, 0, serieIn.Samples.Count());
                    continue;
                }

                // Each channel reads the previous stage's result and writes into serieOut, which
                // is then cloned as the next input. With channels [Identity, Notch], the notch
                // reads the identity output and serieOut ends up holding the notch result. Each
                // temporary clone is disposed once it has been read.
                var tmpSerieIn = serieIn.Clone() as DataSerie;
                for (int j = 0; j < filters.Count; j++)
                {
                    var filt = filters[j];
                    filt.FilterSerie(tmpSerieIn, serieOut);
                    lastTraceFilterIsFir |= filt.IsFirFilter;
                    tmpSerieIn.Dispose();
                    tmpSerieIn = serieOut.Clone() as DataSerie;
                }
                tmpSerieIn.Dispose();
            }

            // Timing metadata is copied so the output covers the same time window as the input.
            packetOut.Timestamp = dataIn.Timestamp;
            packetOut.Duration = dataIn.Duration;
            packetOut.BaseSamplingRate = dataIn.BaseSamplingRate;
            packetOut.LeftMargin = dataIn.LeftMargin;

            packetsOut = new IPacket[1];
            packetsOut[0] = packetOut;

            // After every data packet all delay lines are cleared, so each packet is filtered from
            // zero history instead of continuing from the previous packet; subclasses can override
            // this.
            _CheckAndResetFiltersAfterProcessing();
            return true;
        }

        protected virtual void _CheckAndResetFiltersAfterProcessing()
        {
            lock (_filtersLock)
            {
                foreach (var tmpFilterSingleChannel in _filters)
                {
                    tmpFilterSingleChannel.Reset();
                }
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate without holding it while a
        /// rebuild clears _filters.
        /// </summary>
        private List<FilterSingleChannel> _GetFiltersForTrace(Guid traceId)
        {
            lock (_filtersLock)
            {
                return _filters.Where(item => item.TraceId == traceId).ToList();
            }
        }

        #endregion

        public override void Reset()
        {
            // Rebuilding also discards all filter history; it does nothing until montage and
            // channel settings are known.
            _GenerateFilters(_montage);
        }

        #region Previously from DataFilterProcessor
        /// <summary>
        /// Disposes and replaces every channel under the lock. Labels are populated only when the
        /// montage has none yet, and a failure there is logged while building continues. Traces the
        /// montage marks as already filtered get no channels, so _Process passes their samples
        /// through.
        /// </summary>
        protected void _GenerateFilters(Montage montage)
        {
            if (montage == null || _acc == null) return;

            lock (_filtersLock)
            {
                foreach (var filter in _filters)
                {
                    filter.Dispose();
                }

                _filters.Clear();
                if (_labelCollection != null && montage.AllTheLabels == null)
                {
                    try
                    {
                        montage.PopulateAllTheLabels(_labelCollection);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                    }
                }

                foreach (var trace in montage.VisibleTraces)
                {
                    if (montage.SkipFilterForTrace(trace))
                    {
                        _logger.Debug($"Trace {trace.Name} has already been filtered in CombinationProcessor, skip filtering");
                        continue;
                    }

                    if (!trace.Special)
                    {
                        _ApplyCommonFilters(trace);
                    }
                    else
                    {
                        _ApplySpecialFilters(trace);
                    }
                }
            }

            _montage = montage;
        }

        /// <summary>
        /// Uses the trace's own filters; a trace with none gets a single Identity channel.
        /// </summary>
        private void _ApplySpecialFilters(MontageTrace trace)
        {
            if (trace.SpecialFilters == null || trace.SpecialFilters.Count() == 0)
            {
                _ApplyIdentityFilter(trace);
                return;
            }

            // A lone SingleNotch gets an Identity channel placed before it, so the trace ends up
            // with two channels: Identity, then the notch.
            if (trace.SpecialFilters.Count == 1)
            {
                if (trace.SpecialFilters[0].FilterTypeId.Equals(FilterTypes.SingleNotch))
                {
                    _ApplyIdentityFilter(trace);
                }
            }

            var filters = _CombineFilters(trace.SpecialFilters);
            foreach (var filter in filters)
            {
                _logger.DebugFormat("Applying Special Filter, lower = {0}, upper = {1}", filter.Lower, filter.Upper);
                var filterSingleChannel = _ConstructFilterChannel();
                // The notch frequency comes from the global settings and overwrites Lower and
                // Upper on the trace's own Filter object; the channel's Filter setter then stores
                // a clone.
                if (filter.FilterTypeId == FilterTypes.SingleNotch)
                {
                    filter.Lower = _acc.NotchFrequency;
                    filter.Upper = _acc.NotchFrequency;
                }

                filterSingleChannel.Filter = filter;
                filterSingleChannel.TraceId = trace.TraceId;
                _filters.Add(filterSingleChannel);
            }
        }

        /// <summary>
        /// SingleOrDefault throws if any of these types appears twice, and a band-pass alongside a
        /// low- or high-pass is rejected. A high-pass plus a low-pass become one band-pass from the
        /// high-pass lower edge to the low-pass upper edge, placed where the high-pass was:
        /// [HighPass 0.5, Notch, LowPass 70] becomes [BandPass 0.5–70, Notch]. Other filters keep
        /// their order.
        /// </summary>
        private static List<Filter> _CombineFilters(IEnumerable<Filter> traceFilters)
        {
            var traceFiltersList = traceFilters.ToList();
            var lpfilt = traceFiltersList.SingleOrDefault(x => x.FilterTypeId == FilterTypes.LowPass);
            var hpfilt = traceFiltersList.SingleOrDefault(x => x.FilterTypeId == FilterTypes.HighPass);
            var bpfilt = traceFiltersList.SingleOrDefault(x => x.FilterTypeId == FilterTypes.BandPass);
            if (bpfilt != null)
            {
                if (lpfilt != null || hpfilt != null)
                {
                    throw new Exception("Invalid fiter settings. BandPass & (HighPass or LowPass)");
                }
            }

            if (lpfilt != null && hpfilt != null)
            {
                traceFiltersList.Remove(lpfilt);
                var tmpFilter = new Filter(FilterTypes.BandPass, hpfilt.Lower, lpfilt.Upper);
                var index = traceFiltersList.FindIndex(x => x == hpfilt);
                traceFiltersList[index] = tmpFilter;
            }

            return traceFiltersList; ;
        }

        /// <summary>
        /// Factory for every non-identity channel; subclasses can supply another channel type.
        /// </summary>
        protected virtual FilterSingleChannel _ConstructFilterChannel()
        {
            return new ReviewFilterSingleChannel();
        }

        /// <summary>
        /// Same rules as _ApplySpecialFilters but drawn from the global settings; a notch here
        /// keeps its own Lower as its frequency.
        /// </summary>
        private void _ApplyCommonFilters(MontageTrace trace)
        {
            if (_acc == null)
            {
                _ApplyIdentityFilter(trace);
                return;
            }

            if (_acc.Filters.Count == 0)
            {
                _ApplyIdentityFilter(trace);
                return;
            }

            if (_acc.Filters.Count == 1)
            {
                if (_acc.Filters[0].FilterTypeId.Equals(FilterTypes.SingleNotch))
                {
                    _ApplyIdentityFilter(trace);
                }
            }

            var filters = _CombineFilters(_acc.Filters);
            foreach (var filter in filters)
            {
                _logger.DebugFormat("Applying Common Filter, lower = {0}, upper = {1}", filter.Lower, filter.Upper);
                var filterSingleChannel = _ConstructFilterChannel();
                filterSingleChannel.Filter = filter;
                filterSingleChannel.TraceId = trace.TraceId;
                _filters.Add(filterSingleChannel);
            }
        }

        /// <summary>
        /// Identity channels are always the base FilterSingleChannel, never the factory type.
        /// </summary>
        protected virtual void _ApplyIdentityFilter(MontageTrace trace)
        {
            var tmpFilterSingleChannel = new FilterSingleChannel();
            var tmpFilter = new Filter();
            tmpFilter.FilterTypeId = FilterTypes.Identity;
            tmpFilterSingleChannel.Filter = tmpFilter;
            tmpFilterSingleChannel.TraceId = trace.TraceId;
            _filters.Add(tmpFilterSingleChannel);
        }
        #endregion
        #region Finished Stuff

        /// <summary>
        /// Disposes every channel first. Any exception from that or from base cleanup is swallowed,
        /// and _filters is nulled in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (_filters != null)
                    {
                        foreach (var filter in _filters)
                        {
                            filter.Dispose();
                        }
                        _filters.Clear();
                    }
                }
                base.Dispose(disposing);
            }
            catch
            {
            }
            finally
            {
                _filters = null;
            }
        }

        protected override ILog _GetLogger()
        {
            return _logger;
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(FilterProcessor));
    }
    #endregion
}
