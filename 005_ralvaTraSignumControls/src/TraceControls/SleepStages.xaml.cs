/*
 * Draws a row of coloured, labelled sleep-stage blocks for one page of a recording. A change to
 * PageEnd or SleepAnalysis clears the canvas and walks forward from PageStart. At each step
 * SleepAnalysis gives the stage in force and the time the next stage begins, Display turns that
 * time into a pixel position, and an EpochArea fills the gap since the previous boundary.
 * PageStart and Display must already be set before PageEnd or SleepAnalysis changes, because only
 * those two trigger a redraw.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ralvaTra.Signum.Data;


// <summary>
// Owns the canvas and spawns an epoch area per sleep stage that should be displayed
// </summary>


namespace ralvaTra.Signum.Controls.TraceControls
{
    /// <summary>
    /// Interaction logic for SleepStagesLayer.xaml
    /// </summary>
    public partial class SleepStagesLayer
    {
        public SleepStagesLayer()
        {
            this.InitializeComponent();
        }


        public SleepStages SleepAnalysis
        {
            get { return (SleepStages)GetValue(SleepAnalysisProperty); }
            set { SetValue(SleepAnalysisProperty, value); }
        }

        public DateTime PageStart
        {
            get { return (DateTime)GetValue(PageStartProperty); }
            set { SetValue(PageStartProperty, value); }
        }

        public DateTime PageEnd
        {
            get { return (DateTime)GetValue(PageEndProperty); }
            set { SetValue(PageEndProperty, value); }
        }

        public IDisplayBase Display
        {
            get { return (IDisplayBase)GetValue(DisplayProperty); }
            set { SetValue(DisplayProperty, value); }
        }


        /// <summary>
        /// Changing PageStart, Display or the control's size does not redraw; the blocks wait for
        /// the next PageEnd or SleepAnalysis change.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == PageEndProperty ||
                e.Property == SleepAnalysisProperty)
            {
                _DrawSleepStages();
            }

            base.OnPropertyChanged(e);
        }


        private void _DrawSleepStages()
        {
            // Clearing first means a redraw replaces the old blocks instead of stacking on them,
            // and a null analysis leaves the canvas empty.
            PART_SleepStages.Children.Clear();

            if (SleepAnalysis == null)
            {
                return;
            }


            DateTime startDt = this.PageStart;           // index for next stage to show start time
            // The x position starts at 0, so the first block runs from the left edge to the first
            // boundary. For example, boundaries at 120 px and 300 px give blocks at x=0, width
            // 120, and at x=120, width 180.
            double lastStageStartInPixel = 0;


            // Seeding with PageStart means that when PageStart is not before PageEnd the loop
            // never runs and no blocks are drawn.
            DateTime nextStageStart = startDt;
            // The loop stops once a boundary reaches or passes PageEnd, so the last block can
            // extend past PageEnd's pixel. It moves forward only as long as GetSleepStage returns
            // a later boundary each time.
            while (nextStageStart < this.PageEnd)
            {
                SleepStage currentSleepStage = this.SleepAnalysis.GetSleepStage(startDt, out nextStageStart);

                double nextStageStartInPixel = Display.ToPixel(nextStageStart);
                double width = nextStageStartInPixel - lastStageStartInPixel;

                // The block height comes from ActualHeight, which is 0 before the first layout
                // pass. A stage missing from _stageColors makes the dictionary lookup throw
                // KeyNotFoundException.
                EpochArea epoch = new EpochArea(this.ActualHeight, width, lastStageStartInPixel, new SolidColorBrush(SleepStagesLayer._stageColors[currentSleepStage]), SleepStages.GetStageShortName(currentSleepStage));
                PART_SleepStages.Children.Add(epoch);


                startDt = nextStageStart;
                lastStageStartInPixel += width;
            }
        }



        #region statics members ------------------------------------------------------------
        /// <summary>
        /// Fill colour for each of the six stages that can be drawn.
        /// </summary>
        static readonly Dictionary<SleepStage, Color> _stageColors
            = new Dictionary<SleepStage, Color>
            {
                {SleepStage.Undefined, Colors.LightCyan},
                {SleepStage.Sleep, Colors.LightBlue},
                {SleepStage.SleepLight, Colors.Blue},
                {SleepStage.SleepDeep, Colors.DarkBlue},
                {SleepStage.Wake, Colors.Red},
                {SleepStage.Artefact, Colors.Orange},
            };


        /// <summary>
        /// None of these four properties is registered with metadata, so each starts at its type's
        /// default (null or DateTime.MinValue) and change handling happens only in
        /// OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty SleepAnalysisProperty
                = DependencyProperty.Register("SleepAnalysis", typeof(SleepStages), typeof(SleepStagesLayer));


        public static readonly DependencyProperty PageStartProperty
                = DependencyProperty.Register("PageStart", typeof(DateTime), typeof(SleepStagesLayer));
        public static readonly DependencyProperty PageEndProperty
                = DependencyProperty.Register("PageEnd", typeof(DateTime), typeof(SleepStagesLayer));


        public static readonly DependencyProperty DisplayProperty
                = DependencyProperty.Register("Display", typeof(IDisplayBase), typeof(SleepStagesLayer));
        #endregion

    }
}
