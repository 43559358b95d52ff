// Stand-in for the WPF Toolkit's AutoCompleteBox (System.Windows.Controls.Input.Toolkit), which is not served.
// Only the members 026, 005 and 035 use; a plain Control with the Text, MinimumPrefixLength, FilterMode and ItemsSource
// properties and the Populating event.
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

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(AutoCompleteBox));

        /// <summary>The suggestions; 035's patient tab fills them in its Populating handler.</summary>
        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>Raised when the typed text reaches MinimumPrefixLength, with the text as Parameter.</summary>
        public event PopulatingEventHandler Populating;

        /// <summary>Tells the box that the handler of Populating has set ItemsSource.</summary>
        public void PopulateComplete()
        {
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TextProperty && (Text ?? string.Empty).Length >= MinimumPrefixLength)
            {
                Populating?.Invoke(this, new PopulatingEventArgs(Text));
            }
        }

        /// <summary>True when the box or one of its parts has keyboard focus.</summary>
        protected bool HasFocus()
        {
            return IsKeyboardFocusWithin;
        }
    }

    public delegate void PopulatingEventHandler(object sender, PopulatingEventArgs e);

    public class PopulatingEventArgs : RoutedEventArgs
    {
        public PopulatingEventArgs(string parameter)
        {
            Parameter = parameter;
        }

        public string Parameter { get; private set; }
    }
}
