/*
 * Collection of DocumentInfo entries exposed through IDocumentList, filled at construction and
 * then queried by document id or by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ralvaTra.InheritanceNeutralAssembly;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// List for IDocumentInfo documents
	/// </summary>
	[ComVisible(false)]
	public class DocumentList : IDocumentList
	{
		private List<DocumentInfo> _documentList;

		public DocumentList()
		{
			_documentList = new List<DocumentInfo>();
		}

		/// <summary>
		/// AddRange copies the array's element references into the list, so later reassigning slots
		/// in the array does not change this list.
		/// </summary>
		public DocumentList(DocumentInfo[] documents)
		{
			_documentList = new List<DocumentInfo>();
			_documentList.AddRange(documents);
		}

		/// <summary>
		/// Number of documents in this list
		/// </summary>
		public int DocumentCount { get { return _documentList.Count; } }

		public IDocumentInfo GetDocument(Guid id)
		{
			// Returns the first document with this id, or null when none matches.
			return _documentList.FirstOrDefault(x => x.DocumentId == id);
		}

		public IDocumentInfo GetDocument(int document)
		{
			// An index at or past Count returns null instead of throwing, e.g. with 3 documents
			// index 3 gives null.
			if (document >= _documentList.Count)
				return null;

			return _documentList[document];
		}
	}
}
