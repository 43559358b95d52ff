/*
 * Links the event palette to the review traces' event layer at construction and keeps that link in
 * step with the DataContext. The link is removed when the context is cleared and restored on the
 * next non-null context.
 */
using ralvaTra.Signum.Controls.TraceControls.Panels;
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.TraceControls
{
    public partial class OfflineView : UserControl
    {
        public OfflineView()
        {
            InitializeComponent();

            PART_EventPalette.SetEventLayer(PART_ReviewTraces.EventLayer);
        }

        public EventPalette2 EventPalette2 { get { return PART_EventPalette; } }

        /// <summary>
        /// True only between a detach and the next reattach.
        /// </summary>
        private bool _eventLayerDetached;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == DataContextProperty)
            {
                // Detaches when DataContext goes from a value to null, and attaches again only
                // after such a detach, since the constructor has already attached once.
                if (e.NewValue == null && e.OldValue != null)
                {
                    PART_EventPalette.SetEventLayer(null);
                    _eventLayerDetached = true;
                }
                else if (e.NewValue != null && _eventLayerDetached)
                {
                    PART_EventPalette.SetEventLayer(PART_ReviewTraces.EventLayer);
                    _eventLayerDetached = false;
                }
            }
        }
    }
}
