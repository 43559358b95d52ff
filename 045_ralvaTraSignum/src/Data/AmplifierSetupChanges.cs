/*
 * Records how an amplifier setup differs from an earlier one and turns those differences into a
 * multi-line text message. AmplifierSetupChanges holds two lists: whole-setup changes and
 * per-channel changes. GetMessageText prints the whole-setup changes first, then the channel
 * changes grouped by input type and channel number. Each change renders its old and new values
 * through the virtual TransformValue, which the on/off and frequency subclasses override. The
 * change classes compare by value, so equal changes can be found or deduplicated in collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ralvaTra.Localization;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
	// Class used to save away what changes was made when a file are recorded with a new amplifier setup
	public class AmplifierSetupChanges
	{
		public AmplifierSetupChanges()
		{
			// Both lists are created here and have private setters, so callers add to them but
			// never see null.
			Changes = new List<AmplifierSetupChange>();
			ChannelChanges = new List<AmplifierSetupChannelChange>();
		}

		/// <summary>
		/// True only when both lists are empty; a change in either list makes the setup non-empty.
		/// </summary>
		public bool IsEmpty
		{
			get { return (Changes.Count + ChannelChanges.Count) == 0; }
		}

		public string UserName { get; set; }
		public List<AmplifierSetupChange> Changes { get; private set; }
		public List<AmplifierSetupChannelChange> ChannelChanges { get; private set; }

		/// <summary>
		/// Whole-setup changes come out one per line as "Name: old → new". Channel changes get one
		/// line per channel, headed by the input type's Name and "#" plus the channel number. The
		/// array is only searched when ChannelChanges is non-empty, and then it must not be null,
		/// because LINQ FirstOrDefault throws on a null source.
		/// </summary>
		public string GetMessageText(AmplifierInputType[] amplifierInputTypes)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (AmplifierSetupChange c in Changes)
			{
				sb.AppendFormat("{0}: {1} → {2}",
						 c.PropertyName,
						 c.TransformValue(c.OldValue),
						 c.TransformValue(c.NewValue));
				sb.AppendLine();
			}

			// GroupBy keeps groups in the order their keys first appear, so input types and
			// channels print in the order the changes were added.
			IEnumerable<IGrouping<Guid, AmplifierSetupChannelChange>> inputTypesGroups =
				ChannelChanges.GroupBy(c => c.InputTypeId);
			foreach (IGrouping<Guid, AmplifierSetupChannelChange> inputTypes in inputTypesGroups)
			{
				// An id with no match falls back to a newly constructed AmplifierInputType, so the
				// line still prints, with that object's default Name.
				AmplifierInputType inputType =
					amplifierInputTypes.FirstOrDefault(t => t.AmplifierInputTypeId == inputTypes.Key) ??
					new AmplifierInputType();

				foreach (IGrouping<int, AmplifierSetupChannelChange> changes in inputTypes.GroupBy(c => c.ChannelNumber))
				{
					System.Text.StringBuilder s = new System.Text.StringBuilder();
					s.AppendFormat("{0} #{1}: ", inputType.Name, changes.Key);
					bool displayPropertyNames = false;
					foreach (AmplifierSetupChannelChange c in changes)
					{
						// A null PropertyName marks a whole-channel change and is written straight
						// to the output, not to the channel buffer. OldValue null gives "Added",
						// NewValue null gives "Removed", and both set gives "Unspecified". The
						// value shown is NewValue, or OldValue when NewValue is null, printed
						// without TransformValue.
						if (c.PropertyName == null)
						{
							sb.AppendFormat("{0} #{1}: {2} {3}",
									 inputType.Name,
									 c.ChannelNumber,
									 c.OldValue != null ? (c.NewValue != null ? StringLoader.LoadString("UnspecifiedString") ?? "Unspecified" : StringLoader.LoadString("RemovedString") ?? "Removed") : (StringLoader.LoadString("AddedString") ?? "Added"),
									 c.NewValue ?? c.OldValue);
						}
						else
						{
							// Property changes collect in the channel buffer as "old → new, ",
							// e.g. "FENVEZA #3: 0.5 Hz → 1 Hz, Off → On". The property names
							// themselves are not printed.
							displayPropertyNames = true;
							s.AppendFormat("{0} → {1}, ",
									 c.TransformValue(c.OldValue),
									 c.TransformValue(c.NewValue));
						}
					}

					// The channel buffer, with its trailing ", " trimmed, is written only if the
					// channel had at least one property change. The line break below is added for
					// every channel group either way.
					if (displayPropertyNames)
						sb.AppendFormat("{0}", s.ToString().TrimEnd(new []{',', ' '}));

					sb.AppendLine();
				}
			}
			// Trim drops the line break left after the last entry, so an empty change set gives an
			// empty string.
			return sb.ToString().Trim();
		}
	}

	public class AmplifierSetupChange
	{
		public string PropertyName { get; set; }
		public object OldValue { get; set; }
		public object NewValue { get; set; }

		/// <summary>
		/// Null renders as a single space, so "old → new" keeps its shape when one side is missing.
		/// </summary>
		public virtual string TransformValue(object value)
		{
			return value != null ? value.ToString() : " ";
		}

		protected bool Equals(AmplifierSetupChange other)
		{
			return
				string.Equals(PropertyName, other.PropertyName) &&
				object.Equals(OldValue, other.OldValue) &&
				object.Equals(NewValue, other.NewValue);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The exact runtime types must match, so this Equals never treats an instance as equal
			// to an instance of a subclass.
			if (obj.GetType() != this.GetType()) return false;
			return Equals((AmplifierSetupChange)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Combines the three hashes by multiplying by 397 and XOR-ing. unchecked lets the
				// multiplication wrap on overflow instead of throwing; null members count as 0.
				int hashCode = (PropertyName != null ? PropertyName.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (OldValue != null ? OldValue.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (NewValue != null ? NewValue.GetHashCode() : 0);
				return hashCode;
			}
		}
	}

	public class AmplifierSetupChannelChange : AmplifierSetupChange
	{
		public Guid InputTypeId { get; set; }
		public int ChannelNumber { get; set; }

		public AmplifierSetupChannelChange() { }

		public AmplifierSetupChannelChange(AmplifierSetupChannelChange other)
		{
			Copy(other);
		}

		/// <summary>
		/// Copies all five properties. OldValue and NewValue are assigned as references, so both
		/// instances point to the same value objects.
		/// </summary>
		public void Copy(AmplifierSetupChannelChange other)
		{
			PropertyName = other.PropertyName;
			OldValue = other.OldValue;
			NewValue = other.NewValue;
			ChannelNumber = other.ChannelNumber;
			InputTypeId = other.InputTypeId;
		}

		protected bool Equals(AmplifierSetupChannelChange other)
		{
			return
				base.Equals(other) &&
				this.InputTypeId.Equals(other.InputTypeId) &&
				this.ChannelNumber == other.ChannelNumber;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			AmplifierSetupChannelChange objAsTyped = obj as AmplifierSetupChannelChange;
			// Uses "as" instead of an exact type check. An on/off or frequency change can
			// therefore equal a plain channel change that has the same name, values, input type
			// and channel.
			return (objAsTyped != null) && Equals(objAsTyped);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = base.GetHashCode();
				hashCode = (hashCode * 397) ^ this.InputTypeId.GetHashCode();
				// The channel number is XOR-ed in directly as its own hash.
				hashCode = (hashCode * 397) ^ this.ChannelNumber;
				return hashCode;
			}
		}
	}

	public class AmplifierSetupChannelOnOffChange : AmplifierSetupChannelChange
	{
		public AmplifierSetupChannelOnOffChange() { }

		public AmplifierSetupChannelOnOffChange(AmplifierSetupChannelChange other)
			: base(other) { }
		
		/// <summary>
		/// The value is unboxed to bool, so a null or non-bool value throws. Without a WPF
		/// Application, literal "On"/"Off" is used instead of the localized Strings.
		/// </summary>
		public override string TransformValue(object value)
		{
			return (Application.Current!=null)?((bool) value
				? (Strings.OnString ?? "On")
				: (Strings.OffString ?? "Off")): ((bool)value?"On":"Off");
		}
	}

	public class AmplifierSetupChannelFrequencyChange : AmplifierSetupChannelChange
	{
		public AmplifierSetupChannelFrequencyChange() { }
		
		public AmplifierSetupChannelFrequencyChange(AmplifierSetupChannelChange other)
			: base(other) {
		}
		
		public override string TransformValue(object value)
		{
			// Null stands for a switched-off frequency and prints as "Off". Any other value is
			// printed with a unit, e.g. 50 gives "50 Hz".
			if (value == null)
			{
				return Application.Current != null ? Strings.OffString ?? "Off" : "Off";
			}
			else
			{
				return string.Format("{0} Hz", value);
			}
		}
	}

}
