/*
 * Keeps a named label system whose serialized content is only its id, name, timestamp and list of
 * label names. The Label objects themselves live in FENVEZALabels and ReferenceLabels, which
 * Populate rebuilds from whatever labels the caller supplies. The name list acts as a filter. The
 * first constructor leaves it empty, so Populate accepts everything until names are recorded.
 * Equality compares the id, the name and the ordered name list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// A named set of EEG labels (such as 10-20). It keeps the label names; Populate looks the
    /// labels up among the available ones.
    /// </summary>
    [DataContract]
    public class LabelSystem : SignumDataBase, ISettingsInfo, ISyncable
    {
        [DataMember] private List<string> _systemLabelNames = new List<string>();
        /// <summary>
        /// Not a data member, so a deserialized instance leaves it null; the FENVEZALabels getter
        /// recreates it on demand.
        /// </summary>
        private ObservableCollection<Label> _fenvezaLabels = new ObservableCollection<Label>();

        public LabelSystem()
        {
            LabelSystemId = Guid.NewGuid();
        }

        /// <summary>
        /// The name list is still empty here, so Populate takes every non-null label. Their names
        /// then become the system's filter. For example, labels A, B and null give the names [A,
        /// B].
        /// </summary>
        public LabelSystem(Label[] labels, string labelSystemName) : this()
        {
            LabelSystemName = labelSystemName;
            Populate(labels.Where(l => l != null));
            _systemLabelNames = _fenvezaLabels.Select(l => l.Name).ToList();
        }

        [DataMember] public Guid LabelSystemId { get; set; }
        [DataMember] public string LabelSystemName { get; set; }
        [DataMember] public DateTime? LastUpdated { get; set; }

        public string Name
        {
            get { return LabelSystemName; }
        }

        public IEnumerable<string> SystemLabelNames
        {
            get { return _systemLabelNames; }
        }

        public ObservableCollection<Label> FENVEZALabels
        {
            get { return _fenvezaLabels ?? (_fenvezaLabels = new ObservableCollection<Label>()); }
        }

        public Label[] AllLabels
        {
            get { return FENVEZALabels.ToArray(); }
        }

        /// <summary>
        /// Fills FENVEZALabels with those of the given labels this system names (all of them when
        /// it names none yet).
        /// </summary>
        public void Populate(IEnumerable<Label> labels)
        {
            FENVEZALabels.Clear();
            // Names match case-insensitively; an empty name list lets every label through.
            foreach (Label label in labels.Where(l => _systemLabelNames.Count == 0 || _systemLabelNames.Contains(l.Name, StringComparer.OrdinalIgnoreCase)))
                FENVEZALabels.Add(label);
            // A new collection each time, so holders of the previous ReferenceLabels instance do
            // not see the update.
            ReferenceLabels = new ObservableCollection<Label>(FENVEZALabels.Where(l => l.IsReference));
        }

        /// <summary>
        /// The reference labels among the system's labels; null until Populate.
        /// </summary>
        public ObservableCollection<Label> ReferenceLabels { get; private set; }

        public Guid InfoType
        {
            get { return InfoTypes.LabelSystemInfo; }
        }

        /// <summary>
        /// The same id as the ISyncable one, as text.
        /// </summary>
        public string UniqueId
        {
            get { return LabelSystemId.ToString(); }
        }

        Guid ISyncable.UniqueId
        {
            get { return LabelSystemId; }
            // The id can be read for syncing but never reassigned through this interface.
            set { throw new NotSupportedException(); }
        }

        public void PreApply() { }

        public override bool Equals(object obj)
        {
            LabelSystem other = obj as LabelSystem;
            // SequenceEqual compares the names in order and case-sensitively, so a reordered list
            // makes two systems unequal.
            return other != null && other.LabelSystemId == LabelSystemId && other.LabelSystemName == LabelSystemName
                && other._systemLabelNames.SequenceEqual(_systemLabelNames);
        }

        public override int GetHashCode()
        {
            // Hashing only the id stays consistent with Equals, because equal systems always share
            // an id.
            return LabelSystemId.GetHashCode();
        }
    }
}
