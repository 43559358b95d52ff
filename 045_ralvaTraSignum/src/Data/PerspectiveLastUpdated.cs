/*
 * Holds one perspective's id, name, last-update time and type so that a local copy and a remote
 * copy can be compared and the user told which side is newer. Only the id, name, time and type id
 * are data members; status, type and the local flag are set at runtime. Each setter calls
 * _SendPropertyChanged only when the value really changes, and the LastUpdated and
 * LastUpdatedStatus setters also name TooltipText, because that text is built from them.
 * CompareAndSet sets the statuses of a local/remote pair; TooltipText and IsFiltered then read the
 * result.
 */
using System;
using System.Runtime.Serialization;

using Toolbox.Utils;

using ralvaTra.Patient.Extensions;
using ralvaTra.Localization;

namespace ralvaTra.Signum.Data
{
    [DataContract]
    public class PerspectiveLastUpdated : SignumDataBase, ISettingsInfo
    {
        [DataMember]
        private Guid _perspectiveId;
        [DataMember]
        private String _name;
        [DataMember]
        private DateTime? _lastUpdated;
        [DataMember]
        private Guid? _perspectiveTypeId;

        /// <summary>
        /// These two fields are not data members, so a deserialized instance holds the enum default
        /// in each until a setter or CompareAndSet assigns them.
        /// </summary>
        private PerspectiveLastUpdatedStatus _lastUpdatedStatus;
        private PerspectiveType _perspectiveType;

        /// <summary>
        /// No type id is known here, so the type starts as Unknown and the status as NotNew until
        /// CompareAndSet runs.
        /// </summary>
        public PerspectiveLastUpdated(Guid perspectiveId, String name, DateTime? lastUpdated)
        {
            PerspectiveId = perspectiveId;
            Name = name;
            LastUpdated = lastUpdated;
            LastUpdatedStatus = PerspectiveLastUpdatedStatus.NotNew;
            PerspectiveType = PerspectiveType.Unknown;
        }

        public PerspectiveLastUpdated(Perspective perspective)
        {
            PerspectiveId = perspective.PerspectiveId;
            Name = perspective.Name;
            LastUpdated = null;
            LastUpdatedStatus = PerspectiveLastUpdatedStatus.NotNew;
            // Any type id other than Acquire maps to Review here, unlike the PerspectiveTypeId
            // setter, which maps unrecognized ids to Unknown; _perspectiveTypeId itself is left
            // null.
            PerspectiveType = (perspective.PerspectiveTypeId == PerspectiveTypes.Acquire) ? PerspectiveType.Acquire : PerspectiveType.Review;
        }

        public override String ToString()
        {
            string lastUpdated = LastUpdated.HasValue ? "LU = " + LastUpdated.ToString() : "LU = null";
            return Name + " " + lastUpdated + " " + LastUpdatedStatus.ToString();
        }

        /// <summary>
        /// Equality looks only at Name, PerspectiveId and LastUpdated; status, type and type id are
        /// ignored, so two items that differ only in status compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is PerspectiveLastUpdated itemB))
            {
                return false;
            }
            if (ReferenceEquals(this, itemB))
            {
                return true;
            }
            if (GetType() != itemB.GetType())
            {
                return false;
            }
            if (!Tools.IsEqualHelper(Name, itemB.Name) ||
                                  !PerspectiveId.Equals(itemB.PerspectiveId) ||
                                  !LastUpdated.Equals(itemB.LastUpdated))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hashing on the id alone stays consistent with Equals, since equal items always share an
        /// id.
        /// </summary>
        public override int GetHashCode()
        {
            return PerspectiveId.GetHashCode();
        }

        public Guid PerspectiveId
        {
            get { return _perspectiveId; }
            set { if (_perspectiveId != value) { _perspectiveId = value; _SendPropertyChanged("PerspectiveId"); } }
        }

        public String Name
        {
            get { return _name; }
            set { if (_name != value) { _name = value; _SendPropertyChanged("Name"); } }
        }

        public DateTime? LastUpdated
        {
            get { return _lastUpdated; }
            set
            {
                // Nullable comparison means that a change from null to a time, or from a time to
                // null, counts as a change and notifies.
                if (value != this._lastUpdated)
                {
                    this._lastUpdated = value;
                    _SendPropertyChanged("LastUpdated");
                    _SendPropertyChanged("TooltipText");
                }
            }
        }

        public Guid? PerspectiveTypeId
        {
            get { return _perspectiveTypeId; }
            set
            {
                if (value != this._perspectiveTypeId)
                {
                    this._perspectiveTypeId = value;
                    // Setting the id to null leaves PerspectiveType at its previous value; a
                    // non-null id that is neither Acquire nor Review sets it to Unknown.
                    if(_perspectiveTypeId.HasValue)
                    {
                        PerspectiveType = (_perspectiveTypeId.Value == PerspectiveTypes.Acquire) ? PerspectiveType.Acquire : ((_perspectiveTypeId.Value == PerspectiveTypes.Review) ? PerspectiveType.Review : PerspectiveType.Unknown);
                    }
                    _SendPropertyChanged("PerspectiveTypeId");
                }
            }
        }


        public Guid InfoType
        {
            get { return InfoTypes.PerspectiveLastUpdatedInfo; }
        }

        public String UniqueId
        {
            get { return PerspectiveId.ToString(); }
        }

        public void PreApply()
        {
            // Nothing to do for now.
        }

        public PerspectiveLastUpdatedStatus LastUpdatedStatus
        {
            get { return this._lastUpdatedStatus; }
            set
            {
                if (value != this._lastUpdatedStatus)
                {
                    this._lastUpdatedStatus = value;
                    _SendPropertyChanged("LastUpdatedStatus");
                    _SendPropertyChanged("TooltipText");
                }
            }
        }

        public PerspectiveType PerspectiveType
        {
            get { return this._perspectiveType; }
            set
            {
                if (value != this._perspectiveType)
                {
                    this._perspectiveType = value;
                    _SendPropertyChanged("PerspectiveType");
                }
            }
        }

        /// <summary>
        /// Returns true when the item should be hidden. For example, ReviewOnly with an Acquire
        /// item returns true, and an item of Unknown type is hidden by every filter except All.
        /// </summary>
        public bool IsFiltered(ShowPerspectivesFilter filter)
        {
            if (filter == ShowPerspectivesFilter.All)
            {
                return false;
            }
            if ((filter == ShowPerspectivesFilter.AcquireOnly) && (this.PerspectiveType == PerspectiveType.Acquire))
            {
                return false;
            }
            if ((filter == ShowPerspectivesFilter.ReviewOnly) && (this.PerspectiveType == PerspectiveType.Review))
            {
                return false;
            }
            return true;
        }

        public bool? IsLocalItem { get; set; }

        public string TooltipText
        {
            get
            {
                string serverOrLocalString, lastUpdatedString, stringA;

                // A null IsLocalItem counts as not local. A local item is described against the
                // server string, and any other item against the local string.
                serverOrLocalString = (IsLocalItem.HasValue && IsLocalItem.Value) ?
                    Strings.SyncPerspectivesServerString : Strings.SyncPerspectivesLocalString;

                // An empty string when there is no time; otherwise the stored value is converted
                // with ToLocalTime, which treats an Unspecified kind as UTC.
                lastUpdatedString = !LastUpdated.HasValue ? "" : Strings.SyncPerspectivesLastUpdatedString + " " + LastUpdated.Value.ToLocalTime().ToString();

                // NotNew and any other status show only the last-updated part, which may be empty.
                switch (this.LastUpdatedStatus)
                {
                    case PerspectiveLastUpdatedStatus.Newer:
                        stringA = Strings.SyncPerspectivesIsNewerThanString + " "
                            + serverOrLocalString + " " + Strings.SyncPerspectivesSingularString + ". "
                            + lastUpdatedString;
                        break;
                    case PerspectiveLastUpdatedStatus.New:
                        stringA = Strings.SyncPerspectivesDoesNotExistString + " "
                            + serverOrLocalString + " " + Strings.SyncPerspectivesPluralString + ". "
                            + lastUpdatedString;
                        break;
                    default: stringA = lastUpdatedString; break;
                }
                return stringA;
            }
        }

        /// <summary>
        /// Copies name, time and status but keeps this item's id and type, so the item's identity
        /// and its hash code do not change.
        /// </summary>
        public void UpdateFrom(PerspectiveLastUpdated sourceItem)
        {
            this.Name = sourceItem.Name;
            this.LastUpdated = sourceItem.LastUpdated;
            this.LastUpdatedStatus = sourceItem.LastUpdatedStatus;
        }
        /// <summary>
        /// Leaves the item in the same state the Perspective constructor gives, apart from id and
        /// type, which are left as they were.
        /// </summary>
        public void UpdateFrom(Perspective sourceItem)
        {
            this.Name = sourceItem.Name;
            this.LastUpdated = null;
            this.LastUpdatedStatus = PerspectiveLastUpdatedStatus.NotNew;
        }

        /// <summary>
        /// When only one side exists, that side is marked NotNew and nothing is compared.
        /// </summary>
        public static void CompareAndSet(PerspectiveLastUpdated localItem, PerspectiveLastUpdated remoteItem)
        {
            if ((localItem != null) && (remoteItem == null))
            {
                localItem.LastUpdatedStatus = PerspectiveLastUpdatedStatus.NotNew;
                return;
            }
            if ((localItem == null) && (remoteItem != null))
            {
                remoteItem.LastUpdatedStatus = PerspectiveLastUpdatedStatus.NotNew;
                return;
            }
            if ((localItem == null) && (remoteItem == null))
            {
                return;
            }
            // If either side has no time, both statuses keep whatever values they had before this
            // call.
            if (localItem.LastUpdated.HasValue)
            {
                if (remoteItem.LastUpdated.HasValue)
                {
                    TimeSpan reviewLastUpdatedTimeSpan = localItem.LastUpdated.Value - remoteItem.LastUpdated.Value;
                    // Times less than one second apart count as equal. For example, local
                    // 10:00:00.400 and remote 10:00:00.900 differ by -500 ms, so both become
                    // NotNew.
                    if (Math.Abs(reviewLastUpdatedTimeSpan.TotalMilliseconds) < 1000)
                    {
                        localItem.LastUpdatedStatus = PerspectiveLastUpdatedStatus.NotNew;
                        remoteItem.LastUpdatedStatus = PerspectiveLastUpdatedStatus.NotNew;
                        return;
                    }
                    // A negative difference means the local time is earlier. For example, local
                    // 10:00:00 and remote 10:00:05 give -5 s, so the remote item is marked Newer.
                    if (reviewLastUpdatedTimeSpan.Ticks < 0)
                    {
                        localItem.LastUpdatedStatus = PerspectiveLastUpdatedStatus.NotNew;
                        remoteItem.LastUpdatedStatus = PerspectiveLastUpdatedStatus.Newer;
                        return;
                    }
                    // Reached only when the local time is at least one second later than the
                    // remote time.
                    localItem.LastUpdatedStatus = PerspectiveLastUpdatedStatus.Newer;
                    remoteItem.LastUpdatedStatus = PerspectiveLastUpdatedStatus.NotNew;
                }
            }
        }
    }
}
