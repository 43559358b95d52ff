/*
 * All six numeric properties read and write one lazily fetched PasswordPolicyParameters object,
 * and their setters change only that cached object. The stored string moves through the object's
 * Value property: in when it is fetched, out in ExecuteSave. _Reload drops the cache and raises a
 * notification for each property, so bound views read again through the getter, which fetches
 * anew.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels.Admin
{
    /// <summary>
    /// Edits the password policy, kept as the serialized PasswordPolicyParameters in the Value of
    /// the parameter keyed Parameters.PasswordPolicyString. The policy is read when first shown and
    /// after each login; Save writes it, Cancel reads it again. Editing is off on bedside stations.
    /// </summary>
    public class PasswordPolicyViewModel : PatientViewModelBase
    {
        /// <summary>
        /// Null means not read yet; _Reload sets it back to null to force a new read.
        /// </summary>
        private PasswordPolicyParameters _policy;

        public Command SaveCommand { get; private set; }
        public Command CancelCommand { get; private set; }

        public PasswordPolicyViewModel(IPatientData source, PatientStateManager state) : base(source, state, true)
        {
            SaveCommand = new Command(CanSave, ExecuteSave);
            // Cancel is gated by CanSave too, so discarding edits is disabled wherever saving is.
            CancelCommand = new Command(CanSave, ExecuteCancel);
        }

        /// <summary>
        /// The stored policy; a missing or unreadable parameter gives the defaults.
        /// </summary>
        private PasswordPolicyParameters _Policy
        {
            get
            {
                if (_policy == null)
                {
                    string value = null;
                    try
                    {
                        value = _PatientDataSource.GetParameterValue(Parameters.PasswordPolicyString);
                    }
                    catch (Exception ex)
                    {
                        // After a failure the object is still built and cached, so no new fetch
                        // happens until _Reload clears it.
                        State.Error = ex;
                    }
                    _policy = new PasswordPolicyParameters { Value = value };
                }
                return _policy;
            }
        }

        public int MinimumNumberOfCharacters
        {
            get { return _Policy.MinimumNumberOfCharacters; }
            // Changes only the cached object; nothing reaches the server until ExecuteSave.
            set { _Policy.MinimumNumberOfCharacters = value; _SendPropertyChanged("MinimumNumberOfCharacters"); }
        }

        public int MinimumNumberOfNumericalDigits
        {
            get { return _Policy.MinimumNumberOfNumericalDigits; }
            set { _Policy.MinimumNumberOfNumericalDigits = value; _SendPropertyChanged("MinimumNumberOfNumericalDigits"); }
        }

        public int MinimumNumberOfCapitalLetters
        {
            get { return _Policy.MinimumNumberOfCapitalLetters; }
            set { _Policy.MinimumNumberOfCapitalLetters = value; _SendPropertyChanged("MinimumNumberOfCapitalLetters"); }
        }

        public int MinimumNumberOfSpecialCharacters
        {
            get { return _Policy.MinimumNumberOfSpecialCharacters; }
            set { _Policy.MinimumNumberOfSpecialCharacters = value; _SendPropertyChanged("MinimumNumberOfSpecialCharacters"); }
        }

        public int MaximumPasswordAgeInDays
        {
            get { return _Policy.MaximumPasswordAgeInDays; }
            set { _Policy.MaximumPasswordAgeInDays = value; _SendPropertyChanged("MaximumPasswordAgeInDays"); }
        }

        public int NumberOfWrongPasswordEntries
        {
            get { return _Policy.NumberOfWrongPasswordEntries; }
            set { _Policy.NumberOfWrongPasswordEntries = value; _SendPropertyChanged("NumberOfWrongPasswordEntries"); }
        }

        public bool CanSave()
        {
            return !State.IsBedside;
        }

        public void ExecuteSave()
        {
            try
            {
                // The using block disposes the wait cursor even when SetParameterValue throws,
                // before the catch records the error.
                using (new WaitCursor())
                {
                    // If no property has been read yet, _Policy fetches here first, so the value
                    // written is the one just read.
                    _PatientDataSource.SetParameterValue(Parameters.PasswordPolicyString, _Policy.Value);
                }
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        public void ExecuteCancel()
        {
            _Reload();
        }

        protected override void _LoggedIn(object sender, EventArgs e)
        {
            // A login may reach another server, so the policy is read again.
            _Reload();
        }

        private void _Reload()
        {
            // Must come before the notifications: bound views re-read in response, and the null
            // makes the getter fetch the policy again; in the other order they could read the old
            // object.
            _policy = null;
            // One notification for each of the six properties, since any of them may differ in the
            // new policy.
            _SendPropertyChanged("MinimumNumberOfCharacters");
            _SendPropertyChanged("MinimumNumberOfNumericalDigits");
            _SendPropertyChanged("MinimumNumberOfCapitalLetters");
            _SendPropertyChanged("MinimumNumberOfSpecialCharacters");
            _SendPropertyChanged("MaximumPasswordAgeInDays");
            _SendPropertyChanged("NumberOfWrongPasswordEntries");
        }
    }
}
