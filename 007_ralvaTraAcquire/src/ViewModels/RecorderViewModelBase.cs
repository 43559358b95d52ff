/*
 * Base for view models that work with the recorder. It keeps the proxy it was given and subscribes
 * to the proxy's property changes, so derived classes can react by overriding the handler.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ralvaTra.Acquire.ViewModels.Logics;

namespace ralvaTra.Acquire.ViewModels
{
    public class RecorderViewModelBase : AcquireViewModelBase
    {
        readonly RecorderProxy _recorderProxy;
        public RecorderProxy RecorderProxy => _recorderProxy;

        public RecorderViewModelBase(MainViewModel main, RecorderProxy recorder) : base(main)
        {
            _recorderProxy = recorder;
            _recorderProxy.PropertyChanged += _OnRecorderProxyPropertyChanged;
        }

        /// <summary>
        /// Does nothing by default, so subclasses override it only when they need recorder updates.
        /// </summary>
        protected virtual void _OnRecorderProxyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
