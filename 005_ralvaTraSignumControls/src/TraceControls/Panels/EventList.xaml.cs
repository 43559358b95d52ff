/*
 * Code-behind for a panel item that shows events in a data grid and lets the user copy them to the
 * clipboard and change the grid's font size through a settings popup. The font size lives in the
 * EventListFontSize dependency property, which is seeded from the application resource
 * SmallestFontSize and then stepped by one within 4 to 22. The popup stores itself in _popuop when
 * it opens. The close button and the drag thumb then act on that stored reference, so both depend
 * on the Opened handler having run first.
 */
using ralvaTra.Localization;
using ralvaTra.Signum.Data;
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ralvaTra.Signum.Controls.TraceControls.Panels
{
    /// <summary>
    /// Interaction logic for EventList.xaml
    /// </summary>
    public partial class EventList : PanelItemBase
    {
        #region Dependency property EventListFontSize

        public double EventListFontSize
        {
            get { return (double)GetValue(EventListFontSizeProperty); }
            set { SetValue(EventListFontSizeProperty, value); }
        }

        public static readonly DependencyProperty EventListFontSizeProperty =
            DependencyProperty.Register("EventListFontSize", typeof(double), typeof(EventList));

        #endregion

        public EventList()
        {
            // Set before InitializeComponent so XAML bindings read the resource value on first
            // load; FindResource throws if SmallestFontSize is missing from the application
            // resources.
            EventListFontSize = (double)Application.Current.FindResource("SmallestFontSize");

            InitializeComponent();
        }

        #region Dependency property SelectedEvent

        public EventMarker SelectedEvent
        {
            get { return (EventMarker)GetValue(SelectedEventProperty); }
            set { SetValue(SelectedEventProperty, value); }
        }

        public static readonly DependencyProperty SelectedEventProperty =
            DependencyProperty.Register("SelectedEvent", typeof(EventMarker), typeof(EventList));

        #endregion

        public override string Header => ralvaTra.Localization.Strings.EventListString;

        public override double DesiredHeightInPanel => 400;

        public override double DesiredWidthPoppedOut => 400;

        /// <summary>
        /// Empty override that does not call the base, so any mouse-move handling in the base
        /// classes is skipped for this panel.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
        }

        public override int DesiredIndexInPanel => 1;

        private void _CopyEvents(object sender, RoutedEventArgs e)
        {
            PART_EventListDataGrid.CopyToClipboard();
        }

        private void _IncreaseFontSize(object sender, RoutedEventArgs e)
        {
            // Grows by one point up to a cap of 22; for example 21.5 becomes 22, and 22 stays 22.
            EventListFontSize = Math.Min(22, EventListFontSize + 1);
        }

        private void _DecreaseFontSize(object sender, RoutedEventArgs e)
        {
            // Shrinks by one point down to a floor of 4; for example 4.5 becomes 4.
            EventListFontSize = Math.Max(4, EventListFontSize - 1);
        }

        private void _NormalFontSize(object sender, RoutedEventArgs e)
        {
            // Resets to the same resource value the constructor uses.
            EventListFontSize = (double)Application.Current.FindResource("SmallestFontSize");
        }

        private void EventListSettingsPopup_Opened(object sender, EventArgs e)
        {
            // Keeps the sender popup so the close and drag handlers can reach it; the reference
            // stays set after the popup closes.
            _popuop = (Popup)sender;
        }

        private void _CloseButtonClick(object sender, RoutedEventArgs e)
        {
            // A failure here is logged, not rethrown, including the case where _popuop is still
            // null because Opened never ran.
            try
            {
                _popuop.IsOpen = false;
            }
            catch (Exception exc)
            {
                _logger.Error(exc);
            }
        }

        private Popup _popuop;

        private void _SCC_Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Moves the popup by the thumb's drag change on each axis; drags before the popup has
            // opened once are ignored.
            if (_popuop != null)
            {
                _popuop.HorizontalOffset += e.HorizontalChange;
                _popuop.VerticalOffset += e.VerticalChange;
            }
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(EventList));
    }
}
