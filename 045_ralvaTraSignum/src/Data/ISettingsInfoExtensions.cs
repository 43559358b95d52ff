using System;
using System.Linq;

namespace ralvaTra.Signum.Data {
	public static class ISettingsInfoExtensions {
		/// <summary>
		/// Reads config data as the server writes it: a DataContract array of the info type's
		/// cache type. Empty data gives an empty array.
		/// </summary>
		public static ISettingsInfo[] DeserializeSettingsInfoArray(this byte[] data, Guid infoType) {
			if (data == null || data.Length == 0)
				return new ISettingsInfo[0];
			var type = InfoTypes.GetCacheTypeFromInfoType(infoType).MakeArrayType();
			var array = (Array)Toolbox.Utils.Tools.DataContractDeserialize(data, type, false);
			return array.Cast<ISettingsInfo>().ToArray();
		}

		/// <summary>
		/// Whether both hold the same data: their DataContract serializations are equal.
		/// </summary>
		public static bool IsDataEqualTo(this ISettingsInfo info, ISettingsInfo other) {
			if (other == null || info.GetType() != other.GetType())
				return false;
			return Toolbox.Utils.Tools.DataContractSerialize(info, info.GetType()).SequenceEqual(Toolbox.Utils.Tools.DataContractSerialize(other, other.GetType()));
		}

		/// <summary>
		/// Flattens this sequence of settings, recursively retrieving nested settings.
		/// </summary>
		/// <param name="settings">The settings to flatten.</param>
		/// <returns>All settings in the given sequence and the recursively found sequences.</returns>
		public static System.Collections.Generic.IEnumerable<ISettingsInfo> Flatten(this System.Collections.Generic.IEnumerable<ISettingsInfo> settings) {
			if (settings == null) {
				throw new ArgumentNullException("settings");
			}

			// Each element is expanded by the single-setting overload, so a null element throws
			// rather than being skipped.
			return settings.SelectMany(Flatten);
		}

		/// <summary>
		/// Flattens this instance of settings, recursively retrieving nested settings.
		/// </summary>
		/// <param name="setting">The settings to flatten.</param>
		/// <returns>All settings found recursively within the given settings.</returns>
		public static System.Collections.Generic.IEnumerable<ISettingsInfo> Flatten(this ISettingsInfo setting) {
			if (setting == null) {
				throw new ArgumentNullException("setting");
			}

			// Only public instance properties are walked; settings held in private or static
			// members are not returned.
			var properties = setting.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

			var childSettings = properties
									.Where(pi => typeof(ISettingsInfo).IsAssignableFrom(pi.PropertyType))
									.Select(pi => pi.GetValue(setting) as ISettingsInfo).Where(s => s != null)
									.SelectMany(Flatten);

			// A property typed as a settings sequence is flattened element by element; null
			// collections are skipped.
			var childSequences = properties
									.Where(pi => typeof(System.Collections.Generic.IEnumerable<ISettingsInfo>).IsAssignableFrom(pi.PropertyType))
									.Select(pi => pi.GetValue(setting) as System.Collections.Generic.IEnumerable<ISettingsInfo>).Where(s => s != null)
									.SelectMany(Flatten);

			// The setting itself comes first, then nested single settings, then sequence members.
			// Evaluation is deferred, and a reference cycle recurses without end.
			return new[] { setting }.Concat(childSettings).Concat(childSequences);
		}
	}
}
