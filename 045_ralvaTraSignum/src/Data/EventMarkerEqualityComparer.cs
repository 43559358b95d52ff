/*
 * Decides whether two event markers count as the same by comparing event type, the start and end
 * times with their effective counterparts, both sensors, the system-inserted flag and the
 * annotation, stopping at the first difference. GetHashCode XORs the same fields except the
 * annotation, so markers that pass Equals share a hash.
 */
using System.Collections.Generic;

namespace ralvaTra.Signum.Data
{
    public class EventMarkerEqualityComparer : IEqualityComparer<EventMarker>
    {
        public bool Equals(EventMarker x, EventMarker y)
        {
            // A null on either side makes the pair unequal, even when both are null.
            if (x == null || y == null)
                return false;

            if (y.EventTypeId != x.EventTypeId)
                return false;

            if (y.StartTime != x.StartTime
                || y.EffectiveStartTime != x.EffectiveStartTime
                || y.EndTime != x.EndTime
                || y.EffectiveEndTime != x.EffectiveEndTime)
                return false;

            if (y.ActiveSensor != x.ActiveSensor
                || y.ReferenceSensor != x.ReferenceSensor)
                return false;

            if (y.SystemInserted != x.SystemInserted)
                return false;

            if (y.Annotation != x.Annotation)
                return false;
            return true;
        }

        public int GetHashCode(EventMarker obj)
        {
            if (obj == null)
                return 0;
            // Annotation is left out, so markers that differ only there share a hash and are then
            // told apart by Equals.
            return obj.EventTypeId.GetHashCode()
                ^ obj.StartTime.GetHashCode()
                ^ obj.EffectiveStartTime.GetHashCode()
                ^ obj.EndTime.GetHashCode()
                ^ obj.EffectiveEndTime.GetHashCode()
                ^ (obj.ActiveSensor != null ? obj.ActiveSensor.GetHashCode() : 0)
                ^ (obj.ReferenceSensor != null ? obj.ReferenceSensor.GetHashCode() : 0)
                ^ obj.SystemInserted.GetHashCode();
        }
    }
}
