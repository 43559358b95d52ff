/*
 * Merges overlapping or touching date ranges in place. Ranges are visited in start order and each
 * one is folded into the range that came before it, and empty ranges are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data
{
	public class DateTimeRangeCollection : ACollectionBase<DateTimeRange>
	{
		public DateTimeRangeCollection() { }

		public DateTimeRangeCollection(IEnumerable<DateTimeRange> elements) : base(elements) { }


		public void Merge()
		{
			if (this.Count < 2)
			{
				return;
			}
			var list = this.OrderBy(e => e.Start).ToList();

			var delete = new List<DateTimeRange>();
			var first = list.First();
			for (var i = 1; i < list.Count; i++)
			{
				var next = list[i];
				// A range that starts at or before the current end is absorbed into it, and its
				// End extends the current range. Example: 1–3, 2–5, 6–7 becomes 1–5 and 6–7.
				if (next.Start <= first.End)
				{
					if (next.End > first.End)
					{
						first.End = next.End;
					}
					delete.Add(next);
				}
				else
				{
					first = next;
				}
			}

			// Zero-length ranges are removed too, and the Contains check keeps a range from being
			// queued for removal twice.
			delete.AddRange(list.Where(e => e.Start == e.End && !delete.Contains(e)));

			foreach (var range in delete)
			{
				this.Remove(range);
			}
		}
	}
}
