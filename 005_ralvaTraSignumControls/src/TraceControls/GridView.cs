/*
 * A WPF control that draws vertical time grid lines onto the canvas in its template: solid major
 * lines and dashed minor lines between them. The pixel scale comes from DisplayInfo, as its width
 * in pixels divided by its duration in seconds, and when AutoGrid is on, the spacing is picked
 * from DisplayInfo's paper speed. Assigning DisplayInfo, any PropertyChanged event it raises, a
 * change to one of the grid properties, or becoming visible after the display size changed leads
 * to _DrawGridLines. That method clears the canvas and rebuilds every line. Whether each kind of
 * line is drawn is read from LocalUIConfiguration.Current.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using log4net;
using ralvaTra.Signum.Data;
using System.ComponentModel;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Controls.TraceControls
{
       /// <summary>
    /// Thins dark line grid overlay.
    /// </summary>
    [TemplatePart(Name = ElementCanvas, Type = typeof(Canvas))]
    public class GridView : Control
    {
        static ILog _logger = LogManager.GetLogger(typeof(GridView));

        /// <summary>
        /// Name of the template part looked up in OnApplyTemplate; if the template has no Canvas of
        /// this name, _canvas stays null and drawing stops before anything is cleared.
        /// </summary>
        private const string ElementCanvas = "PART_Canvas";

        // Template child
        private Canvas _canvas;

        // Dependency Properties
        public static readonly DependencyProperty TimeBetweenMajorGridLinesProperty = DependencyProperty.Register("TimeBetweenMajorGridLines", typeof(TimeSpan), typeof(GridView));
        /// <summary>
        /// Counts the lines inside one major interval, so the default of 4 splits each major
        /// interval into 5 equal parts.
        /// </summary>
        public static readonly DependencyProperty MinorGridLinesBetweenMajorGridLinesProperty = DependencyProperty.Register("MinorGridLinesBetweenMajorGridLines", typeof(int), typeof(GridView));
        public static readonly DependencyProperty MajorGridLineColorProperty = DependencyProperty.Register("MajorGridLineColor", typeof(Color), typeof(GridView));
        public static readonly DependencyProperty MinorGridLineColorProperty = DependencyProperty.Register("MinorGridLineColor", typeof(Color), typeof(GridView));
        public static readonly DependencyProperty DisplayInfoProperty = DependencyProperty.Register("DisplayInfo", typeof(DisplayInfo), typeof(GridView));
        public static readonly DependencyProperty IsMinorGridlinesHiddenProperty = DependencyProperty.Register("IsMinorGridlinesHidden", typeof(bool), typeof(GridView));
        public static readonly DependencyProperty IsMajorGridlinesHiddenProperty = DependencyProperty.Register("IsMajorGridlinesHidden", typeof(bool), typeof(GridView));
        public static readonly DependencyProperty AutoGridProperty = DependencyProperty.Register("AutoGrid", typeof(bool), typeof(GridView));

        public TimeSpan TimeBetweenMajorGridLines { get { return (TimeSpan)GetValue(TimeBetweenMajorGridLinesProperty); } set { SetValue(TimeBetweenMajorGridLinesProperty, value); } }
        public int MinorGridLinesBetweenMajorGridLines { get { return (int)GetValue(MinorGridLinesBetweenMajorGridLinesProperty); } set { SetValue(MinorGridLinesBetweenMajorGridLinesProperty, value); } }
        public Color MajorGridLineColor { get { return (Color)GetValue(MajorGridLineColorProperty); } set { SetValue(MajorGridLineColorProperty, value); } }
        public Color MinorGridLineColor { get { return (Color)GetValue(MinorGridLineColorProperty); } set { SetValue(MinorGridLineColorProperty, value); } }
        public DisplayInfo DisplayInfo { get { return (DisplayInfo)GetValue(DisplayInfoProperty); } set { SetValue(DisplayInfoProperty, value); } }
        public bool IsMinorGridlinesHidden { get { return (bool)GetValue(IsMinorGridlinesHiddenProperty); } set { SetValue(IsMinorGridlinesHiddenProperty, value); } }
        public bool IsMajorGridlinesHidden { get { return (bool)GetValue(IsMajorGridlinesHiddenProperty); } set { SetValue(IsMajorGridlinesHiddenProperty, value); } }
        public bool AutoGrid { get { return (bool)GetValue(AutoGridProperty); } set { SetValue(AutoGridProperty, value); } }

        // internal use 
        private double _pixelPerSecond; 
        /// <summary>
        /// Dash pattern shared by every minor line: 3 units drawn, then 3 units gap, measured in
        /// stroke thickness.
        /// </summary>
        private DoubleCollection _dashArray;
        /// <summary>
        /// Display size recorded at the end of the last full draw, compared when the control
        /// becomes visible to decide whether a redraw is needed.
        /// </summary>
        private int _widthPixels;
        private int _heightPixels;

        static GridView()
        {
            // Points the default style key at this type so the theme style that supplies the
            // PART_Canvas template is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridView), new FrameworkPropertyMetadata(typeof(GridView)));
        }
        public GridView()
        {
            // A value of -1 marks the pixel scale as unknown; _DrawGridLines computes it later
            // once DisplayInfo has a usable width.
            _pixelPerSecond = -1;

            // set some default values for testing purpose
            TimeBetweenMajorGridLines = new TimeSpan(0,0,1);
            MinorGridLinesBetweenMajorGridLines = 4;
            // Because AutoGrid starts true, a later DisplayInfo overwrites the spacing values set
            // here. Each of these setters already triggers OnPropertyChanged, but drawing returns
            // early while the scale is -1 and DisplayInfo is null.
            AutoGrid = true;
            MinorGridLineColor = Colors.Red;
            MajorGridLineColor = Colors.Green;
            _DefineDashArray();
        }
        private void _DefineDashArray()
        {
            _dashArray = new DoubleCollection();
            _dashArray.Add(3);
            _dashArray.Add(3);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Done before the scale check so that a later redraw can find the canvas; if the part
            // is missing, the cast gives null.
            _canvas = this.GetTemplateChild(ElementCanvas) as Canvas;

            // Draws right away only if the scale is already known; otherwise the first draw waits
            // for DisplayInfo.
            if (_pixelPerSecond > 0)
            {
                _DrawGridLines();
            }
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            bool drawGrids = false;
            if (e.Property == DisplayInfoProperty && DisplayInfo!=null)
            {
                // Removing before adding keeps a reassignment of the same DisplayInfo object from
                // subscribing the handler twice.
                DisplayInfo.PropertyChanged -= new PropertyChangedEventHandler(_DisplayInfoPropertyChanged);
                DisplayInfo.PropertyChanged += new PropertyChangedEventHandler(_DisplayInfoPropertyChanged);

                if (DisplayInfo.DisplayWidthPixels <= 1)
                {
                    _pixelPerSecond = -1;
                }
                else
                {
                    // For example, 1000 px over a 10 s duration gives 100 px per second.
                    _pixelPerSecond = DisplayInfo.DisplayWidthPixels / DisplayInfo.Duration.TotalSeconds;
                }
                // The selection sets TimeBetweenMajorGridLines and the minor count, and each of
                // those re-enters OnPropertyChanged and draws on its own before this call draws
                // again.
                _AutoSelectGridSpacing();
                
                drawGrids = true;
                
            }

            // These change only the look or spacing, so a redraw with the current scale is enough.
            if (e.Property == TimeBetweenMajorGridLinesProperty ||
                e.Property == MajorGridLineColorProperty ||
                e.Property == MinorGridLineColorProperty ||
                e.Property == MinorGridLinesBetweenMajorGridLinesProperty ||
                e.Property == IsMinorGridlinesHiddenProperty ||
                e.Property == IsMajorGridlinesHiddenProperty)
            {
                drawGrids = true;
            }
            // On becoming visible, the grid is redrawn only if DisplayInfo's size differs from the
            // size recorded at the last completed draw.
            if (e.Property == Control.IsVisibleProperty && IsVisible)
            {
                if (DisplayInfo != null)
                {
                    if (DisplayInfo.DisplayWidthPixels != _widthPixels || DisplayInfo.DisplayHeightPixels != _heightPixels)
                    {
                        drawGrids = true;
                    }
                }
            }

            if (drawGrids)
            { 
                _DrawGridLines();
            }
            base.OnPropertyChanged(e);
        }

       
        /// <summary>
        /// Automatically select gridspacing based on paper speed.
        /// This method will try to create a major grid spacing for a minor grid spacing of about 15mm.
        /// Paper speed regular values are occuring ar 5 mm/s and 25 mm/s or other multipliers of 5 mm/s
        /// It is assumed that paper distance for major grid spacing equals 10 corresponding millimeter
        /// paperspacing.
        /// </summary>
        private void _AutoSelectGridSpacing()
        {
            // early exit
            if (AutoGrid == false)
                return;
            // The paper speed comes from DisplayInfo, so nothing can be chosen without it.
            if (DisplayInfo == null)
                return;

            // here we assume uniform paper speed as paper speed can change over their displaytime
            double paperSpeed  = DisplayInfo.PaperSpeed; // [mm/s]
            // Aims for minor lines about 15 mm apart on paper. At 25 mm/s that is 0.6 s, which
            // picks 1 s majors with 4 minors, so a minor line every 0.2 s. At 5 mm/s it is 3 s,
            // which picks 10 s majors with 9 minors, so a minor line every 1 s.
            double minorMmDistance  = 15; // around this value, will define software major grids distance
            
            // time between minor lines which correspond to a the specified mm distance:
            double minorTimeSpacing  = minorMmDistance / paperSpeed;

            // A paper speed of zero makes the spacing infinite and reaches the minutes branch; a
            // negative speed gives a negative spacing and lands here.
            if (minorTimeSpacing < 1)
            {
                // between 0 - 1 s
                TimeBetweenMajorGridLines = TimeSpan.FromSeconds(1);
                MinorGridLinesBetweenMajorGridLines = 4;
                
            }
            else if (minorTimeSpacing < 10)
            {
                // between 1 - 10 s
                TimeBetweenMajorGridLines = TimeSpan.FromSeconds(10);
                MinorGridLinesBetweenMajorGridLines = 9;
            }
            else if (minorTimeSpacing < 30)
            {
                // between 10 - 30 s
                TimeBetweenMajorGridLines = TimeSpan.FromSeconds(30);
                MinorGridLinesBetweenMajorGridLines = 5;
            }
            else if (minorTimeSpacing < 60)
            {
                // between 30 - 60 s
                TimeBetweenMajorGridLines = TimeSpan.FromSeconds(60);
                MinorGridLinesBetweenMajorGridLines = 5;
            }
            else
            {
                // > 60 s
                // minutes
                double d = 60;
                // Rounds up to a whole number of minutes: for 130 s, d goes 60, 120, 180 and stops
                // at 180 s. The infinity check stops an endless loop when the paper speed is zero,
                // which leaves d at 60.
                while (minorTimeSpacing > d && !double.IsInfinity(minorTimeSpacing))
                {
                    d += 60;
                }
                TimeBetweenMajorGridLines = TimeSpan.FromSeconds(d);
                MinorGridLinesBetweenMajorGridLines = 9;
            }
        }

        /// <summary>
        /// Runs for any DisplayInfo property, whichever one changed, and always recomputes the
        /// scale, the spacing and the drawing.
        /// </summary>
        private void _DisplayInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (DisplayInfo != null)
            {
                if (DisplayInfo.DisplayWidthPixels <= 1)
                {
                    _pixelPerSecond = -1;
                }
                else
                {
                    _pixelPerSecond = DisplayInfo.DisplayWidthPixels / DisplayInfo.Duration.TotalSeconds;
                }
            }

            _AutoSelectGridSpacing();
            _DrawGridLines();
        }

        /// <summary>
        /// Initiates recalculation and repaint of grid. initial one, not user reqeusted here...
        /// </summary>
        public void DrawGrid()
        {
            // Public entry that redraws with the current values, going through the same path as
            // the internal triggers.
            _DrawGridLines();
        }

        /// <summary>
        /// Method for drawing the gridlines.
        /// </summary>
        private void _DrawGridLines()
        {
            // Computes the scale lazily when it was unknown, e.g. when DisplayInfo had no width
            // yet at assignment; a width of 1 or less still leaves nothing to draw.
            if (_pixelPerSecond <= 0 && DisplayInfo != null)
            {
                if (DisplayInfo.DisplayWidthPixels<=1) return;
                _pixelPerSecond = DisplayInfo.DisplayWidthPixels / DisplayInfo.Duration.TotalSeconds;
                _AutoSelectGridSpacing();
            }

            if (_pixelPerSecond <=0)
            {
                return;
            }
            // A zero spacing would place every major line at x = 0 and make the line count divide
            // by zero.
            if (TimeBetweenMajorGridLines.TotalSeconds<=0)
            {
                return;
            }
            Color majorGridColor = MajorGridLineColor;

            bool drawMinorGrid = true;
            // A count of zero or less turns the minor lines off.
            if (MinorGridLinesBetweenMajorGridLines <= 0)
            {
                drawMinorGrid = false;
            }
            Color minorGridColor = MinorGridLineColor;

            if (_canvas == null) return;

            // Each draw rebuilds the canvas from nothing, so old lines never pile up.
            _canvas.Children.Clear();

        #region Draw Major Gridlines
        
                   
            // Returning here, after the clear, leaves the canvas empty. Minor lines are drawn
            // inside the major loop, so they are not drawn either, and the recorded display size
            // is not updated.
            if (LocalUIConfiguration.Current.IsMajorGridlinesHidden)
            {
                return;
            }           
      
            // div is no of major gridlines that fitts on width control
            int div = (int)(ActualWidth / _pixelPerSecond * 1d / TimeBetweenMajorGridLines.TotalSeconds);

            //Draw the gridlines
            for (int i = 0; i <= div; i++)
            {
                // The loop runs from 0 to div inclusive, using the control's ActualWidth. For
                // example, a width of 1000, 100 px/s and 1 s majors give div = 10, so there are 11
                // positions at 0, 100, and so on up to 1000.
                Line majorGridLine = new Line();
                majorGridLine.Stroke = new SolidColorBrush(majorGridColor);
                majorGridLine.StrokeThickness = 1.0;
                majorGridLine.SnapsToDevicePixels = true;
                majorGridLine.VerticalAlignment = VerticalAlignment.Top;
                majorGridLine.HorizontalAlignment = HorizontalAlignment.Left;
                // Pixels between two major lines, e.g. 100 px/s times 1 s gives 100 px.
                double spacing = _pixelPerSecond * TimeBetweenMajorGridLines.TotalSeconds;
                majorGridLine.Y1 = 0;
                majorGridLine.Y2 = ActualHeight;
                majorGridLine.X1 = i * spacing;
                majorGridLine.X2 = majorGridLine.X1;

                //Don't draw the first gridline since it appears over the edge
                if (i > 0)
                {
                    // The line at i = 0 sits on the left edge and is not added, but the minor
                    // lines after it still are.
                    _canvas.Children.Add(majorGridLine);
                }

                //Draw the minor gridlines
                if (drawMinorGrid)
                {
                    //Calculate the spacing between minor gridlines
                    double spacing2 = spacing / (MinorGridLinesBetweenMajorGridLines + 1);

                    // Minor gridlines are written to canvas? 
                    if (!LocalUIConfiguration.Current.IsMinorGridlinesHidden)
                    {
                        //Create and add the new gridlines to the element
                        for (int j = 0; j < MinorGridLinesBetweenMajorGridLines; j++)
                        {
                            // Minor line j is placed at the major x plus (j + 1) times the minor
                            // spacing; with 100 px majors and 4 minors, that is offsets 20, 40, 60
                            // and 80.
                            Line minorGridLine = new Line();
                            minorGridLine.Stroke = new SolidColorBrush(minorGridColor);
                            minorGridLine.StrokeThickness = majorGridLine.StrokeThickness;
                            // Every minor line refers to the same dash collection.
                            minorGridLine.StrokeDashArray = _dashArray;

                            minorGridLine.Y1 = majorGridLine.Y1;
                            minorGridLine.Y2 = majorGridLine.Y2;
                            minorGridLine.SnapsToDevicePixels = majorGridLine.SnapsToDevicePixels;

                            minorGridLine.X1 = majorGridLine.X1 + ((j + 1) * spacing2);
                            minorGridLine.X2 = minorGridLine.X1;

                            // The first minor line past the width ends the whole draw, since every
                            // later line lies further right. This return also skips recording the
                            // display size below.
                            if (minorGridLine.X1 > ActualWidth)
                                return;

                            _canvas.Children.Add(minorGridLine);
                        }
                    }
                }
            }
#endregion // draw major gridlines

            if (DisplayInfo != null)
            {
                // Stored so that a later visibility change can tell whether the display size
                // changed since this draw.
                _widthPixels = DisplayInfo.DisplayWidthPixels;
            
                _heightPixels = DisplayInfo.DisplayHeightPixels;
                // used for visible preperities changed...
            }

        }
    }
}
