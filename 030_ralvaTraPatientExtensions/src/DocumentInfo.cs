using System;
using System.Runtime.InteropServices;
using ralvaTra.InheritanceNeutralAssembly;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Extension of <see cref="IDocumentInfo"/>, adds interop attributes
	/// </summary>
	[ComVisible(true)]
	[Guid("D48EE58F-A0DE-4822-8BCC-4F3ADC433DB7")]
	public class DocumentInfo : IDocumentInfo
	{
		/// <summary>
		///  Constructor
		/// </summary>
		public DocumentInfo() { }

		/// <summary>
		/// Constructor for fully configured document info
		/// </summary>
		public DocumentInfo(Guid id, Guid type, string name, string path)
		{
			// Arguments are stored as given with no check, so an empty id or a null path is
			// accepted.
			DocumentId = id;
			DocumentType = type;
			Name = name;
			DocumentPath = path;
		}

		/// <summary>
		/// ID of the document
		/// </summary>
		public Guid DocumentId { get; set; }

		/// <summary>
		/// Displayed name
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Path to document on local file system
		/// </summary>
		public string DocumentPath { get; set; }

		/// <summary>
		/// GUID representing type of document
		/// </summary>
		public Guid DocumentType { get; set; }
	}
}
