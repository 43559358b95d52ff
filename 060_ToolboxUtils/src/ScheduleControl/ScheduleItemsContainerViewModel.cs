using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Toolbox.Utils.ScheduleControl
{
    /// <summary>
    /// One cell of the schedule (a time slot of one category). It holds the items that start in
    /// the slot and DurationScheduleItem place holders for items that started earlier and still
    /// run; only Add and Remove raise ContainerChanged.
    /// </summary>
    public class ScheduleItemsContainerViewModel : NotifyPropertyChanged, IScheduleItemsContainer
    {
        private readonly List<IScheduleItem> _items = new List<IScheduleItem>();
        private IScheduleItem _selectedScheduleItem;
        private IScheduleItem _previewItem;

        public event EventHandler<ScheduleItemsContainerItemEventArgs> ContainerChanged;

        public DateTime ContainerTime { get; set; }

        public TimeSpan ContainerSpan { get; set; }

        public Guid ScheduleItemCategoryId { get; set; }

        public Color ScheduleItemCategoryColor { get; set; }

        public IScheduleItem[] ScheduleItems
        {
            get { return _items.ToArray(); }
        }

        public IScheduleItem SelectedScheduleItem
        {
            get { return _selectedScheduleItem; }
            set
            {
                _selectedScheduleItem = value;
                _SendPropertyChanged("SelectedScheduleItem");
            }
        }

        public IScheduleItem PreviewItem
        {
            get { return _previewItem; }
            set
            {
                _previewItem = value;
                _SendPropertyChanged("PreviewItem");
                _SendPropertyChanged("PreviewColor");
            }
        }

        /// <summary>
        /// Colour of the previewed item, transparent when nothing is previewed.
        /// </summary>
        public Color PreviewColor
        {
            get { return _previewItem == null ? Colors.Transparent : _previewItem.ScheduleItemCategoryColor; }
        }

        /// <summary>
        /// Moves the item into this slot: its start becomes the slot time.
        /// </summary>
        public void Add(IScheduleItem item)
        {
            item.ScheduleItemDateTime = ContainerTime;
            _items.Add(item);
            PreviewItem = null;
            _SendPropertyChanged("ScheduleItems");
            ContainerChanged?.Invoke(this, new ScheduleItemsContainerItemEventArgs(item, SchedulItemsContainerAction.ItemAdded));
        }

        public void Remove(IScheduleItem item)
        {
            if (_items.Remove(item))
            {
                _SendPropertyChanged("ScheduleItems");
                ContainerChanged?.Invoke(this, new ScheduleItemsContainerItemEventArgs(item, SchedulItemsContainerAction.ItemRemoved));
            }
        }

        public void AddDurationItem(IScheduleItem item)
        {
            _items.Add(new DurationScheduleItem(item));
            _SendPropertyChanged("ScheduleItems");
        }

        /// <summary>
        /// Removes the place holder of the given item; false when this slot holds none.
        /// </summary>
        public bool RemoveDurationItem(IScheduleItem item)
        {
            var durationItem = _items.OfType<DurationScheduleItem>().FirstOrDefault(i => i.ScheduleItemId == item.ScheduleItemId);
            if (durationItem == null)
                return false;
            _items.Remove(durationItem);
            _SendPropertyChanged("ScheduleItems");
            return true;
        }
    }
}
