/*
 * Wraps a patient for an add-patient dialog and exposes a SaveCommand whose availability depends
 * on the patient having a usable Id.
 */
using ralvaTra.Patient.Data;
using Unity;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels
{

    public class AddPatientDialogViewModel : ViewModelBase
    {
        #region [Properties]
        public Data.Patient Patient { get; set; }

        public Command SaveCommand { get; set; }

        #endregion//[Properties]

        #region [Constructors]

        public AddPatientDialogViewModel(Data.Patient patient)
        {
            Patient = patient;

            SaveCommand = new Command(OnCanExecute,OnExecute);
        }

        #endregion //[Constructors]

        #region [Methods]

        private void OnExecute()
        {
        }

        private bool OnCanExecute()
        {
            // Enabled only with a patient whose Id has non-whitespace text; for example Id "  " or
            // null keeps Save disabled.
            return (Patient != null) && (! string.IsNullOrWhiteSpace(Patient.Id));
        }

        #endregion//[Methods]

    }
}
