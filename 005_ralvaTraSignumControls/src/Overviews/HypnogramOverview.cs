/*
 * Draws a hypnogram as a step chart of black Line shapes on a Canvas taken from the control's
 * template. Each sleep stage has a fixed row: the canvas height is split into sevenths and shifted
 * down by an 8-unit margin. _AddNewLineSegment adds one horizontal segment per call and joins it
 * to the previous segment with a vertical connector. REM segments are drawn thicker.
 * OnApplyTemplate must run first, because PanelWidth and the drawing helpers all read _panel.
 */
using ralvaTra.Signum.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ralvaTra.Signum.Controls.Overviews
{
    // -------------------------------------------------------------------
    /// <summary>
    /// Control for rendering a Hypnogram overview item
    /// </summary>
    // -------------------------------------------------------------------
    public class HypnogramOverview : OverviewItem
    {
        /// <summary>
        /// Name of the Canvas part looked up in OnApplyTemplate; a template without a Canvas of
        /// this name leaves _panel null.
        /// </summary>
        private const String HypnogramPanel = "PART_Hypnogram";

        // The thickness of the REM line
        private const double _remThickness = 5.0;

        // The margin at the top and the bottom
        private const double _margin = 8.0;

        /// <summary>
        /// Dependency property for the SleepStages
        /// </summary>
        public static readonly DependencyProperty SleepStagesProperty =
            DependencyProperty.Register("SleepStages", typeof(SleepStages), typeof(HypnogramOverview));

        /// <summary>
        /// Dependency property for the AnalysisSessionName
        /// </summary>
        public static readonly DependencyProperty AnalysisSessionNameProperty =
            DependencyProperty.Register("AnalysisSessionName", typeof(String), typeof(HypnogramOverview));

        /// <summary>
        /// Receives every line shape and supplies the width and height used for positions.
        /// </summary>
        private Canvas _panel;

        static HypnogramOverview()
        {
            // Makes the control use the default style keyed by its own type, which supplies the
            // template holding the canvas part.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(HypnogramOverview),
                new FrameworkPropertyMetadata(typeof(HypnogramOverview)));
        }

        /// <summary>
        /// The SleepStages context associated with the hypnogram
        /// </summary>
        public SleepStages SleepStages
        {
            get { return (SleepStages)GetValue(SleepStagesProperty); }
            set { SetValue(SleepStagesProperty, value); }
        }

        /// <summary>
        /// The Analysis Session Name
        /// </summary>
        public String AnalysisSessionName
        {
            get { return (String)GetValue(AnalysisSessionNameProperty); }
            set { SetValue(AnalysisSessionNameProperty, value); }
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// The width of this item
        /// </summary>
        // -------------------------------------------------------------------
        protected override double PanelWidth
        {
            // Reads the canvas's current layout width, so it needs OnApplyTemplate to have found
            // the canvas.
            get { return _panel.ActualWidth; }
        }


        // -------------------------------------------------------------------
        /// <summary>
        /// Template initialization
        /// </summary>
        // -------------------------------------------------------------------
        public override void OnApplyTemplate()
        {
            // The "as" cast yields null when the part is missing or is not a Canvas.
            _panel = GetTemplateChild(HypnogramPanel) as Canvas;
            base.OnApplyTemplate();
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// Draw this control
        /// </summary>
        // -------------------------------------------------------------------
        protected override void _Draw()
        {
        }

        /// <summary>
        /// Returns the new horizontal segment; pass it back as currentLine on the next call to keep
        /// the chart connected. For example, with resolution 10 and a previous segment ending at
        /// (10, N2 row), a new Awake stage adds a vertical line from (10, N2 row) to (10, Awake
        /// row) and a horizontal line from (10, Awake row) to (20, Awake row).
        /// </summary>
        private Line _AddNewLineSegment(double resolution, SleepStage newStage, Line currentLine)
        {
            Line newLine;
            double yPos = _GetYPos(newStage);

            // With no previous line the chart starts at x = 0 and no connector is drawn; y is only
            // used by the connector.
            double x = 0.0, y = 0.0;

            if (currentLine != null)
            {
                x = currentLine.X2;
                y = currentLine.Y2;

                newLine = new Line();
                newLine.SnapsToDevicePixels = false;
                newLine.Stroke = new SolidColorBrush(Colors.Black);
                newLine.StrokeThickness = 1.0;
                newLine.X1 = x;
                newLine.X2 = newLine.X1;
                newLine.Y1 = y;
                newLine.Y2 = yPos;

                _panel.Children.Add(newLine);
            }

            newLine = new Line();
            newLine.SnapsToDevicePixels = false;
            newLine.Stroke = new SolidColorBrush(Colors.Black);
            newLine.StrokeThickness = _GetLineThickness(newStage);
            newLine.X1 = x;
            // Each call advances x by resolution, so after n chained calls the chart ends at n *
            // resolution.
            newLine.X2 = newLine.X1 + resolution;
            newLine.Y1 = yPos;
            newLine.Y2 = yPos;

            _panel.Children.Add(newLine);

            return newLine;
        }

        private double _GetLineThickness(SleepStage newStage)
        {
            // Only REM gets the thick stroke; every other stage uses 1.0.
            if (newStage == SleepStage.REM)
                return _remThickness;

            return 1.0;
        }

        private double _GetYPos(SleepStage currentStage)
        {
            // With a canvas 140 high, yOff is 20, so after the margin Awake sits at 28, REM at 48,
            // N1 at 68, N2 at 88, N3 at 108 and Undefined at 128.
            double yOff = _panel.ActualHeight / 7;
            double yPos = 0.0;

            switch (currentStage)
            {
                case SleepStage.Awake:
                    yPos = yOff;
                    break;

                case SleepStage.REM:
                    yPos = 2.0 * yOff;
                    break;

                case SleepStage.N1:
                    yPos = 3.0 * yOff;
                    break;

                case SleepStage.N2:
                    yPos = 4.0 * yOff;
                    break;

                case SleepStage.N3:
                    yPos = 5.0 * yOff;
                    break;

                // Artifact uses the top row, above Awake, and sits at the margin alone (8).
                case SleepStage.Artifact:
                    yPos = 0.0;
                    break;

                case SleepStage.Undefined:
                    yPos = 6.0 * yOff;
                    break;

                // Only values outside the seven listed stages reach this branch.
                default:
                    throw new ArgumentException("invalid sleep stage: " + currentStage.ToString());

            }

            // The margin shifts every row down, so the lowest row (Undefined) lies at six sevenths
            // of the height plus 8.
            yPos += _margin;

            return yPos;
        }
    }

}
