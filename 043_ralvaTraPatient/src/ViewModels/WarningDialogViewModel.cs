/*
 * Backs a warning dialog whose confirmation is enabled only while the typed text matches a phrase
 * fixed at construction. Writing CurrentText recomputes IsEnabled with a case-insensitive
 * comparison, so "delete" unlocks a dialog built with "DELETE". The header, content and info
 * strings are plain notifying properties that the caller sets.
 */
using System;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels
{
    public class WarningDialogViewModel : ViewModelBase
    {
        public WarningDialogViewModel(string validText)
        {
            _validText = validText;
        }

        private String _warningInfoString;
        private String _currentText;
        private bool _isEnabled;
        private string _warningMessageHeader;
        private string _warningMessageContent;
        /// <summary>
        /// Set only in the constructor; if it is null, only a null CurrentText matches it.
        /// </summary>
        private string _validText { get; }

        public String WarningInfoString
        {
            get { return _warningInfoString; }
            set
            {
                _warningInfoString = value;
                _SendPropertyChanged("WarningInfoString");
            }
        }

        public String CurrentText
        {
            get { return _currentText; }
            set
            {
                _currentText = value;
                _SendPropertyChanged("CurrentText");
                // IsEnabled starts false and changes only here, so the dialog stays disabled until
                // CurrentText is first written.
                this.IsEnabled = string.Equals(_currentText, _validText, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                _SendPropertyChanged("IsEnabled");
            }
        }

        public String WarningMessageHeader
        {
            get
            {
                return _warningMessageHeader;
            }
            set
            {
                _warningMessageHeader = value;
                _SendPropertyChanged("WarningMessageHeader");
            }
        }

        public String WarningMessageContent
        {
            get
            {
                return _warningMessageContent;
            }
            set
            {
                _warningMessageContent = value;
                _SendPropertyChanged("WarningMessageContent");
            }
        }
    }
}
