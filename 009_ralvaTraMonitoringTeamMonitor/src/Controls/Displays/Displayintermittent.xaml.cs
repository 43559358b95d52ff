/*
 * Code-behind for a view that passes the acquire area's native handle and size changes to a
 * DisplayIntermittentViewModel, and sizes thumbnails in a wrap panel. When a matching view model
 * becomes the DataContext, its size handler joins a private event that
 * _AcquireContainerSizeChanged raises, and it receives PART_AcquireParent's handle. The thumbnail
 * panel's own size changes set the wrap panel's ItemWidth.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using log4net;
using ralvaTra.Monitoring.TeamMonitor.ViewModels.Displays;

namespace ralvaTra.Monitoring.TeamMonitor.Controls.Displays
{
    public partial class DisplayIntermittent : UserControl
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(DisplayIntermittent));
        private int _desiredThumbnailWidth = 600;
        private WrapPanel _thumbnailsContainer;

        private event EventHandler<SizeChangedEventArgs> _acquireContainerSizeChanged;

        public DisplayIntermittent()
        {
            InitializeComponent();

            DataContextChanged += _OnDataContextChanged;
        }

        private void _OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is DisplayIntermittentViewModel viewModel)
            {
                // Each change to a matching DataContext adds one more subscriber to the private
                // event.
                _acquireContainerSizeChanged += viewModel._OnAcquireContainerSizeChanged;
                viewModel.SetExternalAcquireContainerHandle(PART_AcquireParent.Handle);
            }
        }

        private void _AcquireContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _acquireContainerSizeChanged?.Invoke(sender, e);
        }

        private void PART_ThumbnailsPanel_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (_thumbnailsContainer == null)
                {
                    // The lookup runs from the main window by name and is cached once found; while
                    // nothing is found it is retried on every later size change.
                    _thumbnailsContainer = UITools.FindChild<WrapPanel>(Application.Current.MainWindow, "PART_ThumbnailsPanel");
                }

                if (_thumbnailsContainer == null)
                    return;

                var panelWidth = Convert.ToInt32(e.NewSize.Width);

                // With 1500 wide: 2 columns, remainder 300, so items get 750. With 1200: remainder
                // 0, so items get 600. With 400: 0 columns, raised to 1, so items get 400.
                var columns = Math.DivRem(panelWidth, _desiredThumbnailWidth, out var remainder);
                if (remainder == 0)
                {
                    _thumbnailsContainer.ItemWidth = Math.Min(_desiredThumbnailWidth, panelWidth);
                }
                else
                {
                    _thumbnailsContainer.ItemWidth = panelWidth / Math.Max(columns, 1);
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }
        }
    }
}
