/*
 * Holds eight Visibility settings for the control's status indicators, registered as dependency
 * properties so they can be bound, styled or animated, each defaulting to Visible; no code here
 * reads them or reacts to their changes, so what they show or hide depends on the markup loaded in
 * the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralvaTra.Acquire.Controls
{
    public partial class StatusIndicators : UserControl
    {
        #region dependency properties

        /// <summary>
        /// The PropertyMetadata default of Visible means the indicator shows until something sets
        /// it otherwise; there is no change callback or validation, so Visible, Hidden or Collapsed
        /// is stored as given, and nameof keeps the registered name equal to the wrapper property's
        /// name.
        /// </summary>
        public static readonly DependencyProperty RecIndicatorVisibilityProperty = DependencyProperty.Register(
            nameof(RecIndicatorVisibility),
            typeof(Visibility),
            typeof(StatusIndicators),
            new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty AmpConnectionVisibilityProperty = DependencyProperty.Register(
            nameof(AmpConnectionVisibility),
            typeof(Visibility),
            typeof(StatusIndicators),
            new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty UploadVisibilityProperty = DependencyProperty.Register(
            nameof(UploadVisibility),
            typeof(Visibility),
            typeof(StatusIndicators),
            new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty InternetConnectionVisibilityProperty = DependencyProperty.Register(
            nameof(InternetConnectionVisibility),
            typeof(Visibility),
            typeof(StatusIndicators),
            new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty LaptopPluggedInIndicatorVisibilityProperty = DependencyProperty.Register(
            nameof(LaptopPluggedInIndicatorVisibility),
            typeof(Visibility),
            typeof(StatusIndicators),
            new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty CloudConnectionVisibilityProperty = DependencyProperty.Register(
            nameof(CloudConnectionVisibility),
            typeof(Visibility),
            typeof(StatusIndicators),
            new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty RecTimeRemainingVisibilityProperty = DependencyProperty.Register(
            nameof(RecTimeRemainingVisibility),
            typeof(Visibility),
            typeof(StatusIndicators),
            new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty RecElapsedTimeVisibilityProperty = DependencyProperty.Register(
            nameof(RecElapsedTimeVisibility),
            typeof(Visibility),
            typeof(StatusIndicators),
            new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// These wrappers only forward to GetValue and SetValue; WPF bindings and XAML setters
        /// write the dependency property directly and skip the wrappers, so any logic added inside
        /// them would not run for bound values and belongs in a property-changed callback instead.
        /// </summary>
        public Visibility RecIndicatorVisibility
        {
            // GetValue returns object, so the cast is needed; it returns the registered default
            // when nothing has set a value.
            get => (Visibility)GetValue(RecIndicatorVisibilityProperty);
            set => SetValue(RecIndicatorVisibilityProperty, value);
        }

        public Visibility AmpConnectionVisibility
        {
            get => (Visibility)GetValue(AmpConnectionVisibilityProperty);
            set => SetValue(AmpConnectionVisibilityProperty, value);
        }

        public Visibility UploadVisibility
        {
            get => (Visibility)GetValue(UploadVisibilityProperty);
            set => SetValue(UploadVisibilityProperty, value);
        }

        public Visibility InternetConnectionVisibility
        {
            get => (Visibility)GetValue(InternetConnectionVisibilityProperty);
            set => SetValue(InternetConnectionVisibilityProperty, value);
        }

        public Visibility LaptopPluggedInIndicatorVisibility
        {
            get => (Visibility)GetValue(LaptopPluggedInIndicatorVisibilityProperty);
            set => SetValue(LaptopPluggedInIndicatorVisibilityProperty, value);
        }

        public Visibility CloudConnectionVisibility
        {
            get => (Visibility)GetValue(CloudConnectionVisibilityProperty);
            set => SetValue(CloudConnectionVisibilityProperty, value);
        }

        public Visibility RecTimeRemainingVisibility
        {
            get => (Visibility)GetValue(RecTimeRemainingVisibilityProperty);
            set => SetValue(RecTimeRemainingVisibilityProperty, value);
        }

        public Visibility RecElapsedTimeVisibility
        {
            get => (Visibility)GetValue(RecElapsedTimeVisibilityProperty);
            set => SetValue(RecElapsedTimeVisibilityProperty, value);
        }

        #endregion dependency properties

        #region constructors

        public StatusIndicators()
        {
            // Loads the compiled markup for this control and must run before any named element
            // from it is used.
            InitializeComponent();
        }

        #endregion constructors
    }
}
