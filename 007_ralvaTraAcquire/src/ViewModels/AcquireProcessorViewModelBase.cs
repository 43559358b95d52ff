/*
 * Base class for Acquire view models that also process info packets. The base processor is built
 * with info packets on, and the MainViewModel reference is kept for subclasses.
 */
using System.ComponentModel;

using ralvaTra.Signum.Server.Processors;

namespace ralvaTra.Acquire.ViewModels
{
    public abstract class AcquireProcessorViewModelBase : AInfoPacketProcessor, INotifyPropertyChanged
    {
        public MainViewModel MainViewModel
        {
            get;
            set;
        }

        public AcquireProcessorViewModelBase(MainViewModel main) : base(useInfoPackets: true)
        {
            MainViewModel = main;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no listener is attached.
        /// </summary>
        protected void _SendPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
