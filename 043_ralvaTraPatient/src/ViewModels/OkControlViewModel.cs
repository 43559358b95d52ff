using System;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels {
    /// <summary>
    /// Dialog state for a message with a single OK button (shown through the OkControl view).
    /// </summary>
    public class OkControlViewModel : NotifyPropertyChanged {
        public OkControlViewModel(string text, double height = Double.NaN, double width = Double.NaN) {
            Text = text;
            Height = height;
            Width = width;
        }

        public string Text { get; private set; }

        public double Height { get; private set; }

        public double Width { get; private set; }
    }
}
