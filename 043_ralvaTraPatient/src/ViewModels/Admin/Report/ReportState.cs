/*
 * Holds the report type chosen in the admin report view and the WPF flow document built from its
 * template. Setting SelectedReportType loads that type's template through the data source and
 * builds a document unless the type is word-only. It then raises SelectedReportTypeChanged. Errors
 * go to the shared state manager instead of being thrown.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Reports;
using ralvaTra.Patient.Reports.Parser;
using System;
using System.Windows.Documents;
using System.Linq;

namespace ralvaTra.Patient.ViewModels.Admin.Report {
    public class ReportState{
        IPatientData _source;
        PatientStateManager _state;

        public ReportState(IPatientData source, PatientStateManager state) {
            _source = source;
            _state = state;
        }

        #region Report Type
        private ralvaTra.Patient.Data.ReportType _selectedReportType;
        public ralvaTra.Patient.Data.ReportType SelectedReportType {
            get { return _selectedReportType; }
            set {
                try {
                    using(new Toolbox.Utils.UITools.WaitCursor(false)) {
                        // Assigning the same instance returns at once, so nothing is reloaded and
                        // no event is raised.
                        if(value == _selectedReportType) {
                            return;
                        }
                        // A null clears the selection but leaves CurrentFlowDocument as it was,
                        // and the early return skips the event.
                        if(value == null) {
                            _selectedReportType = value;
                            return;
                        }
                        _selectedReportType = value;
                        _selectedReportType.Template = _source.GetReportTypeTemplate(_selectedReportType.ReportTypeId);

                        // A null IsWordOnly counts as false here, so a document is built;
                        // a word-only type has no document, so the previous one is cleared.
                        if(!_selectedReportType.IsWordOnly.GetValueOrDefault(false)) {
                            CurrentFlowDocument = this.BuildFlowDocument(_selectedReportType.Template);
                        } else {
                            CurrentFlowDocument = null;
                        }
                    }

                } catch(Exception ex) {
                    // The selection already holds the new value when a failure lands here, and the
                    // event below still fires.
                    _state.Error = ex;
                }
                if (SelectedReportTypeChanged!=null)
                    SelectedReportTypeChanged(this, null);
            }
        }

        /// <summary>
        /// Returns null for a missing or empty template or a word-only selection; because it reads
        /// _selectedReportType, a selection must already be set.
        /// </summary>
        public FlowDocument BuildFlowDocument(byte[] template) {
            if(template == null || template.Length == 0 || _selectedReportType.IsWordOnly.GetValueOrDefault(false)) {
                return null;
            }
            DocumentManager m = new DocumentManager();
            m.XamlDocument = ReportHelper.ByteToFlowDocument(template);
            // Each image reference that needs its full image is fetched and written to a folder
            // first, so SetImageSource can link it afterwards; ImageWidth must have a value.
            foreach(var imgRef in m.GetImageList()) {
                if(!String.IsNullOrEmpty(imgRef)
                   && ImageHelper.NeedToGetFullImage(imgRef)) {
                    ReportTypeImage img = _source.GetReportTypeFullImage(imgRef);
                    ImageHelper.ImageToFolder(img.Data.ToArray(), img.ImageName, img.ImageWidth.Value, true);
                }
            }

            m.SetImageSource();
            return m.XamlDocument;
        }

        private void _GetUniqueName() {

            // When more than one report type shares the selected name, "_" plus the tick digits at
            // indexes 1 and 2 are appended; ticks "638..." turn "Knee" into "Knee_38", then the
            // name is cut to 50 characters.
            if(_state.ReportTypes.Where(u => u.Name
           == _selectedReportType.Name).ToArray().Length > 1) {
                _selectedReportType.Name += "_" +
                    DateTime.Now.Ticks.ToString().Substring(1, 2);
                if(_selectedReportType.Name.Length > 50) {
                    _selectedReportType.Name =
                       _selectedReportType.Name.Substring(0, 50);
                }
            }

        }

        #endregion
        #region report for skier

        private FlowDocument _currentFlowDocument;
        public FlowDocument CurrentFlowDocument {
            get {
                return _currentFlowDocument;
            }
            set {
                // Only a different reference is stored.
                if(value == _currentFlowDocument) {
                    return;
                }
                _currentFlowDocument = value;
            }
        }
        #endregion

        #region Event
        public event EventHandler<EventArgs> SelectedReportTypeChanged;
        #endregion
    }

}
