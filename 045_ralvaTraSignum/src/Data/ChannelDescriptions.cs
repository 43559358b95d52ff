using System;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Signum.Data.Recording;
using Toolbox.Utils;

namespace ralvaTra.Signum.Data
{
	/// <summary>
	/// The channels descriptions of a recording/session/measurement
	/// </summary>
	[DataContract]
	public class ChannelDescriptions : ACollectionBase<ChannelDescription>
	{
		/// <summary>
		/// ctor
		/// </summary>
		public ChannelDescriptions() { }

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="descriptions"></param>
		public ChannelDescriptions(System.Collections.Generic.IEnumerable<ChannelDescription> descriptions)
		{
			_elements.AddRange(descriptions);
		}

		/// <summary>
		/// Get index of ChannelDescription with name 'name'.
		/// </summary>
		/// <param name="name">The name of the ChannelDescription to get the index of.</param>
		/// <returns>Index of ChannelDescription</returns>
		public int IndexOf(string name)
		{
			// If no name matches, FirstOrDefault yields null and the index of null is looked up.
			// The same happens if names repeat, where only the first match counts.
			return IndexOf(this.FirstOrDefault((x) => { return x.Name == name; }));
		}

		/// <summary>
		/// Used to determine is two collections of channel descriptions are equal, if the
		/// two collections represent two channel configuration which can be seen as
		/// equivalent/unchanged from a recording point of view, which means that
		/// they can be recorded together and not need a new recording started.
		/// This will also return true if two channel configurations which differ in resolution
		/// is the same in other aspects. This function will return true even if resolution
		/// differ between channel configurations.
		///
		/// This function will return true as a measurement is usually made of several
		/// recordings/sessions where at each start of the session a new channel
		/// configuration is used, but we do not want new firmware to run together both
		/// with an old channel configuration, nor a resolution changed channel configuration with
		/// a channel configuration not changed, so in those cases this function returns false,
		/// telling the application to start a new session/recording together
		/// with a new channel configurations and not append it to the current recording.
		/// </summary>
		/// <param name="a">Channel configuration to be compared with <code>b</code></param>
		/// <param name="b">Channel configuration to be compared with <code>a</code></param>
		/// <returns>Whether obe channel configuration is the same if resolution is ignored.</returns>
		public static bool RecordingEquivalent(ChannelDescriptions a, ChannelDescriptions b)
		{
			// Only channels that are on are counted, so two setups that differ only in channels
			// switched off still count as equivalent.
			var onA = a.Where(x => x.On).ToList();
			var onB = b.Where(x => x.On).ToList();
			if (onA.Count != onB.Count) return false;
			// The loop compares the channels that are on by position, the i-th on channel of a
			// against the i-th on channel of b. The order of channels that are on therefore matters,
			// while off channels are not compared.
			for (int i = 0; i < onA.Count; i++)
			{
				if (!new RecordingEquivalentChannelDescriptionsComparer().Equals(onA[i], onB[i])) return false;
			}
			return true;
		}

		/// <summary>
		/// Gets all changes to a channel configuration compared to another channel
		/// configuration. A change is when channel description with the same ID differ
		/// in any way (name for instance).
		/// </summary>
		/// <param name="other">Channel configuration to collection</param>
		/// <returns>A <see cref="System.Collections.Generic.IEnumerable{AmplifierSetupChannelChange}"/> containing all the changes to the channel configuration.</returns>
		public System.Collections.Generic.IEnumerable<AmplifierSetupChannelChange> GetChangesComparedTo(ChannelDescriptions other)
		{
			if (other == null) throw new ArgumentNullException("other");
			System.Collections.Generic.List<AmplifierSetupChannelChange> changes = new System.Collections.Generic.List<AmplifierSetupChannelChange>();
			var channelEqualityComparer = new RecordingEquivalentChannelDescriptionsComparer();
			//Search this for missing channels in other
			foreach (var channel in this.Except(other, channelEqualityComparer))
			{
				// Channels with a negative hardware channel are skipped. Only those mapped to
				// hardware can produce a change here.
				if (channel.HardwareChannel > -1)
				{
					// SingleOrDefault throws if other holds two channels with the same amplifier
					// input id. It yields null when there is none, and null makes the channel's
					// own changes describe a removed channel.
					ChannelDescription otherChannel = other.SingleOrDefault(c => c.AmplifierInputId == channel.AmplifierInputId);
					changes.AddRange(channel.GetChangesComparedTo(otherChannel));
				}
			}
			//Search other for missing channels in this!!
			foreach (AmplifierSetupChannelChange change in
			    other.Where(c => !this.Select(x => x.AmplifierInputId).Contains(c.AmplifierInputId))
			         .SelectMany(channel => channel.GetChangesComparedTo(null)))
			{
				// Comparing against null fills NewValue from the channel that exists only in
				// other. Moving it to OldValue and clearing NewValue reports it the same way as
				// the first loop, with this as the new side.
				change.OldValue = change.NewValue;
				change.NewValue = null;
				changes.Add(change);
			}
			return changes;
		}
	}

	[DataContract]
	public class ChannelsDescriptions : ACollectionBase<ChannelDescriptions>, IInfoBase
	{
		public ChannelsDescriptions(System.Collections.Generic.IEnumerable<ChannelDescriptions> elements) : base(elements)
		{}

		#region IInfoBase
		public Guid InfoType
		{
			get { return InfoTypes.ChannelsDescriptionsInfo; }
		}

		public string UniqueId
		{
			// This collection has no unique id of its own, so callers must not ask for one.
			get { throw new NotSupportedException(); }
		}
		#endregion
	}
}
