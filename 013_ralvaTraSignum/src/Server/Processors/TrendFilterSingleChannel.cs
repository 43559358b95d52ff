/*
 * Filters a series with IIR stages only: an elliptic low-pass, a Bessel high-pass and the base
 * class's notch. They run in place, one after another, on a copy of the input. Filters are
 * regenerated when the sampling rate changes. Each stage runs only if it was initialized, so a
 * band with no lower edge just skips the high-pass.
 */
using ralvaTra.Signum.Data.Packets;
using Toolbox.PellaNix.SignalProc;

namespace ralvaTra.Signum.Server.Processors
{
    public class TrendFilterSingleChannel : FilterSingleChannel
    {
        private Iir64f _iirLowPass;
        public TrendFilterSingleChannel()
        {
            // The FIR sampling-frequency threshold is set to the largest int, which any sampling
            // rate stays below.
            _minimumFIRFilterSamplingFrequency = int.MaxValue;
            _iirLowPass = new Iir64f();
        }

        public override void FilterSerie(DataSerie serieIn, DataSerie serieOut)
        {
            try
            {
                // Initialization also runs when _fir is null, so the first call sets up the
                // filters even if the rate already matches.
                if (_samplingRate != serieIn.SamplingRate || _fir == null)
                {
                    _samplingRate = serieIn.SamplingRate;
                    _Initialize();
                }
                // After the input is copied, filtering works in place on serieOut, leaving serieIn
                // unchanged; the order is high-pass, then low-pass, then notch.
                System.Array.Copy(serieIn.Samples, serieOut.Samples, serieIn.Count);
                if(_iirHighPass.Initialized)
                {
                    _iirHighPass.Filter(serieOut.Samples, serieIn.Count);
                }
                if(_iirLowPass.Initialized)
                {
                    _iirLowPass.Filter(serieOut.Samples, serieOut.Count);
                }
                if (_iirNotch.Initialized)
                {
                    _iirNotch.Filter(serieOut.Samples, serieIn.Count);
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        protected override void _ConstructFilterObjects()
        {
            base._ConstructFilterObjects();
            // The low-pass is disposed and recreated along with the other filter objects, so each
            // rebuild starts from a fresh, uninitialized low-pass.
            if (_iirLowPass != null)
            {
                _iirLowPass.Dispose();
                _iirLowPass = null;
            }
            _iirLowPass = new Iir64f();
        }
        
        protected override void _GenerateLowPass(double upper, int firtaps)
        {
            _iirLowPass.GenLowPass(upper, 0.5, 7, IIRFilterType.Elliptic);
        }

        protected override void _GenerateBandPass(double lower, double upper, int firtaps)
        {
           // Band-pass is the low-pass and high-pass stages in series; with lower at 0 or below,
           // only the low-pass is generated.
           _GenerateLowPass(upper, firtaps);
            _GenerateHighPass(lower, firtaps);
        }

        protected override void _GenerateHighPass(double lower, int firtaps)
        {
            if (lower > 0)
            {
                _iirHighPass.GenHighPass(lower, 0, 2, IIRFilterType.Bessel );
            }
        }
    }
}
