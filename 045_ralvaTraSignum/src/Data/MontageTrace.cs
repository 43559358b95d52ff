using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// One trace of a montage: a weighted sum of labels (the active label with weight +1, the
    /// reference with -1) shown with its display parameters. A special trace keeps its own
    /// filters and scaling; the others follow the montage's all channel control.
    /// </summary>
    [DataContract]
    public class MontageTrace : SignumDataBase, ISettingsInfo
    {
        /// <summary>Deep copy (SignumDataBase.Clone) typed as MontageTrace.</summary>
        public new MontageTrace Clone() { return (MontageTrace)base.Clone(); }

        [DataMember] private string _name;
        [DataMember] private bool _special;
        [DataMember] private bool _on;
        [DataMember] private bool _visible;
        [DataMember] private bool _audio;
        [DataMember] private uint _color;
        [DataMember] private MontageDisplayParameter _montageDisplayParameter;
        [DataMember] private List<Filter> _specialFilters;
        [DataMember] private ObservableCollection<TraceCombination> _combinations;

        public MontageTrace() : this(Guid.NewGuid(), 0, string.Empty, false, 0, true, true, false, null, null, null) { }

        public MontageTrace(Guid traceId, int index, string name, bool special, uint color, bool on, bool visible, bool audio,
            MontageDisplayParameter montageDisplayParameter, Filter[] specialFilters, TraceCombination[] combinations)
        {
            TraceId = traceId;
            Index = index;
            _name = name;
            _special = special;
            _color = color;
            _on = on;
            _visible = visible;
            _audio = audio;
            _montageDisplayParameter = montageDisplayParameter;
            _specialFilters = new List<Filter>(specialFilters ?? new Filter[0]);
            _combinations = new ObservableCollection<TraceCombination>(combinations ?? new TraceCombination[0]);
        }

        /// <summary>
        /// A visible trace of the active label against the reference label, or of the active
        /// label alone when there is no reference.
        /// </summary>
        public MontageTrace(string activeName, string referenceName = null)
            : this(Guid.NewGuid(), 0, string.IsNullOrEmpty(referenceName) ? activeName : activeName + "-" + referenceName, false, 0, true, true, false,
                new MontageDisplayParameter(70d, 100d), null,
                string.IsNullOrEmpty(referenceName)
                    ? new[] { new TraceCombination(activeName, 1) }
                    : new[] { new TraceCombination(activeName, 1), new TraceCombination(referenceName, -1) }) { }

        [DataMember] public Guid TraceId { get; set; }
        [DataMember] public int Index { get; set; }
        [DataMember] public DateTime? LastUpdated { get; set; }

        public string Name
        {
            get { return _name; }
            set { _Set(ref _name, value, "Name"); }
        }

        public bool Special
        {
            get { return _special; }
            set { _Set(ref _special, value, "Special"); }
        }

        public bool On
        {
            get { return _on; }
            set { _Set(ref _on, value, "On"); }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _Set(ref _visible, value, "Visible"); }
        }

        public bool Audio
        {
            get { return _audio; }
            set { _Set(ref _audio, value, "Audio"); }
        }

        public uint Color
        {
            get { return _color; }
            set { _Set(ref _color, value, "Color"); }
        }

        public MontageDisplayParameter MontageDisplayParameter
        {
            get { return _montageDisplayParameter; }
            set
            {
                _montageDisplayParameter = value;
                _SendPropertyChanged("MontageDisplayParameter");
            }
        }

        public List<Filter> SpecialFilters
        {
            get { return _specialFilters; }
        }

        public ObservableCollection<TraceCombination> Combinations
        {
            get { return _combinations; }
        }

        /// <summary>
        /// The labels the Active and Reference names are looked up in.
        /// </summary>
        public Label[] ActiveLabels { get; set; }

        public string ActiveName
        {
            get { return _NameOf(c => c.Weight > 0); }
            set { _SetName(c => c.Weight > 0, value, 1); }
        }

        public string ReferenceName
        {
            get { return _NameOf(c => c.Weight < 0); }
            set { _SetName(c => c.Weight < 0, value, -1); }
        }

        public Label Active
        {
            get { return _FindLabel(ActiveName); }
            set { ActiveName = value?.Name; _SendPropertyChanged("Active"); }
        }

        public Label Reference
        {
            get { return _FindLabel(ReferenceName); }
            set { ReferenceName = value?.Name; _SendPropertyChanged("Reference"); }
        }

        /// <summary>
        /// Takes the all channel control's scaling unless this trace is special.
        /// </summary>
        public void SetACC(AllChannelControl allChannelControl)
        {
            if (!Special && allChannelControl != null)
                _ApplyScaling(allChannelControl);
        }

        /// <summary>
        /// Returns the trace to the all channel control's scaling, and its filters too if asked.
        /// </summary>
        public void ResetToACC(AllChannelControl allChannelControl, bool resetFilters)
        {
            if (allChannelControl == null)
                return;
            _ApplyScaling(allChannelControl);
            if (resetFilters)
                _specialFilters = allChannelControl.Filters.Select(f => f.Clone() as Filter).ToList();
        }

        /// <summary>
        /// Making a trace special starts it from the all channel control's filters; making it
        /// normal again returns it to the control.
        /// </summary>
        public void SetSpecial(bool special, AllChannelControl allChannelControl)
        {
            Special = special;
            ResetToACC(allChannelControl, true);
        }

        /// <summary>
        /// True when both traces are normal, or both special with the same filters and scaling.
        /// </summary>
        public bool CompareSpecialSettings(MontageTrace other)
        {
            if (other == null || other.Special != Special)
                return false;
            if (!Special)
                return true;
            return _specialFilters.SequenceEqual(other._specialFilters) && Equals(_montageDisplayParameter, other._montageDisplayParameter);
        }

        /// <summary>
        /// Short name for change lists: active-reference, or the active name alone.
        /// </summary>
        public string AbbreviatedName
        {
            get { return string.IsNullOrEmpty(ReferenceName) ? ActiveName : ActiveName + "-" + ReferenceName; }
        }

        /// <summary>Low pass of the trace's own (special) filters.</summary>
        public double LowPass
        {
            get { return new FilterHelper(_specialFilters).LowPass; }
            set { new FilterHelper(_specialFilters).LowPass = value; _SendPropertyChanged("LowPass"); }
        }

        /// <summary>High pass of the trace's own (special) filters.</summary>
        public double HighPass
        {
            get { return new FilterHelper(_specialFilters).HighPass; }
            set { new FilterHelper(_specialFilters).HighPass = value; _SendPropertyChanged("HighPass"); }
        }

        /// <summary>Notch of the trace's own (special) filters.</summary>
        public bool Notch
        {
            get { return new FilterHelper(_specialFilters).Notch; }
            set { new FilterHelper(_specialFilters).Notch = value; _SendPropertyChanged("Notch"); }
        }

        /// <summary>
        /// A blank trace of the trace editor that looks its labels up in the given ones.
        /// </summary>
        public MontageTrace(string activeName, string referenceName, IEnumerable<Label> labels)
            : this(activeName, referenceName)
        {
            ActiveLabels = labels?.ToArray();
        }

        /// <summary>Where the trace's signal comes from; set by the trace editor.</summary>
        public InputType SelectedInputType
        {
            get { return _selectedInputType; }
            set { _Set(ref _selectedInputType, value, "SelectedInputType"); }
        }

        private InputType _selectedInputType;

        /// <summary>
        /// The input the trace editor waits for next: the reference while the active is chosen and
        /// no reference is set yet (a bipolar active takes none, a new trace may start with the
        /// common reference), otherwise Active, i.e. the trace is complete.
        /// </summary>
        public InputType NextInputType
        {
            get
            {
                if (Reference == null && Active != null && Active.Description?.Bipolar != true)
                    return InputType.Reference;
                return InputType.Active;
            }
        }

        /// <summary>
        /// Lets views read Active and Reference again after the labels changed.
        /// </summary>
        public void CheckRefLabel()
        {
            _SendPropertyChanged("Active");
            _SendPropertyChanged("Reference");
        }

        /// <summary>
        /// A new trace is on and visible, with the default display scaling when it has none.
        /// </summary>
        public void SetDefaultProperties()
        {
            On = true;
            Visible = true;
            if (MontageDisplayParameter == null)
                MontageDisplayParameter = new MontageDisplayParameter(70d, 100d);
        }

        public void SetIndex(int index)
        {
            Index = index;
            _SendPropertyChanged("Index");
        }

        /// <summary>
        /// Takes over the special state, filters and display settings of the stored copy; false
        /// when there is none.
        /// </summary>
        public bool ResetToDefault(MontageTrace stored)
        {
            if (stored == null)
                return false;
            Special = stored.Special;
            _specialFilters = stored._specialFilters.Select(f => f.Clone() as Filter).ToList();
            MontageDisplayParameter = stored.MontageDisplayParameter?.Clone();
            return true;
        }

        /// <summary>
        /// A deep copy under the given id and index.
        /// </summary>
        public MontageTrace Copy(Guid traceId, int index)
        {
            var copy = Clone();
            copy.TraceId = traceId;
            copy.Index = index;
            return copy;
        }

        public Guid InfoType
        {
            get { return InfoTypes.TraceInfo; }
        }

        public string UniqueId
        {
            get { return TraceId.ToString(); }
        }

        public void PreApply() { }

        public override object Duplicate()
        {
            MontageTrace trace = base.Duplicate() as MontageTrace;
            trace.TraceId = Guid.NewGuid();
            return trace;
        }

        public override bool Equals(object obj)
        {
            MontageTrace other = obj as MontageTrace;
            return other != null && other.TraceId == TraceId && other.Index == Index && other._name == _name && other._special == _special
                && other._on == _on && other._visible == _visible && other._audio == _audio && other._color == _color
                && other._combinations.SequenceEqual(_combinations) && Equals(other._montageDisplayParameter, _montageDisplayParameter);
        }

        public override int GetHashCode()
        {
            return TraceId.GetHashCode();
        }

        public override string ToString()
        {
            return _name;
        }

        private void _ApplyScaling(AllChannelControl allChannelControl)
        {
            if (_montageDisplayParameter == null)
                _montageDisplayParameter = new MontageDisplayParameter(allChannelControl.Sensitivity, allChannelControl.Deflection);
            _montageDisplayParameter.Sensitivity = allChannelControl.Sensitivity;
            _montageDisplayParameter.Deflection = allChannelControl.Deflection;
        }

        private string _NameOf(Func<TraceCombination, bool> which)
        {
            TraceCombination combination = _combinations.FirstOrDefault(which);
            return combination == null ? string.Empty : combination.LabelName;
        }

        private void _SetName(Func<TraceCombination, bool> which, string labelName, double weight)
        {
            TraceCombination combination = _combinations.FirstOrDefault(which);
            if (combination != null)
                _combinations.Remove(combination);
            if (!string.IsNullOrEmpty(labelName))
                _combinations.Add(new TraceCombination(labelName, weight));
            _SendPropertyChanged(weight > 0 ? "ActiveName" : "ReferenceName");
        }

        private Label _FindLabel(string labelName)
        {
            if (ActiveLabels == null || string.IsNullOrEmpty(labelName))
                return null;
            return ActiveLabels.FirstOrDefault(l => string.Equals(l.Name, labelName, StringComparison.OrdinalIgnoreCase));
        }

        private void _Set<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                _SendPropertyChanged(propertyName);
            }
        }
    }
}
