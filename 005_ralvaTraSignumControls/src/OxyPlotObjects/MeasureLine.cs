/*
 * A WPF shape that draws a measuring bracket and its two labels as one geometry. The bracket is a
 * vertical line at X1 from Y1 to Y2 and a horizontal line at Y2 from X1 to X2. The height and
 * duration strings are turned into outline geometry and placed beside the lines. All inputs are
 * dependency properties, and changing any of the four coordinates requests a redraw.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ralvaTra.Signum.Controls.OxyPlotObjects
{
	using Brushes = System.Windows.Media.Brushes;
	public class MeasureLine : Shape
	{
		/// <summary>
		/// Registered without metadata, so the doubles default to 0 and the two string properties
		/// to null.
		/// </summary>
		public static readonly DependencyProperty SecondsPerPixelProperty =
		DependencyProperty.Register("SecondsPerPixel", typeof(double), //type Property-object
		typeof(MeasureLine));

		public static readonly DependencyProperty UVPerPixelProperty =
		DependencyProperty.Register("UVPerPixel", typeof(double), //type Property-object
		typeof(MeasureLine));

		public static readonly DependencyProperty X1Property =
		DependencyProperty.Register("X1", typeof(double), //type Property-object
		typeof(MeasureLine));

		public static readonly DependencyProperty X2Property =
		DependencyProperty.Register("X2", typeof(double), //type Property-object
		typeof(MeasureLine));

		public static readonly DependencyProperty Y2Property =
		DependencyProperty.Register("Y2", typeof(double), //type Property-object
		typeof(MeasureLine));

		public static readonly DependencyProperty Y1Property =
		DependencyProperty.Register("Y1", typeof(double), //type Property-object
		typeof(MeasureLine));


		public static readonly DependencyProperty HeightStringProperty =
		DependencyProperty.Register("HeightString", typeof(string), //type Property-object
		typeof(MeasureLine));


		public static readonly DependencyProperty DurationStringProperty =
		DependencyProperty.Register("DurationString", typeof(string), //type Property-object
		typeof(MeasureLine));

		public MeasureLine()
		{
		}

		/// <summary>
		/// Rebuilt on each read from the current property values. Shape then renders the result
		/// with its own Stroke and Fill.
		/// </summary>
		protected override Geometry DefiningGeometry
		{
			get
			{
				// AddGeometry merges the lines and the text outlines into one path, so the whole
				// bracket is drawn as a single shape.
				PathGeometry geomGroup = new PathGeometry();

				// The OrangeRed brush does not colour the output, because only the text's outline
				// geometry is kept. Null strings become empty text, so no label is drawn.
				FormattedText text = new FormattedText(HeightString ?? string.Empty,
				Thread.CurrentThread.CurrentCulture,
				FlowDirection.LeftToRight,
				new Typeface("Verdana"),
				11,
				Brushes.OrangeRed);

				FormattedText duration = new FormattedText(DurationString ?? string.Empty,
				Thread.CurrentThread.CurrentCulture,
				FlowDirection.LeftToRight,
				new Typeface("Verdana"),
				11,
				Brushes.OrangeRed);

				text.BuildGeometry(new Point(X1, Math.Abs(Y1 - Y2) / 2));

				//measureLine geometry
				geomGroup.AddGeometry(
				new LineGeometry(new Point(X1, Y1), new Point(X1, Y2)));
				//measureLine measure Height
				geomGroup.AddGeometry(
				new LineGeometry(new Point(X1, Y2), new Point(X2, Y2)));
				//height text
				geomGroup.AddGeometry(
				text.BuildGeometry(new Point(X1, (Y1 + Y2) / 2)));
				//duration
				bool heightOnLine = Math.Abs((Y1 + Y2) / 2 - Y2) < 10;
				// Checks whether half the horizontal span is narrower than the wider label. For
				// example, X1=0 and X2=100 give |50-100| = 50, which counts as cramped when a
				// label is 60 wide.
				bool durationAboveLine = Math.Abs((X1 + X2) / 2 - X2) < Math.Max(text.Width, duration.Width);

				// If the height label sits near Y2 and the span is cramped, the duration label
				// moves 20 units down so the two labels do not overlap. For example, Y1=0 and
				// Y2=15 give a midpoint 7.5 from Y2, which is under 10.
				double height = heightOnLine & durationAboveLine ? Y2 + 20 : Y2;

				geomGroup.AddGeometry(
				duration.BuildGeometry(
				new Point((X1 + X2) / 2, height)));

				return geomGroup;
			}
		}

		public double SecondsPerPixel
		{
			get { return (double)GetValue(SecondsPerPixelProperty); }
			set { SetValue(SecondsPerPixelProperty, value); }
		}

		public double UVPerPixel
		{
			get { return (double)GetValue(UVPerPixelProperty); }
			set { SetValue(UVPerPixelProperty, value); }
		}

		public double X1
		{
			get { return (double)GetValue(X1Property); }
			set { SetValue(X1Property, value); }
		}

		public double X2
		{
			get { return (double)GetValue(X2Property); }
			set { SetValue(X2Property, value); }
		}

		public double Y2
		{
			get { return (double)GetValue(Y2Property); }
			set { SetValue(Y2Property, value); }
		}

		public double Y1
		{
			get { return (double)GetValue(Y1Property); }
			set { SetValue(Y1Property, value); }
		}

		public string HeightString
		{
			get { return (string)GetValue(HeightStringProperty); }
			set { SetValue(HeightStringProperty, value); }
		}

		public string DurationString
		{
			get { return (string)GetValue(DurationStringProperty); }
			set { SetValue(DurationStringProperty, value); }
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			// Only the coordinates are watched here. Changes to the strings or the scale values do
			// not request a redraw on their own.
			if (
				e.Property == X1Property ||
				e.Property == Y1Property ||
				e.Property == X2Property ||
				e.Property == Y2Property
				)
			{
				InvalidateVisual();
			}
			base.OnPropertyChanged(e);
		}
	}
}
