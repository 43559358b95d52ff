/*
 * Draws each video file as a coloured bar on a canvas, one row per stream number, positioned
 * against the current zoom using the base class pixel helpers. It redraws when VideoFileItems
 * changes and whenever the base class requests a draw or an event redraw. The canvas is sized to
 * the highest stream number and carries a small "Video" caption to its left. Exceptions during
 * drawing are stored in State.Error instead of being thrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.Controls.Overviews
{
    using Brushes = System.Windows.Media.Brushes;
    public class VideoFiles : Events
    {
        static VideoFiles()
        {
            VideoFileItemsProperty = DependencyProperty.Register("VideoFileItems", typeof (VideoFile[]),
                                                                 typeof (VideoFiles));
            DefaultStyleKeyProperty.OverrideMetadata(typeof (VideoFiles),
                                                     new FrameworkPropertyMetadata(typeof (VideoFiles)));
        }

        public VideoFile[] VideoFileItems
        {
            get { return (VideoFile[]) GetValue(VideoFileItemsProperty); }
            set { SetValue(VideoFileItemsProperty, value); }
        }

        public static readonly DependencyProperty VideoFileItemsProperty;

        private Canvas _canvas;
        /// <summary>
        /// Indexed by stream parity, so adjacent streams alternate between the two colours.
        /// </summary>
        private SolidColorBrush[] _brushes = new[]{Brushes.DarkRed, Brushes.DarkBlue};

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _canvas = GetTemplateChild("PART_VideoFiles") as Canvas;
        }

        protected override void _Draw()
        {
            _DrawVideoFiles();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == VideoFileItemsProperty)
            {
                _DrawVideoFiles();
            }
            base.OnPropertyChanged(e);
        }

        protected override void _DrawEvents()
        {
            _DrawVideoFiles();
        }
        
        private void _DrawVideoFiles()
        {
            try
            {
                if (_canvas == null)
                    return;
                // Cleared before the data checks, so missing data or zoom leaves an empty canvas.
                _canvas.Children.Clear();
                if (_Segments == null || VideoFileItems == null)
                    return;

                if (_currentZoom == null || _currentZoom.ZoomDuration <= TimeSpan.Zero)
                    return;

                // An empty array returns here, before Max, which would throw on an empty sequence.
                if (VideoFileItems.Select(x => x.StreamNo).Distinct().Count() == 0) return;

                // Row count is the highest stream number plus one, e.g. streams 0 and 1 give 2
                // rows and a canvas height of 14 px.
                int max = VideoFileItems.Select(x => x.StreamNo).Distinct().Max() + 1;
                _canvas.Height = ((max)*8) - 2;
                TextBlock newName = new TextBlock();
                // The negative left margin places the caption outside the canvas, to the left of
                // the bars.
                newName.Margin = new Thickness(-35, 0, 0, 0);
                newName.Text = "Video";
                newName.FontSize = 8;
                newName.Name = "PART_OverviewVideoString";
                newName.VerticalAlignment = VerticalAlignment.Center;
                if (max>0)
                _canvas.Children.Add(newName);

                foreach (VideoFile file in VideoFileItems)
                {
                    TimeSpan fenvezaStart = _Segments.DateTime2RecordedSeconds(file.FENVEZAStart);
                    // Files that lie wholly before or after the zoom window are skipped.
                    if (fenvezaStart + file.FENVEZADuration < _currentZoom.ZoomStartTime ||
                        fenvezaStart > _currentZoom.ZoomStartTime + _currentZoom.ZoomDuration)
                        continue;

                        TimeSpan visibleVideoDuration = file.FENVEZADuration;

                        // Only the part before the zoom start is trimmed; a bar running past the
                        // zoom end keeps its full length.
                        if (fenvezaStart < _currentZoom.ZoomStartTime)
                        {
                            TimeSpan dif = _currentZoom.ZoomStartTime - fenvezaStart;
                            visibleVideoDuration -= dif;
                        }

                        int width = _GetPixelLength(visibleVideoDuration, 2);
                        int videoSegmentStartPixel = (int)_GetDataStartPixel(fenvezaStart);

                        // Files with zero or negative duration get no bar.
                        if (!(file.FENVEZADuration<=TimeSpan.Zero))
                    {
                        Rectangle videoSegment = new Rectangle();
                        videoSegment.Height = 4;
                        videoSegment.Width = width;
                        videoSegment.Stroke = _brushes[file.StreamNo%2];
                        videoSegment.Fill = _brushes[file.StreamNo % 2];
                        string name = "Video Duration";
                        // Stream numbers in the tooltip start at 1, and are shown only when there
                        // is more than one row.
                        if (max>1)
                            name = string.Format("Video-{0} Duration", file.StreamNo + 1);
                        videoSegment.ToolTip = string.Format("{3}: {0:00}:{1:00}:{2:00}",
                                                                 file.FENVEZADuration.Hours,
                                                                 file.FENVEZADuration.Minutes,
                                                                 file.FENVEZADuration.Seconds, name);
                        _canvas.Children.Add(videoSegment);
                        // Rows are 6 px apart, e.g. stream 1 sits 8 px from the top.
                        Canvas.SetTop(videoSegment, 2 + file.StreamNo*6);
                        Canvas.SetLeft(videoSegment, videoSegmentStartPixel);
                    }
                }

                // With a single stream the caption is anchored to the canvas bottom and the
                // control gets a 2 px bottom margin.
                if (max == 1)
                {
                    Canvas.SetBottom(newName,0);
                    Margin = new Thickness(0,0,0,2);
                }

            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }
    }
}
