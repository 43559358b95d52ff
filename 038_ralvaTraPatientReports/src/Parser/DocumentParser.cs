using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

namespace ralvaTra.Patient.Reports.Parser
{
	/// <summary>
	/// Walks the logical tree of a report FlowDocument (blocks, inlines, tables, hosted controls)
	/// and raises VisualVisited once for every element. Tag, Tag2, InputTag and Index carry the
	/// state that the handlers of one walk share.
	/// </summary>
	public class DocumentParser
	{
		public delegate void DocumentVisitedEventHandler(object sender, object visitedObject, bool start);

		public event DocumentVisitedEventHandler VisualVisited;

		public object Tag { get; set; }
		public object Tag2 { get; set; }
		public object InputTag { get; set; }
		public int Index { get; set; }

		public void Walk(FlowDocument flowDoc)
		{
			Walk<object>(flowDoc);
		}

		/// <summary>
		/// Returns every element of type T in document order.
		/// </summary>
		public List<T> Walk<T>(FlowDocument flowDoc)
		{
			return _Traverse<T>(flowDoc, false);
		}

		/// <summary>
		/// Like Walk, but does not look inside an element of type T, so nested ones are left out.
		/// </summary>
		public List<T> ShallowWalk<T>(FlowDocument flowDoc)
		{
			return _Traverse<T>(flowDoc, true);
		}

		public List<T> TraverseParagraph<T>(Paragraph paragraph)
		{
			return _Traverse<T>(paragraph, false);
		}

		public List<T> TraverseTable<T>(Table table)
		{
			return _Traverse<T>(table, false);
		}

		private List<T> _Traverse<T>(DependencyObject root, bool shallow)
		{
			var found = new List<T>();
			if (root != null)
			{
				foreach (object child in LogicalTreeHelper.GetChildren(root))
				{
					_Visit(child, found, shallow);
				}
			}
			return found;
		}

		private void _Visit<T>(object node, List<T> found, bool shallow)
		{
			if (VisualVisited != null)
				VisualVisited(this, node, true);

			if (node is T)
			{
				found.Add((T)node);
				if (shallow)
					return;
			}

			if (node is DependencyObject)
			{
				foreach (object child in LogicalTreeHelper.GetChildren((DependencyObject)node))
				{
					_Visit(child, found, shallow);
				}
			}
		}
	}
}
