/*
 * Holds a set of segments and a zoom window, given as a start time plus a duration, as WPF
 * dependency properties so that bindings, styles or animations can set them on this partial
 * control. The code here only registers and wraps these properties; it adds no change handling or
 * drawing of its own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;

namespace ralvaTra.Signum.Controls.Overviews
{
    /// <summary>
    /// Interaction logic for Hypnograms.xaml
    /// </summary>
    public partial class Hypnograms
    {
        public Hypnograms()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Each wrapper reads and writes the registered property rather than a field, so values set
        /// through binding and through code stay the same.
        /// </summary>
        public Segments Segments
        {
            get { return (Segments)GetValue(SegmentsProperty); }
            set { SetValue(SegmentsProperty, value); }
        }

        public TimeSpan ZoomStartTime
        {
            get { return (TimeSpan)GetValue(ZoomStartTimeProperty); }
            set { SetValue(ZoomStartTimeProperty, value); }
        }

        public TimeSpan ZoomDuration
        {
            get { return (TimeSpan)GetValue(ZoomDurationProperty); }
            set { SetValue(ZoomDurationProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so Segments starts null and both zoom values start at
        /// TimeSpan.Zero, and no callback runs when any of them change.
        /// </summary>
        public static readonly DependencyProperty SegmentsProperty
            = DependencyProperty.Register("Segments", typeof(Segments), typeof(Hypnograms));

        public static readonly DependencyProperty ZoomStartTimeProperty
            = DependencyProperty.Register("ZoomStartTime", typeof(TimeSpan), typeof(Hypnograms));

        public static readonly DependencyProperty ZoomDurationProperty
            = DependencyProperty.Register("ZoomDuration", typeof(TimeSpan), typeof(Hypnograms));

    }
}
