/*
 * Keeps a list of index–label pairs and reports whether the indices run consecutively, the first
 * index, the pair count and whether a label is in the list. Example: indices 3,4,5 are sequential,
 * while 3,5 are not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace ralvaTra.Signum.Controls.TraceControls
{
	public class DragDropLabelItem
	{
		public List<System.Tuple<int, UILabel>> Labels { get; private set; }

		public DragDropLabelItem(List<System.Tuple<int, UILabel>> labels)
		{
			this.Labels = labels;
		}

		public bool IsSequential
		{
			get
			{
				// An empty list throws here rather than counting as sequential, and StartIndex
				// also throws on an empty list, through First().
				if (Labels.Count == 0) {
					throw new NullReferenceException("No items in object!");
				}
				int prevIndex = Labels.First().Item1;
				for (int i = 1; i < Labels.Count; i++) {
					if (prevIndex + 1 != Labels[i].Item1) {
						return false;
					}
					prevIndex = Labels[i].Item1;
				}
				return true;
			}
		}

		public int StartIndex
		{
			get
			{
				return Labels.First().Item1;
			}
		}

		public int Count
		{
			get
			{
				return Labels.Count;
			}
		}

		public bool Contains(UILabel label)
		{
			return Labels.FirstOrDefault(i => i.Item2 == label) != null;
		}
	}
}
