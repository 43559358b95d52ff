/*
 * Carries an IVisitInfo's eight values as DataMember properties. InfoType is fixed to
 * ExtensionInfoTypes.VisitInfo, and UniqueId is taken from VisitId.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Serializable copy of an <see cref="IVisitInfo"/>.
	/// </summary>
	[DataContract]
	public class VisitInfo : IVisitInfo
	{
		public VisitInfo() { }

		/// <summary>
		/// Copies every interface member by assignment; a null visit throws at the first read.
		/// </summary>
		public VisitInfo(IVisitInfo visit)
		{
			VisitId = visit.VisitId;
			Site = visit.Site;
			Archived = visit.Archived;
			Height = visit.Height;
			Weight = visit.Weight;
			LastUpdated = visit.LastUpdated;
			ServerId = visit.ServerId;
			SiteId = visit.SiteId;
		}

		public Guid InfoType { get { return ExtensionInfoTypes.VisitInfo; } }

		/// <summary>
		/// Read from VisitId each time, so it follows later changes to VisitId.
		/// </summary>
		public string UniqueId { get { return VisitId.ToString(); } }

		[DataMember]
		public Guid VisitId { get; set; }

		[DataMember]
		public string Site { get; set; }

		[DataMember]
		public bool Archived { get; set; }

		[DataMember]
		public double Height { get; set; }

		[DataMember]
		public double Weight { get; set; }

		[DataMember]
		public DateTime? LastUpdated { get; set; }

		[DataMember]
		public Guid ServerId { get; set; }

		[DataMember]
		public Guid? SiteId { get; set; }
	}
}
