namespace ralvaTra.Signum.Controls.Settings.MontageGroup
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// sensor event that win is pushed
    /// </summary>
    public class ButtonPushedEvent : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonPushedEvent"/> class.
        /// </summary>
        public ButtonPushedEvent()
        {
            // These defaults keep SensorName non-null and IsChecked false for any handler that
            // reads fields not otherwise filled.
            IsChecked = false;
            SensorName = "";
        }    

        /// <summary>
        /// Gets or sets a value indicating whether is checked.
        /// </summary>
        public bool IsChecked { get; set; }

        /// <summary>
        /// Gets or sets SensorName
        /// </summary>
        public string SensorName { get; set; }

    }

    /// <summary>
    /// This class defines a Avalon visual element
    /// which contains a toogle button and a label
    /// to display available sensors.
    /// </summary>
    [TemplatePart(Name = ElementToogleLabel, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementToogleLabel, Type = typeof(ToggleButton))]
    public class SensorOnHeadControl : Control
    {
        #region Fields
        #region Public Fields
        /// <summary>
        /// dependent property that contains width of button
        /// </summary>
        public static readonly DependencyProperty ButtonWidthProperty;

        /// <summary>
        /// Dependent property that contains name of the repsective sensor
        /// </summary>
        public static readonly DependencyProperty SensorNameProperty;
        #endregion // !Public Fields
        #region private fields

        private const string ElementToogleButton = "PART_ToggleButton";
        private const string ElementToogleLabel = "PART_ToggleLabel";

        private TextBlock _labelName;
        private ToggleButton _toggleButton;
        #endregion // !Private Fields
        #endregion // !Fields
        #region Constructor
        /// <summary>
        /// Initializes static members of the <see cref="SensorOnHeadControl"/> class.
        /// </summary>
        static SensorOnHeadControl()
        {
            // Registered without metadata, so ButtonWidth defaults to 0. It is read once, in
            // OnApplyTemplate; later changes do not resize the button.
            ButtonWidthProperty = DependencyProperty.Register("ButtonWidth", typeof(double), typeof(SensorOnHeadControl));
            
            // SensorName is copied into the label once, in OnApplyTemplate; later changes are not
            // shown.
            SensorNameProperty = DependencyProperty.Register("SensorName", typeof(string), typeof(SensorOnHeadControl));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SensorOnHeadControl),
                new FrameworkPropertyMetadata(typeof(SensorOnHeadControl)));
        }
        #endregion // !Constructor

        #region Events
        /// <summary>
        /// event that mouse is pushed
        /// </summary>
        public event EventHandler<ButtonPushedEvent> ImPushed;
        #endregion // !Events
        #region Properties
        #region Public properties
        /// <summary>
        /// Gets or sets the button width.
        /// </summary>
        public double ButtonWidth
        {
            get { return (double)GetValue(ButtonWidthProperty); }
            set { SetValue(ButtonWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the sensor name.
        /// </summary>
        public string SensorName
        {
            get { return (string)GetValue(SensorNameProperty); }
            set { SetValue(SensorNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance of control is checked.
        /// </summary>
        public bool? IsChecked
        {
            // Reads the template's toggle button, so this can be used only after the template has
            // been applied.
            get { return _toggleButton.IsChecked; }
            set { _toggleButton.IsChecked = value; }
        }

        #endregion // !Public properties

        #endregion // !Properties
        #region Methods

        #region Public methods

        /// <summary>
        /// This method applies style template
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _labelName = GetTemplateChild(ElementToogleLabel) as TextBlock;
            _labelName.Text = SensorName;

            _toggleButton = GetTemplateChild(ElementToogleButton) as ToggleButton;
            _toggleButton.Width = ButtonWidth;
            _toggleButton.Height = ButtonWidth;

            // The preview handler runs before the toggle changes state.
            _toggleButton.PreviewMouseLeftButtonDown += _ToggleButtonPreviewMouseLeftButtonDown;
        }

        private void _ToggleButtonPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Leaves the event unhandled so the toggle button still processes the click.
            e.Handled = false;
            if (ImPushed != null)
            {
                var eBtnPush = new ButtonPushedEvent();
                // Takes the name from the label text, which holds SensorName as of template
                // application.
                eBtnPush.SensorName = _labelName.Text;
                // Reports the state the button will have after this click, because the toggle has
                // not flipped yet.
                eBtnPush.IsChecked = !_toggleButton.IsChecked.Value;

                ImPushed.Invoke(this, eBtnPush);
            }
        }

        #endregion // !Public methods

        #region Private methods

        #endregion // !Private methods

        #endregion // !Methods
    }
}
