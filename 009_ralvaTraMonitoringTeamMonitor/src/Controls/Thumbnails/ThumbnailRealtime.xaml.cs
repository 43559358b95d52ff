/*
 * When a ThumbnailRealtimeViewModel becomes the DataContext, it is stored and given
 * PART_AcquireParent's native handle. Size changes of the acquire container are then forwarded to
 * it. Before such a view model is set, those size changes are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Thumbnails;

namespace ralvaTra.Monitoring.TeamMonitor.Controls.Thumbnails
{
    public partial class ThumbnailRealtime : UserControl
    {
        private ThumbnailRealtimeViewModel _viewModel;

        public ThumbnailRealtime()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext of another type keeps whatever view model was stored before.
            if (DataContext is ThumbnailRealtimeViewModel viewModel)
            {
                _viewModel = viewModel;
                _viewModel.SetAcquireContainer(PART_AcquireParent.Handle);
            }
        }

        private void PART_AcquireContainer_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _viewModel?.OnAcquireContainerSizeChanged(sender, e);
        }
    }
}
