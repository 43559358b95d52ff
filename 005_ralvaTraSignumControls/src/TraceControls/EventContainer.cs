/*
 * A content control whose only behavior of its own is looking up a default style keyed on its own
 * type.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.TraceControls
{
    public class EventContainer : ContentControl
    {
        #region Construction

        static EventContainer()
        {
            // Without this override, WPF would apply ContentControl's default style instead of a
            // style keyed on EventContainer.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EventContainer),
                new FrameworkPropertyMetadata(typeof(EventContainer)));
        }

        public EventContainer()
        {
        }

        #endregion Construction

        #region Methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        #endregion // Methods
    }
}
