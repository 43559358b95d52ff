/*
 * Code-behind for a list of schedule items that can be dragged between containers. A left-button
 * mouse move over a list item records a start point. A later move more than half a pixel away
 * starts DoDragDrop with a DragDropScheduleItem under the format "DragDropScheduleItem". While the
 * drag hovers, the target shows the item as PreviewItem, and on drop it moves the item from its
 * source container into its own model. A drop on the container the item came from only clears the
 * preview.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using log4net;
using Toolbox.Utils.ScheduleControl;
using System.Windows.Input;

namespace ralvaTra.Patient.CommonUI.ScheduleControls
{
	/// <summary>
	/// Interaction logic for ScheduleItemsContainer.xaml
	/// </summary>
	public partial class ScheduleItemsContainer
	{
		/// <summary>
		/// True from the first qualifying mouse move, which stores _startDragPoint, until the drag
		/// ends or the left button is released.
		/// </summary>
		bool _isDragging;
		Point _startDragPoint;

		public ScheduleItemsContainer()
		{
			InitializeComponent();
			_isDragging = false;
		}

		IScheduleItemsContainer _Model
		{
			get
			{
				return DataContext as IScheduleItemsContainer;
			}
		}

		void _UserControlDrop(object sender, DragEventArgs e)
		{
			try
			{
				if (!e.Data.GetDataPresent("DragDropScheduleItem"))
				{
					return;
				}

				var dragDropItem = e.Data.GetData("DragDropScheduleItem") as DragDropScheduleItem;

				if (dragDropItem == null)
				{
					return;
				}

				if (dragDropItem == null || dragDropItem.Item == null)
				{
					return;
				}

				// This is a reference comparison, so dropping back on the origin leaves the items
				// unchanged; Remove runs before Add, so the item is never in both containers.
				if (dragDropItem.Source != _Model)
				{
					dragDropItem.Source.Remove(dragDropItem.Item);
					_Model.Add(dragDropItem.Item);
				}

				_Model.PreviewItem = null;
			}
			catch (Exception ex)
			{
				// Errors during the move are logged instead of being thrown out of the drop
				// handler.
				_logger.Error(ex);
			}

		}

		void _UserControlDragOver(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent("DragDropScheduleItem"))
			{
				e.Effects = DragDropEffects.Move;
			}
		}

		void _UserControlPreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				_isDragging = false;
				return;
			}

			var dependentObject = (DependencyObject)e.OriginalSource;

			// Stops at a ScrollBar as well, so dragging a scrollbar thumb never starts an item
			// drag.
			while (dependentObject != null && !(dependentObject is ListViewItem || dependentObject is ScrollBar))
			{
				dependentObject = VisualTreeHelper.GetParent(dependentObject);
			}

			if (!(dependentObject is ListViewItem))
			{
				return;
			}

			if (!_isDragging)
			{
				_startDragPoint = e.GetPosition(this);
				_isDragging = true;
				return;
			}

			var endDragPoint = e.GetPosition(this);

			if (Math.Abs(endDragPoint.X - _startDragPoint.X) > .5 || Math.Abs(endDragPoint.Y - _startDragPoint.Y) > .5)
			{
				// The payload's Source is this DataContext taken as
				// ScheduleItemsContainerViewModel; for any other type it is null.
				var model = DataContext as ScheduleItemsContainerViewModel;
				var selectedScheduleItem = PART_ScheduleItems.SelectedValue as IScheduleItem;

				// Processed items and DurationScheduleItem instances cannot be dragged.
				if (selectedScheduleItem == null || selectedScheduleItem.IsProcessed)
				{
					return;
				}

				if (selectedScheduleItem is DurationScheduleItem)
				{
					return;
				}

				PART_ScheduleItems.ItemContainerGenerator.ContainerFromItem(selectedScheduleItem);
				_isDragging = true;

				var dragDropContainer = new DragDropScheduleItem(model, selectedScheduleItem);

				var dragDropData = new DataObject("DragDropScheduleItem", dragDropContainer);
				// DoDragDrop blocks until the drop or cancel finishes, and only then is the drag
				// state reset.
				DragDrop.DoDragDrop(this, dragDropData, DragDropEffects.Move);
				_isDragging = false;
			}
			else
			{
				return;
			}
		}

		void _UserControlDragEnter(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent("DragDropScheduleItem"))
			{
				return;
			}

			var item = e.Data.GetData("DragDropScheduleItem") as DragDropScheduleItem;
			// Shows the dragged item as a preview while the drag is over this container; DragLeave
			// and Drop clear it.
			_Model.PreviewItem = item.Item;
		}

		void _UserControlDragLeave(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent("DragDropScheduleItem"))
			{
				return;
			}

			_Model.PreviewItem = null;
		}

		private static ILog _logger = LogManager.GetLogger(typeof(ScheduleItemsContainer));
	}
}
