/*
 * Backs an input for an event value that is either picked from a list of names or typed as a
 * number within the event type's bounds. The constructor copies the list names, sets the starting
 * value to the type's default number or the first name, and builds the header prompt. Each typed
 * assignment is validated. Failures are stored per property and reported through the data error
 * interface so bindings can show them, and rejected text is not kept. ParsedNumericalValue turns
 * the stored text back into a number and falls back to the type's default.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using ralvaTra.Signum.Data;
using Toolbox.Utils;
using System.ComponentModel;
using System.Globalization;

namespace ralvaTra.Signum.ViewModels
{
    public class NumericalEventsViewModel : NotifyPropertyChanged, INotifyDataErrorInfo
    {
        #region Private variables...........................................
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
        private string _eventValue;
        #endregion

        #region Public Properties............................................

        public EventType EventType { get; set; }
        public List<string> Enumerations { get; set; }
        public string EventValue
        {
            get { return _eventValue; }
            set
            {
                // Returning early on an equal value avoids revalidating and re-raising errors for
                // the same text.
                if (_eventValue == value)
                    return;

                // Enumeration values are stored without checks. Numeric text is stored only if it
                // validates. The notification is raised even when the text was rejected.
                if (EventType.IsEnumeration)
                    _eventValue = value;
                else if (ValidateNumericalValue(value))
                    _eventValue = value;

                _OnSendPropertyChanged("EventValue");
            }
        }
        public string Annotation { get; set; }
        public string Header { get; set; }
        public double ParsedNumericalValue
        {
            get
            {
                double val;
                // Text that doesn't parse in the current culture, such as a non-numeric
                // enumeration name or null, yields EventType.DefaultValue.
                if (Double.TryParse(EventValue, NumberStyles.Float, CultureInfo.CurrentCulture, out val))
                    return val;
                else
                    return EventType.DefaultValue;
            }
        }
        public bool HasErrors
        {
            get
            {
                return _errors.Count > 0;
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        #endregion

        #region Constructor...................................................
        public NumericalEventsViewModel(EventType eventType)
        {
            EventType = eventType;
            if (eventType.Enumerations != null)
            {
                Enumerations = new List<string>(eventType.Enumerations.
                    Select(x => x.Name));
                _OnSendPropertyChanged("Enumerations");
            }

            // The default number goes through the same validation, so a default outside
            // NumericalMin..NumericalMax is not stored and leaves an error. Enumeration types need
            // a non-null enumeration list here, because FirstOrDefault is called on Enumerations.
            if (!eventType.IsEnumeration)
                EventValue = eventType.DefaultValue.ToString();
            else
                EventValue = Enumerations.FirstOrDefault();

            Header = _PopulateHeader();
        }
        #endregion

        #region INotifyDataErrorInfo Members.................................
        public IEnumerable GetErrors(string propertyName)
        {
            // Properties with no recorded errors give null rather than an empty sequence.
            if (_errors.ContainsKey(propertyName))
                return _errors[propertyName];
            return null;
        }

        private bool ValidateNumericalValue(string number)
        {
            // Old errors are cleared first, so at most one message is held for EventValue at a
            // time.
            ClearErrors("EventValue");
            var valid = true;
            // Empty or whitespace text is rejected without adding an error message.
            if (string.IsNullOrWhiteSpace(number))
                valid = false;
            else
            {
                double val;
                if (!double.TryParse(number, NumberStyles.Float, CultureInfo.CurrentCulture, out val))
                {
                    AddError("EventValue", "Invalid number format.");
                    valid = false;
                }
                else if (val < EventType.NumericalMin || val > EventType.NumericalMax)
                {
                    AddError("EventValue", $"Value must be between {EventType.NumericalMin} and {EventType.NumericalMax}.");
                    valid = false;
                }
            }
            _SendPropertyChanged("HasErrors");

            return valid;
        }

        private string _PopulateHeader()
        {
            var header = "";
            // Both enumeration kinds get the list prompt. Every other kind gets the range prompt
            // filled with min and max.
            if (EventType.NumericalType == NumericalType.Enumeration ||
                EventType.NumericalType == NumericalType.Enumeration_No_Commentary)
                header = Localization.Strings.EnumerationsString;
            else
                header = string.Format(Localization.Strings.PleaseEnterValueBetweenString,
                    EventType.NumericalMin, EventType.NumericalMax);

            return header;
        }

        private void AddError(string propertyName, string error)
        {
            // Creates the list on the first error for a property, then appends and tells listeners
            // which property changed.
            if (!_errors.ContainsKey(propertyName))
                _errors[propertyName] = new List<string>();
            _errors[propertyName].Add(error);
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        private void ClearErrors(string propertyName)
        {
            // Listeners are notified only when there were errors to remove.
            if (_errors.ContainsKey(propertyName))
            {
                _errors.Remove(propertyName);
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
