namespace ralvaTra.Signum.Controls.Settings.MontageGroup
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using ralvaTra.Signum.Data;
    using Toolbox.Utils;
    using Toolbox.Utils.UITools;
    using Toolbox.Utils.Interfaces;

    /// <summary>
    /// Class for montage trace's visual presentation
    /// </summary>
    public class MontageArrow : Shape
    {
        #region Fields

        #region Public Properties

        /// <summary>
        /// Property indicating if the arrow is selected
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(MontageArrow));

        #endregion

        #region Private Fields

        /// <summary>
        /// The three geometries are created once and changed in place. DefiningGeometry groups
        /// these same instances, so any group built there shows the current endpoints.
        /// </summary>
        private readonly LineGeometry _mainline = new LineGeometry();
        private readonly LineGeometry _upparrowline = new LineGeometry();
        private readonly LineGeometry _downArrowline = new LineGeometry();
        private MontageTrace _sensors;

        /// <summary>
        /// Radius and the deltas map head-model coordinates to canvas pixels. Each setter
        /// recomputes the arrow straight away.
        /// </summary>
        private double _radius;
        private double _deltax;
        private double _deltay;

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Event to delete this trace from GUI
        /// </summary>
        public event EventHandler DeleteTrace;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// 
        /// Stroke is original color of the arrow.
        /// </summary>
        /// <param name="color">MontageTrace color</param>
        public MontageArrow(uint color)
        {
            // Stroke is set only here; nothing else in this class changes it.
            Stroke = new SolidColorBrush(UITools.LongToColor(color));
        }

        #endregion

        #region Public methods and Properties

        /// <summary>
        /// Is montage trace selected
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Owner from parent.
        /// This property is used to convert from model coordinates to screen coordinates.
        /// </summary>
        public FrameworkElement Owner { get; set; }

        /// <summary>
        /// MontageTrace which contans of the Active, Reference and Color element
        /// </summary>
        public MontageTrace Sensors
        {
            get
            {
                return _sensors;
            }

            set
            {
                _sensors = value;
                // The value must not be null. Any property change on the trace triggers a
                // recalculation.
                _sensors.PropertyChanged += _SensorsPropertyChanged;
                // If Sensors is set before Radius and the deltas, the arrow is placed using zeros;
                // the later setters reposition it.
                _SetPosition();
            }
        }

        /// <summary>
        /// Property used while dragging the mouse
        /// from first to second position.
        /// </summary>
        public Point EndPoint
        {
            set
            {
                // While dragging, only a trace without a reference follows the pointer. Once a
                // reference is set, the end stays fixed to it.
                if (_sensors.Reference == null)
                {
                    _SetEndPoint(value);
                }
            }
        }

        private async void _SensorsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs the recalculation on the arrow's dispatcher, so the geometries are touched only
            // from their owning thread, whichever thread raised the event.
            await Dispatcher.InvokeAsync(_SetPosition);
        }

        /// <summary>
        /// Radius of the head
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
                _SetPosition();
            }
        }

        /// <summary>
        /// X axis position of the origin of canvas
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
        /// Y axis position of the origin of canvas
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

        #endregion

        #region Implementation

        #region Private methods and Properties

        private double X1
        {
            get { return _mainline.StartPoint.X; }
        }

        private double Y1
        {
            get { return _mainline.StartPoint.Y; }
        }

        private double X2
        {
            get { return _mainline.EndPoint.X; }
        }

        private double Y2
        {
            get { return _mainline.EndPoint.Y; }
        }

        /// <summary>
        /// Method for recalculating of position for arrow
        /// </summary>
        private void _SetPosition()
        {
            Label active = _sensors.Active;
            Label reference = _sensors.Reference;

            // An arrow without an active sensor keeps its previous geometry.
            if (active == null)
            {
                return;
            }

            Point endpoint = new Point();


            double x0, y0, x1 = 0, y1 = 0;

            // Adding Radius moves the origin to the corner of the head box, and Y is negated
            // because canvas Y grows downward. For example, Radius 100, DeltaX 10, DeltaY 5 and
            // model point (30, 40) give (140, 65).
            CoordinateHelper.GetCoordinates(active, Radius, out x0, out y0);
            _mainline.StartPoint = new Point(x0 + Radius + DeltaX, - y0 + Radius + DeltaY);
            // With no reference, the arrow collapses onto the active point until EndPoint or a
            // reference supplies the other end.
            _SetEndPoint(_mainline.StartPoint);

            if (reference != null)
            {
                CoordinateHelper.GetCoordinates(reference, Radius, out x1, out y1);
                endpoint.X = x1 + Radius + DeltaX;
                endpoint.Y = - y1 + Radius + DeltaY;
                _SetEndPoint(endpoint);
            }

            if (reference != null)
            {
                // The No cursor marks an arrow whose two ends are both set.
                Cursor = Cursors.No;
            }
            else
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Method for recalculating position of the end point
        /// of MontageTrace arrow.
        /// </summary>
        /// <param name="endPoint">Point representing EndPoint</param>
        private void _SetEndPoint(Point endPoint)
        {
            _mainline.EndPoint = endPoint;

            Point midpoint = Midpoint;
            // Each barb starts as an 8-pixel horizontal segment from the midpoint and is then
            // rotated into place.
            Point tip = new Point(midpoint.X + 8.0, midpoint.Y);
            double length = Length;

            // Asin only yields -90 to 90 degrees, so leftward lines are mirrored to 180 minus the
            // angle to cover the full circle. For example, a line pointing straight left gives 0,
            // which becomes 180.
            double rotationAngle = length > 0.0 ? Math.Asin((Y2 - Y1) / length) * 180.0 / Math.PI : 0.0;

            if (X2 < X1)
            {
                rotationAngle = 180.0 - rotationAngle;
            }

            // Turning the barbs 225 and 135 degrees past the line direction puts them 45 degrees
            // either side of the reversed line, so the head at the midpoint points toward the end
            // point.
            RotateTransform trans = new RotateTransform(225.0 + rotationAngle, midpoint.X, midpoint.Y);

            _upparrowline.StartPoint = midpoint;
            _upparrowline.EndPoint = tip;
            _upparrowline.Transform = trans;

            double transDown = 135.0 + rotationAngle;

            _downArrowline.StartPoint = midpoint;
            _downArrowline.EndPoint = tip;
            _downArrowline.Transform = new RotateTransform(transDown, midpoint.X, midpoint.Y);

        }

        /// <summary>
        /// Property for getting of the Midpoint of the MonatgeTrace
        /// which is used as a starting point of the arrow.
        /// </summary>
        private Point Midpoint
        {
            get { return new Point((X1 + X2) / 2.0, (Y1 + Y2) / 2.0); }
        }

        /// <summary>
        /// Property for getting length of the montage trace.
        /// </summary>
        private double Length
        {
            get { return Math.Pow(Math.Pow(X1 - X2, 2) + Math.Pow(Y1 - Y2, 2), 0.5); }
        }

        /// <summary>
        /// Handler for Mouse Left Button Down
        /// Used to delete signal when user click on signal
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);
                if (DeleteTrace != null)
                {
                    // The MontageTrace is passed as sender, not the arrow.
                    DeleteTrace(Sensors, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the handlers go to IErrorHandler when one is registered and are
                // otherwise dropped, so none leaves this mouse handler.
                IErrorHandler handler = ServiceContainer.Current.GetService<IErrorHandler>();
                if(handler != null)
                {
                    handler.Error = ex;
                }
            }
            
        }

        #endregion // !Private methods and Properties

        #region Overrides

        /// <summary>
        /// DefiningGeometry override
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                // A new group is built on each call, but it holds the same three geometry
                // instances.
                return new GeometryGroup()
                {
                    Children =
                    {
                        _mainline,
                        _upparrowline,
                        _downArrowline
                    }
                };
            }
        }

        #endregion // !Overrides

        #endregion
    }
}
