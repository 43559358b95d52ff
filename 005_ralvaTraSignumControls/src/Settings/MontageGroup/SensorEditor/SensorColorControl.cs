using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.Settings.MontageGroup.SensorEditor
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    /// <summary>
    /// This class represents Avalon element which renders
    /// enumeration of the available colors to the UI
    /// </summary>
    [TemplatePart(Name = ElementComboBox, Type = typeof(ComboBox))]
    public class SensorColorControl : Selector, INotifyPropertyChanged
    {
        #region Fields

        #region Public Fields

        /// <summary>
        /// Dependent property - selected color.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty;

        /// <summary>
        /// Dependent property - selection box element.
        /// </summary>
        public static readonly DependencyProperty SelectionBoxItemProperty;

        #endregion // !Public Fields

        #region Private Fields
        
        /// <summary>
        /// Template part name for the combo box that lists the colours.
        /// </summary>
        private const string ElementComboBox = "PART_ColorControl";

        private ComboBox _sensorColorControl;

        #endregion // !Private Fields

        #endregion // !Fields

        #region Constructor

        /// <summary>
        /// Initializes static members of the <see cref="SensorColorControl"/> class.
        /// </summary>
        static SensorColorControl()
        {
            // Both properties are registered without change callbacks, so nothing in this class
            // reacts when they are set.
            SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(SensorColorControl));
            // This SelectionBoxItem is a Color property of this control, separate from the one on
            // ComboBox.
            SelectionBoxItemProperty = DependencyProperty.Register("SelectionBoxItem", typeof(Color), typeof(SensorColorControl));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SensorColorControl),
                new FrameworkPropertyMetadata(typeof(SensorColorControl)));
        }

        #endregion // !Constructors

        #region Events

        /// <summary>
        /// Event for View Model update
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        #endregion // !Events

        #region Properties

        #region Public Properties

        /// <summary>
        /// Dependent property - selected color.
        /// </summary>
        public Color SelectedColor
        {
            // Color is a struct, so the getter returns a copy. To change the colour, assign a new
            // value.
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Dependent property - selection box element.
        /// </summary>
        public Color SelectionBoxItem
        {
            get { return (Color)GetValue(SelectionBoxItemProperty); }
            set { SetValue(SelectionBoxItemProperty, value); }
        }

        #endregion // !Public Properties
        #endregion // !Properties

        #region Methods

        #region Public methods

        /// <summary>
        /// Method for applying control's template
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The part is looked up before the base call. A template without it leaves the field
            // null.
            _sensorColorControl = GetTemplateChild(ElementComboBox) as ComboBox;

            base.OnApplyTemplate();
        }
        
        #endregion // !Public methods

        #region Private methods

        /// <summary>
        /// Method for send raising PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property which will be sent</param>
        private void _SendPropertyChanged(string propertyName)
        {
            // Raises PropertyChanged for the given name only when there is a subscriber; otherwise
            // nothing happens.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // !Private methods

        #endregion // !Methods
    }
}
