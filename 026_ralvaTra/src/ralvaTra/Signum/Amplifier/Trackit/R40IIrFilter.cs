using Toolbox.PellaNix.SignalProc;

namespace ralvaTra.Signum.Amplifier.Trackit
{
    /// <summary>
    /// The R40's per-channel highpass: an IIR filter run one sample at a time, its delay line kept between samples.
    /// </summary>
    internal class R40IIrFilter : Iir64f
    {
        private readonly double[] _sample = new double[1];

        public double SamplingRate { get; private set; }

        public void SetSamplingRate(double samplingRate)
        {
            SamplingRate = samplingRate;
        }

        public double Filter(double value)
        {
            _sample[0] = value;
            Filter(_sample);
            return _sample[0];
        }
    }
}
