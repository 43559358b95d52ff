
namespace ralvaTra.Patient.Data
{
	/// <summary>
	/// This could be either a clinic-area or module.
	/// These are activated when the license file is applied.
	/// The models installed have to be checked against these licenses.
	/// </summary>
	public class LicensedFeature : Product
	{
		/// <summary>
		/// Sets the feature if licensed.
		/// </summary>
		public bool IsFeatureOwned { get; set; }

		/// <summary>
		/// Set when the feature can be bought for this system.
		/// </summary>
		public bool IsActive { get; set; }
	}
}
