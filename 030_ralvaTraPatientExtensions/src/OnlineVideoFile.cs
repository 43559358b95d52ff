/*
 * Data contract naming one video file and its length in bytes, as held in
 * OnlineImportInfo.VideoFiles.
 */
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Extensions
{
	[DataContract]
	public class OnlineVideoFile
	{
		public OnlineVideoFile(string name, long length)
		{
			VideoFileName = name;
			VideoBytes = length;
		}

		[DataMember]
		public string VideoFileName { get; set; }
		[DataMember]
		public long VideoBytes { get; set; }
	}
}
