using System;
using Toolbox.Utils;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    /// <summary>
    /// Implements a first order low pass filter for smoothening FENVEZA time against PC time.
    /// </summary>
    class FENVEZATimeFilter
    {
        /// <summary>
        /// First order low pass filter factor
        /// </summary>
        private readonly double _alpha;

        /// <summary>
        /// Last time delta filtered value
        /// </summary>
        private TimeSpan _lastDeltaFiltered;


        /// <summary>
        /// Last FENVEZA Time filtered
        /// </summary>
        private DateTime _lastFENVEZATimeFiltered;


        /// <summary>
        /// The last FENVEZA Time provided
        /// </summary>
        private DateTime _lastFENVEZATime;

        /// <summary>
        /// The last PC Time received
        /// </summary>
        private DateTime _lastPCTime;

        /// <summary>
        /// The first PC Time
        /// </summary>
        private DateTime? _firstPCTime;

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="alpha">
        /// First order low pass filter factor (1 : unfiltered, 0 : filtered = δ[n])
        /// </param>
        public FENVEZATimeFilter(double alpha)
        {
            this._alpha = alpha;
        }

        /// <summary>
        /// Returns the PC time step plus a low-pass filtered drift, added to the previous smoothed
        /// value. The first call sets the baseline and returns fenvezaTime unchanged.
        /// </summary>
        public DateTime SmoothFENVEZATime(DateTime fenvezaTime, DateTime pcTime)
        {
            // set the base time first time
            if (_firstPCTime == null)
            {
                _firstPCTime = pcTime;
                _lastDeltaFiltered = TimeSpan.Zero;
                _lastPCTime = pcTime;
                _lastFENVEZATime = fenvezaTime;
                _lastFENVEZATimeFiltered = fenvezaTime;
                return fenvezaTime;
            }

            var fenvezaTimeDelta = fenvezaTime - _lastFENVEZATime;
            var pcTimeDelta = pcTime - _lastPCTime;

            // Drift is how much further the device clock moved than the PC clock since the last
            // call.
            var diffTimeDrift = fenvezaTimeDelta - pcTimeDelta;

            // new = alpha·drift + (1−alpha)·previous. With alpha 0.1, a 1 s jump becomes 0.1 s,
            // then 0.19 s, and so on.
            var fenvezaTimeDeltaCorrected = Tools.FromSeconds(_alpha * diffTimeDrift.TotalSeconds +
                                        (1 - _alpha)*_lastDeltaFiltered.TotalSeconds);

            // The result follows the PC clock's progress, so device jitter only shows through the
            // filtered drift.
            var fenvezaCorrectedTime = _lastFENVEZATimeFiltered + pcTimeDelta + fenvezaTimeDeltaCorrected;


            this._lastPCTime = pcTime;
            this._lastFENVEZATime = fenvezaTime;
            this._lastDeltaFiltered = fenvezaTimeDeltaCorrected;
            this._lastFENVEZATimeFiltered = fenvezaCorrectedTime;

            return fenvezaCorrectedTime;
        }
    }
}
