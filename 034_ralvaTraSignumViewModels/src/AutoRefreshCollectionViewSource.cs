/*
 * A CollectionViewSource whose view internal code can refresh on request. RefreshView queues the
 * work on the application dispatcher at idle priority and returns at once. The queued step copies
 * this source's sort descriptions to the view when their counts differ, cancels any pending add or
 * edit through EndEdit, then refreshes the view. Any exception in the queued step is logged
 * instead of passed on.
 */
namespace ralvaTra.Signum.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows.Data;
    using System.Windows.Threading;

    using log4net;
    using log4net.Repository.Hierarchy;

    using Application = System.Windows.Application;
    using Action = System.Action;

    /// <summary>
    /// Provides an observable collection whose source can be modified,
    /// providing change notifications to its ItemsSource.
    /// </summary>
    public class AutoRefreshCollectionViewSource : CollectionViewSource
    {
        #region Fields

        /// <summary>
        /// Shared by all instances; logs only errors raised inside the queued refresh.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(AutoRefreshCollectionViewSource));

        #endregion Fields

        #region Constructors

        public AutoRefreshCollectionViewSource()
        {
        }

        #endregion Constructors

        #region Methods

        protected override void OnSourceChanged(object oldSource, object newSource)
        {
            base.OnSourceChanged(oldSource, newSource);
        }

        /// <summary>
        /// async void, so the caller cannot await it; execution after the await resumes only once
        /// the dispatcher has run the delegate.
        /// </summary>
        private async void _RefreshViewAsync()
        {
            await Application.Current.Dispatcher.BeginInvoke(new Action(
                                                                  () =>
                                                                  {
                                                                      try
                                                                      {
                                                                          // Sorts are copied only when the number of sort
                                                                          // descriptions differs; equal counts with different
                                                                          // entries leave the view's sorts unchanged. The
                                                                          // casts expect a ListCollectionView; any other view
                                                                          // type throws, and the error is logged.
                                                                          if (View.SortDescriptions.Count != SortDescriptions.Count
                                                                              && !((ListCollectionView) View).IsEditingItem
                                                                              && !((ListCollectionView) View).IsAddingNew)
                                                                          {
                                                                              // when in edit mode do not update sorts
                                                                              // since it kills async newVolumeList selections 
                                                                              // very bizarre behavior of sort descriptors
                                                                              View.SortDescriptions.Clear();
                                                                              foreach (SortDescription sd in this.SortDescriptions)
                                                                              {
                                                                                  View.SortDescriptions.Add(sd);
                                                                              }
                                                                          }
                                                                          // A ListCollectionView does not allow Refresh during
                                                                          // an add or edit transaction, so any pending one is
                                                                          // cancelled first, discarding its uncommitted
                                                                          // changes.
                                                                          EndEdit(); 
                                                                          View.Refresh();                                                                          
                                                                      }
                                                                      catch (Exception ex)
                                                                      {
                                                                          _logger.Error(ex);
                                                                      }
                                                                  }), DispatcherPriority.ApplicationIdle);
        }

        internal void RefreshView()
        {
            _RefreshViewAsync();
        }

        /// <summary>
        /// Cancels at most one transaction; a pending new item takes precedence over an item edit.
        /// </summary>
        internal void EndEdit()
        {
            if (((IEditableCollectionView) View).IsAddingNew)
            {
                ((IEditableCollectionView)View).CancelNew();                
                return;
            }
            if (((IEditableCollectionView)View).IsEditingItem)
            {
                ((IEditableCollectionView)View).CancelEdit();                
                return;
            }
        }        
        #endregion Methods
    }
}
