using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Signum.Amplifier
{
    /// <summary>
    /// A <see cref="SamplingRate"/> with the name lists and combo boxes show (as Acquire's SamplingRateViewModel).
    /// </summary>
    public class SamplingRateViewModel : ViewModelBase
    {
        public SamplingRateViewModel(string name, SamplingRate value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Name is the value with a " Hz" suffix.
        /// </summary>
        public SamplingRateViewModel(SamplingRate value)
            : this(string.Format("{0:0.####} Hz", value), value)
        {
        }

        public string Name { get; private set; }

        public SamplingRate Value { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
