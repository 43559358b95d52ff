/*
 * Hosts an offline view and exposes its event palette and review traces, which are taken from it
 * on Loaded and announced through PropertyChanged only for ReviewTraces. When the DataContext
 * changes from a value to null, both references and every PropertyChanged subscriber are dropped.
 * Mouse-ups on the splitters return the columns to automatic sizing, and the panel keeps the width
 * the user dragged to.
 */
using ralvaTra.Signum.Controls.TraceControls.Panels;
using ralvaTra.Signum.Data;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Signum.Controls.TraceControls
{
    public partial class MainReview : UserControl, INotifyPropertyChanged
    {
        private GridLength _columnWidth;

        public MainReview()
        {
            InitializeComponent();

            Loaded += MainReview_Loaded;
        }

        private void MainReview_Loaded(object sender, RoutedEventArgs e)
        {
            PART_ViewColumn.Width = GridLength.Auto;

            _palette = PART_OfflineView.EventPalette2;

            _traces = PART_OfflineView.PART_ReviewTraces;

            // Bindings on ReviewTraces re-read it here; EventPalette2 gets no change notice.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ReviewTraces)));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == DataContextProperty)
                if (e.OldValue != null && e.NewValue == null)
                {
                    _palette = null;
                    _traces = null;
                    PropertyChanged = null;
                }
        }

        private void GridSplitter_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Copies the dragged column width onto the panel, then sets the column back to Auto so
            // it follows the panel.
            PART_PanelItems.Width = Column2.ActualWidth;
            Column2.Width = GridLength.Auto;
        }

        private EventPalette2 _palette;

        public EventPalette2 EventPalette2 => _palette;

        private ReviewTraces _traces;

        public ReviewTraces ReviewTraces => _traces;

        private void PART_ViewSplit_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            PART_ViewColumn.Width = GridLength.Auto;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
