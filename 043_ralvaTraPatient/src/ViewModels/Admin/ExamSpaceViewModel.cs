/*
 * Lets an administrator manage beds: list, add, edit and delete them, and fill a bed's computer
 * name with this machine's name. Picking a list entry copies it into SelectedBed for editing. Save
 * inserts the copy when no list entry is picked and updates it otherwise, then refreshes bed data
 * in State and clears both selections. Edit commands are disabled in bedside mode, and saving also
 * needs a bed that passes its own validation and whose name does not clash with another bed.
 */
using System;
using Toolbox.Utils;
using ralvaTra.Patient.Data;
using System.Linq;
using Toolbox.Utils.UITools;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.ViewModels.Admin
{
    //======================================================================
    public class ExamSpaceViewModel : PatientViewModelBase
    {
        /// <summary>
        /// The entry picked in Beds; null while a new bed is being added.
        /// </summary>
        private Bed _listSelectedBed;
        /// <summary>
        /// The working copy the edit form binds to.
        /// </summary>
        private Bed _selectedBed;
        //======================================================================
        public Command AddBedCommand { get; private set; }
        public Command DeleteBedCommand { get; private set; }
        public Command SaveCommand { get; private set; }
        public Command CancelCommand { get; private set; }
        public Command UseLocalhostCommand { get; private set; }
        //======================================================================
		public ExamSpaceViewModel(IPatientData source,
                                  PatientStateManager state)
            : base(source, state, true)
        {
            AddBedCommand = new Command(CanAddBed, ExecuteAddBed);
            DeleteBedCommand = new Command(CanDeleteBed, ExecuteDeleteBed);
            CancelCommand = new Command(CanCancel, ExecuteCancel);
            SaveCommand = new Command(CanSave, ExecuteSave);
            UseLocalhostCommand = new Command(CanUseLocalhost, ExecuteUseLocalhost);
           
        }

        public bool CanUseLocalhost()
        {
            return ! State.IsBedside && SelectedBed != null;
        }

        public void ExecuteUseLocalhost()
        {
            // Sets the computer name to the local host's fully qualified name.
            SelectedBed.ComputerName = Tools.GetLocalhostFQDN();
        }

        public bool CanSave()
        {
            // Names are compared trimmed and lower-cased against beds with a different id; for
            // example " Bed 1" clashes with "bed 1" on another bed, while the bed's own stored
            // entry is skipped by the id test.
            return 
                   !State.IsBedside &&
                   SelectedBed != null &&
                   string.IsNullOrEmpty(SelectedBed.Error) &&
                   State.Beds.Count(b => b.BedName.Trim().ToLower() == SelectedBed.BedName.Trim().ToLower() && b.BedId != SelectedBed.BedId) == 0;
        }

		public void ExecuteSave()
		{
			try
			{
                using (new WaitCursor())
                {
                    // No list selection means the bed came from ExecuteAddBed and is not stored
                    // yet.
                    if (ListSelectedBed == null)
                    {
                        _PatientDataSource.InsertBed(SelectedBed);
                    }
                    else
                    {
                        _PatientDataSource.UpdateBed(SelectedBed);
                    }
                    State.RefreshStaticData(RefreshHint.Beds);
                }
				SelectedBed = null;
				ListSelectedBed = null;
			}
			catch (Exception ex)
			{
				// Errors go to State, and the selections stay so the edit can be retried.
				State.Error = ex;
			}
		}
        
        public bool CanCancel()
        {
            return ! State.IsBedside && (SelectedBed != null);
        }
        
        public void ExecuteCancel()
        {
            SelectedBed = null;
			ListSelectedBed = null;
        }

        public bool CanDeleteBed()
        {
            // The bed with this fixed id can never be deleted; the check uses the working copy,
            // which carries the list entry's id.
            if (SelectedBed != null && SelectedBed.BedId == new Guid("00000000-0000-0000-0000-000000000001"))
            {
                return false;
            }
            return ! State.IsBedside && ListSelectedBed != null;
        }

        //----------------------------------------------------------------------	
        public bool CanAddBed()
        {
            return !State.IsBedside ;
        }
       
        //------------------------------------------------------------------------
        public void ExecuteDeleteBed()
        {
			try
			{
                var msgbox = _GetService<IMessageBoxService>();
				var message = _LoadString("DeleteBedQuestion");
                if (msgbox.ShowYesNoQuestion(_LoadString("DeleteBedString"),
                                             string.Format(message, ListSelectedBed.BedName))
                    != MessageBoxResult.Yes)
                {
                    return;
                }

                bool deleted = false;
                using (new WaitCursor())
                {
                    // False means the store kept the bed; the message then shown is the bed-in-use
                    // text.
                    deleted = _PatientDataSource.DeleteBed(ListSelectedBed.BedId);
                }

                if (!deleted)
                {
                    msgbox.ShowErrorMessage(_LoadString("DeleteBedString"),
                                            _LoadString("BedInUseError"));
                }
                else
                {
                    using (new WaitCursor())
                    {
                        State.RefreshStaticData(RefreshHint.Beds);
                    }
                }
			}
			catch (Exception ex)
			{
                State.Error = ex;
			}
        }
       
        //------------------------------------------------------------------		
        public void ExecuteAddBed()
        {
            // Must come before SelectedBed is set, since clearing the list selection nulls
            // SelectedBed.
            ListSelectedBed = null;
            SelectedBed = new Bed();
            SelectedBed.BedId = Guid.NewGuid();
            // First throws if State holds no exam types.
            SelectedBed.DefaultExamType = State.ExamTypes.First();
            SelectedBed.ComputerName = string.Empty;
           
        }
       
        //==================================================================
		public Bed[] Beds 
		{ 
			get { return State.Beds;}
		}
		//------------------------------------------------------------------
		public Bed ListSelectedBed
		{
			get 
			{ 
				return _listSelectedBed; 
			}
			set
			{
				_listSelectedBed = value;
				_SendPropertyChanged("ListSelectedBed");

				if (_listSelectedBed != null)
				{
					// Edits go to a copy, so the list entry stays unchanged until Save.
					SelectedBed = Tools.Copy(ListSelectedBed);
					// The default exam type is then pointed at the list entry's own object.
					SelectedBed.DefaultExamType = ListSelectedBed.DefaultExamType;
					_SendPropertyChanged("SelectedBed");
				}
				else
				{
					SelectedBed = null;
				}
			}
		}

		public Bed SelectedBed
		{
			get { return _selectedBed; }
			set
			{
				_selectedBed = value;
				_SendPropertyChanged("SelectedBed");
			}
		}
        public ExamType[] ExamTypes
        {
			get { return State.ExamTypes; }
		}
        //------------------------------------------------------------------
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            // A hint of All, or one containing either the ExamTypes or the Beds flag, re-announces
            // both lists together.
            if (hint == RefreshHint.All
                || (hint & RefreshHint.ExamTypes) == RefreshHint.ExamTypes
                || (hint & RefreshHint.Beds) == RefreshHint.Beds)
            {
                _SendPropertyChanged("Beds");
                _SendPropertyChanged("ExamTypes");
            }
        }
    }
}
