/*
 * Adapts two callbacks that both take the command parameter to WPF's ICommand, passing the
 * parameter through unchanged. Unlike Command, both CanExecute and Execute log any exception and
 * then rethrow it. Change notifications come from CommandManager.RequerySuggested, not from this
 * class.
 */
#region Using Directive

using System;
using System.Windows.Input;

#endregion

namespace Toolbox.Utils
{
    public class CommandParam: ICommand
    {
        #region OnCanExecuteParamDelegate

        public delegate bool OnCanExecuteParamDelegate(object parameter);

        private OnCanExecuteParamDelegate _OnCanExecute;
        #endregion OnCanExecuteParamDelegate

        #region OnExecuteParamDelegate

        public delegate void OnExecuteParamDelegate(object parameter);

        private OnExecuteParamDelegate _OnExecute;
        #endregion OnExecuteParamDelegate

        /// <summary>
        /// Do some action in the case of the left mouse clicking the button associated with the command
        /// </summary>
        /// <param name="onCanExecute"></param>
        /// <param name="onExecute"></param>
        public CommandParam
        (
            OnCanExecuteParamDelegate onCanExecute,
            OnExecuteParamDelegate onExecute
        )
        {
            _OnCanExecute = onCanExecute;
            _OnExecute = onExecute;
        }

        #region ICommand Members

        public InputGestureCollection InputGestures { get; set; }
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(CommandParam));
        public bool CanExecute(object parameter)
        {
            try
            {
                // An exception here, including one from a null callback, is rethrown to the WPF
                // caller rather than being turned into false.
                return _OnCanExecute(parameter);
            }
            catch(Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Forwarded to WPF's global requery event; this class never raises it directly.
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
                // The parameter passes through untouched; failures are logged, then rethrown with
                // their original stack trace.
                _OnExecute(parameter);
            }
            catch(Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        #endregion
    }
}
