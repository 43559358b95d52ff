namespace ralvaTra.Signum.Controls.Settings.MontageGroup
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Shapes;
    using ralvaTra.Signum.Data;
    using Toolbox.Utils;
    using Toolbox.Utils.Interfaces;
    using Label = ralvaTra.Signum.Data.Label;


    /// <summary>
    /// This class represents WPF control which renders
    /// sensors on head to the UI.
    /// </summary>
    [TemplatePart(Name = ElementTextBlock, Type = typeof(TextBlock))]
    public class SensorButton : ToggleButton
    {
        #region Fields

        #region Public fields

        /// <summary>
        /// This dependency property contains MonteageMode enumeration.
        /// Main purpose of this property is to manage visual representation
        /// of the SensorButton for MonteageEditor
        /// </summary>
        public static readonly DependencyProperty ModeProperty;

        /// <summary>
        /// This dependency propery is used to check if generation of the sensor is completed.
        /// </summary>
        public static readonly DependencyProperty IsSetProperty;

        /// <summary>
        /// Dependency propery for registration of the mouse over the sensor
        /// </summary>
        public static readonly DependencyProperty MouseOverHeadProperty;
        #endregion // !Public Fields

        #region Private Fields

        /// <summary>
        /// Template part name for the text that shows the sensor name. A template without it leaves
        /// the name unset.
        /// </summary>
        private const string ElementTextBlock = "PART_TextBlock";

        /// <summary>
        /// Element TextBlock.
        /// </summary>
        protected TextBlock _text;
        private double _radius;
        private double _deltax;
        private double _deltay;
        private Label _sensor;

        /// <summary>
        /// Template part PART_UnipolarIndicator. A press over it requests deletion of the trace.
        /// </summary>
        private Path _path;

        #endregion // !Private Fields

        #endregion // !Fields

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="SensorButton"/> class.
        /// </summary>
        static SensorButton()
        {
            //The reason for dependency property registration is main concept of the WPF, XAML
            //and modern tools for writting custom controls, which are the same for VISUAL STUDIO
            //and BLEND.
            //Beside that, you can now use SensorButton as XAML element in XAML document.
            ModeProperty = DependencyProperty.Register("Mode", typeof(LabelButtonMode), typeof(SensorButton));

            // Registered without metadata, so IsSet defaults to false and its changes are handled
            // in OnPropertyChanged.
            IsSetProperty = DependencyProperty.Register("IsSet", typeof(bool), typeof(SensorButton));

            MouseOverHeadProperty = DependencyProperty.Register("MouseOverHead", typeof(bool), typeof(SensorButton));

            // Tells WPF to look up the default style keyed by this type in the theme dictionary.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SensorButton),
                new FrameworkPropertyMetadata(typeof(SensorButton)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SensorButton"/> class.
        /// </summary>
        public SensorButton()
        {
            // Gives IsSet a local value equal to its default. Because the effective value does not
            // change, OnPropertyChanged does not fire and Mode is not touched.
            IsSet = false;
        }

        #endregion // !Constructors

        #region Events

        /// <summary>
        /// Event to request deletion of the montage trace the button represents.
        /// </summary>
        public event EventHandler DeleteTrace;

        #endregion // !Events

        #region Properties

        #region Public Properties

        /// <summary>
        /// Sets sensor button on the right position.
        /// </summary>
        public void RePosition()
        {
            _SetPosition();
        }

        /// <summary>
        /// Method for applying control's template
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _text = GetTemplateChild(ElementTextBlock) as TextBlock;
            // Looks up the indicator that is used to detect delete clicks.
            _path = GetTemplateChild("PART_UnipolarIndicator") as Path;

        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                base.OnPreviewMouseLeftButtonDown(e);
                // Preview runs before the toggle's own handling, so marking the event handled
                // keeps a click on the indicator from toggling the button.
                if (_path.IsMouseOver)
                {
                    if (this.MontageTrace != null)
                    {
                        // The MontageTrace is passed as sender. Only buttons bound to a trace can
                        // request deletion.
                        this.DeleteTrace(MontageTrace, new EventArgs());
                        e.Handled = true;
                    } 
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported through IErrorHandler when one is registered and are
                // otherwise dropped.
                IErrorHandler handler = ServiceContainer.Current.GetService<IErrorHandler>();
                if (handler != null)
                {
                    handler.Error = ex;
                } 
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
        }

        /// <summary>
        /// This method gets/sets the radius of modeling head
        /// </summary>
        public double Radius
        {
            get
            {
                return _radius;
            }

            set
            {
                _radius = value;
                // Radius, DeltaX and DeltaY each reposition at once, so setting all three runs
                // placement three times.
                _SetPosition();
            }
        }

        /// <summary>
        /// This method gets/sets the X delta from the edge of modeling
        /// head to the sensor.
        /// </summary>
        public double DeltaX
        {
            get
            {
                return _deltax;
            }

            set
            {
                _deltax = value;
                _SetPosition();
            }
        }

        /// <summary>
        /// This method gets/sets the Y delta from the edge of modeling
        /// head to the sensor.
        /// </summary>
        public double DeltaY
        {
            get
            {
                return _deltay;
            }

            set
            {
                _deltay = value;
                _SetPosition();
            }
        }

        /// <summary>
        /// This method gets/sets the sensor.
        /// </summary>
        public Label Sensor
        {
            get
            {
                return _sensor;
            }

            set
            {
                _sensor = value;
                // The value must not be null. Every assignment subscribes to the new label's
                // changes.
                _sensor.PropertyChanged += _SensorPropertyChanged;
                _SetPosition();
            }
        }

        private void _SensorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the fields that affect position, plus the displayed name, trigger a redraw;
            // other label changes are ignored.
            if (e.PropertyName == nameof(Label.Longitude) ||
                e.PropertyName == nameof(Label.Azimuth) ||
                e.PropertyName == nameof(Label.Name))
            {
                _SetPosition();
            }
        }

        /// <summary>
        /// This method gets/sets mode for having different 
        /// button's visual representation of the selected
        /// MontageMode enum.
        /// </summary>
        public LabelButtonMode Mode
        {
            get
            {
                return (LabelButtonMode)GetValue(ModeProperty);
            }

            set
            {
                SetValue(ModeProperty, value);
            }
        }

        /// <summary>
        /// This property gets/sets IsSet Dependency propery
        /// which determines if the creation of the sensor
        /// is completed.
        /// </summary>
        public bool IsSet
        {
            get
            {
                return (bool)GetValue(IsSetProperty);
            }

            set
            {
                SetValue(IsSetProperty, value);
            }
        }

        /// <summary>
        /// This property gets/sets MouseOverHead
        /// </summary>
        public bool MouseOverHead
        {
            get
            {
                return (bool)GetValue(MouseOverHeadProperty);
            }

            set
            {
                SetValue(MouseOverHeadProperty, value);
            }
        }

        /// <summary>
        /// This method is overriden directly from the base class to handle changes
        /// of ActualWidth property.
        /// </summary>
        /// <param name="e">Instance containing the event data</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Size matters because placement centres the button on the sensor point by subtracting
            // half of ActualWidth and ActualHeight. Before layout, both are zero.
            if (e.Property == ActualHeightProperty ||
                e.Property == ActualWidthProperty)
            {
                _SetPosition();
            }

            // Mode follows IsSet. Reference and combination series show as Reference, bipolar
            // descriptions as Bipolar, and the rest as Unipolar; clearing IsSet returns Mode to
            // None.
            if (e.Property == IsSetProperty)
            {
                if (IsSet)
                {
                    // Without a sensor, setting IsSet leaves Mode unchanged.
                    if (Sensor != null)
                    {

                        // The series check runs first, so a reference or combination series shows
                        // as Reference even if its description is bipolar.
                        if (Sensor.SeriesDescriptionId == SeriesDescriptions.FENVEZACombination || Sensor.SeriesDescriptionId == SeriesDescriptions.FENVEZAReference)
                        {
                            Mode = LabelButtonMode.Reference;
                        }
                        else if (Sensor.Description.Bipolar)
                        {
                            Mode = LabelButtonMode.Bipolar;
                        }
                        else
                        {
                            Mode = LabelButtonMode.Unipolar;
                        }
                    }

                }
                else
                {
                    Mode = LabelButtonMode.None;
                }
            }
        }

        /// <summary>
        /// Property for screen coordinates for Canvas.Left property.
        /// </summary>
        public double CanvasLeft { get; protected set; }

        /// <summary>
        /// Property for screen coordinates for Canvas.Bottom property.
        /// </summary>
        public double CanvasBottom { get; protected set; }

        /// <summary>
        /// Property for screen coordinates of shift for Left property.
        /// </summary>
        public double CanvasLeftShift { get; protected set; }

        /// <summary>
        /// Property for screen coordinates of shift for Bottom property.
        /// </summary>
        public double CanvasBottomShift { get; protected set; }

        /// <summary>
        /// Method for shifting sensor to the left for specified number of points.
        /// </summary>
        /// <param name="canvasLeftShift">Number of points</param>
        public void ShiftCanvasLeft(double canvasLeftShift)
        {
            // Only stores the shift. The button moves at the next _SetPosition call, for example
            // through RePosition.
            CanvasLeftShift = canvasLeftShift;
        }

        /// <summary>
        /// Method for shifting sensor from the bottom for specified number of points.
        /// </summary>
        /// <param name="canvasBottomShift">Number of points</param>
        public void ShiftCanvasBottom(double canvasBottomShift)
        {
            // Only stores the shift. The button moves at the next _SetPosition call.
            CanvasBottomShift = canvasBottomShift;
        }

        /// <summary>
        /// Method for update position of sensor.
        /// </summary>
        protected virtual void _SetPosition()
        {
            try
            {
                // Coordinates are computed first, so Canvas.Left and Canvas.Bottom use the current
                // size and shifts.
                SetScreenCoordinates();

                Canvas.SetLeft(this, CanvasLeft);
                // Bottom is set rather than Top, so a model Y that grows upward maps to distance
                // from the bottom edge without negation.
                Canvas.SetBottom(this, CanvasBottom);

                if (_text != null)
                {
                    _text.Text = Sensor.Name;
                }

                // The button becomes visible only after successful placement. On failure it keeps
                // its previous visibility and an error box shows the exception text.
                Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                ServiceContainer.Current.GetService<IMessageBoxService>().ShowErrorMessage(
                            ralvaTra.Localization.Strings.MessageBoxErrorCaptionString,
                            ex.ToString(),
                            null);
            }    
        }

        /// <summary>
        /// Method for setting screen coordinates of sensor.
        /// </summary>
        public void SetScreenCoordinates()
        {
            double x, y;
            CoordinateHelper.GetCoordinates(Sensor, Radius, out x, out y);

            // Example: model point (30, 40), Radius 100, DeltaX 10, DeltaY 5, no shifts and a 20
            // by 20 button give left 30+100+10-10 = 130 and bottom 40+100+5-10 = 135.
            CanvasLeft = x + CanvasLeftShift + Radius + DeltaX - ActualWidth / 2.0;
            CanvasBottom = y + CanvasBottomShift + Radius + DeltaY - ActualHeight / 2.0;
        }

        /// <summary>
        /// Montage trace that SensorButton represents
        /// </summary>
        public MontageTrace MontageTrace { get; set; }

        #endregion // !Public Properties

        #region Private Properties

        #endregion // !Private Properties

        #endregion // !Properties
    }
}
