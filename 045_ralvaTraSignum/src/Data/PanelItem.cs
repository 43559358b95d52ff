/*
 * A panel entry tied to a perspective and identified by PanelItemId, which serves as its settings
 * unique id and its sync id. Duplicate makes a copy under a fresh id. Equality compares the id,
 * perspective, index, expanded state and name, while the hash uses the id alone.
 */
using System;
using System.Runtime.Serialization;

using Toolbox.Utils;

using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data
{
    public class PanelItem : SignumDataBase, ISettingsInfo, ISyncable
    {
        #region Data Members

        /// <summary>
        /// Because EmitDefaultValue is false, a null timestamp is left out of the serialized
        /// output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private DateTime? _lastUpdated;

        #endregion

        #region Public and Private Methods

        public override string ToString()
        {
            return "PanelItem: " + PanelItemId.ToString();
        }

        #endregion

        #region Properties

        [DataMember]
        public string Name { get; set; }

        public void PreApply()
        {
        }

        public Guid InfoType
        {
            get { return InfoTypes.PanelItem; }
        }

        public string UniqueId { get { return PanelItemId.ToString(); } }


        #region Duplicate stuff...

        /// <summary>
        /// Starts from the base duplicate and gives it a new PanelItemId so the copy is a distinct
        /// item. Perspective, index and expanded state are then set explicitly on the copy.
        /// </summary>
        public override object Duplicate()
        {
            var pi = base.Duplicate() as PanelItem;

            pi.PanelItemId = Guid.NewGuid();
            pi.PerspectiveId = PerspectiveId;

            pi.Index = Index;
            pi.Expanded = Expanded;

            return pi;
        }

        /// <summary>
        /// MemberwiseClone copies fields only, so the copy keeps the same PanelItemId and compares
        /// equal to this item.
        /// </summary>
        public PanelItem ShallowCopy()
        {
            return MemberwiseClone() as PanelItem;
        }

        #endregion

        public DateTime? LastUpdated { get { return _lastUpdated; } set { _lastUpdated = value; } }

        [DataMember]
        public Guid PanelItemId { get; set; }

        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public bool Expanded { get; set; }

        [DataMember]
        public Guid PerspectiveId { get; set; }

        /// <summary>
        /// The sync identity maps to PanelItemId and the setter ignores assignments, so this id
        /// changes only through PanelItemId.
        /// </summary>
        Guid ISyncable.UniqueId
        {
            get { return PanelItemId; }
            set { }
        }

        #endregion

        #region Equals and Hash Code

        public override bool Equals(object obj)
        {
            var pi = obj as PanelItem;

            if (pi == null) return false;

            if (ReferenceEquals(this, pi)) return true;

            // Rejects subclasses, so a derived item never equals a plain PanelItem even when every
            // compared field matches.
            if (GetType() != pi.GetType()) return false;

            if (PanelItemId != pi.PanelItemId
                || PerspectiveId != pi.PerspectiveId
                || Expanded != pi.Expanded
                || Index != pi.Index
                || !Tools.IsEqualHelper(Name, pi.Name))
                return false;

            return true;
        }

        /// <summary>
        /// Hashing only the id stays consistent with Equals, because equal items always share
        /// PanelItemId.
        /// </summary>
        public override int GetHashCode()
        {
            return PanelItemId.GetHashCode();
        }

        #endregion
    }
}
