using ralvaTra.Signum.Data;
using Toolbox.Utils;

namespace ralvaTra.Acquire.ViewModels
{
    /// <summary>
    /// ViewModel class for <see cref="SamplingRate"/>
    /// </summary>
    public class SamplingRateViewModel : ViewModelBase
    {
        private string _name;
        private SamplingRate _value;

        /// <summary>
        /// Name of <see cref="SamplingRate"/>
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                _SendPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Value of <see cref="SamplingRate"/>
        /// </summary>
        public SamplingRate Value
        {
            get { return _value; }
            set
            {
                _value = value;
                _SendPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Creates an instance of <see cref="SamplingRateViewModel"/>
        /// </summary>
        /// <param name="name">Name of sampling rate.<see cref="Name"/></param>
        /// <param name="value">Value of sampling rate<see cref="Value"/></param>
        public SamplingRateViewModel(string name, SamplingRate value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Creates an instance of <see cref="SamplingRateViewModel"/>
        /// </summary>
        /// <param name="value">A <see cref="SamplingRate"/> value. 
        /// <see cref="Name"/> will be set to <c>value</c> with " Hz" suffix.</param>
        public SamplingRateViewModel(SamplingRate value)
            : this(string.Format("{0:0.####} Hz", value), value)
        {

        }

        /// <summary>
        /// Returns <see cref="Name"/>
        /// </summary>
        /// <returns><see cref="Name"/></returns>
        public override string ToString()
        {
            // Lists and combo boxes without a template show the name.
            return this.Name;
        }
    }
}
