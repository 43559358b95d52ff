/*
 * Collects montage configuration changes and formats them as display text. General changes and
 * per-channel changes are kept in two separate lists that the constructor creates. A change is
 * recorded only when the old and new values have different ToString output. GetMessageText lists
 * general changes first, then channel changes, one line each. MontageChange turns values into
 * display strings, showing booleans and NaN as On or Off.
 */
using ralvaTra.Localization;
using System;
using System.Collections.Generic;
using System.Text;

namespace ralvaTra.Signum.Data
{
    public class MontageChanges
    {
        public MontageChanges()
        {
            Changes = new List<MontageChange>();
            ChannelChanges = new List<SingleChannelChange>();
        }

        public bool IsEmpty
        {
            // True only when neither list holds a change.
            get { return Changes.Count + ChannelChanges.Count == 0; }
        }

        public List<MontageChange> Changes { get; private set; }

        public List<SingleChannelChange> ChannelChanges { get; private set; }

        public string GetMessageText()
        {
            StringBuilder messageText = new StringBuilder();

            foreach (MontageChange changeInfo in Changes)
            {
                messageText.AppendLine(changeInfo.GetMessageText());
            }

            foreach (SingleChannelChange changeInfo in ChannelChanges)
            {
                messageText.AppendLine(changeInfo.GetMessageText());
            }

            // The final Trim removes the trailing newline that AppendLine leaves after the last
            // entry.
            return messageText.ToString().Trim();
        }

        /// <summary>
        /// Adds a change to a general part of the montage configuration
        /// </summary>
        public virtual void AddChange(string name, object oldValue, object newValue, string unit = null)
        {
            // Compares the values' text rather than the values themselves, so the int 1 and the
            // double 1.0, which both print as "1", count as unchanged and are skipped.
            if (Changes != null && oldValue.ToString() != newValue.ToString())
            {
                Changes.Add(new MontageChange() { PropertyName = name, OldValue = oldValue, NewValue = newValue, UnitString = unit });
            }
        }

        /// <summary>
        /// Adds a change to a channel part of the montage configuration
        /// </summary>
        public void AddSingleChannelChange(string tranceName, string propertyName, object oldValue, object newValue, string unit = null)
        {
            if (ChannelChanges != null && oldValue.ToString() != newValue.ToString())
            {
                ChannelChanges.Add(new SingleChannelChange() { ChannelName = tranceName, PropertyName = propertyName, OldValue = oldValue, NewValue = newValue, UnitString = unit });
            }
        }
    }

    public class SingleChannelChange : MontageChange
    {
        public string ChannelName { get; set; }

        public override string GetMessageText()
        {
            StringBuilder message = new StringBuilder();

            // Formats as "channel #property: old → new", using the same value transformation as
            // the base class.
            message.AppendFormat("{0} #{1}: {2} → {3}", ChannelName, PropertyName, TransformValue(OldValue), TransformValue(NewValue));

            message.AppendLine();
            return message.ToString().Trim();
        }
    }

    public class MontageChange
    {
        public string PropertyName { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
        /// <summary>
        /// Optional unit string
        /// </summary>
        public string UnitString { get; set; }

        /// <summary>
        /// Transforms a value into an appropriate display string.  At the moment this is used to transform booleans into On / Off
        /// </summary>
        public virtual string TransformValue(object value)
        {
            // A null value is shown as the Off string, the same as false or NaN.
            if (value == null)
            {
                return Strings.OffString;
            }

            // Turn Booleans into "On" or "Off" strings
            if (value is Boolean)
            {
                bool currentSetupBoolValue = (bool)value;

                if (!currentSetupBoolValue)
                {
                    return Strings.OffString;
                }
                else
                {
                    return Strings.OnString;
                }
            }
        
            if (value is Double)
            {
                double number = (double)value;
                
                // Standard display for double.NaN's only... Other unit types can be manually set
                if (double.IsNaN(number))
                {
                    return Strings.OffString;
                }

                // A double with no unit gets "Hz" written into the UnitString property. The
                // setting persists on the object, so the later call for NewValue, and every call
                // after it, also appends Hz. For example, old 50.0 and new NaN display as "50 Hz →
                // Off".
                if (UnitString == null)
                {
                    UnitString = "Hz";
                }
            }

            // Return the value with an optional UnitString
            if (UnitString != null)
            {
                return String.Format("{0} {1}", value, UnitString);
            }

            return String.Format("{0}", value);
        }

        /// <summary>
        /// Gets the message text for this info
        /// </summary>
        public virtual string GetMessageText()
        {
            StringBuilder message = new StringBuilder();
            message.AppendFormat("{0}: {1} → {2}", PropertyName, TransformValue(OldValue), TransformValue(NewValue));
            message.AppendLine();
            return message.ToString().Trim();
        }

        /// <summary>
        /// Ignores UnitString, and ignores ChannelName in the subclass, so two changes that differ
        /// only in those fields compare equal.
        /// </summary>
        protected bool Equals(MontageChange other)
        {
            return string.Equals(PropertyName, other.PropertyName) && Equals(OldValue, other.OldValue) && Equals(NewValue, other.NewValue);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact runtime type match, so a MontageChange and a SingleChannelChange
            // are never equal.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((MontageChange)obj);
        }

        public override int GetHashCode()
        {
            // Combines the same three fields that Equals compares, using the 397 multiplier.
            // unchecked lets the arithmetic overflow and wrap without throwing.
            unchecked
            {
                int hashCode = (PropertyName != null ? PropertyName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (OldValue != null ? OldValue.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (NewValue != null ? NewValue.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
