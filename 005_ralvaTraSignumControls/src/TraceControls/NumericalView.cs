/*
 * Canvas that rebuilds numeric sample labels each time Packets is replaced. For each packet, it
 * asks DisplayService for the Y position of every trace. Then, for each enabled numerical series,
 * it places one bold, centred label per sample at that sample's X and its trace's Y. Units from
 * Units are added when the series asks for them. A label is skipped when it would overlap the last
 * label placed for the same series. Changing DisplayService or Units alone does not trigger a
 * redraw.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;
using Label = System.Windows.Controls.Label;
using ralvaTra.Signum.Data.Packets;
using log4net;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.TraceControls
{
    public class NumericalView : Canvas
    {
        private static ILog _logger = LogManager.GetLogger(typeof(NumericalView));

        public static readonly DependencyProperty PacketsProperty = DependencyProperty.Register("Packets", typeof(DisplayPacket[]), typeof(NumericalView));
        public DisplayPacket[] Packets
        {
            get { return (DisplayPacket[])GetValue(PacketsProperty); }
            set { SetValue(PacketsProperty, value); }
        }

        public static readonly DependencyProperty DisplayServiceProperty = DependencyProperty.Register("DisplayService", typeof(IDisplayBase), typeof(NumericalView));
        public IDisplayBase DisplayService
        {
            get { return (IDisplayBase)GetValue(DisplayServiceProperty); }
            set { SetValue(DisplayServiceProperty, value); }
        }

        public static readonly DependencyProperty UnitsProperty = DependencyProperty.Register("Units", typeof(string[][]), typeof(NumericalView));
        public string[][] Units
        {
            get { return (string[][])GetValue(UnitsProperty); }
            set { SetValue(UnitsProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == PacketsProperty)
            {
                _DrawNumbers();
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// The canvas is cleared first, so a null or empty Packets leaves it empty. Units is
        /// indexed by packet position and then by series Index, and yPositions is indexed by series
        /// Index.
        /// </summary>
        private void _DrawNumbers()
        {
            _Clear();
            if (Packets == null || Packets.Length == 0)
                return;
            for (int j = 0; j < Packets.Count(); j++)
            {
                var packet = Packets[j];
                var yPositions = DisplayService.GetAllYPositions(packet.TraceIndices.ToArray());

                foreach (DisplaySerie serie in packet)
                {
                    if (serie.On && serie.DisplayType == DisplaySerie.DisplayTypeFlag.Numerical)
                    {
                        var nummericalSerie = (NumericalDisplaySerie)serie;
                        LabelBoundsEntry? lastEntry = null;

                        for (int i = 0; i < nummericalSerie.Count; i++)
                        {
                            int decimals = nummericalSerie.NumDecPlaces;
                            // Two decimal places give the format "0.00", so 3.14159 shows as
                            // "3.14". Zero decimal places give "0", which rounds to a whole
                            // number.
                            string format = decimals > 0 ? "0." + new string('0', decimals) : "0";

                            string labelText = nummericalSerie.Samples[i].ToString(format);
                            if (serie.ShowUnits)
                            {
                                labelText += Units[j][nummericalSerie.Index];
                            }

                            var label1 = new Label() { Content = labelText, Height = 30, FontFamily = (FontFamily)FindResource("DefaultFontFamily2"), FontSize = (double)FindResource("NormalFontSize"), FontWeight = System.Windows.FontWeights.Bold, Foreground = _GetBrush(serie.Color), HorizontalContentAlignment = HorizontalAlignment.Center, IsHitTestVisible = false };
                            // Measuring with unbounded width gives the text's natural width, and 4
                            // px of padding is added. With the fixed height of 30, the label is
                            // centred by subtracting 15.
                            label1.Measure(new Size(double.PositiveInfinity, 30));
                            label1.Width = label1.DesiredSize.Width + 4;

                            double top = yPositions[nummericalSerie.Index] - label1.Height / 2;
                            double left = nummericalSerie.SamplesX[i] - label1.Width / 2;
                            Rect r1 = new Rect(left, top, label1.Width, label1.Height);
                            string name = nummericalSerie.NameAndIndex;

                            // The overlap test uses only the last placed label, not every label. A
                            // skipped label does not update lastEntry, so the next sample is
                            // compared with the same placed label. For example, 40 px labels
                            // centred at X 100 and X 110 overlap, so the second one is skipped.
                            if (lastEntry.HasValue && lastEntry.Value.Bounds.IntersectsWith(r1))
                                continue;

                            Children.Add(label1);
                            SetTop(label1, top);
                            SetLeft(label1, left);
                            lastEntry = new LabelBoundsEntry { Bounds = r1, Label = label1, TraceName = name };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the rectangle of the last placed label for the overlap test.
        /// </summary>
        private struct LabelBoundsEntry
        {
            public Rect Bounds { get; set; }
            public Label Label { get; set; }
            public string TraceName { get; set; }
        }

        /// <summary>
        /// Turns the series' packed colour number into a brush via UITools.LongToColor.
        /// </summary>
        private SolidColorBrush _GetBrush(uint i)
        {
            return new SolidColorBrush(Toolbox.Utils.UITools.UITools.LongToColor(i));
        }

        private void _Clear()
        {
            Children.Clear();
        }
    }
}
