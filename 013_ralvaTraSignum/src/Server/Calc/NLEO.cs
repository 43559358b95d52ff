using ralvaTra.Signum.Data;
using Toolbox.PellaNix.SignalProc;

namespace ralvaTra.Signum.Server.Calc
{
    /// <summary>
    /// Non-linear energy operator of a filtered signal, one sample at a time:
    /// psi(n) = y(n-1)^2 - y(n) * y(n-2), y being the input after the given filter.
    /// </summary>
    public class NLEO
    {
        private readonly Iir64f _filter;
        private double _y1;
        private double _y2;

        public NLEO(SamplingRate samplingRate, Iir64f filter)
        {
            _filter = filter;
        }

        public double Add(double sample)
        {
            double y = _filter.Filter(sample);
            double energy = _y1 * _y1 - y * _y2;
            _y2 = _y1;
            _y1 = y;
            return energy;
        }
    }
}
