/*
 * Pairs a dragged schedule item with its source container, so the drop target can move it from
 * there.
 */
using Toolbox.Utils.ScheduleControl;

namespace ralvaTra.Patient.CommonUI.ScheduleControls
{
	public class DragDropScheduleItem
	{
		public IScheduleItemsContainer Source { get; private set; }
		public IScheduleItem Item { get; private set; }

		public DragDropScheduleItem(IScheduleItemsContainer source, IScheduleItem item)
		{
			Source = source;
			Item = item;
		}
	}
}
