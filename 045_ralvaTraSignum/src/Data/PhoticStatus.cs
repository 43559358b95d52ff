/*
 * Reports photic state: connection, flashing, program playback and the current program item, with
 * value equality over those four fields.
 */
using System;

using ralvaTra.Patient.Extensions;


namespace ralvaTra.Signum.Data
{
    public class PhoticStatus : IInfoBase
    {
        public PhoticStatus()
        {
            // Each instance gets a fresh random id, and the id plays no part in Equals.
            UniqueId = Guid.NewGuid().ToString();
        }

        public Guid InfoType
        {
            get { return InfoTypes.PhoticStatus; }
        }

        public string UniqueId { get; private set; }

        public bool IsFlashing { get; set; }

        public bool IsPhoticConnected { get; set; }

        public bool IsPlayingProgram { get; set; }

        public int CurrentPlayingPhoticProgramItem { get; set; }

        public override bool Equals(object obj)
        {
            PhoticStatus other = obj as PhoticStatus;
            if (other == null) return false;

            // Two statuses with the same four state values are equal even though their ids always
            // differ.
            return other.IsFlashing == this.IsFlashing &&
                other.IsPhoticConnected == this.IsPhoticConnected &&
                other.IsPlayingProgram == this.IsPlayingProgram &&
                other.CurrentPlayingPhoticProgramItem == this.CurrentPlayingPhoticProgramItem;
        }

        public override int GetHashCode()
        {
            // Hashes the same four values that Equals compares, so equal statuses hash alike.
            return IsFlashing.GetHashCode()
                ^ IsPhoticConnected.GetHashCode()
                ^ IsPlayingProgram.GetHashCode()
                ^ CurrentPlayingPhoticProgramItem.GetHashCode();
        }

    }
} 
