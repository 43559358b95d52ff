/*
 * Holds a named, serializable montage: an ordered set of MontageTrace objects with ids, an index,
 * an owner and an all-channel control. The montage listens to its trace collection and to each
 * trace's PropertyChanged event. It turns these into its own "Traces" and "Montage" change
 * notifications and clears the as-recorded flag. SetACC pushes one control to every trace while a
 * private flag mutes those notifications. Traces can be reordered by shifting their Index values,
 * or by removing a block from the collection and inserting it again. Access checks combine the
 * owning user, group membership and the two built-in montage ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ServiceModel;

using log4net;
using Toolbox.Utils.ExtensionMethods;
using ralvaTra.Signum.Data.EntityManager;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Controller;
using ralvaTra.Patient.Data;

using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class Montage : MembershipInfoBase, ISettingsInfo, IComparable<Montage>, ISyncable
    {
        /// <summary>Deep copy (SignumDataBase.Clone) typed as Montage.</summary>
        public new Montage Clone() { return (Montage)base.Clone(); }

        #region Private fields

        /// <summary>
        /// Shared logger; it receives a warning for each label name that PopulateAllTheLabels
        /// cannot match and a debug line for each trace that _RemoveTraces takes out.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(Montage));
        /// <summary>
        /// The data contract serializer writes and reads these [DataMember] fields, and Copy relies
        /// on that round trip. A deserialized instance does not run these constructors, so its
        /// trace handlers are only attached once SubscribeToChange is called.
        /// </summary>
        [DataMember] protected Guid _displayId;
        [DataMember] protected Guid _montageId;
        [DataMember] protected string _name;
        [DataMember] protected int _index;
        [DataMember] protected ObservableCollection<MontageTrace> _traces;
        /// <summary>
        /// This flag only counts while _montageId equals AsRecordedMontageId. Any trace property
        /// change or any collection change resets it to false.
        /// </summary>
        [DataMember]
        protected bool _IsTrulyAsrecorded;
        [DataMember]
        protected AllChannelControl _allChannelControl;

        /// <summary>
        /// IsUserAllowed opens the As Recorded and Input ids to every user who has at least one
        /// group. IsTrulyAsrecorded can only be true for AsRecordedMontageId.
        /// </summary>
        public static readonly string AsRecordedMontageName = "As Recorded";
        public static readonly Guid AsRecordedMontageId = new Guid("1612CF69-985D-4153-923E-DF5B11F30214");
        public static readonly Guid InputMontageId = new Guid("f981ad33-ab95-4263-974f-f590c7f24569");

        public const string InputMontageName = "Input";

        /// <summary>
        /// The Name setter cuts longer names to this length; for example, a 40-character name is
        /// stored as its first 32 characters.
        /// </summary>
        public const int NameMaxLength = 32;

        #endregion

        #region List<Label> AllLabels

        /// <summary>
        /// Cache filled by PopulateAllTheLabels. It stays null until that method runs, so
        /// AllTheLabels can return null.
        /// </summary>
        private List<Label> _allLabels;

        #endregion

        /// <summary>
        /// With EmitDefaultValue false, a null timestamp is left out of the serialized form.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        protected DateTime? _lastUpdated;

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Guid? UserId { get; set; }

        /// <summary>
        /// Determination of time per trace is based on labels. As the preferred montage is not dependant on labels, it is saved
        /// along the label in the database. When selecting Preferred montage, the labels will not be equal to the montages combination
        /// So this property will tell if the montage behind should be displayed as if it is identical to the preferred one in the sense of
        /// distribution of time-per-trace.
        /// </summary>
        public bool IsTrulyAsrecorded
        {
            // The getter checks the id again, so the flag reads false once MontageId is changed
            // away from AsRecordedMontageId, even if it was stored as true.
            get
            {
                return _montageId == AsRecordedMontageId && _IsTrulyAsrecorded;
            }
            // Assigning true on any other montage stores false.
            set
            {
                if (_montageId == AsRecordedMontageId)
                    _IsTrulyAsrecorded = value;
                else
                    _IsTrulyAsrecorded = false;
            }
        }

        public AllChannelControl AllChannelControl
        {
            get { return _allChannelControl; }
            // Raises the notification even when the same control is assigned again. It does not
            // pass the control on to the traces; SetACC does that.
            set { _allChannelControl = value;  _SendPropertyChanged("AllChannelControl"); }
        }
        #region Constructors

        /// <summary>
        /// A fresh id is generated here. The handler is attached directly because the collection is
        /// still empty, and the name stays null until it is set.
        /// </summary>
        public Montage(IEnumerable<Guid> permittedUserGroupIds = null) : base(permittedUserGroupIds)
        {
            _montageId = Guid.NewGuid();
            _traces = new ObservableCollection<MontageTrace>();
            _traces.CollectionChanged += _TracesCollectionChanged;
        }

        /// <summary>
        /// Traces are added before SubscribeToChange runs, so these adds raise no events;
        /// SubscribeToChange then hooks each trace and the collection once.
        /// </summary>
        /// <summary>An empty montage.</summary>
        public Montage(string name, Guid montageId, Guid displayId) : this(name, montageId, displayId, new MontageTrace[0], 0) { }

        /// <summary>
        /// A null trace array gives an empty montage. Unlike the parameterless constructor, this
        /// one keeps the supplied id instead of creating a new one.
        /// </summary>
        public Montage(string name, Guid montageId, Guid displayId, MontageTrace[] traces, int index, IEnumerable<Guid> permittedUserGroupIds = null) : base(permittedUserGroupIds)
        {
            _traces = new ObservableCollection<MontageTrace>();
            _name = name;
            _index = index;
            _montageId = montageId;
            _displayId = displayId;
            if (traces != null)
            {
                foreach (MontageTrace trace in traces)
                {
                    _traces.Add(trace);
                }
            }
            SubscribeToChange();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes each trace, then detaches the collection handler before Clear, so clearing
        /// raises no "Montage" notification. After this call Traces returns null.
        /// </summary>
        public override void Dispose()
        {
            if (_traces != null)
            {
                foreach (MontageTrace trace in _traces)
                {
                    trace?.Dispose();
                }

                _traces.CollectionChanged -= _TracesCollectionChanged;
                _traces.Clear();
            
                _traces = null;
            }

            _allChannelControl?.Dispose();
            _allChannelControl = null;
            base.Dispose();
        }

        #endregion

        #region IMembershipInfo

        /// <summary>
        /// The checks run in order. A user with no groups goes straight to the base rule. Next
        /// comes an owner match, then a montage with no owner and no permitted groups, which is
        /// open to all. Then come the two built-in ids, and finally the base rule. For example, a
        /// grouped user who does not own a montage owned by someone else gets true only for the
        /// built-in ids or through the base check.
        /// </summary>
        public override bool IsUserAllowed(IUserInfo user)
        {
            if (user.UserGroupIds.Length == 0)
                return base.IsUserAllowed(user);

            if (UserId != null && user.Id == UserId.Value)
                return true;

            if (UserId == null && PermittedUserGroupIds.Count() == 0)
                return true;

            // As Recorded, Input Montages should be available for all authenticated users
            if ((MontageId == AsRecordedMontageId) || (MontageId == InputMontageId))
                return true;

            return base.IsUserAllowed(user);
        }

        #endregion

        #region Reset ordering indecies when traces are added and removed

        /// <summary>
        /// Tell this montage that something has changed in the traces. Will raise PropertyChanged event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _TracePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These two property names are ignored entirely, so they neither clear the as-recorded
            // flag nor raise "Traces".
            if (e.PropertyName == "MontageWarning")
                return; // This is permanent and local. It is always recalculated upon montage serialization. this is derived from montage validation

            if (e.PropertyName == "SelectedInputType")
                return; // Only affects permanent and internal montage properties that will be overwritten when loading new recording

            // While SetACC is running, trace changes are dropped here, before the Special handling
            // below.
            if (_UpdateTracesSilently) // Property changes will be sent on atOnce for all traces
            {
                return;
            }

            // When a trace's Special flag is switched off, that trace is reset from the montage's
            // current all-channel control.
            if (e.PropertyName == "Special")
            {
                var trace = sender as MontageTrace;
                if (!trace.Special)
                {
                    trace.ResetToACC(_allChannelControl, true);
                }
            }
            // Any other trace edit means the montage no longer matches the recording as stored.
            _IsTrulyAsrecorded = false;
            _SendPropertyChanged("Traces");
        }
       

        /// <summary>
        /// Tell this montage that the trace collection has changed. Will raise PropertyChanged event. 
        /// 'Montage' is passed as EventArgs instead of 'Traces'
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _TracesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removing the handler before adding it keeps a trace from being subscribed twice when
            // it was already hooked or is added twice. A Reset from Clear carries neither list, so
            // it changes no subscriptions.
            if (e.NewItems != null)
            {
                foreach (MontageTrace t in e.NewItems)
                {
                    t.PropertyChanged -= _TracePropertyChanged;
                    t.PropertyChanged += _TracePropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (MontageTrace t in e.OldItems)
                {
                    t.PropertyChanged -= _TracePropertyChanged;
                }
            }
            // The flag is cleared even during a silent update; only the notification is held back.
            _IsTrulyAsrecorded = false;
            if (_UpdateTracesSilently) // Property changes will be sent on atOnce for all traces
            {
                return;
            }
            _SendPropertyChanged("Montage");
        }

        #endregion

        #region Copy/Clone

        /// <summary>
        /// Makes a copy through a serialize and deserialize round trip, so only [DataMember] state
        /// is carried over. The AllTheLabels cache does not come across.
        /// </summary>
        public virtual Montage Copy()
        {
            return Tools.DataContractDeserialize(Tools.DataContractSerialize(this, typeof(Montage)), typeof(Montage)) as Montage;
        }

        #endregion

        #region Properties
        

        /// <summary>
        /// The query is built anew on each read and orders by each trace's Index property, not by
        /// its position in the collection.
        /// </summary>
        public IOrderedEnumerable<MontageTrace> VisibleTraces
        {
            get
            {
                return _traces.Where(t => t.Visible).OrderBy(t => t.Index);
            }
        }

        public ObservableCollection<MontageTrace> Traces
        {
            get
            {
                return _traces;
            }
        }

        public Guid DisplayId
        {
            get
            {
                return _displayId;
            }
            set
            {
                if (value == _displayId)
                    return;
                _displayId = value;
                _SendPropertyChanged("DisplayId");
            }
        }

        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                if (value == _index)
                    return;
                _index = value;
                _SendPropertyChanged("Index");
            }
        }

        public Guid MontageId
        {
            get
            {
                return _montageId;
            }
            set
            {
                if (value == _montageId)
                    return;
                _montageId = value;
                _SendPropertyChanged("MontageId");
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // A null or whitespace name is ignored and the old name is kept. The comparison
                // runs before truncation.
                if (value == _name || string.IsNullOrWhiteSpace(value))
                    return;
                _name = value;
                if (_name.Length > NameMaxLength)
                    _name = _name.Substring(0, NameMaxLength);
                _SendPropertyChanged("Name");
            }
        }

        public Guid InfoType
        {
            get
            {
                return InfoTypes.MontageInfo;
            }
        }

        public string UniqueId
        {
            get
            {
                return _montageId.ToString();
            }
        }

        /// <summary>
        /// Get the set of unique labels for this montage
        /// </summary>
        public string[] AllLabels
        {
            get
            {
                // SortedSet drops duplicate names and sorts them with the default comparer, which
                // is case-sensitive, so "Fp1" and "FP1" both stay.
                SortedSet<string> list = new SortedSet<string>();
                foreach (MontageTrace trace in Traces)
                {
                    foreach (TraceCombination combination in trace.Combinations)
                    {
                        list.Add(combination.LabelName);
                    }
                }
                return list.ToArray();
            }
        }
        
        /// <summary>
        /// The montage will not keep any references to labels normaly since it is perhaps saved to a dfferent context.
        /// However the list if used in runtime when applied which justifies keeping the list
        /// </summary>
        public List<Label> AllTheLabels
        {
            get { return _allLabels; }
        }

        /// <summary>
        /// Populate the list AllTheLabels to avoid having to go to database every time
        /// </summary>
        /// <param name="labels">Available labels</param>
        public void PopulateAllTheLabels(IEnumerable<Label> labels)
        {
            // The existing list is reused, so references that callers obtained from AllTheLabels
            // see the new contents.
            if (_allLabels == null)
            {
                _allLabels = new List<Label>();
            }
            else
            {
                _allLabels.Clear();
            }

            // Populate list to improve performance
            foreach (string labelString in AllLabels)
            {
                // Matching ignores case and takes the first match. Names that are not found are
                // logged and skipped, so AllTheLabels can be shorter than AllLabels. Names that
                // differ only in case map to the same Label and add it twice.
                Label label = labels.FirstOrDefault(l => l.Name.Equals(labelString, StringComparison.OrdinalIgnoreCase));
                if (label == null)
                {
                    _logger.WarnFormat("Label {0} not found in available list of labels.", labelString);
                    continue;
                }
                _allLabels.Add(label);
            }
        }

        #endregion

        #region Equals
        /// <summary>
        /// Compares ids, name, index, ownership, timestamps and the label system, then the traces
        /// sorted by Index. Two montages whose traces sit in a different collection order but carry
        /// the same Index values are equal. ChangeTime and AllChannelControl are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            Montage m = obj as Montage;
            if (m == null)
                return false;
            if (this == m)
                return true;

            if (GetType() != m.GetType())
                return false;

            if (_montageId != m.MontageId)
                return false;
            if (_displayId != m._displayId)
                return false;
            if (!_name.IsEqualHelper(m._name))
                return false;
            if (_index != m._index)
                return false;
            if (UserId != m.UserId)
                return false;
            if (LastUpdated != m.LastUpdated) 
                return false;
            if (LabelSystemId != m.LabelSystemId)
                return false;
            if (LastUpdatedUserId != m.LastUpdatedUserId)
                return false;
            var t = _traces?.OrderBy(x => x.Index).ToList();
            var to = m._traces?.OrderBy(x => x.Index).ToList();
            if (!t.IsEqualHelper(to))
                return false;
           
            return true;
        }

        #endregion

        #region GetHashCode

        /// <summary>
        /// Uses only MontageId. This stays consistent with Equals, because equal montages must
        /// share that id.
        /// </summary>
        public override int GetHashCode()
        {
            return _montageId.GetHashCode();
        }

        #endregion

        #region ChangeTime
        /// <summary>
        /// Serialized, but not part of Equals.
        /// </summary>
        [DataMember]
        public DateTime ChangeTime { get; set; }
        #endregion

        /// <summary>
        /// Moves each listed trace by diff index positions, clamped to 0..Count-1, and shifts the
        /// traces it passes over by one step the other way. Example: Index values 0-4, moving the
        /// trace at 3 by -2 gives it 1, and the traces at 1 and 2 become 2 and 3. The method
        /// returns true even when none of the ids is found.
        /// </summary>
        public bool ReorderTraces(List<Guid> traceIds, int diff)
        {
            if (traceIds == null || traceIds.Count == 0)
                return false;
            // Duplicate ids would move the same trace twice, so the call is rejected.
            if (traceIds.Distinct().Count() != traceIds.Count) // Should never happen. Check for safety.
                return false;
            if (diff == 0)
                return false;
            MontageTrace component = null; 
            foreach (Guid traceId in traceIds)
            {
                component = Traces.FirstOrDefault(t => t.TraceId == traceId);
                if (component == null)
                {
                    continue;
                }

                var index = component.Index;
                var newIndex = component.Index + diff;
                if (newIndex < 0)
                    component.Index = 0;
                else if (newIndex >= Traces.Count)
                    component.Index = Traces.Count - 1;
                else
                    component.Index = newIndex;
                if (diff < 0)
                {
                    // When moving up, every trace between the new and the old position moves down
                    // one place to fill the gap.
                    foreach (var t in Traces.Where(t => t.Index >= newIndex && t.Index < index && t.TraceId != traceId))
                    {
                        ++t.Index;
                    }
                }
                else
                {
                    foreach (var t in Traces.Where(t => t.Index <= newIndex && t.Index > index &&  t.TraceId != traceId))
                    {
                        --t.Index;
                    }
                }
            }
            return true;
           
           
        }  

        /// <summary>
        /// Compared in Equals.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Guid? LabelSystemId { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Guid? LastUpdatedUserId { get; set; }

       
        /// <summary>
        /// Moves the block [startIndex, startIndex+count) next to the trace currently at newIndex.
        /// Example with A B C D E: start 0, count 2, target 3 (D) gives C D A B E, after the
        /// target. Start 3, count 1, target 1 (B) gives A D B C E, before the target. A downward
        /// move whose target lies inside the block returns false.
        /// </summary>
        public bool ReorderTraces(int startIndex, int count, int newIndex)
        {
            if (newIndex == startIndex)
                return false;
            if (newIndex > startIndex)
            {
                if (startIndex + count > newIndex)
                {
                    return false;
                }
            }

            // The target is captured before removal because removing the block shifts positions;
            // its new position is looked up again afterwards.
            var t = Traces[newIndex]; //Get the trace that is at the target index
            var tlist = _RemoveTraces(startIndex, count); //Remove and capture the list of traces to be moved
            if (tlist.Count == 0)
                return false;
            var index = Traces.IndexOf(t); //get the new index of the trace that are up or down a step
            _InsertTraces(new KeyValuePair<int, MontageTrace>(index, t), tlist); //Insert the list above or below the trace
            return true;
        }

       
        /// <summary>
        /// Inserts the block after the target when the block came from at or before the target's
        /// position, and before it otherwise. The block keeps its order.
        /// </summary>
        private void _InsertTraces(KeyValuePair<int, MontageTrace> insertBefore, List<KeyValuePair<int, MontageTrace>> toBeInserted)
        {
            if (toBeInserted.Count == 0)
                return;
            if (insertBefore.Value == null)
                return;
            int offset = 0;
            if (toBeInserted[0].Key <= insertBefore.Key)
                offset = 1;
            // An out-of-range key returns without inserting anything.
            if (insertBefore.Key < 0 || insertBefore.Key >= Traces.Count)
                return;
            for (int counter = 0; counter < toBeInserted.Count; counter++)
            {
                Traces.Insert(offset + insertBefore.Key + counter, toBeInserted[counter].Value);
            }
        }

        /// <summary>
        /// The traces are read into a list first and then removed by reference, so the removals do
        /// not shift the positions still being read. Each removal raises CollectionChanged, which
        /// unhooks the trace and raises "Montage".
        /// </summary>
        private List<KeyValuePair<int, MontageTrace>> _RemoveTraces(int startIndex, int count)
        {
            List<KeyValuePair<int, MontageTrace>> list = new List<KeyValuePair<int, MontageTrace>>();
            for (int counter = 0; counter < count; counter++)
            {
                list.Add(new KeyValuePair<int, MontageTrace>(startIndex + counter, Traces[startIndex + counter]));
            }
            foreach (KeyValuePair<int, MontageTrace> item in list)
            {
                _logger.Debug("Montage: Removing item: " + item.Value.Name);
                Traces.Remove(item.Value);
            }
            return list;
        }
        
        /// <summary>
        /// Find a trace by wanted properties
        /// </summary>
        /// <param name="traceId"></param>
        /// <param name="active"></param>
        /// <param name="reference"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public MontageTrace Find(Guid traceId, string active, string reference, out int index)
        {
            // Only visible traces are searched, and the index returned is the position in that
            // ordered visible list, not the trace's Index property. Matches are tried in order:
            // trace id; then active and reference names together, where a null active name matches
            // any trace but the reference must be non-null; then the active name alone. If nothing
            // matches, the method returns null and -1.
            var list = VisibleTraces.ToList();
            MontageTrace t = list.FirstOrDefault(t2 => t2.TraceId == traceId);
            if (t != null)
            {
                index = list.IndexOfInstance(t);
                return t;
            }
            foreach (var item in list)
            {
                if (active == null || active.Equals(item.ActiveName, StringComparison.OrdinalIgnoreCase))
                {
                    // If we really want to match both names
                    if (reference != null && reference.Equals(item.ReferenceName, StringComparison.OrdinalIgnoreCase))
                    {
                        index = list.IndexOf(item);
                        return item;
                    }
                }
            }
            foreach (var item in list)
            {
                if (active != null)
                {
                    // If only active name matches accept it
                    if (active.Equals(item.ActiveName, StringComparison.OrdinalIgnoreCase))
                    {
                        index = list.IndexOf(item);
                        return item;
                    }
                }
            }
            index = -1;
            return null;
        }

        /// <summary>
        /// Finds a trace by name and index. Used when importing montages.
        /// </summary>
        /// <param name="name">Name of trace</param>
        /// <param name="index">Index of trace</param>
        /// <returns>MontageTrace if found in montage</returns>
        public MontageTrace Find(string name, int index)
        {
            // An exact name plus Index match wins; otherwise the first trace with that name is
            // used. Name comparisons ignore case.
            MontageTrace sourceTrace = Traces.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && t.Index == index);
            if (sourceTrace == null) // Matching the name was more important than the index
                sourceTrace = Traces.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            return sourceTrace;
        }

        #region SubscribeToChange

        /// <summary>
        /// Removing each handler before adding it keeps repeated calls from stacking subscriptions.
        /// Each trace also subscribes its own children.
        /// </summary>
        public override void SubscribeToChange()
        {
            foreach (MontageTrace trace in _traces)
            {
                trace.PropertyChanged -= _TracePropertyChanged;
                trace.PropertyChanged += _TracePropertyChanged;
                trace.SubscribeToChange();
            }
            _traces.CollectionChanged -= _TracesCollectionChanged;
            _traces.CollectionChanged += _TracesCollectionChanged;
        }

        #endregion

        #region IConfigurational

        public void PreApply()
        {
        }
        #endregion


        #region IComparable

        /// <summary>
        /// Sorting montages by this method orders them by Guid, not by Name or Index. A null
        /// argument throws.
        /// </summary>
        public int CompareTo(Montage other)
        {
            return this.MontageId.CompareTo(other.MontageId);
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Gives the duplicate a new id, a copy name and a duplicated control, then replaces its
        /// traces with duplicates of this montage's traces. The property setter does not push the
        /// control into those traces.
        /// </summary>
        public override object Duplicate()
        {
            var m = base.Duplicate() as Montage;
            m.MontageId = Guid.NewGuid();
            m.Name = NamingHelper.CreateCopyOfName(Name);
            m.AllChannelControl = (this.AllChannelControl != null) ? this.AllChannelControl.Duplicate() as AllChannelControl : null;
            m.Traces.Clear();
            foreach (var trace in Traces)
            {
                m.Traces.Add(trace.Duplicate() as MontageTrace);
            }
            return m;
        }

        #endregion

        #region All channel control
        /// <summary>
        /// Set only inside SetACC. The two change handlers read it to stay quiet.
        /// </summary>
        private bool _UpdateTracesSilently { get; set; }
        /// <summary>
        /// The field is assigned without a change notification. A null control is stored but leaves
        /// the traces untouched. The finally block clears the mute flag even if a trace throws, and
        /// no combined notification is raised here.
        /// </summary>
        public void SetACC(AllChannelControl allChannelControl)
        {
            _allChannelControl = allChannelControl;
            if (allChannelControl == null)
                return;
            try
            {
                _UpdateTracesSilently = true; // Dont report changes for every trace, will be sent on atOnce
                foreach (var trace in Traces)
                {
                    trace.SetACC(allChannelControl);
                }
            }
            finally
            {
                _UpdateTracesSilently = false;
            }
        }

        /// <summary>
        /// This is true only when the label cache holds a label flagged AAR, so
        /// PopulateAllTheLabels must have run first.
        /// </summary>
        private bool _ContainsAARTrace()
        {
            if (AllTheLabels != null && AllTheLabels.Count > 0)
            {
                return AllTheLabels.Any(x => x.LabelFlag == LabelFlags.AAR);
            }
            return false;
        }

        /// <summary>
        /// Filtering is skipped only when AAR labels are present. In that case every non-special
        /// trace skips. A special trace also skips when one of its label names appears in a visible
        /// non-special trace; for example, a special trace on "X" skips if a visible normal trace
        /// also uses "X".
        /// </summary>
        public bool SkipFilterForTrace(MontageTrace trace)
        {
            if (_ContainsAARTrace())
            {
                if (!trace.Special)
                {
                    return true;
                }
                else if (trace.Special && trace.Combinations.Any(comb => VisibleTraces.Any(t => !t.Special && t.Combinations.Any(c => c.LabelName == comb.LabelName))))
                {
                    return true;
                }
                return false;
            }
            return false;
        }


        #endregion

        public override string ToString()
        {
            return $"Montage: {Name}";
        }

        /// <summary>
        /// A plain wrapper with no change notification. Equals compares it.
        /// </summary>
        public DateTime? LastUpdated
        {
            get { return _lastUpdated; }
            set { _lastUpdated = value; }
        }

        /// <summary>
        /// The sync id is MontageId; assigning it through the interface throws
        /// NotSupportedException.
        /// </summary>
        Guid ISyncable.UniqueId { get => MontageId; set => throw new NotSupportedException(); }
    }
}
