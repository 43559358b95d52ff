/*
 * Converts page time to and from x pixels through the DisplayInfo's duration and width. Trace
 * indexes map to y pixels by splitting the display height evenly over the montage's visible
 * traces. The montage and the all-channel control are read from the InfoManager at the current
 * page start, so trace and sensitivity lookups give null, an empty list, -1 or 0 until
 * _CreateInfoManager has run. Settings go back through _SetInfo to that same InfoManager, and
 * Dispose closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels.Logics;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Base of the trace displays: maps page time to pixels and the visible traces of the montage
    /// to equal horizontal bands, top to bottom in trace index order.
    /// </summary>
    public abstract class DisplayViewModelBase : SignumViewModelBase, IDisplayBase
    {
        /// <summary>
        /// Made with defaults in the constructor and not replaced afterwards; its DisplayId keys
        /// the InfoManagerProxy.
        /// </summary>
        private DisplayInfo _displayInfo;
        /// <summary>
        /// Set only by SetAllChannelControl; once set, it takes priority over the InfoManager's
        /// value.
        /// </summary>
        private AllChannelControl _allChannelControl;
        private ExamContext _examContext;

        protected DisplayViewModelBase(SignumStateManager state, IPatientData patientData, PatientStateManager patientState)
            : base(state, patientData, patientState)
        {
            _displayInfo = DisplayInfo.CreateWithDefaults();
            EventDisplayViewModel = new EventDisplayViewModel(state, patientData, patientState);
        }

        public EventDisplayViewModel EventDisplayViewModel { get; private set; }

        private SingleChannelControlViewModel _singleChannelControlViewModel;

        /// <summary>Per-trace settings of this display's traces (made when first asked for).</summary>
        public virtual SingleChannelControlViewModel SingleChannelControlViewModel
        {
            // Made on the first read and kept, taking State and _PatientState as they are at that
            // moment.
            get { return _singleChannelControlViewModel ?? (_singleChannelControlViewModel = new SingleChannelControlViewModel(State, _PatientState)); }
        }

        /// <summary>
        /// Null until the exam is open (the config cache it follows exists from then on).
        /// </summary>
        public IInfoManager InfoManager { get; private set; }

        /// <summary>
        /// Reads State.ConfigCache, so it belongs after the exam is open. It then stores this
        /// display's own DisplayInfo in the new manager.
        /// </summary>
        protected void _CreateInfoManager()
        {
            InfoManager = new InfoManagerProxy(_displayInfo.DisplayId, State.ConfigCache);
            InfoManager.SetInfo(_displayInfo);
        }

        public DisplayInfo DisplayInfo
        {
            get { return _displayInfo; }
        }

        /// <summary>
        /// Start of the page shown; the shared page of the pager manager.
        /// </summary>
        protected virtual DateTime _PageStart
        {
            // Without a state or pager manager the page starts at DateTime.MinValue.
            get { return State?.PagerManager?.PageStart ?? DateTime.MinValue; }
        }

        public double PaperSpeed
        {
            get { return _displayInfo.PaperSpeed; }
        }

        public double PixelWidthMM
        {
            get { return _displayInfo.PixelWidthMM; }
        }

        public double PixelHeightMM
        {
            get { return _displayInfo.PixelHeightMM; }
        }

        public Montage GetMontage()
        {
            // The montage valid at the page start. The as cast gives null when the info is of
            // another type, and the null check does the same when there is no InfoManager.
            return InfoManager?.GetInfo(InfoTypes.MontageInfo, _PageStart) as Montage;
        }

        protected List<MontageTrace> _GetVisibleTraces()
        {
            var montage = GetMontage();
            // A new list on each call, so callers can sort or filter it without changing the
            // montage's own list.
            return montage == null ? new List<MontageTrace>() : montage.VisibleTraces.ToList();
        }

        protected double _TraceHeight(double displayHeight, int count)
        {
            // No traces gives height 0 instead of a division by zero; 600 px over 8 traces gives
            // 75 px bands.
            return count == 0 ? 0 : displayHeight / count;
        }

        public double ToPixel(DateTime time)
        {
            // A zero or negative duration would divide by zero, so every time maps to x = 0.
            if (_displayInfo.Duration <= TimeSpan.Zero)
                return 0;
            // Example: page start 10:00:00, a 10 s page and a width of 1000 px put 10:00:02.5 at
            // 2.5 / 10 * 1000 = 250 px. Times before the page start give a negative x.
            return (time - _PageStart).TotalSeconds / _displayInfo.Duration.TotalSeconds * _displayInfo.DisplayWidthPixels;
        }

        public DateTime ToPageTime(double xPixel)
        {
            // The inverse of ToPixel: 250 px on the same page gives back 10:00:02.5. A width of
            // zero returns the page start.
            if (_displayInfo.DisplayWidthPixels <= 0)
                return _PageStart;
            return _PageStart + TimeSpan.FromSeconds(xPixel / _displayInfo.DisplayWidthPixels * _displayInfo.Duration.TotalSeconds);
        }

        public TimeSpan ToRecordedSeconds(DateTime time)
        {
            // Maps wall-clock time to time within the recorded segments; unlike the page mappings
            // it needs State to be set.
            return State.Segments.DateTime2RecordedSeconds(time);
        }

        public double GetTraceYPosition(Guid traceId, string active, string reference, DateTime time, out double height)
        {
            // Uses the display's own pixel height.
            return GetTraceYPosition(traceId, active, reference, time, _displayInfo.DisplayHeightPixels, out height);
        }

        /// <summary>
        /// Returns the band centre of the trace; -1 with height 0 when it is not shown. A trace is
        /// found by its id, else by its active and reference names.
        /// </summary>
        public double GetTraceYPosition(Guid traceId, string active, string reference, DateTime time, double displayHeight, out double labelHeight)
        {
            var traces = _GetVisibleTraces();
            // A match on the id wins. The name fallback takes the first trace with the same active
            // name, and a null reference accepts any reference name.
            int index = traces.FindIndex(t => t.TraceId == traceId);
            if (index < 0)
                index = traces.FindIndex(t => t.ActiveName == active && (reference == null || t.ReferenceName == reference));
            if (index < 0)
            {
                labelHeight = 0;
                return -1;
            }
            labelHeight = _TraceHeight(displayHeight, traces.Count);
            // Centre of the band: on 600 px with 8 traces, index 2 gives (2 + 0.5) * 75 = 187.5.
            return (index + 0.5) * labelHeight;
        }

        public MontageTrace GetTrace(DateTime time, double yPos)
        {
            var traces = _GetVisibleTraces();
            double height = _TraceHeight(_displayInfo.DisplayHeightPixels, traces.Count);
            // Truncates y to a band index: y = 190 on 75 px bands gives 2.53, so index 2.
            // Truncation is toward zero, so y between -75 and 0 also gives index 0. With no traces
            // the result is null.
            return height <= 0 ? null : GetTrace(time, (int)(yPos / height));
        }

        public MontageTrace GetTrace(DateTime time, int index)
        {
            var traces = _GetVisibleTraces();
            // An index out of range gives null, as does any index when there is no montage.
            return index >= 0 && index < traces.Count ? traces[index] : null;
        }

        public Dictionary<int, int> GetAllYPositions(int[] traceIndices)
        {
            // The identity transform positions each index as it is given.
            return GetAllYPositions(traceIndices, i => i);
        }

        public Dictionary<int, int> GetAllYPositions(int[] traceIndices, Expression<Func<int, int>> transform)
        {
            // Compiled on each call. It maps each key to the trace index that is positioned, while
            // the result stays keyed by the original value. When keys repeat, the last position
            // written wins.
            var map = transform.Compile();
            double[] heights;
            int[] positions = GetAllYPositions(_PageStart, traceIndices.Select(map).ToArray(), out heights);
            var result = new Dictionary<int, int>();
            for (int i = 0; i < traceIndices.Length; i++)
                result[traceIndices[i]] = positions[i];
            return result;
        }

        public int[] GetAllYPositions(DateTime time, int[] traceIndexes, out double[] heights)
        {
            int count = _GetVisibleTraces().Count;
            double height = _TraceHeight(_displayInfo.DisplayHeightPixels, count);
            // Indexes outside 0..count-1 get height 0 and position -1. Indexes inside get the band
            // centre truncated to int: index 2 of 8 on 600 px gives 187.
            heights = traceIndexes.Select(i => i >= 0 && i < count ? height : 0).ToArray();
            return traceIndexes.Select(i => i >= 0 && i < count ? (int)((i + 0.5) * height) : -1).ToArray();
        }

        public void ReorderTraces(int startIndex, int count, int newIndex)
        {
            // Does nothing when no montage is available.
            GetMontage()?.ReorderTraces(startIndex, count, newIndex);
        }

        public void ReorderTraces(List<Guid> traceIds, int diff)
        {
            GetMontage()?.ReorderTraces(traceIds, diff);
        }

        public double GetSensitivity(DateTime time)
        {
            // Gives 0 when there is neither a stored control nor one from the InfoManager.
            return GetAllChannelControl()?.Sensitivity ?? 0;
        }

        public AllChannelControl GetAllChannelControl()
        {
            // The stored control wins; otherwise the control is looked up at the page start on
            // each call.
            return _allChannelControl ?? InfoManager?.GetInfo(InfoTypes.AllChannelInfo, _PageStart) as AllChannelControl;
        }

        public void SetAllChannelControl(AllChannelControl allChannelControl)
        {
            _allChannelControl = allChannelControl;
            // Kept here as well as sent on, so GetAllChannelControl still returns it while
            // InfoManager is null.
            _SetInfo(allChannelControl);
        }

        public void SetExamContext(ExamContext context)
        {
            // Only held for GetExamContext.
            _examContext = context;
        }

        public ExamContext GetExamContext()
        {
            return _examContext;
        }

        protected virtual void _SetInfo(IInfoBase info)
        {
            // Drops the info without notice when InfoManager is null.
            InfoManager?.SetInfo(info);
        }

        public abstract bool OnKeyDown(Key key, Key modifier, bool keyDown = true);

        public abstract void OnMouseWheel(MouseWheelEventArgs e);

        public override void Dispose()
        {
            // Disposes the event display, then closes the proxy made by _CreateInfoManager, if
            // there is one, before the base cleanup.
            EventDisplayViewModel?.Dispose();
            (InfoManager as InfoManagerProxy)?.Close();
            base.Dispose();
        }
    }
}
