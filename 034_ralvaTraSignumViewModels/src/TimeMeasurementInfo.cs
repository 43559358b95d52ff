using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using System;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Data Transfer object for passing signum settings between the PlotPrintView and the Printer queue.
    /// Used by PlotPrintViewModel and QueuePrintDialogViewModel.
    /// </summary>
    public class TimeMeasurementInfo
    {
        #region Properties
        /// <summary>
        /// Sensitivity, mm/mV. This value is not in dataserie but is totally controlled
        /// by signumview param.
        /// </summary>
        public double Sensitivity { get; set; }

        /// <summary>
        /// Pixel height of the winow
        /// </summary>
        public double PixelHeightMM { get; set; }

        /// <summary>
        /// Pixel width of the window
        /// </summary>
        public double PixelWidthMM { get; set; }

        /// <summary>
        /// Timebase, mm/s
        /// </summary>
        public Timebase Timebase { get; set; }

        /// <summary>
        /// Polarity, 
        /// </summary>
        public Polarity Polarity { get; set; }

        /// <summary>
        /// Screen resolution in x and y axis.
        /// </summary>
        public Tuple<double, double> Dpi { get; set; }

        /// <summary>
        /// Dataserie used by the signum view.
        /// </summary>
        public DataSerie DataSerie { get; set; }

        /// <summary>
        /// Start time of the timespan, to display on screen.
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// Duration, timespan, to display on screen.
        /// </summary>
        public TimeSpan Duration { get; set; }

        #endregion Properties
    }
}
