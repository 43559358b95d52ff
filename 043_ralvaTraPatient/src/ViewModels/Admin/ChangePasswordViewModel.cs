using System;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels.Admin
{
    /// <summary>
    /// The reset-password dialog of the user administration: the new password for UserId, set on
    /// the server by ExecuteOk unless DoNotChangePasswordBeforeDialogIsClosed (then the caller sets
    /// it after the dialog, e.g. for a user not yet inserted).
    /// </summary>
    public class ChangePasswordViewModel : PatientViewModelBase
    {
        public ChangePasswordViewModel(IPatientData source, PatientStateManager state) : base(source, state, true)
        {
            OkCommand = new Command(CanOk, ExecuteOk);
            CancelCommand = new Command(() => true, ExecuteCancel);
        }

        public Command OkCommand { get; private set; }
        public Command CancelCommand { get; private set; }

        public Guid UserId { get; set; }

        public bool DoNotChangePasswordBeforeDialogIsClosed { get; set; }

        public bool DialogWasCancelled { get; private set; }

        public string NewPassword { get; set; }

        public string ConfirmPassword { get; set; }

        public bool CanOk()
        {
            return UserId != Guid.Empty && !string.IsNullOrEmpty(NewPassword) && NewPassword == ConfirmPassword;
        }

        public void ExecuteOk()
        {
            DialogWasCancelled = false;
            if (DoNotChangePasswordBeforeDialogIsClosed)
                return;
            try
            {
                _PatientDataSource.ResetPassword(UserId, NewPassword);
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }

        public void ExecuteCancel()
        {
            DialogWasCancelled = true;
        }
    }
}
