using System;
using Toolbox.Utils;

namespace ralvaTra.Signum.ViewModels
{
    /// <summary>
    /// Dialog state for a question with OK and Cancel (shown through the OkCancelControl view);
    /// PressedOK tells the caller the answer after the dialog closed.
    /// </summary>
    public class OkCancelControlViewModel : NotifyPropertyChanged
    {
        public OkCancelControlViewModel(string text, double height = Double.NaN, double width = Double.NaN, bool isWarning = false)
        {
            Text = text;
            Height = height;
            Width = width;
            IsWarning = isWarning;
            OkCommand = new Command(() => true, () => PressedOK = true);
            CancelCommand = new Command(() => true, () => PressedOK = false);
        }

        public string Text { get; private set; }

        public double Height { get; private set; }

        public double Width { get; private set; }

        public bool IsWarning { get; private set; }

        public bool PressedOK { get; set; }

        public Command OkCommand { get; private set; }

        public Command CancelCommand { get; private set; }
    }

    /// <summary>
    /// The reader's main window, registered as a service by the reader application.
    /// </summary>
    public interface IMainWindow
    {
    }
}
