/*
 * Draws one vertical bar per halfwave of a HalfwavePacket, sorted by amplitude and scaled to the
 * largest amplitude. It also copies four median values from a HalfwaveDecompositionViewModel
 * DataContext into dependency properties. Setting Packets redraws the bars and refreshes the
 * medians, while a size change only redraws. Subclasses replace _DrawData and _UpdateMedians to
 * plot other halfwave measures with the same guards and layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ralvaTra.Signum.Data;
using System.Linq;
using ralvaTra.Signum.ViewModels;
using Toolbox.Utils;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Controls.TraceControls.Measurements
{
    using Brushes = System.Windows.Media.Brushes;
    /// <summary>
    /// Interaction logic for HalfwaveAmplitudes.xaml
    /// </summary>
    public partial class HalfwaveAmplitudes : UserControl
    {
        public HalfwaveAmplitudes()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty PacketsProperty =
              DependencyProperty.Register("Packets", typeof(IPacket[]), typeof(HalfwaveAmplitudes));

        public IPacket[] Packets
        {
            get { return (IPacket[])GetValue(PacketsProperty); }
            set { SetValue(PacketsProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Drawing comes first, then the medians. Because _UpdateMedians reads _Model,
            // DataContext must be a HalfwaveDecompositionViewModel whenever Packets changes.
            if (e.Property == PacketsProperty)
            {
                _DrawAmplitudes();
                _UpdateMedians();
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Yields null when DataContext is unset or of another type.
        /// </summary>
        protected HalfwaveDecompositionViewModel _Model => DataContext as HalfwaveDecompositionViewModel;
        protected virtual void _UpdateMedians()
        {
            Median25 = _Model.MedianAmplitude25;
            Median50 = _Model.MedianAmplitude50;
            Median75 = _Model.MedianAmplitude75;
            Median100 = _Model.MedianAmplitude100;
        }

        /// <summary>
        /// Bars are placed from ActualWidth and ActualHeight, so each resize rebuilds them; the
        /// medians stay as they are.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            _DrawAmplitudes();
            base.OnRenderSizeChanged(sizeInfo);
        }

        private void _DrawAmplitudes()
        {
            // Old bars are removed first, so null packets, or packets of any other shape, leave
            // the canvas empty.
            PART_Amplitudes.Children.Clear();
            if (Packets == null || Packets.Length != 1 || !(Packets[0] is HalfwavePacket))
            {
                return;
            }
            var hwp = Packets.First() as HalfwavePacket;
            // A packet holding one serie uses that serie; with several, the last one is drawn.
            var serie = hwp.Count == 1 ? hwp.First() : hwp.Last();
            // With no halfwaves there is nothing to draw, for this class and every subclass.
            if (serie.HalfwaveCount == 0)
            {
                return;
            }

            _DrawData(serie);
        }

        protected virtual void _DrawData(HalfwaveSerie serie)
        {
            // Sorting ascending makes the bars rise from left to right.
            var orderedArray = serie.Halfwaves.HalfwaveItems.OrderBy(o => o.Amplitude).ToArray();
            var max = orderedArray.Max(h => h.Amplitude);
            for (int i = 0; i < orderedArray.Length; ++i)
            {
                Line l = new Line();
                l.Stroke = Brushes.Blue;
                l.StrokeThickness = 1;
                l.X1 = 0;
                l.X2 = l.X1;
                l.Y1 = 0;
                // A negative Y2 draws upward from the line's top, which is set to ActualHeight,
                // the bottom of the canvas. E.g. amplitude 5 with max 10 on a 100-pixel canvas
                // gives a 50-pixel bar.
                l.Y2 = -1 * orderedArray[i].Amplitude / max * ActualHeight;

                PART_Amplitudes.Children.Add(l);
                // Bar i sits at i/n of the width, e.g. 4 bars on 200 pixels sit at 0, 50, 100 and
                // 150.
                Canvas.SetLeft(l, 1.0 * i / orderedArray.Length * ActualWidth);
                Canvas.SetTop(l, ActualHeight);
            }
        }

        /// <summary>
        /// Median25 through Median100 hold the values set by _UpdateMedians; each stays 0 until
        /// Packets is first set.
        /// </summary>
        public static readonly DependencyProperty Median25Property =
              DependencyProperty.Register("Median25", typeof(double), typeof(HalfwaveAmplitudes));

        public double Median25
        {
            get { return (double)GetValue(Median25Property); }
            set { SetValue(Median25Property, value); }
        }

        public static readonly DependencyProperty Median50Property =
              DependencyProperty.Register("Median50", typeof(double), typeof(HalfwaveAmplitudes));

        public double Median50
        {
            get { return (double)GetValue(Median50Property); }
            set { SetValue(Median50Property, value); }
        }

        public static readonly DependencyProperty Median75Property =
              DependencyProperty.Register("Median75", typeof(double), typeof(HalfwaveAmplitudes));

        public double Median75
        {
            get { return (double)GetValue(Median75Property); }
            set { SetValue(Median75Property, value); }
        }

        public static readonly DependencyProperty Median100Property =
              DependencyProperty.Register("Median100", typeof(double), typeof(HalfwaveAmplitudes));

        public double Median100
        {
            get { return (double)GetValue(Median100Property); }
            set { SetValue(Median100Property, value); }
        }
    }
}
