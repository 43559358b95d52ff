/*
 * Console text model backed by a ring buffer: assigning ConsoleText appends lines instead of
 * replacing them, reading it returns the retained lines oldest first, and both clearing and
 * appending raise a change notification for ConsoleText.
 */
using System;
using System.Configuration;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Server.ViewModels
{
    public class ConsoleViewModel : ViewModelBase, IConsoleViewModel
    {
        private readonly int MaxNoLines;
        private ArrayBuffer<string> _buffer;

        public ConsoleViewModel()
        {
            // A missing or non-numeric MaxNoLines leaves 0, and with 0 or a negative value the
            // buffer uses its default capacity.
            int.TryParse(ConfigurationManager.AppSettings["MaxNoLines"], out MaxNoLines);
            _buffer = MaxNoLines > 0 ? new ArrayBuffer<string>(MaxNoLines) : new ArrayBuffer<string>();
        }

        public void ClearConsole()
        {
            _buffer.Clear();
            _SendPropertyChanged("ConsoleText");
        }

        public string ConsoleText
        {
            get { return _buffer.ToString(); }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
     
                // Splitting is on '\n' only, so a '\r' stays on the line; a two-line message takes
                // two slots.
                foreach (var line in value.Split(new[] { '\n' }))
                {
                    _buffer.Append(line);
                }
                _SendPropertyChanged("ConsoleText");
            }
        }
    }
}
