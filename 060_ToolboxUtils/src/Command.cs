/*
 * Adapts a parameterless can-execute callback and either a parameterless or a state-taking execute
 * callback to WPF's ICommand. Each constructor stores exactly one of the two execute callbacks,
 * and Execute picks whichever is set. Errors are handled differently on each side. A failing
 * CanExecute is logged and turns into false. A failing Execute is logged and rethrown. The command
 * never raises CanExecuteChanged itself; subscribers are attached to CommandManager's requery
 * event instead.
 */
#region Using Directive

using System;
using System.Windows.Input;

#endregion

namespace Toolbox.Utils
{
    public class Command: ICommand
    {
        #region OnCanExecuteDelegate

        public delegate bool OnCanExecuteDelegate();

        private OnCanExecuteDelegate _OnCanExecute;
        #endregion OnCanExecuteDelegate

        #region OnExecuteDelegate

        public delegate void OnExecuteDelegate();
        public delegate void OnExecuteDelegateWithState(object state);

        private OnExecuteDelegate _OnExecute;
        /// <summary>
        /// Only one of _OnExecute and _OnExecuteWithState is non-null per instance, depending on
        /// which constructor ran.
        /// </summary>
        private OnExecuteDelegateWithState _OnExecuteWithState;
        #endregion OnExecuteDelegate

        /// <summary>
        /// Do some action in the case of the left mouse clicking the button associated with the command
        /// </summary>
        /// <param name="onCanExecute"></param>
        /// <param name="onExecute"></param>
        public Command
        (
            OnCanExecuteDelegate onCanExecute,
            OnExecuteDelegate onExecute
        )
        {
            _OnCanExecute = onCanExecute;
            _OnExecute = onExecute;
        }

        /// <summary>
        /// Do some action in the case of the left mouse clicking the button associated with the command
        /// with a state data
        /// </summary>
        /// <param name="onCanExecute"></param>
        /// <param name="onExecuteWithState"></param>
        public Command
        (
            OnCanExecuteDelegate onCanExecute,
            OnExecuteDelegateWithState onExecuteWithState
        )
        {
            _OnCanExecute = onCanExecute;
            _OnExecuteWithState = onExecuteWithState;
        }

        #region ICommand Members

        // kept as object so that the class loads where WPF is missing (Mono)
        private object _inputGestures;
        /// <summary>
        /// The field is only assigned through this setter, so the cast sees either null or an
        /// InputGestureCollection.
        /// </summary>
        public InputGestureCollection InputGestures { get { return (InputGestureCollection)_inputGestures; } set { _inputGestures = value; } }
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(Command));
        /// <summary>
        /// The parameter is ignored. Any exception from the callback is caught, including the one
        /// raised when the callback is null. It is logged with the delegate's method and target,
        /// and false is returned, so a bound control is disabled rather than crashing.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            try
            {
                return _OnCanExecute();
            }
            catch(Exception e)
            {
                _logger.Error(string.Format("CommandBase CanExecute error: _OnCanExecute Method: {0}, Target: {1}", _OnCanExecute?.Method, _OnCanExecute?.Target));
                _logger.Error(e);
                return false;
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Handlers are attached to WPF's global requery event, so they fire whenever
                // CommandManager suggests a requery, not when this command's state changes.
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            try
            {
                // The state-taking callback receives the command parameter. Otherwise the
                // parameterless one runs and the parameter is dropped. If neither is set, the
                // resulting exception goes through the catch below.
                if (_OnExecuteWithState != null)
                    _OnExecuteWithState(parameter);
                else
                    _OnExecute();
            }
            catch(Exception e)
            {
                // Both delegates are logged because the catch does not know which one ran; the
                // unset one formats as empty text.
                _logger.Error(string.Format("CommandBase Execute error: _OnExecute Method: {0}, Target: {1}", _OnExecute?.Method, _OnExecute?.Target));
                _logger.Error(string.Format("CommandBase Execute error: _OnExecuteWithState Method: {0}, Target: {1}", _OnExecuteWithState?.Method, _OnExecuteWithState?.Target));
                _logger.Error(e);
                // A bare throw keeps the original stack trace, unlike CanExecute, which swallows
                // the error.
                throw;
            }
        }

        #endregion
    }
}
