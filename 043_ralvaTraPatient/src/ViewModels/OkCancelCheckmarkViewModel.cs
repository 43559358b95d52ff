/*
 * Holds the state of a small confirm dialog: caption, text, size, one checkbox with its label and
 * enabled state, and whether OK may be pressed. The constructor fills each property through its
 * setter, so each one raises a change notification right away. Pressing OK only sets PressedOK to
 * true, and Cancel changes nothing, so PressedOK stays false unless OK ran.
 */
using System;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.ViewModels {
    public class OkCancelCheckmarkViewModel : NotifyPropertyChanged {
        private bool _pressedOK;
        private bool _checkboxIsEnabled;
        private string _caption;
        private string _text;
        private double _height;
        private double _width;
        private bool _isChecked;
        private string _checkboxContent;
        private bool _canPressOK;

        public OkCancelCheckmarkViewModel(
            string inCaption = "Caption",
            string inText = "Text",
            double inHeight = Double.NaN,
            double inWidth = Double.NaN,
            bool inIsChecked = false,
            string inCheckBoxContent = "Checkbox",
            bool inCanPressOK = true,
            bool inIsCheckboxEnabled = true
            )
        {
            Caption = inCaption;
            Text = inText;
            Height = inHeight;
            Width = inWidth;
            IsChecked = inIsChecked;
            CheckBoxContent = inCheckBoxContent;
            CanPressOK = inCanPressOK;
            CheckboxIsEnabled = inIsCheckboxEnabled;
        }


        public bool PressedOK {
            get { return _pressedOK; }
            set {
                _pressedOK = value;
                _SendPropertyChanged(nameof(PressedOK));
            }
        }

        public bool CheckboxIsEnabled
        {
            get { return _checkboxIsEnabled; }
            set
            {
                _checkboxIsEnabled = value;
                _SendPropertyChanged(nameof(CheckboxIsEnabled));
            }
        }

        public string Caption {
            get { return _caption; }
            set {
                _caption = value;
                _SendPropertyChanged(nameof(Caption));
            }
        }

        public string Text {
            get { return _text; }
            set {
                _text = value;
                _SendPropertyChanged(nameof(Text));
            }
        }

        public Double Height {
            get { return _height; }
            set {
                _height = value;
                _SendPropertyChanged(nameof(Height));
            }
        }

        public Double Width {
            get { return _width; }
            set {
                _width = value;
                _SendPropertyChanged(nameof(Width));
            }
        }

        public bool IsChecked {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                _SendPropertyChanged(nameof(IsChecked));
            }
        }

        public string CheckBoxContent
        {
            get { return _checkboxContent; }
            set
            {
                _checkboxContent = value;
                _SendPropertyChanged(nameof(CheckBoxContent));
            }
        }

        public bool CanPressOK
        {
            get { return _canPressOK; }
            set
            {
                _canPressOK = value;
                _SendPropertyChanged(nameof(CanPressOK));
            }
        }


        #region Commands

        /// <summary>
        /// A new Command is created on every read of this property, and its CanExecute reads
        /// CanPressOK when queried, so it follows later changes to that property.
        /// </summary>
        public Command OkButtonCommand {
            get { return new Command(_CanOkButton, _ExecuteOkButton); }
        }

        private bool _CanOkButton() {
            return CanPressOK;
        }

        private void _ExecuteOkButton() {
            // The only effect of OK; the dialog outcome is read from this flag together with
            // IsChecked.
            PressedOK = true;
        }

        public Command CancelButtonCommand
        {
            // Also rebuilt on every read; it can always execute.
            get { return new Command(_CanCancel, _ExecuteCancel); }
        }
        private bool _CanCancel()
        {
            return true;
        }

        /// <summary>
        /// Intentionally empty: cancelling leaves every property, including PressedOK and
        /// IsChecked, as it was.
        /// </summary>
        private void _ExecuteCancel()
        {
        }
        #endregion
    }
}
