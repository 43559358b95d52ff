using System;
using System.Linq;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Holds information about pruning in the FENVEZA file.
    /// (Note that the PruneSegments class, although it implements similar features,
    /// cannot be serialized for this purpose.)
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class VirtualPruneInfo : ISettingsInfo
    {
        /// <summary>
        /// With EmitDefaultValue = false, false flags and null segments are not written. Readers
        /// get false or null back, and older payloads without these members still load.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired = false, EmitDefaultValue = false)]
        private bool _canVirtualPrune;
        [System.Runtime.Serialization.DataMember(IsRequired = false, EmitDefaultValue = false)]
        private bool _undoPrune;
        [System.Runtime.Serialization.DataMember(IsRequired = false, EmitDefaultValue = false)]
        private Segments _prunedSegments;

        // Make a new info telling which segments were pruned.
        public VirtualPruneInfo(PruneSegments prunedSegments)
        {
            // A null PruneSegments leaves the segments null. The UndoPrune flag is set explicitly
            // to false.
            _prunedSegments = prunedSegments != null ? prunedSegments.GetAllSegments() : null;
            _undoPrune = false;
        }
        // Make a new info telling to undo all pruning.
        public VirtualPruneInfo(bool undoPrune)
        {
            // Segments stay null and CanVirtualPrune stays false.
            _undoPrune = undoPrune;
        }
        public VirtualPruneInfo()
        {

        }

        // Indicates that virtual pruning should be undone.
        public bool UndoPrune { get { return _undoPrune; } }
        // Gets the pruned segments as indicated in the message.
        public Segments PrunedSegments { get { return _prunedSegments; } }

        #region IInfoBase Members

        public Guid InfoType
        {
            get { return InfoTypes.VirtualPruneInfo; }
        }
        /// <summary>
        /// Every instance shares this id, so one key stands for all prune infos.
        /// </summary>
        public string UniqueId
        {
            get { return InfoTypes.VirtualPruneInfo.ToString(); }
        }

        #endregion

        #region ISettingsInfo Members

        public void SubscribeToChange()
        {
        }
        public void PreApply()
        {
            //nada
        }
        public string Name
        {
            get { return "VirtualPruneInfo"; }
        }

        /// <summary>
        /// Read by UG to decide it should enable virtual pruning.
        /// </summary>
        public bool CanVirtualPrune
        {
            get { return _canVirtualPrune; }
            set { _canVirtualPrune = value; }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region ICloneable Members


        /// <summary>
        /// The pruned segments and both flags are carried into the clone. Entries that are not PruneSegment
        /// are dropped by OfType, and a null list stays null.
        /// </summary>
        public object Clone()
        {
            VirtualPruneInfo clone;
            if (_prunedSegments != null)
                clone = new VirtualPruneInfo(new PruneSegments(_prunedSegments.OfType<PruneSegment>()));
            else
                clone = new VirtualPruneInfo((PruneSegments)null);
            clone._undoPrune = _undoPrune;
            clone._canVirtualPrune = _canVirtualPrune;
            return clone;
        }
        #endregion
    }
}
