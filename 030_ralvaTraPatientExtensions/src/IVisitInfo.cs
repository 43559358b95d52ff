/*
 * Visit data handled as an IInfoBase; VisitInfo copies every member listed here for serialization.
 */
using System;

namespace ralvaTra.Patient.Extensions
{
	public interface IVisitInfo : IInfoBase
	{
		Guid VisitId { get; set; }
		string Site { get; set; }
		bool Archived { get; set; }
		double Height { get; set; }
		double Weight { get; set; }
		DateTime? LastUpdated { get; set; }
		Guid ServerId { get; set; }
		Guid? SiteId { get; set; }
	}
}
