/*
 * Contracts for a document's id, name, path and type, and for a counted list that returns
 * documents by Guid or int.
 */
using System;

namespace ralvaTra.Patient.Extensions
{
	public interface IDocumentInfo
	{
		Guid DocumentId { get; set; }
		string Name { get; set; }
		string DocumentPath { get; set; }
		Guid DocumentType { get; set; }
	}

	public interface IDocumentList
	{
		int DocumentCount { get; }
		IDocumentInfo GetDocument(Guid id);
		IDocumentInfo GetDocument(int document);
	}
}
