/*
 * A TickBar that draws its own tick lines and numeric labels during rendering. Each render first
 * fills _ticks, taking either the Ticks collection or EvenlySpacedTickNumbers between Minimum and
 * Maximum. Every value is then mapped to a pixel with a linear scale and offset, which InvertScale
 * can mirror. Minor tick lines are drawn between the first and last major value, then each major
 * value gets a longer line and a label, formatted with NumberFormatString or taken from
 * TickStrings. Placement decides which axis carries the values and where lines and labels sit
 * across it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using log4net;
using Toolbox.Utils;
namespace ralvaTra.Signum.Controls.CommonControls
{
    public class NumberTickBar : TickBar
    {
        /// <summary>
        /// The properties are registered without metadata, so InvertScale starts false,
        /// MinorTickFrequency starts at 0 and the strings and brush start as null.
        /// </summary>
        static NumberTickBar()
        {
            _logger = LogManager.GetLogger(typeof(NumberTickBar));

            InvertScaleProperty = DependencyProperty.Register("InvertScale", typeof (Boolean),
                typeof (NumberTickBar));

            TextBrushProperty = DependencyProperty.Register("TextBrush", typeof(Brush), typeof(NumberTickBar));
            MinorTickFrequencyProperty = DependencyProperty.Register("MinorTickFrequency", typeof(int), typeof(NumberTickBar));
            NumberFormatStringProperty = DependencyProperty.Register("NumberFormatString", typeof(string), typeof(NumberTickBar));
            TickStringsProperty = DependencyProperty.Register("TickStrings", typeof(string[]), typeof(NumberTickBar));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumberTickBar),
            new FrameworkPropertyMetadata(typeof(NumberTickBar)));
        }


        /// <summary>
        /// These font members are plain auto-properties declared in this class, not dependency
        /// properties, so they cannot be bound or styled. The family is the first one in the system
        /// font collection.
        /// </summary>
        public NumberTickBar()
        {
            this.FontSize = 10;
            this.FontWeight = FontWeights.Normal;
            this.FontStyle = FontStyles.Normal;
            this.FontFamily = Fonts.SystemFontFamilies.First();
            this.FontStretch = FontStretches.Normal;
            
        }

        private bool IsHorizontal
        {
            get { return this.Placement == TickBarPlacement.Top || this.Placement == TickBarPlacement.Bottom;}
        }

        public static readonly DependencyProperty InvertScaleProperty;

        /// <summary>
        /// InvertScale property is used to specify whether the position values, on either left/right or top/bottom, should be switched.
        /// Normally (for horizontal sliders at least) the maximum value is on the right. For example you might want to invert it to make it "up side down".
        /// An other place where the InvertScale property is useful is for example in the correct LookUpTable slider, where the maximum value is lower down (or to the left)
        /// </summary>
        public bool InvertScale
        {
            get { return (bool)this.GetValue(InvertScaleProperty); }
            set { this.SetValue(InvertScaleProperty, value); }
        }


        /// <summary>
        /// Recomputed at the start of every render. The list is left unchanged when the range is
        /// too small to compute ticks.
        /// </summary>
        private List<double> _ticks; //See the CalculateTicks() method

        protected override void OnRender(DrawingContext dc)
        {
            var c = (this.Parent as Control);
            if (c != null)
            {
                // ReSharper disable once UnusedVariable
                var f = c.FontSize;
            }

            this._CalculateTicks();

            // This is the pixel length along the value axis: height for Left and Right placement,
            // width for Top and Bottom.
            double displayLength = this.ActualHeight;
            if (this.IsHorizontal)
            {
                displayLength = this.ActualWidth;
            }
            // With Minimum 0, Maximum 100 and width 200, scale is 2 and offset 0, so value 25
            // lands at 50. Inverted, scale becomes -2 and offset 200, so 25 lands at 150. With
            // Minimum 10 and Maximum 110, inverted, 10 maps to 200 and 110 maps to 0.
            var scale = displayLength / (Maximum - Minimum);
            var offset = (-1 * Minimum * scale);
            if (this.InvertScale)
            {
                scale *= -1;
                offset *= -1;
                if (this.IsHorizontal)
                {
                    offset = offset + this.ActualWidth;
                }
                else
                {
                    offset = offset + this.ActualHeight;
                }
            }

            var cultureinfo = CultureInfo.InvariantCulture;
            var linePen = new Pen(this.Fill, 1);
            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

            // Without ticks nothing is drawn. The scale is computed first, but it is unused in
            // that case.
            if (this._ticks == null || this._ticks.Count == 0)
            {
                return;
            }
            
            FormattedText text = null;

            #region calculate left/top offset

            // The label of the largest value sets the room left for text, plus a 6 px gap; Right
            // placement uses a fixed 10. The format string is wrapped in braces, so it must hold
            // the index: "0:F1" becomes "{0:F1}".
            text = new FormattedText(String.Format(cultureinfo, "{" + this.NumberFormatString + "}", this._ticks.Max()), cultureinfo,
                FlowDirection.LeftToRight, typeface, this.FontSize, this.TextBrush);

            double textoffset = text.Width + 6;
            if (this.Placement == TickBarPlacement.Right)
            {
                textoffset = 10;
            }

            #endregion

            Point tickStart;
            Point tickEnd;
            Point textStart;
            tickStart = new Point();
            tickEnd = new Point();
            textStart = new Point();

            #region calculate tick draw points
            // Minor ticks are shorter than major ones. Top placement runs from textoffset to half
            // the height, Bottom from 0 to (height - 8) / 2, Left covers a third of the width
            // after the text, and Right covers the last textoffset pixels.
            if (this.IsHorizontal)
            {
                if (this.Placement == TickBarPlacement.Top)
                {
                    tickStart.Y = textoffset;
                    tickEnd.Y = this.ActualHeight/2;
                }
                else
                {
                    tickStart.Y = 0;
                    tickEnd.Y = (this.ActualHeight - 8)/2;
                }
            }
            else
            {
                if (this.Placement == TickBarPlacement.Left)
                {
                    tickStart.X = textoffset;
                    tickEnd.X = textoffset +(this.ActualWidth - textoffset)/3;
                }
                else if (this.Placement == TickBarPlacement.Right)
                {
                    tickStart.X = this.ActualWidth - textoffset;
                    tickEnd.X = this.ActualWidth;
                }
            }

            double tickPos = 0;
            #endregion

            #region minor ticks

            if (this.MinorTickFrequency > 0)
            {
                // Example: five major values 0..100 with MinorTickFrequency 4 give 16 steps of
                // 6.25. Steps that exactly equal a major value are skipped, because the major pass
                // draws those.
                int totalMinorTicks = (this._ticks.Count - 1)*this.MinorTickFrequency;

                double newStep =
                    (this._ticks.Last() - this._ticks.First())/totalMinorTicks;
                double minorTick = this._ticks.First();
                for (int i = 0; i < totalMinorTicks; i++)
                {
                    if (this._ticks.Exists(x => minorTick == x))
                    {
                        minorTick += (newStep);
                    }
                    else
                    {
                        tickPos = Math.Round(scale*minorTick + offset);
                        if (this.IsHorizontal)
                        {
                            tickStart.X = tickPos;
                            tickEnd.X = tickPos;
                            textStart.X = tickPos;
                            // ReSharper disable once PossibleNullReferenceException
                            text.TextAlignment = TextAlignment.Center;
                        }
                        else
                        {
                            tickStart.Y = tickPos;
                            tickEnd.Y = tickPos;
                            textStart.Y = tickPos - Math.Round(this.FontSize/2);
                            // ReSharper disable once PossibleNullReferenceException
                            text.TextAlignment = TextAlignment.Right;
                        }
                        dc.DrawLine(linePen, tickStart, tickEnd);
                        minorTick += (newStep);
                    }
                }
            }
            #endregion



            #region draw end mark line
            // Major lines span the full cross extent from the text edge. Labels sit 5 px before
            // the line for Top, Left and Right placement, and below the line for Bottom placement.
            if (this.IsHorizontal)
            {
                if (this.Placement == TickBarPlacement.Top)
                {
                    tickStart.Y = textoffset;
                    tickEnd.Y = this.ActualHeight;
                    textStart.Y = textoffset - 5;
                }
                else
                {
                    tickStart.Y = 0;
                    tickEnd.Y = this.ActualHeight - 8;
                    textStart.Y = this.ActualHeight - 8;
                }
            }
            else
            {
                if (this.Placement == TickBarPlacement.Left)
                {
                    tickStart.X = textoffset ;
                    tickEnd.X = this.ActualWidth;
                    textStart.X = textoffset - 5;
                }
                else if (this.Placement == TickBarPlacement.Right)
                {
                    tickStart.X = this.ActualWidth - textoffset;
                    tickEnd.X = this.ActualWidth;
                    textStart.X = this.ActualWidth - textoffset - 5;
                }
            }       
            #endregion
            #region draw major ticks / text

            // i1 indexes TickStrings in step with _ticks. Custom strings replace the formatted
            // numbers only when both have the same length.
            int i1 = 0;
            foreach (var tick in this._ticks)
            {
                text = new FormattedText(String.Format(cultureinfo, "{" + this.NumberFormatString + "}", tick), cultureinfo,
                    FlowDirection.LeftToRight, typeface, this.FontSize, this.TextBrush);
                if (TickStrings != null && TickStrings.Length == _ticks.Count)
                    text = new FormattedText(TickStrings[i1], cultureinfo,
                    FlowDirection.LeftToRight, typeface, this.FontSize, this.TextBrush);

                tickPos = Math.Round(scale * tick + offset);
                // Ticks more than EPSILON below Minimum are skipped. The small tolerance keeps a
                // value that rounds just under Minimum from being dropped.
                if (!(tick + EPSILON < Minimum))
                {
                    if (this.IsHorizontal)
                    {
                        tickStart.X = tickPos;
                        tickEnd.X = tickPos;
                        textStart.X = tickPos;
                        text.TextAlignment = TextAlignment.Center;
                    }
                    else
                    {
                        tickStart.Y = tickPos;
                        tickEnd.Y = tickPos;
                        // Vertical labels are right-aligned and raised by one font size above
                        // their tick line.
                        textStart.Y = tickPos - FontSize;
                        text.TextAlignment = TextAlignment.Right;
                    }
                    dc.DrawText(text, textStart);
                    dc.DrawLine(linePen, tickStart, tickEnd);
                }

                ++i1;
            }

            #endregion
        }

        private const double EPSILON = 0.000000001;

        /// <summary>
        /// Major ticks are chosen here. Example: 200 px with TickFrequency 50 asks
        /// EvenlySpacedTickNumbers for a count of 4. A non-empty Ticks collection takes precedence
        /// over that count.
        /// </summary>
        private void _CalculateTicks()
        {
            double displayLength = this.ActualHeight;
            if (this.IsHorizontal)
            {
                displayLength = this.ActualWidth;
            }
            
            int tickCount = (int) (displayLength/TickFrequency);
            if (this.Ticks != null && this.Ticks.Count > 0)
            {
                this._ticks = this.Ticks.ToList();
                tickCount = this._ticks.Count;
            }
            else if (Math.Abs(this.Minimum - this.Maximum) > EPSILON)
            {
                this._ticks = EvenlySpacedTickNumbers.GetTickNumbers(this.Minimum, this.Maximum + EPSILON, tickCount);
            }
            else
            {
                var sb = new StringBuilder();
                sb.Append("_CalculateTicks aborting - Pixels: ").Append(displayLength);
                sb.Append(" Ticks: ").Append(this.TickFrequency).AppendLine();
                sb.Append("\tMininum: ").Append(this.Minimum);
                sb.Append(" Maximum: ").Append(this.Maximum);
                sb.Append("\tWidth: ").Append(this.ActualWidth);
                sb.Append(" Height: ").Append(this.ActualHeight);
                NumberTickBar._logger.Debug(sb);
            }
        }


        private static ILog _logger;
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontStretch FontStretch { get; set; }
        /// <summary>
        /// This brush colours the labels; the tick lines are drawn with Fill.
        /// </summary>
        public Brush TextBrush
        {
            get { return (Brush)GetValue(TextBrushProperty); }
            set { SetValue(TextBrushProperty, value); }
        }
        /// <summary>
        /// Sets the number of minor intervals between adjacent major ticks; 0 or less draws no
        /// minor ticks.
        /// </summary>
        public int MinorTickFrequency
        {
            get { return (int)GetValue(MinorTickFrequencyProperty); }
            set { SetValue(MinorTickFrequencyProperty, value); }
        }
        public string NumberFormatString
        {
            get { return (string)GetValue(NumberFormatStringProperty); }
            set { SetValue(NumberFormatStringProperty, value); }
        }
        /// <summary>
        /// These strings are used as labels only when their count equals the number of major ticks.
        /// </summary>
        public string[] TickStrings
        {
            get { return (string[])GetValue(TickStringsProperty); }
            set { SetValue(TickStringsProperty, value); }
        }

        public static readonly DependencyProperty FontSizeProperty;
        public static readonly DependencyProperty FontFamilyProperty;
        public static readonly DependencyProperty FontWeightProperty;
        public static readonly DependencyProperty FontStyleProperty;
        public static readonly DependencyProperty FontStretchProperty;

        public static readonly DependencyProperty TextBrushProperty;
        public static readonly DependencyProperty MinorTickFrequencyProperty;
        public static readonly DependencyProperty NumberFormatStringProperty;
        public static readonly DependencyProperty TickStringsProperty;
    }
}
