// Stand-in for the WPF Toolkit's AutoCompleteBox (System.Windows.Controls.Input.Toolkit), which is not served.
// Only the members 026 uses; a plain Control with the Text, MinimumPrefixLength and FilterMode properties.
namespace System.Windows.Controls
{
    public enum AutoCompleteFilterMode { None, StartsWith }

    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public int MinimumPrefixLength { get; set; } = 1;

        public AutoCompleteFilterMode FilterMode { get; set; } = AutoCompleteFilterMode.StartsWith;

        /// <summary>True when the box or one of its parts has keyboard focus.</summary>
        protected bool HasFocus()
        {
            return IsKeyboardFocusWithin;
        }
    }
}
