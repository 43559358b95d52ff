/*
 * Drives a dialog listing videos to delete, enabling the delete button only while at least one
 * item is selected. The view model watches its own collection and, through it, each added item's
 * PropertyChanged, so toggling IsSelected or changing the list recomputes IsDeleteButtonEnabled.
 * The item list counts as visible only when more than one video is present.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels
{
    public class DeleteVideoWarningDialogViewModel : ViewModelBase
    {
        private string _warningMessage;

        private bool _isDeleteButtonEnabled;
        public ObservableCollection<DeleteVideoItem> VideoItems { get; set; }

        public string WarningMessage
        {
            get => _warningMessage;
            set
            {
                _warningMessage = value;
                _SendPropertyChanged("WarningMessage");
            }
        }

        public bool IsDeleteButtonEnabled
        {
            get => _isDeleteButtonEnabled;
            set
            {
                _isDeleteButtonEnabled = value;
                _SendPropertyChanged("IsDeleteButtonEnabled");
            }
        }

        /// <summary>
        /// True only for two or more items; re-announced after every collection change.
        /// </summary>
        public bool IsVideoItemsVisible => VideoItems.Count > 1;

        public DeleteVideoWarningDialogViewModel()
        {
            VideoItems = new ObservableCollection<DeleteVideoItem>();
            VideoItems.CollectionChanged += _VideoItemsOnCollectionChanged;
        }

        /// <summary>
        /// Only Add and Remove change item subscriptions; Replace, Move and Reset leave them as
        /// they are. Whatever the action, visibility is re-announced and the button state
        /// recomputed.
        /// </summary>
        private void _VideoItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var newItem in e.NewItems)
                    {
                        ((DeleteVideoItem)newItem).PropertyChanged += _ItemOnPropertyChanged;
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in e.OldItems)
                    {
                        ((DeleteVideoItem)oldItem).PropertyChanged -= _ItemOnPropertyChanged;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
            }

            _SendPropertyChanged("IsVideoItemsVisible");
            _UpdateDeleteButtonState();
        }

        private void _ItemOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored.
            if (e.PropertyName == nameof(DeleteVideoItem.IsSelected))
            {
                _UpdateDeleteButtonState();
            }
        }

        /// <summary>
        /// Stops at the first selected item; an empty collection leaves the button disabled.
        /// </summary>
        private void _UpdateDeleteButtonState()
        {
            var isAnySelected = false;
            foreach (var videoItem in VideoItems)
            {
                if (videoItem.IsSelected)
                {
                    isAnySelected = true;
                    break;
                }
            }

            IsDeleteButtonEnabled = isAnySelected;
        }

        /// <summary>
        /// Detaches the collection handler before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            VideoItems.CollectionChanged -= _VideoItemsOnCollectionChanged;
            base.Dispose();
        }
    }
}
