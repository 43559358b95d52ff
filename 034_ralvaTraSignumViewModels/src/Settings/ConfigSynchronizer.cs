using ralvaTra.Signum.Data;
using System;

namespace ralvaTra.Signum.ViewModels.Settings
{
	/// <summary>
	/// Synchronizes config settings between <see cref="IConfigCacheProxy"/>s.
	/// </summary>
	public class ConfigSynchronizer
	{
		private readonly IConfigCacheProxy _configA;
		private readonly IConfigCacheProxy _configB;

		/// <summary>
		/// Creates a new synchronizer for the given config caches.
		/// </summary>
		/// <exception cref="ArgumentNullException">configA and configB</exception>
		public ConfigSynchronizer(IConfigCacheProxy configA, IConfigCacheProxy configB)
		{
			if (configA == null) throw new ArgumentNullException("configA");
			if (configB == null) throw new ArgumentNullException("configB");
			_configA = configA;
			_configB = configB;
		}

		public IConfigCacheProxy ConfigA { get { return _configA; } }
		public IConfigCacheProxy ConfigB { get { return _configB; } }

		/// <summary>
		/// Synchronizes the given settings between both configs.
		/// </summary>
		/// <param name="settingsFromAtoB">The settings from A -> b (not null; Empty* if nothing to data). First <see cref="Guid"/> is the settings area id, second is optional specification.</param>
		/// <param name="settingsFromBtoA">The settings from B -> A (not null; Empty* if nothing to data). First <see cref="Guid"/> is the settings area id, second is optional specification.</param>
		/// <param name="save">if set to <c>true</c> both configs are saved.</param>
		/// <exception cref="ArgumentNullException">settingsFromAtoB or settingsFromBtoA</exception>
		public void Synchronize(Tuple<Guid, Guid?>[] settingsFromAtoB,
			Tuple<Guid, Guid?>[] settingsFromBtoA, bool save = false)
		{
			if (settingsFromAtoB == null) throw new ArgumentNullException("settingsFromAtoB");
			if (settingsFromBtoA == null) throw new ArgumentNullException("settingsFromBtoA");

			// A to B runs first, so settings listed in both directions end up with A's values in B
			// and then come back to A.
			var settingsA = ConfigA.ExportSettings(settingsFromAtoB);
			ConfigB.ImportSettings(settingsA);

			var settingsB = ConfigB.ExportSettings(settingsFromBtoA);
			ConfigA.ImportSettings(settingsB);

			// Both configs are saved only when requested; otherwise the imports stay in the
			// caches.
			if (save)
			{
				ConfigA.Save(true);
				ConfigB.Save(true);
			}
		}
	}
}
