/*
 * Event data naming the schedule item a container change concerns and how it changed; rows use its
 * start time and duration to extend or shrink it downward.
 */
namespace Toolbox.Utils.ScheduleControl
{
	using System;

	public class ScheduleItemsContainerItemEventArgs : EventArgs
	{
		public IScheduleItem ScheduleItem { get; private set; }

		public SchedulItemsContainerAction Action { get; private set; }

		public ScheduleItemsContainerItemEventArgs(IScheduleItem item, SchedulItemsContainerAction action)
		{
			ScheduleItem = item;
			Action = action;
		}
	}
}
