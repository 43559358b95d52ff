namespace ralvaTra.Signum.Controls.Settings.MontageGroup
{
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using ralvaTra.Signum.Data;

    /// <summary>
    /// Toggle button representing a reference sensor.
    /// </summary>
    public class ReferenceButton : ToggleButton
    {
        #region Constructor

        /// <summary>
        /// Initializes static members of the <see cref="ReferenceButton"/> class.
        /// </summary>
        static ReferenceButton()
        {
            // Tells WPF to look up the default style keyed by this type, so the template comes
            // from the theme dictionary and not from the ToggleButton style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ReferenceButton),
                new FrameworkPropertyMetadata(typeof(ReferenceButton)));
        }

        #endregion // !Constructor

        #region Properties

        #region Public Properties

        /// <summary>
        /// Gets or sets the sensor.
        /// </summary>
        public Label Sensor
        {
            get
            {
                return _sensor;
            }

            set
            {
                // This is a plain field, not a dependency property. Setting it raises no change
                // notification and cannot be the target of a binding.
                _sensor = value;
            }
        }

        #endregion // !Public Properties

        #region Private Properties

        #endregion // !Private Properties

        #endregion // !Properties

        #region Fields

        #region Private Fields

        private Label _sensor;

        #endregion // !Private Fields
        #endregion

    }
}
