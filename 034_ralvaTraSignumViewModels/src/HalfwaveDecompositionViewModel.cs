/*
 * Reads a halfwave decomposition for one montage trace over a given time window and exposes
 * sixteen statistics from it: amplitude, duration, slope and ratio, each at the relative values
 * 0.25, 0.5, 0.75 and 1. SetInfo builds and registers a data supplier, reads from it, keeps the
 * single HalfwavePacket in Packets and then raises change notifications. The statistic getters
 * compute on demand through _GetMedian, which picks a Halfwaves method by _Mode. When no suitable
 * packet is held, the getters work on an empty Halfwaves instead of failing, and errors from
 * SetInfo go to State.Error.
 */
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using System;
using System.Linq;

namespace ralvaTra.Signum.ViewModels
{
    public class HalfwaveDecompositionViewModel : SignumViewModelBase
    {
        #region Construction

        public HalfwaveDecompositionViewModel(SignumStateManager state) : base(state)
        {

        }

        #endregion

        #region Properties

        /// <summary>
        /// No statistic property has a backing field: each one recomputes on every read by passing
        /// its relative value and mode to _GetMedian, so bindings only see a change when SetInfo
        /// raises its name.
        /// </summary>
        public double MedianAmplitude25
        {
            get
            {
                return this._GetMedian(0.25, _Mode.Amplitude);
            }
        }

        public double MedianAmplitude50
        {
            get
            {
                return this._GetMedian(0.5, _Mode.Amplitude);
            }
        }

        public double MedianAmplitude75
        {
            get
            {
                return this._GetMedian(0.75, _Mode.Amplitude);
            }
        }

        public double MedianAmplitude100
        {
            get
            {
                return this._GetMedian(1, _Mode.Amplitude);
            }
        }

        public double MedianDuration25
        {
            get
            {
                return this._GetMedian(0.25, _Mode.Duration);
            }
        }

        public double MedianDuration50
        {
            get
            {
                return this._GetMedian(0.5, _Mode.Duration);
            }
        }

        public double MedianDuration75
        {
            get
            {
                return this._GetMedian(0.75, _Mode.Duration);
            }
        }

        public double MedianDuration100
        {
            get
            {
                return this._GetMedian(1, _Mode.Duration);
            }
        }

        public double MedianSlope25
        {
            get
            {
                return this._GetMedian(0.25, _Mode.Slope);
            }
        }

        public double MedianSlope50
        {
            get
            {
                return this._GetMedian(0.5, _Mode.Slope);
            }
        }

        public double MedianSlope75
        {
            get
            {
                return this._GetMedian(0.75, _Mode.Slope);
            }
        }

        public double MedianSlope100
        {
            get
            {
                return this._GetMedian(1, _Mode.Slope);
            }
        }

        public double MedianRatio25
        {
            get
            {
                return this._GetMedian(0.25, _Mode.Ratio);
            }
        }

        public double MedianRatio50
        {
            get
            {
                return this._GetMedian(0.5, _Mode.Ratio);
            }
        }

        public double MedianRatio75
        {
            get
            {
                return this._GetMedian(0.75, _Mode.Ratio);
            }
        }

        public double MedianRatio100
        {
            get
            {
                return this._GetMedian(1, _Mode.Ratio);
            }
        }

        /// <summary>
        /// Maps the mode to the matching Halfwaves method with the same relative value. The throw
        /// is reached only for a _Mode value outside the four declared members, such as a cast
        /// integer.
        /// </summary>
        private double _GetMedian(double relative, _Mode mode)
        {
            if (mode == _Mode.Amplitude)
                return _Halfwaves.MedianAmplitude(relative);
            if (mode == _Mode.Duration)
                return _Halfwaves.MedianDuration(relative);
            if (mode == _Mode.Slope)
                return _Halfwaves.MedianSlope(relative);
            if (mode == _Mode.Ratio)
                return _Halfwaves.MedianRatio(relative);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Falls back to a new, empty Halfwaves when Packets is null, is empty, does not start with
        /// a HalfwavePacket, or holds a packet with no items. Otherwise it returns the Halfwaves of
        /// the first item of the first packet, evaluated anew on every access.
        /// </summary>
        private Halfwaves _Halfwaves
        {
            get
            {
                if (Packets == null)
                    return new Halfwaves();

                if (Packets.Length < 1 || !(Packets[0] is HalfwavePacket))
                    return new Halfwaves();

                var hwp = Packets.First() as HalfwavePacket;
                if (hwp.Count < 1)
                    return new Halfwaves();

                return hwp.First().Halfwaves;
            }
        }

        /// <summary>
        /// Setting this does not raise PropertyChanged; SetInfo raises it by name after the
        /// assignment.
        /// </summary>
        public IPacket[] Packets { get; set; }

        #endregion

        #region Public

        public void SetInfo(MontageTrace trace, DateTime startTime, TimeSpan duration)
        {
            try
            {
                // A new supplier is created and registered with State on each call, and its
                // display, montage and channel settings are all set on its InfoManager before Read
                // is called.
                var ds = State.Reader.NewDataSupplier(DataSupplierTypes.HalfwaveDecompositionDataSupplier, ContextTypes.MontageTypeId.ReviewMontage);
                State.RegisterDataSupplier(ds);
                var montage = new Montage();
                montage.Traces.Add(trace);
                var di = DisplayInfo.CreateWithDefaults();
                di.SetDuration(duration);
                var cc = new AllChannelControl(70, 500);
                var filter = new Filter(FilterTypes.LowPass, 0, 35);
                cc.Filters.Add(filter);
                ds.InfoManager.SetInfo(di);
                ds.InfoManager.SetInfo(montage);
                ds.InfoManager.SetInfo(cc);

                // Only HalfwavePacket results are kept. Any count other than exactly one, zero
                // included, takes the throw branch; the catch moves that to State.Error and
                // Packets keeps its previous value.
                var packets = ds.Read(startTime, duration).OfType<HalfwavePacket>().ToArray();
                if (packets.Length == 1)
                    Packets = packets;
                else
                    throw new NotImplementedException("More than one package is not supported in halfwave decomposition!");

                // Notifies Packets and then every statistic name, because the statistic getters
                // read through Packets and raise nothing themselves.
                _SendPropertyChanged("Packets");
                foreach (var name in new[] {
                    nameof(MedianAmplitude25), nameof(MedianAmplitude50), nameof(MedianAmplitude75), nameof(MedianAmplitude100),
                    nameof(MedianDuration25), nameof(MedianDuration50), nameof(MedianDuration75), nameof(MedianDuration100),
                    nameof(MedianSlope25), nameof(MedianSlope50), nameof(MedianSlope75), nameof(MedianSlope100),
                    nameof(MedianRatio25), nameof(MedianRatio50), nameof(MedianRatio75), nameof(MedianRatio100) })
                    _SendPropertyChanged(name);
            }
            catch (Exception e)
            {
                // Errors are reported through the shared state rather than thrown to the caller.
                this.State.Error = e;
            }
        }
        #endregion

        #region Nested

        /// <summary>
        /// Selects which Halfwaves statistic _GetMedian returns.
        /// </summary>
        private enum _Mode
        {
            Amplitude,
            Duration,
            Slope,
            Ratio
        }
        #endregion
    }
}
