/*
 * Holds the user administration filter text, stored in lower case so that matching against it can
 * ignore letter case.
 */
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels.Admin
{
    public class UserAdminFilterViewModel : ViewModelBase
    {
        private string _filterText;

        public string FilterText
        {
            get
            {
                return _filterText;
            }

            set
            {
                if (value != null)
                {
                    // ToLower uses the current culture; for example, "Smith" is stored as "smith".
                    // Null stays null.
                    _filterText = value.ToLower();
                }
                else
                {
                    _filterText = value;
                }

                _SendPropertyChanged("FilterText");
            }
        }
    }
}
