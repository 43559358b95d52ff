/*
 * A named, persisted collection of Overview entries with an identifier, a duration, a height and a
 * numeric-display flag, whose access depends on the owning user and user groups. It passes change
 * notices upward: collection changes and any property change of a contained Overview raise a
 * change for Overviews, and the numeric flag is recomputed whenever an item reports
 * DisplayNumerical. Handlers are wired in the constructor and again after data-contract
 * deserialization, because that process does not run the constructor. Duplicate gives a copy with
 * fresh ids and duplicated montages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Toolbox.Utils;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class OverviewSetup : MembershipInfoBase, ISettingsInfo, ISyncable
    {
        /// <summary>Deep copy (SignumDataBase.Clone) typed as OverviewSetup.</summary>
        public new OverviewSetup Clone() { return (OverviewSetup)base.Clone(); }

        /// <summary>
        /// Change handlers for this collection are attached in the constructor and after deserialization.
        /// </summary>
        [DataMember]
        protected ObservableCollection<Overview> _overviews;

        public override string ToString() { return "OverviewSetup: " + this.Name; }

        public ObservableCollection<Overview> Overviews { get { return _overviews; } }
        [DataMember]
        public Guid OverviewSetupId { get; set; }
        [DataMember]
        public int OverviewDurationSeconds { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Height { get; set; }
        [DataMember]
        private bool _DisplayNumericalValues;
        /// <summary>
        /// The setter has no equality check, so every assignment raises a change, including the
        /// recomputation in Overview_PropertyChanged.
        /// </summary>
        public bool DisplayNumericalValues
        {
            get { return _DisplayNumericalValues; }
            set { _DisplayNumericalValues = value; _SendPropertyChanged("DisplayNumericalValues"); }
        }

        [DataMember(EmitDefaultValue = false)]
        private Nullable<DateTime> _lastUpdated;

        public static readonly Guid AsRecordedId = new Guid("00000000-0000-0000-0000-000000000001");

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Nullable<Guid> UserId { get; set; }

        /// <summary>
        /// A new setup gets a fresh random id and an empty collection that is already subscribed
        /// for changes; permittedUserGroupIds goes to the base class.
        /// </summary>
        public OverviewSetup(IEnumerable<Guid> permittedUserGroupIds = null)
            : base(permittedUserGroupIds)
        {
            OverviewSetupId = Guid.NewGuid();
            _overviews = new ObservableCollection<Overview>();
            _overviews.CollectionChanged += _overviews_CollectionChanged;
        }

        [OnDeserialized]
        private void OnDeserializedOverviewSetup(StreamingContext context)
        {
            // A setup deserialized without the collection keeps it null and gets no handlers.
            if (_overviews == null)
                return;
            _overviews.CollectionChanged += _overviews_CollectionChanged;
            foreach (Overview over in _overviews)
                over.PropertyChanged += Overview_PropertyChanged;
        }
        /// <summary>
        /// Attaches the item handler to added Overviews and detaches it from removed ones, so
        /// removed items stop raising changes here.
        /// </summary>
        void _overviews_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _SendPropertyChanged("Overviews");
            if (e.NewItems != null)
                foreach (Overview over in e.NewItems)
                    over.PropertyChanged += Overview_PropertyChanged;

            if (e.OldItems != null)
                foreach (Overview over in e.OldItems)
                    over.PropertyChanged -= Overview_PropertyChanged;
        }

        private void Overview_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When any item switches DisplayNumerical, the flag is set to true if at least one
            // overview has it. Its setter raises its own change before Overviews is raised.
            if (e.PropertyName == "DisplayNumerical")
                DisplayNumericalValues = this.Overviews.Any(x => x.DisplayNumerical);
            _SendPropertyChanged("Overviews");
        }

        public void PreApply() { }

        public Guid InfoType { get { return InfoTypes.OverviewSetupInfo; } }
        public string UniqueId { get { return this.OverviewSetupId.ToString(); } }

        /// <summary>
        /// Starts from the base duplicate, then gives the copy a new id and a copy-style name. Each
        /// of its overviews gets a new id, points at the new setup id, and has its montage replaced
        /// by that montage's Duplicate.
        /// </summary>
        public override object Duplicate()
        {
            OverviewSetup newOv = base.Duplicate() as OverviewSetup;
            newOv.OverviewSetupId = Guid.NewGuid();
            newOv.Name = NamingHelper.CreateCopyOfName(newOv.Name);
            foreach (var item in newOv.Overviews)
            {
                item.OverviewId = Guid.NewGuid();
                item.OverviewSetupId = newOv.OverviewSetupId;
                item.Montage = (Montage)item.Montage.Duplicate();
            }
            return newOv;
        }

        /// <summary>
        /// MemberwiseClone copies field references, so the copy shares this instance's _overviews
        /// collection.
        /// </summary>
        public OverviewSetup ShallowCopy()
        {
            return this.MemberwiseClone() as OverviewSetup;
        }

        public Nullable<DateTime> LastUpdated { get => _lastUpdated; set => _lastUpdated = value; }

        /// <summary>
        /// The explicit ISyncable id maps to OverviewSetupId, and setting it through the interface
        /// throws.
        /// </summary>
        Guid ISyncable.UniqueId
        {
            get => OverviewSetupId;
            set => throw new NotSupportedException();
        }
        /// <summary>
        /// Compares the scalar fields first, then both overview lists sorted by OverviewId, so the
        /// item order in the collection doesn't matter. UserId and the permitted groups are not
        /// compared.
        /// </summary>
        public override bool Equals(object obj)
        {

            OverviewSetup other = obj as OverviewSetup;
            if (other == null)
                return false;


            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;
            if (this.OverviewSetupId != other.OverviewSetupId)
                return false;
            if (this.Height != other.Height)
                return false;
            if (!Tools.IsEqualHelper(this.Name, other.Name))
                return false;
            if (!(this.LastUpdated == other.LastUpdated))
                return false;
            if (this.OverviewDurationSeconds != other.OverviewDurationSeconds)
                return false;
            if (this.DisplayNumericalValues != other.DisplayNumericalValues)
                return false;
            // The ?. operator yields null when _overviews is null, and IsEqualHelper then receives
            // that null.
            var othr = other._overviews?.OrderBy(o => o.OverviewId).ToList();
            var thz = this._overviews?.OrderBy(o => o.OverviewId).ToList();
            if (!Tools.IsEqualHelper(thz, othr))
                return false;

            return true;

        }
        /// <summary>
        /// Hashes only OverviewSetupId, which Equals also requires to match, so equal setups get
        /// equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return OverviewSetupId.GetHashCode();
        }

        /// <summary>
        /// A user with no groups falls back to the base rule. Otherwise access is granted on an
        /// owner match, or when the setup has neither an owner nor permitted groups. Every other
        /// case goes to the base rule.
        /// </summary>
        public override bool IsUserAllowed(IUserInfo user)
        {
            if (user.UserGroupIds.Length == 0)
                return base.IsUserAllowed(user);

            if (this.UserId != null && user.Id == this.UserId)
                return true;

            if (this.UserId == null && this.PermittedUserGroupIds.Count() == 0)
                return true;
            //Nu  kommer en eventuel root ovesetup som er markeret med tildelt bruger, ogsaa med..
            return base.IsUserAllowed(user);
        }
    }
}
