/*
 * One time-of-day row of the schedule grid, with one slot container per column header after the
 * first. Rows are chained through NextRow, which the caller sets after construction. When a
 * container's preview item or contents change, the row passes the change down the chain, so an
 * item whose expected duration reaches past later slots is previewed in, added to or removed from
 * the matching containers of the following rows. A non-null selection in any container is reported
 * through SelectedScheduleItemChanged.
 */
namespace Toolbox.Utils.ScheduleControl
{
	using System;
	using System.ComponentModel;
	using System.Linq;
	using System.Collections.Generic;

	public class ScheduleContainerRow
	{
		#region Properties


		public TimeSpan TimeOfDay
		{
			get;
			set;
		}

		public ScheduleItemsContainerViewModel[] ScheduleItemsContainers
		{
			get;
			private set;
		}

		public ScheduleContainerRow NextRow { get; set; }
		#endregion

		/// <summary>
		/// Set while PreviewItem runs. If setting a container's PreviewItem raises PropertyChanged
		/// back into this row, the flag stops Container_PropertyChanged from forwarding the preview
		/// a second time, because PreviewItem already forwards it itself.
		/// </summary>
		private bool _previewingItem;

		public ScheduleContainerRow(
			TimeSpan timeOfDay,
			TimeSpan span,
			DateTime firstColumnDate,
			ScheduleViewType type,
			ScheduleColumnHeader[] columnHeaders)
		{
			TimeOfDay = timeOfDay;
			_previewingItem = false;
			List<ScheduleItemsContainerViewModel> containers = new List<ScheduleItemsContainerViewModel>();
			// Header 0 gets no container, so container i-1 belongs to header i and the array has
			// Length-1 entries (none for zero or one header).
			for (int i = 1; i < columnHeaders.Length; i++)
			{
				ScheduleItemsContainerViewModel container = new ScheduleItemsContainerViewModel();

				container.PropertyChanged += new PropertyChangedEventHandler(Container_PropertyChanged);
				container.ContainerChanged += ScheduleContainerChanged;
				container.ScheduleItemCategoryId = columnHeaders[i].ScheduleItemCategoryId;
				container.ScheduleItemCategoryColor = columnHeaders[i].ScheduleItemCategoryColor;

				var date = columnHeaders[i].ColumnDay;
				// Seconds and any day part of timeOfDay are dropped: 9:30:45 gives 09:30:00 on the
				// column's day.
				DateTime time = new DateTime(date.Year, date.Month, date.Day, timeOfDay.Hours, timeOfDay.Minutes, 0);

				container.ContainerTime = time;
				container.ContainerSpan = span;

				containers.Add(container);
			}

			ScheduleItemsContainers = containers.ToArray();
		}

		private void Container_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var container = sender as ScheduleItemsContainerViewModel;
			if (e.PropertyName == "SelectedScheduleItem")
			{
				// Clearing a selection sets it to null and is not reported.
				if (SelectedScheduleItemChanged != null && container.SelectedScheduleItem != null)
				{
					SelectedScheduleItemChanged(container, new SelectedScheduledItemEventArgs(container.SelectedScheduleItem));
				}
			}
			else if (e.PropertyName == "PreviewItem")
			{
				if (NextRow != null && !_previewingItem)
				{
					NextRow.PreviewItem(container.ContainerTime, container, container.PreviewItem);
				}
			}
		}

		public class SelectedScheduledItemEventArgs : EventArgs
		{
			public IScheduleItem SelectedItem { get; private set; }

			public SelectedScheduledItemEventArgs(IScheduleItem item)
			{
				SelectedItem = item;
			}
		}

		public event EventHandler<ScheduleItemsContainerItemEventArgs> ContainerChanged;
		public event EventHandler<SelectedScheduledItemEventArgs> SelectedScheduleItemChanged;

		#region Methods



		/// <summary>
		/// Marks or clears the preview in this row's next slot, then recurses into NextRow. The
		/// item is marked while previewTime plus its duration passes the slot time: a 9:00 start
		/// lasting 90 minutes marks 9:30 and 10:00, but stops at 10:30. previewTime stays the
		/// original start along the chain. Clearing stops at the first slot with no preview.
		/// </summary>
		public void PreviewItem(DateTime previewTime, IScheduleItemsContainer previousContainer, IScheduleItem previewItem)
		{
			_previewingItem = true;
			DateTime prevTime = previousContainer.ContainerTime;
			var nextContainer = _GetNextContainer(previousContainer);

			if (nextContainer != null)
			{
				if (previewItem == null)
				{
					if (nextContainer.PreviewItem != null)
					{
						nextContainer.PreviewItem = null;
						NextRow?.PreviewItem(previewTime, nextContainer, null);
					}
					else
					{
						_previewingItem = false;
						return;
					}
				}
				else if (previewTime + previewItem.ScheduleItemExpectedDuration > nextContainer.ContainerTime)
				{
					nextContainer.PreviewItem = previewItem;
					NextRow?.PreviewItem(previewTime, nextContainer, previewItem);
				}
			}

			_previewingItem = false;
		}

		/// <summary>
		/// Picks the first container, in array order, whose time is later than the given one. When
		/// the given container has a non-empty category, the candidate must also share that
		/// category. Returns null if there is none.
		/// </summary>
		private IScheduleItemsContainer _GetNextContainer(IScheduleItemsContainer previousContainer)
		{
			DateTime prevTime = previousContainer.ContainerTime;
			IScheduleItemsContainer nextContainer = null;
			foreach (var container in ScheduleItemsContainers)
			{
				if (previousContainer.ScheduleItemCategoryId != Guid.Empty)
				{
					if (previousContainer.ScheduleItemCategoryId == container.ScheduleItemCategoryId && container.ContainerTime > prevTime)
					{
						nextContainer = container;
						break;
					}
				}
				else if (container.ContainerTime > prevTime)
				{
					nextContainer = container;
					break;
				}
			}
			return nextContainer;
		}


		/// <summary>
		/// Selects the item only in the first container that holds it. Returns false if no
		/// container in this row holds it.
		/// </summary>
		public bool SelectItem(Guid scheduleItemId)
		{
			foreach (var container in ScheduleItemsContainers)
			{
				var item = container.ScheduleItems.FirstOrDefault(i => i.ScheduleItemId == scheduleItemId);
				if (item != null)
				{
					container.SelectedScheduleItem = item;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Containers are compared by reference, so only the sender keeps its selection.
		/// </summary>
		public void ClearSelection(object sender)
		{
			foreach (var container in ScheduleItemsContainers)
			{
				if (sender == container)
				{
					continue;
				}
				container.SelectedScheduleItem = null;
			}
		}

		/// <summary>
		/// Serves two roles. For a container of this row, it raises ContainerChanged and forwards
		/// the event down the chain. For a container from the previous row, it adds the item to, or
		/// removes it from, the matching container here and continues with that container as the
		/// source.
		/// </summary>
		public void ScheduleContainerChanged(object sender, ScheduleItemsContainerItemEventArgs e)
		{
			var container = sender as IScheduleItemsContainer;

			if (ContainerChanged != null)
			{
				if (ScheduleItemsContainers.Contains(container) == true)
				{
					ContainerChanged(this, e);
				}
			}

			if (ScheduleItemsContainers.Contains(container) == true)
			{
				NextRow?.ScheduleContainerChanged(container, e);
			}
			else
			{
				// Throws if the item has no start time.
				DateTime startTime = e.ScheduleItem.ScheduleItemDateTime.Value;
				DateTime endTime = startTime + e.ScheduleItem.ScheduleItemExpectedDuration;
				var nextContainer = _GetNextContainer(container);

				// Any action other than ItemAdded is handled as a removal.
				if (e.Action == SchedulItemsContainerAction.ItemAdded)
				{
					if (nextContainer != null)
					{
						// A 9:00 item lasting 45 minutes spills into a 9:30 slot, since 9:30 <
						// 9:45. A 30-minute item does not, since 9:30 is not before 9:30.
						if (nextContainer.ContainerTime < endTime)
						{
							nextContainer.AddDurationItem(e.ScheduleItem);
							NextRow?.ScheduleContainerChanged(nextContainer, e);
						}
					}

				}
				else
				{
					//
					// Descrease the duration by removing the item
					//

					if (nextContainer != null)
					{
						// Propagation stops at the first container that did not hold the item.
						if (nextContainer.RemoveDurationItem(e.ScheduleItem) == true)
						{
							NextRow?.ScheduleContainerChanged(nextContainer, e);
						}
					}
				}
			}
		}
		#endregion
	}

}
