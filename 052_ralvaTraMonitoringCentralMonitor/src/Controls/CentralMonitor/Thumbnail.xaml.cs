/*
 * Hands the current ThumbnailViewModel the acquire host's handle and container element whenever
 * the data context changes, then forwards size changes of that container to it through a private
 * event, unsubscribing the previous view model first.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ralvaTra.Monitoring.CentralMonitor.ViewModels.CentralMonitor;

namespace ralvaTra.Monitoring.CentralMonitor.Controls.CentralMonitor
{
    /// <summary>
    /// Interaction logic for Thumbnail.xaml
    /// </summary>
    public partial class Thumbnail : UserControl
    {
        /// <summary>
        /// Holds the size-change handler of the current view model only.
        /// </summary>
        private event EventHandler<SizeChangedEventArgs> _sizeChanged;

        public Thumbnail()
        {
            InitializeComponent();
            DataContextChanged += _OnDataContextChanged;
        }

        private void _OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ThumbnailViewModel oldVm_ = e.OldValue as ThumbnailViewModel;
            if (oldVm_ != null)
                _sizeChanged -= oldVm_.OnThumbnailContainerSizeChanged;

            // A context that is not a ThumbnailViewModel leaves no subscriber, so size changes go
            // nowhere.
            if (!(e.NewValue is ThumbnailViewModel))
                return;

            ThumbnailViewModel vm_ = e.NewValue as ThumbnailViewModel;
            vm_.AcquireContainerHandle = PART_AcquireParent.Handle;
            vm_.AcquireContainer = PART_AcquireContainer;

            _sizeChanged += vm_.OnThumbnailContainerSizeChanged;
        }
        private void _AcquireContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // With no view model subscribed, the size change is dropped.
            if (_sizeChanged != null)
                _sizeChanged(sender, e);

            return;
        }
    }
}
