using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Toolbox.Utils.Interfaces;

namespace Toolbox.Utils.SysTrayWindow.ViewModels
{
    /// <summary>
    /// View model of a program that lives in the system tray with a console window: each message
    /// set to ConsoleText is added as a new line, the tray tool tip shows ToolTipText, and Exit
    /// ends the application.
    /// </summary>
    public abstract class SysTrayWindowViewModelBase : ViewModelBase, IConsoleViewModel
    {
        private readonly StringBuilder _console = new StringBuilder();
        private string _toolTipText;

        protected SysTrayWindowViewModelBase()
        {
            ExitCommand = new Command(() => true, _ExecuteExit);
        }

        public ICommand ExitCommand { get; private set; }

        public string ConsoleText
        {
            get { lock (_console) return _console.ToString(); }
            set
            {
                lock (_console)
                {
                    _console.AppendLine(value);
                }
                _SendPropertyChanged("ConsoleText");
            }
        }

        public void ClearConsole()
        {
            lock (_console)
            {
                _console.Clear();
            }
            _SendPropertyChanged("ConsoleText");
        }

        public string ToolTipText
        {
            get { return _toolTipText; }
            set
            {
                _toolTipText = value;
                _SendPropertyChanged("ToolTipText");
            }
        }

        public abstract string ToolTipImagePath { get; }

        /// <summary>
        /// Image shown in the window, from the subclass.
        /// </summary>
        public string ImagePath
        {
            get { return _GetImagePath(); }
        }

        protected abstract string _GetImagePath();

        protected virtual void _ExecuteExit()
        {
            Application.Current?.Shutdown();
        }
    }
}
