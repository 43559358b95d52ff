/*
 * Keeps the paging state of a list view (page size, total items and pages, current page and how
 * many page buttons are shown) and exposes it as bindable properties and commands. Every
 * navigation command and each page button funnels into _SelectPage, which stores the new index,
 * refreshes VisiblePages and raises Paging so a listener can load that page. The constructor
 * subscribes _OnPaging to the same event, so the "from-to" item range is re-announced after every
 * page change. PagesPerSection must be set before TotalPages, because the TotalPages setter clamps
 * the button count against the configured section size.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels {
    /// <summary>
    /// Carries the zero-based page index that listeners of Paging should show.
    /// </summary>
    public class PagingEventArgs : EventArgs {
        public int CurrentPageIndex { get; set; }
    }

    public class DataPagerViewModel : NotifyPropertyChanged, IDataErrorInfo {
        #region events

        public event EventHandler<PagingEventArgs> Paging;

        #endregion events

        #region commands

        public Command PreviousPageCommand { get; protected set; }

        public Command NextPageCommand { get; protected set; }

        public Command PreviousSectionCommand { get; protected set; }

        public Command NextSectionCommand { get; protected set; }

        #endregion commands

        #region fields

        private int _totalItemsNumber;
        private int _totalPages;
        private int _currentPageIndex;
        private int _pagesPerSection;
        /// <summary>
        /// Section size as last set through PagesPerSection; _pagesPerSection is this value clamped
        /// to TotalPages.
        /// </summary>
        private int _configuredPagesPerSection;
        private int _itemsPerPage;

        #endregion fields

        public DataPagerViewModel() {
            NextPageCommand = new Command(_CanExecuteNext, _ExecuteNext);
            PreviousPageCommand = new Command(_CanExecutePrevious, _ExecutePrevious);
            PreviousSectionCommand = new Command(_CanExecutePreviousSection, _ExecutePreviousSection);
            NextSectionCommand = new Command(_CanExecuteNextSection, _ExecuteNextSection);
            // _itemsPerPage starts at 0, so this assignment always passes the equality check in
            // the setter and also resets CurrentPageIndex to 0.
            ItemsPerPage = DefaultItemsPerPage;
            Paging += _OnPaging;
        }

        private void _OnPaging(object sender, PagingEventArgs e) {
            _SendPropertyChanged(nameof(VisibleItemsNumber));
            _SendPropertyChanged(nameof(TotalItemsNumber));
        }

        public int TotalItemsNumber {
            get { return _totalItemsNumber; }
            set {
                _totalItemsNumber = value;
                _SendPropertyChanged(nameof(TotalItemsNumber));
                _SendPropertyChanged(nameof(VisibleItemsNumber));
            }
        }

        public int? ItemsPerPageMaxValue { get; set; }


        #region navigation

        private bool _CanExecutePreviousSection() {
            return CurrentPageIndex > 0;
        }

        /// <summary>
        /// Moves back a fixed 10 pages, clamped to the first page, e.g. from page 4 to page 0.
        /// </summary>
        private void _ExecutePreviousSection() {
            _SelectPage(Math.Max(CurrentPageIndex - 10, 0));
        }

        private bool _CanExecuteNextSection() {
            return CurrentPageIndex < (TotalPages - 1);
        }

        /// <summary>
        /// Moves forward a fixed 10 pages, clamped to the last page, e.g. 5 pages total and index 2
        /// gives index 4.
        /// </summary>
        private void _ExecuteNextSection() {
            _SelectPage(Math.Min(TotalPages - 1, CurrentPageIndex + 10));
        }

        private bool _CanExecuteNext() {
            return CurrentPageIndex < (TotalPages - 1);
        }

        private void _ExecuteNext() {
            _SelectPage(CurrentPageIndex + 1);
        }

        private bool _CanExecutePrevious() {
            return CurrentPageIndex > 0;
        }

        private void _ExecutePrevious() {
            _SelectPage(CurrentPageIndex - 1);
        }

        /// <summary>
        /// Raises Paging for the given index without changing CurrentPageIndex or VisiblePages, so
        /// listeners reload data while the selection stays as it is.
        /// </summary>
        public void Refresh(int pageIndex) {
            if (Paging != null) {
                Paging(this, new PagingEventArgs { CurrentPageIndex = pageIndex });
            }
        }

        public int TotalPages {
            get { return _totalPages; }
            set {
                _totalPages = value;
                _SendPropertyChanged(nameof(TotalPages));

                // Uses the configured section size but never more buttons than there are pages, e.g. 3
                // pages with a section size of 10 gives 3.
                var sectionSize = Math.Min(_configuredPagesPerSection, _totalPages);
                // If PagesPerSection has not been set yet, the configured size is 0 and so is the
                // button count, and VisiblePages stays empty.
                if (_pagesPerSection != sectionSize) {
                    _pagesPerSection = sectionSize;
                    _SendPropertyChanged(nameof(PagesPerSection));
                }

                _SendPropertyChanged(nameof(VisiblePages));
            }
        }

        public virtual int CurrentPageIndex {
            get { return _currentPageIndex; }
            set {
                _currentPageIndex = value;
                _SendPropertyChanged(nameof(CurrentPageIndex));
            }
        }

        /// <summary>
        /// Both step counts are 0 here, and nothing in this class reads them.
        /// </summary>
        public virtual int NextStepCount {
            get { return 0; }
        }

        public virtual int PreviousStepCount {
            get { return 0; }
        }

        public int PagesPerSection {
            get { return _pagesPerSection; }
            set {
                // The configured size is kept separately so a later, larger TotalPages can widen
                // the clamped value back up to it.
                _configuredPagesPerSection = value;
                _pagesPerSection = value;
                _SendPropertyChanged(nameof(PagesPerSection));
            }
        }

        public string VisibleItemsNumber {
            get {
                // Worked example: 25 items per page, index 2, 60 items gives "51-60"; with no
                // items the range becomes "0-0".
                var fromCount = ItemsPerPage * CurrentPageIndex + 1;

                if (TotalItemsNumber == 0)
                    fromCount = 0;

                return string.Format("{0}-{1}", fromCount, Math.Min(fromCount + ItemsPerPage - 1, TotalItemsNumber));
            }
        }

        public VisiblePageItem[] VisiblePages {
            get {
                if (PagesPerSection == 0) {
                    return new VisiblePageItem[0];
                }
                // Buttons are shown one section at a time: with 10 per section, page index 21
                // falls in section 2, which covers pages 20 to 29.
                var sectionIndex = CurrentPageIndex / PagesPerSection;
                var itemsInSection = PagesPerSection;

                // The last section may be partial, e.g. 23 pages and section 2 gives 23 - 20 = 3
                // buttons for pages 20, 21 and 22. When the pages divide evenly (20 pages),
                // section 1 is not matched here and keeps its full 10 buttons.
                if (sectionIndex == TotalPages / PagesPerSection) {
                    itemsInSection = TotalPages - sectionIndex * PagesPerSection;
                }

                var paginItems = new VisiblePageItem[itemsInSection];

                for (var itemIndex = 0; itemIndex < itemsInSection; itemIndex++) {
                    // pageIndex is declared inside the loop, so each button's command captures its
                    // own page number.
                    var pageIndex = itemIndex + sectionIndex * PagesPerSection;
                    paginItems[itemIndex] = new VisiblePageItem {
                        Index = pageIndex,
                        IsSelected = pageIndex == CurrentPageIndex,

                        NavigateTo = new Command(() => true, () => _SelectPage(pageIndex))
                    };
                }

                return paginItems;
            }
        }

        private void _SelectPage(int index) {
            CurrentPageIndex = index;

            // Selection flags are computed only when VisiblePages is read, so the buttons must be
            // re-read for the highlight to move.
            _SendPropertyChanged(nameof(VisiblePages));

            if (Paging != null) {
                Paging(this, new PagingEventArgs { CurrentPageIndex = index });
            }
        }

        #endregion navigation

        private const int DefaultItemsPerPage = 25;

        public int ItemsPerPage {
            get { return _itemsPerPage; }
            set {
                if (_itemsPerPage == value) {
                    return;
                }

                // The current index is reset before the new size is stored, because the old index
                // may not exist under the new page size. The setter does not raise Paging, so the
                // caller reloads the data.
                CurrentPageIndex = 0;
                _itemsPerPage = value;
                _SendPropertyChanged(nameof(ItemsPerPage));
                // Raising Error makes bound validation re-read the indexer for the new size.
                _SendPropertyChanged(nameof(Error));
            }
        }

        #region IDataErrorInfo Members

        public string Error {
            get { return this["ItemsPerPage"]; }
        }

        /// <summary>
        /// Only "ItemsPerPage" is validated: a negative value or a value above ItemsPerPageMaxValue
        /// (when one is set) returns a message, and every other case returns an empty string.
        /// </summary>
        public string this[string columnName] {
            get {
                if (columnName == "ItemsPerPage") {
                    if (ItemsPerPage < 0) {
                        return " can't be less than zero";
                    }

                    if (ItemsPerPageMaxValue != null && (ItemsPerPage > ItemsPerPageMaxValue && ItemsPerPageMaxValue != null)) {
                        return string.Format(" can't exceed {0}", ItemsPerPageMaxValue.Value);
                    }
                }
                return string.Empty;
            }
        }

        #endregion IDataErrorInfo Members
    }

    /// <summary>
    /// One page button, with its zero-based index, whether it is the current page, and the command
    /// that selects it.
    /// </summary>
    public class VisiblePageItem : NotifyPropertyChanged {
        #region fields

        private int _index;
        private Command _navigateTo;
        private bool _isSelected;

        #endregion fields

        #region properties

        public int Index {
            get { return _index; }
            set {
                _index = value;
                _SendPropertyChanged(nameof(Index));
            }
        }

        public Command NavigateTo {
            get { return _navigateTo; }
            set {
                _navigateTo = value;
                _SendPropertyChanged(nameof(NavigateTo));
            }
        }

        public bool IsSelected {
            get { return _isSelected; }
            set {
                _isSelected = value;
                _SendPropertyChanged(nameof(IsSelected));
            }
        }

        #endregion properties
    }
}
