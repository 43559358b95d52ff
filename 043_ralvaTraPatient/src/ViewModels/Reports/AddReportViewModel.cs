/*
 * Drives a dialog that adds an item based on a chosen report type, with every type-specific step
 * delegated to an IAddSomething adapter. The constructor fills the type list, the two labels and a
 * preselected type from that adapter, then wires the add and cancel commands. The selected type
 * supplies a default name until the name is written elsewhere, which a shared flag tracks. Both
 * commands end by raising CloseDiagEvent so the hosting view can close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Toolbox.Utils;
using ralvaTra.Patient.Data;

namespace ralvaTra.Patient.ViewModels.Reports
{
    public class AddReportViewModel : PatientViewModelBase
    {
        private ReportType[] _reportTypes;
        private ReportType _selectedReportType;
        private String _reportName;
        private String _newLabel;
        private String _reportTypeLabel;
        private IAddSomething _model;
        /// <summary>
        /// True once ReportName has been written by anything other than the SelectedReportType
        /// setter; from then on, changing the type leaves the name alone.
        /// </summary>
        private bool _nameChanged;

        public Command AddReportCommand { get; set; }
        public Command CancelReportCommand { get; set; }

        public event EventHandler<EventArgs> CloseDiagEvent;

        public AddReportViewModel(IPatientData source, PatientStateManager state,IAddSomething model) : base(source, state,true)
        { 
            ReportTypes = GetReportTypes(model);
            ReportTypeLabel = model.GetReportTypeComboLabel();
            NewLabel = model.GetNewLabel();
            // A fixed type id is preferred if it survived the permission filter. Otherwise the
            // first permitted type by name is used, or null when no type is permitted.
            SelectedReportType = 
                ReportTypes.FirstOrDefault(r => r.ReportTypeId == new Guid("125b7eea-cc41-43c1-9a5e-5fe04f0cd2bc")) ??
                    ReportTypes.FirstOrDefault();
            // _model is assigned only after the selection above, which touches nothing but
            // properties, so no earlier line reads it.
            _model = model;

            AddReportCommand = new Command(CanAddReport, ExecuteAddReport);
            CancelReportCommand = new Command(CanCancelReport, ExecuteCancelReport);
        }

        public bool CanCancelReport()
        {
            return true;
        }

        public void ExecuteCancelReport()
        {
            _CloseDialog();
        }

        public bool CanAddReport()
        {
            return true;
        }

        /// <summary>
        /// The adapter does the actual add. The dialog closes whether that succeeds or throws, and
        /// any exception is rethrown to the caller after the close.
        /// </summary>
        public void ExecuteAddReport()
        {
            try
            {
                _model.Add(SelectedReportType, ReportName);
                _CloseDialog();
            }
            catch
            {
                _CloseDialog();
                throw;
            }
        }

        private void _CloseDialog()
        {
            if (CloseDiagEvent != null)
            {
                // Handlers receive null rather than EventArgs.Empty as their event arguments.
                CloseDiagEvent.Invoke(this, null);
            }
        }

        public ReportType[] ReportTypes
        {
            get { return _reportTypes; }
            set
            {
                _reportTypes = value;
                _SendPropertyChanged("ReportTypes");
            }
        }

        public ReportType SelectedReportType
        {
            get { return _selectedReportType; }
            set
            {
                if(  _selectedReportType == value)
                {
                    return;
                }

                _selectedReportType = value;
                // Example: picking type "A" sets the name to "A", and picking "B" then sets it to
                // "B"; once the name is written as "X", picking "C" keeps "X".
                if(!_nameChanged && _selectedReportType != null)
                {
                    ReportName = _selectedReportType.Name;
                    _nameChanged = false;
                }
                _SendPropertyChanged("SelectedReportType");
            }
        }

        public String ReportName
        {
            get { return _reportName; }
            set
            {
                _reportName = value;
                _SendPropertyChanged("ReportName");
                // Every write marks the name as changed; the type setter clears the flag again
                // after copying the type's name.
                _nameChanged = true;
            }
        }

        public String NewLabel
        {
            get { return _newLabel; }
            set
            {
                _newLabel = value;
                _SendPropertyChanged("NewLabel");
            }
        }

        public String ReportTypeLabel
        {
            get { return _reportTypeLabel; }
            set
            {
                _reportTypeLabel = value;
                _SendPropertyChanged("ReportTypeLabel");
            }
        }

        /// <summary>
        /// Sorts the adapter's types by name and keeps only those whose permitted group ids share
        /// at least one id with the logged-in user's groups, so a type with no permitted groups is
        /// never offered.
        /// </summary>
        private ReportType[] GetReportTypes(IAddSomething model)
        {
            var list = model.GetReportTypes().OrderBy(x => x.Name).ToArray();
            List<ReportType> rtypes = new List<ReportType>();

            var idents = _PatientDataSource.GetUserGroupIds(State.LoginViewModel.LoggedInUser.UserId).ToList();

            foreach (ReportType rType in list)
            {
                if (rType.PermittedUserGroupIds.Intersect(idents).Any())
                {
                    rtypes.Add(rType);
                }
            }
            return rtypes.ToArray();
        }

        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            // no need to do anything here, the items linceked don't need updating
        }
    }
}
