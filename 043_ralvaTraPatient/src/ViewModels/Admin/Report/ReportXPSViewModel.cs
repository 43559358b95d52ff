/*
 * Shows the report held in the shared ReportState as an XPS fixed document and prints it.
 * UpdateViewChildren converts the state's current flow document through ReportHelper into
 * FixedDoc, and the print command is enabled only while that flow document is not null. Exceptions
 * from printing or from setting FixedDoc are put on State.Error instead of being thrown.
 */
using System;
using System.Windows.Documents;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels.Properties;
using ralvaTra.Patient.ViewModels.Reports;
using ralvaTra.Signum.LittleHelper;
using log4net;
using ralvaTra.Patient.Reports;
using Command = Toolbox.Utils.Command;

namespace ralvaTra.Patient.ViewModels.Admin.Report
{
    public class ReportXPSViewModel : ReportBaseDocViewModel
    {
        FixedDocumentSequence _fixedDoc = null;

        /// <summary>
        /// Declared with new, so it hides the base class's PrintCommand; code reaching this object
        /// through a base-class reference gets the base member instead.
        /// </summary>
        public new Command PrintCommand { get; set; }

        public ReportXPSViewModel(IPatientData source, PatientStateManager state, ReportState reportState)
            : base(source, state, reportState)
        {
            PrintCommand = new Command(CanPrint, ExecutePrint);
        }

        #region implementation Details

        /// <summary>
        /// Empty override: a static-data refresh leaves this view model unchanged.
        /// </summary>
        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
        }

        #endregion

        #region Public Methods

        public bool CanPrint()
        {
            return _reportState.CurrentFlowDocument != null;
        }


        public void ExecutePrint()
        {
            try
            {
                ReportHelper.Print(_reportState.CurrentFlowDocument);
            }
            catch (Exception e)
            {
                // The exception stops here; whoever runs the command sees no failure, only
                // State.Error being set.
                State.Error = e;
            }
        }

        public override void UpdateViewChildren()
        {
            FixedDoc = ReportHelper.CreateFixedDocument(_reportState.CurrentFlowDocument);
            // The SelectedReportType getter reads _reportState, so this notification makes
            // bindings read the current value again.
            _SendPropertyChanged("SelectedReportType");
        }

        #endregion

        #region Properties

        public FixedDocumentSequence FixedDoc
        {
            get { return _fixedDoc; }
            private set
            {
                try
                {
                    // A reference-equal document is ignored, so no notification is sent for it.
                    if (value == _fixedDoc) return;

                    _fixedDoc = value;
                    _SendPropertyChanged("FixedDoc");
                }
                catch (Exception e)
                {
                    State.Error = e;
                }
            }
        }

        public ReportType SelectedReportType
        {
            get
            {
                return _reportState.SelectedReportType;
            }
            set
            {
                // Writes through to the ReportState passed in at construction, so any other holder
                // of that same object sees the new type.
                _reportState.SelectedReportType = value;
                _SendPropertyChanged("SelectedReportType");
            }
        }
        #endregion
    }

}
