/*
 * A WPF user control for a warning notice whose header text, body text and small-image flag are
 * registered dependency properties, so markup can set, style or bind them. The CLR properties only
 * wrap GetValue and SetValue on the static fields at the end of the class, with defaults of empty
 * strings and false.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Patient.Controls.CommonControls
{
    public partial class WarningMessage : UserControl
    {
        #region Constructors

        #region WarningMessage
        /// <summary>
        /// Warning message constructor
        /// </summary>
        public WarningMessage()
        {
            // Loads the control's XAML, which must happen before any element declared in that
            // markup can be used.
            InitializeComponent();
        }
        #endregion

        #endregion

        #region Properties

        #region public string MessageHeader
        /// <summary>
        /// Message header
        /// </summary>
        public string MessageHeader
        {
            // Unset, this returns string.Empty, the registered default, rather than null; null is
            // still returned if a caller explicitly sets it.
            get => (string)GetValue(MessageHeaderProperty);
            // XAML and bindings call SetValue directly and skip this setter, so any logic added
            // here would not run for values set that way.
            set => SetValue(MessageHeaderProperty, value);
        }
        #endregion MessageHeader

        #region public string MessageContent
        /// <summary>
        /// Message content
        /// </summary>
        public string MessageContent
        {
            // Same pattern as MessageHeader, with an empty-string default from
            // MessageContentProperty's metadata.
            get => (string)GetValue(MessageContentProperty);
            // A local value set here takes precedence over style setters for this property.
            set => SetValue(MessageContentProperty, value);
        }
        #endregion MessageContent

        #region public boolean SmallImage
        /// <summary>
        /// Image size
        /// </summary>
        public bool SmallImage
        {
            // The unboxing cast cannot fail, because the property is registered as bool with a
            // default of false.
            get => (bool)GetValue(SmallImageProperty);
            // Setting false explicitly differs from leaving it unset only in value precedence,
            // since both read back as false.
            set => SetValue(SmallImageProperty, value);
        }
        #endregion SmallImage

        #endregion

        #region Fields
        /// <summary>
        /// Message header
        /// </summary>
        public static readonly DependencyProperty MessageHeaderProperty = DependencyProperty.Register("MessageHeader"
                                                                                                    , typeof(string),
                                                                                                     typeof(WarningMessage),
                                                                                                     new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// Message content
        /// </summary>                                                                                                     
        public static readonly DependencyProperty MessageContentProperty = DependencyProperty.Register("MessageContent"
                                                                                                    , typeof(string),
                                                                                                     typeof(WarningMessage),
                                                                                                     new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Small image
        /// </summary>                                                                                                     
        public static readonly DependencyProperty SmallImageProperty = DependencyProperty.Register("SmallImage"
                                                                                                    , typeof(bool),
                                                                                                     typeof(WarningMessage),
                                                                                                     new UIPropertyMetadata(false));

        #endregion Fields

    }
}
