/*
 * Gates the OK command on CanOk. ExecuteOk then either changes the logged-in user's own password
 * through ChangePassword(old, new) or overwrites another user's password through
 * ResetPassword(UserId, new). Outcomes reach the view only as property-change notifications
 * ("ChangePassword", "ResetPassword", PasswordSuccessfullyChanged, UserCancelledChanged) and as
 * State.Error, not as return values.
 */
using System;
using ralvaTra.Patient.Data;
using Toolbox.Utils;

namespace ralvaTra.Patient.ViewModels.Admin
{
    /// <summary>
    /// The reset-password dialog of the user administration: the new password for UserId, set on
    /// the server by ExecuteOk unless DoNotChangePasswordBeforeDialogIsClosed (then the caller sets
    /// it after the dialog, e.g. for a user not yet inserted). With OldPassword given (and no
    /// UserId) it is the logged-in user changing their own password.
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

        public string ConfirmNewPassword { get; set; }

        public string OldPassword { get; set; }

        private bool _passwordSuccessfullyChanged;
        public bool PasswordSuccessfullyChanged
        {
            get { return _passwordSuccessfullyChanged; }
            set { _passwordSuccessfullyChanged = value; _SendPropertyChanged("PasswordSuccessfullyChanged"); }
        }

        private bool _userCancelledChanged;
        public bool UserCancelledChanged
        {
            get { return _userCancelledChanged; }
            set { _userCancelledChanged = value; _SendPropertyChanged("UserCancelledChanged"); }
        }

        public bool CanOk()
        {
            // Example: with UserId empty, OldPassword "old", NewPassword "Abc1" and
            // ConfirmNewPassword "abc1", this gives false because the strings are compared
            // exactly, case included; with a matching confirmation it gives true.
            return (UserId != Guid.Empty || !string.IsNullOrEmpty(OldPassword)) && !string.IsNullOrEmpty(NewPassword) && NewPassword == ConfirmNewPassword;
        }

        public void ExecuteOk()
        {
            // Cleared before the early return, so a caller who sets the password itself after the
            // dialog still sees OK rather than cancel.
            DialogWasCancelled = false;
            if (DoNotChangePasswordBeforeDialogIsClosed)
                return;
            try
            {
                if (UserId == Guid.Empty)
                {
                    // A false result sets no flag and no error, so PasswordSuccessfullyChanged
                    // keeps its previous value.
                    if (_PatientDataSource.ChangePassword(OldPassword, NewPassword))
                    {
                        _SendPropertyChanged("ChangePassword");
                        PasswordSuccessfullyChanged = true;
                    }
                    return;
                }
                // The reset path raises only the "ResetPassword" notification;
                // PasswordSuccessfullyChanged is not set.
                _PatientDataSource.ResetPassword(UserId, NewPassword);
                _SendPropertyChanged("ResetPassword");
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }

        public void ExecuteCancel()
        {
            DialogWasCancelled = true;
            UserCancelledChanged = true;
        }
    }
}
