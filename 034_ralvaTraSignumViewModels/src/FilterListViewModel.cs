using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.Utils;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Collections.Specialized;
using ralvaTra.Signum.Data;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Provides a user-selectable list of elements from a given source with configurable properties.
    /// </summary>
    /// <remarks>
    /// The purpose of this class is to provide a list of user-selectable items based on a given set of elements
    /// (its "source"). For each element in its source container the source provides a group of properties
    /// describing the element, allowing the end-user to filter the elements based those properties.
    /// An example of this is a list of reports of which the end-user can filter by requestor's first, middle
    /// and last names, the most recent Accession, or the requestor's physician alignment. In this example,
    /// the source of all filter list items would be the list of reports and each grouping of properties would
    /// be labeled "Full Name", "Most Recent Accession" and "Alignment".
    /// </remarks>
    /// <typeparam name="T"></typeparam>
    public class FilterListViewModel<T> : ViewModelBase, IDisposable where T : class, INamedInfo
    {
        #region Fake Info

        /// <summary>
        /// Placeholder class used for the "All" filter item.
        /// This ensures we won't interfere with anyone's GUID or uniqueID.
        /// </summary>
        class AllInfo : INamedInfo, IInfoBase
        {
            #region INamedInfo Members

            public string Name
            {
                get { return "All"; }
            }

            #endregion

            #region IInfoBase Members

            public int PriorityId
            {
                get { return -1; }
            }

            public Guid InfoType
            {
                get { return Guid.Empty; }
            }

            public string UniqueId
            {
                get { return "All"; }
            }

            #endregion
        }

        #endregion

        #region Events

        /// <summary>
        /// Notifies the consumer that the list of selected items has changed and that a filter operation
        /// should be performed based on the new list.
        /// </summary>
        public event Action FilterChanged;

        #endregion

        #region Data members

        /// <summary>
        /// Backing field for <see cref="AvailableFilters"/>. This list will always include the "All" item.
        /// </summary>
        ObservableCollection<FilterItemViewModel<T>> _availableFilters;

        /// <summary>
        /// The collection of elements that are used as the source of filter items. Allows addition or removal of
        /// existing items while maintaining filter group integrity.
        /// </summary>
        ObservableCollection<T> _filterSource;
        #endregion
        #region Properties

        /// <summary>
        /// Gets the collection of filters that may be applied to the list of reports, including the "All" item.
        /// </summary>
        public ObservableCollection<FilterItemViewModel<T>> AvailableFilters
        {
            get { return _availableFilters; }
            set
            {
                _availableFilters = value;
                _SendPropertyChanged("AvailableFilters");
            }
        }

        /// <summary>
        /// Gets a collection of items that can be selected which represent a filter.
        /// </summary>
        public IEnumerable<FilterItemViewModel<T>> SelectedItems
        {
            get
            {
                // Re-evaluated on each enumeration, and includes "All" when it is selected.
                return AvailableFilters.Where(f => f.IsSelected);
            }
        }

        #endregion
        #region Private Members

        /// <summary>
        /// 0 means the handler is active; 1 means a selection change is being propagated.
        /// </summary>
        int _propertyChangedDisabled = 0;

        #endregion
        #region Constructors

        /// <summary>
        /// The source must not be null. Entries start sorted by Name after "All", with everything
        /// selected.
        /// </summary>
        public FilterListViewModel(ObservableCollection<T> filterSource)
        {
            _filterSource = filterSource;
            _filterSource.CollectionChanged += _SourceCollectionChanged;

            AvailableFilters = new ObservableCollection<FilterItemViewModel<T>>();
            // Subscribed before any entry is added, so every entry, including "All", gets its
            // PropertyChanged handler.
            AvailableFilters.CollectionChanged += _FiltersCollectionChanged;
            // "All" goes first and must stay at index 0, since the handler and the constructor
            // look it up by position.
            AvailableFilters.Add(new FilterItemViewModel<T>(new AllInfo()));
            _AddSourceFilters();

            // Set last, so the "All" handler selects every entry already added.
            AvailableFilters[0].IsSelected = true;
        }

        #endregion
        #region Private Methods

        private void _AddSourceFilters()
        {
            foreach (var info in _filterSource.OrderBy(f => f.Name))
            {
                AvailableFilters.Add(new FilterItemViewModel<T>(info));
            }
        }

        private void _FiltersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (FilterItemViewModel<T> vm in e.NewItems)
                {
                    vm.PropertyChanged += _FilterItemPropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (FilterItemViewModel<T> vm in e.OldItems)
                {
                    vm.PropertyChanged -= _FilterItemPropertyChanged;
                }
            }
        }

        private void _FilterItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-entrancy guard: sets the flag from 0 to 1, or returns if it was already 1.
            // Selection changes made below raise PropertyChanged on other entries, and those
            // nested calls return here, so one user change cascades only once and raises
            // FilterChanged once.
            if (1 == Interlocked.CompareExchange(ref _propertyChangedDisabled, 1, 0))
            {
                return;
            }

            var item = sender as FilterItemViewModel<T>;

            // Toggling "All" copies its new state to every other entry. Clearing any other entry
            // clears "All", which relies on "All" staying at index 0.
            if (item.Item is AllInfo)
            {
                // Item changed was "All" so all others follow suit.
                foreach (var f in AvailableFilters.Where(f => f != item))
                {
                    f.IsSelected = item.IsSelected;
                }
            }
            else if (!item.IsSelected && AvailableFilters[0].IsSelected)
            {
                // Item changed was not "All" and was de-selected so be sure to de-select "All".
                AvailableFilters[0].IsSelected = false;
            }

            // The flag is cleared before FilterChanged is raised, so selection changes made by its
            // handlers are handled normally.
            Interlocked.Exchange(ref _propertyChangedDisabled, 0);

            if (FilterChanged != null)
            {
                FilterChanged();
            }
        }

        /// <summary>
        /// A Replace event carries both lists, so the new entry is added before the old one is
        /// removed.
        /// </summary>
        private void _SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Keep "All" at index 0 and rebuild the rest from the current source contents.
                while (AvailableFilters.Count > 1)
                {
                    AvailableFilters.RemoveAt(AvailableFilters.Count - 1);
                }
                _AddSourceFilters();
                return;
            }

            if (e.NewItems != null)
            {
                foreach (T info in e.NewItems)
                {
                    var vm = new FilterItemViewModel<T>(info);
                    // Entries from later source additions are appended at the end, not in name
                    // order.
                    AvailableFilters.Add(vm);
                }
            }

            if (e.OldItems != null)
            {
                foreach (T info in e.OldItems)
                {
                    // Matched by UniqueId. SingleOrDefault throws if several entries match; if
                    // none match, Remove(null) changes nothing.
                    var f = AvailableFilters.SingleOrDefault(i => i.Item.UniqueId == info.UniqueId);
                    AvailableFilters.Remove(f);
                }
            }
        }

        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            // After Dispose, AvailableFilters is null, so SelectedItems throws when enumerated.
            _filterSource.CollectionChanged -= _SourceCollectionChanged;
            _filterSource = null;

            AvailableFilters.Clear();
            AvailableFilters.CollectionChanged -= _FiltersCollectionChanged;
            AvailableFilters = null;

            FilterChanged = null;
        }

        #endregion
    }
}
