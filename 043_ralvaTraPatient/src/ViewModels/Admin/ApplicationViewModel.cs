/*
 * Lets an administrator list, add, edit and delete patient applications. Picking a list entry
 * copies it into SelectedApplication, and the edit form works on that copy. Save inserts the copy
 * when no list entry is picked, which is the case for a record made by Add, and updates it
 * otherwise. It then refreshes the shared static data in State and clears both selections. Every
 * edit command is disabled while State reports bedside or acquire mode, and _StaticDataRefreshed
 * raises notices so bound views re-read the lists held by State.
 */
using System;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using ralvaTra.Patient.Data;
using System.Linq;
using Toolbox.Utils.Compression;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.ViewModels.Admin
{
    //======================================================================
    public class ApplicationViewModel : PatientViewModelBase
    {
        /// <summary>
        /// The entry picked in the list, taken from State.Applications; null while a new record is
        /// being added or when nothing is picked.
        /// </summary>
        private PatientApplication _listSelectedApplication;
		/// <summary>
		/// The working copy the edit form binds to; its changes stay here until Save.
		/// </summary>
		private PatientApplication _selectedApplication;
        //======================================================================
        public Command AddApplicationCommand { get; private set; }
        public Command DeleteApplicationCommand { get; private set; }
		public Command SaveCommand { get; private set; }
        public Command CancelCommand { get; private set; }
       
        //======================================================================
		public ApplicationViewModel(IPatientData source,
                                    PatientStateManager state)
            : base(source, state, true)
        {
            // Each command pairs a Can* predicate with the action it guards.
            AddApplicationCommand = new Command(CanAddApplication, ExecuteAddApplication);
            DeleteApplicationCommand = new Command(CanDeleteApplication, ExecuteDeleteApplication);
            CancelCommand = new Command(CanCancel, ExecuteCancel);
            SaveCommand = new Command(CanSave, ExecuteSave);
        }
		
		public PatientApplication[] Applications
		{
			get { return State.Applications;}
		}

        public bool CanSave()
        {
            // The name must hold at least one non-whitespace character, so a record from Add,
            // which starts with an empty name, cannot be saved until a name is typed.
            return ! State.IsBedside &&
                   ! State.IsAcquire &&
                   SelectedApplication != null &&
                   !string.IsNullOrEmpty(SelectedApplication.Name) &&
                   !string.IsNullOrWhiteSpace(SelectedApplication.Name);
        }

        public PatientApplicationType[] ApplicationTypes
        {
            get { return State.ApplicationTypes; }
        }

		public void ExecuteSave()
		{
			try
			{
                using (new WaitCursor())
                {
                    // No list selection means the record came from ExecuteAddApplication and is
                    // not stored yet.
                    if (ListSelectedApplication == null)
                    {
                        _PatientDataSource.InsertPatientApplication(SelectedApplication);
                    }
                    else
                    {
                        _PatientDataSource.UpdatePatientApplication(SelectedApplication);
                    }
                    // Asks State to refresh static data with the Applications hint; that hint
                    // matches the Applications branch of _StaticDataRefreshed below.
                    State.RefreshStaticData(RefreshHint.Applications);
                }
				// Ends the edit; the list setter below also nulls SelectedApplication again.
				SelectedApplication = null;
				ListSelectedApplication = null;
			}
			catch (Exception ex)
			{
				// Errors are handed to State instead of being thrown, and the selections stay as
				// they were so the save can be retried.
				State.Error = ex;
			}
		}
        
        public bool CanCancel()
        {
            return (SelectedApplication != null && ! State.IsBedside && ! State.IsAcquire);
        }

        public void ExecuteCancel()
        {
            SelectedApplication = null;
            ListSelectedApplication = null;
			
        }

        public bool CanDeleteApplication()
        {
            return !State.IsBedside &&
                   !State.IsAcquire &&
                   ListSelectedApplication != null;
        }

        //----------------------------------------------------------------------	
        public bool CanAddApplication()
        {
            return !State.IsBedside && ! State.IsAcquire;
        }
       
        //------------------------------------------------------------------------
        public void ExecuteDeleteApplication()
        {
			try
			{
                // If the user does not answer yes, nothing is changed.
                var msgbox = _GetService<IMessageBoxService>();
				var message = _LoadString("DeleteApplicationQuestion");
                if (msgbox.ShowYesNoQuestion(_LoadString("DeleteApplicationString"),
                                             string.Format(message, ListSelectedApplication.Name))
                    != MessageBoxResult.Yes)
                {
                    return;
                }

                bool deleted = false;
                using (new WaitCursor())
                {
                    // A false result means the store kept the record; the error then shown is the
                    // application-in-use text.
                    deleted = _PatientDataSource.DeletePatientApplication(ListSelectedApplication.ApplicationId);
                }

                if (!deleted)
                {
                    msgbox.ShowErrorMessage(_LoadString("DeleteApplicationString"),
                                            _LoadString("ApplicationInUseError"));
                }
                else
                {
                    using (new WaitCursor())
                    {
                        // After a successful delete, all static data is refreshed, not just
                        // applications.
                        State.RefreshStaticData(RefreshHint.All);
                    }
                }
			}
			catch (Exception ex)
			{
                State.Error = ex;
			}
        }
       
        //------------------------------------------------------------------		
        public void ExecuteAddApplication()
        {
            // Must run before SelectedApplication is set, because clearing the list selection
            // nulls SelectedApplication in its setter and would wipe the new record if done
            // afterwards.
            ListSelectedApplication = null;
            SelectedApplication
                = PatientApplication.CreatePatientApplication(Guid.NewGuid(), "", "", "", "", -1);
            // Defaults the type to the first available one; First throws if ApplicationTypes is
            // empty.
            SelectedApplication.PatientApplicationType = ApplicationTypes.First();
        }

		//------------------------------------------------------------------
		public PatientApplication ListSelectedApplication
		{
			get 
			{ 
				return _listSelectedApplication; 
			}
			set
			{
				_listSelectedApplication = value;
				_SendPropertyChanged("ListSelectedApplication");

				if (_listSelectedApplication != null)
				{
					// The form edits a copy, so the list entry stays unchanged until Save and is
					// simply dropped on Cancel.
					SelectedApplication = Tools.Copy(ListSelectedApplication);
					// After copying, the type is set to the list entry's own type object, so the
					// form holds the same reference that entry does.
					SelectedApplication.PatientApplicationType = ListSelectedApplication.PatientApplicationType;
					_SendPropertyChanged("SelectedApplication");
				}
				else
				{
					SelectedApplication = null;
				}
			}
		}

		public PatientApplication SelectedApplication
		{
			get { return _selectedApplication; }
			set
			{
				_selectedApplication = value;
				_SendPropertyChanged("SelectedApplication");
			}
		}
        //------------------------------------------------------------------
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            // A hint carrying every bit of All raises both notices; otherwise only the first
            // narrower hint that matches raises its single notice.
            if ((hint & RefreshHint.All) == RefreshHint.All)
            {
                _SendPropertyChanged("Applications");
                _SendPropertyChanged("ApplicationTypes");
				
            }
            else if ((hint & RefreshHint.Applications) == RefreshHint.Applications)
            {
                _SendPropertyChanged("Applications");
            }
            else if ((hint & RefreshHint.ApplicationTypes) == RefreshHint.ApplicationTypes)
            {
                _SendPropertyChanged("ApplicationTypes");
            }
        }
    }
}
