/*
 * Holds the state of a warning dialog where the user must type a given text before going on. The
 * text to match is fixed at construction. Each change to CurrentText recomputes IsEnabled, so the
 * bound control is enabled only while the typed text matches. The header and content strings are
 * plain notifying properties set from outside.
 */
using System;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels
{
    public class FetchWarningDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// validText is kept unchanged for the life of the dialog and is the only value that
        /// enables it.
        /// </summary>
        public FetchWarningDialogViewModel(string validText)
        {
            _validText = validText;
        }

        private string _validText { get; }

        /// <summary>
        /// The info text is fetched through _LoadString on each read, using a fixed resource key.
        /// </summary>
        public string WarningInfoString => _LoadString("FetchWarningDialogInfoString");

        private string _currentText;
        public string CurrentText
        {
            get { return _currentText; }
            set
            {
                _currentText = value;
                _SendPropertyChanged("CurrentText");
                // The comparison ignores case and culture, so "Yes", "YES" and "yes" all match a
                // valid text of "yes". A null CurrentText matches only a null valid text.
                IsEnabled = string.Equals(_currentText, _validText, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                _SendPropertyChanged("IsEnabled");
            }
        }

        private string warningMessageHeader;
        public string WarningMessageHeader
        {
            get { return warningMessageHeader; }
            set
            {
                warningMessageHeader = value;
                _SendPropertyChanged("WarningMessageHeader");
            }
        }

        private string warningMessageContent;
        public string WarningMessageContent
        {
            get { return warningMessageContent; }
            set
            {
                warningMessageContent = value;
                _SendPropertyChanged("WarningMessageContent");
            }
        }
    }
}
