/*
 * Data contract carrying a server version string, banner and icon image bytes, and one checksum
 * byte array per image.
 */
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Extensions
{
	[DataContract]
	public class BrandingInfo
	{
		/// <summary>
		/// EmitDefaultValue = false on every member leaves null values out of the serialized form,
		/// and IsRequired = false lets deserialization succeed when they are absent.
		/// </summary>
		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public string ServerVersion { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public byte[] BannerImage { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public byte[] IconImage { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public byte[] BannerImageChecksum { get; set; }

		[DataMember(IsRequired = false, EmitDefaultValue = false)]
		public byte[] IconImageChecksum { get; set; }
	}
}
