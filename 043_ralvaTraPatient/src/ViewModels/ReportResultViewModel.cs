using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Documents;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Reports;
using ralvaTra.Patient.Reports.Parser;
using ralvaTra.Patient.ViewModels.Reports;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// One report result shown in a report window: the editable flow document and its fixed
    /// (paginated) preview, or the Word document for Word reports.
    /// </summary>
    public class ReportResultViewModel : PatientViewModelBase
    {
        public ReportResultViewModel(IPatientData source, PatientStateManager state) : base(source, state, true)
        {
        }

        public bool NeedSave { get; set; }

        /// <summary>
        /// Same rule as UserGroupsAssociationsViewModel: hidden only for a desktop session that is
        /// neither dual-connection nor acquire.
        /// </summary>
        public bool IsUserGroupsVisible
        {
            get { return !(State.IsDesktop && !State.IsDualConnection && !State.IsAcquire); }
        }

        public ReportResult ReportResult { get; private set; }

        private FlowDocument _editDoc;
        public FlowDocument EditDoc
        {
            get { return _editDoc; }
            private set { _editDoc = value; _SendPropertyChanged("EditDoc"); }
        }

        private FixedDocumentSequence _fixedDoc;
        public FixedDocumentSequence FixedDoc
        {
            get { return _fixedDoc; }
            private set { _fixedDoc = value; _SendPropertyChanged("FixedDoc"); }
        }

        /// <summary>
        /// Rebuilds the preview from the edited document (the preview tabs show it).
        /// </summary>
        public void UpdateFixedDoc()
        {
            if (EditDoc != null)
                FixedDoc = ReportHelper.CreateFixedDocument(EditDoc);
        }

        /// <summary>
        /// The edit tab shows the edited document itself; refresh its binding.
        /// </summary>
        public void UpdateEditDoc()
        {
            _SendPropertyChanged("EditDoc");
        }

        /// <summary>
        /// Loads a stored report result.
        /// </summary>
        public void Show(Guid reportResultId)
        {
            try
            {
                using (new WaitCursor(false))
                {
                    ReportResult = _PatientDataSource.GetReportResult(reportResultId);
                    EditDoc = ReportHelper.ByteToFlowDocument(ReportResult.Template);
                    UpdateFixedDoc();
                }
            }
            catch (Exception e)
            {
                State.Error = e;
            }
        }

        /// <summary>
        /// Fills a result just started by StartNewReportGeneration: its fields are sent to the server,
        /// which returns their values. Word results are filled by OpenReportInWord. False on failure.
        /// </summary>
        public bool NewReport(Guid reportResultId)
        {
            try
            {
                ReportResult = _PatientDataSource.GetReportResult(reportResultId);
                if (ReportResult == null)
                    return false;
                if (ReportResult.Template == null || ReportResult.Template.Length == 0)
                    ReportResult.Template = _PatientDataSource.GetReportTypeTemplate(ReportResult.ReportTypeId);
                if (_PatientDataSource.GetReportResultType(reportResultId) == (byte)ReportResultType.WordOnly)
                    return ReportResult.Template != null;

                var doc = new DocumentManager { XamlDocument = ReportHelper.ByteToFlowDocument(ReportResult.Template) };
                var values = _PatientDataSource.AddValueToReportFields(reportResultId, doc.PopulateInlineFieldContracts(), true);
                EditDoc = doc.AddValues(values ?? new InlineFieldContract[0]);
                NeedSave = true;
                UpdateFixedDoc();
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                State.Error = e;
                return false;
            }
        }

        /// <summary>
        /// Writes the Word template of the new result to the report folder, fills its " K_" fields
        /// with the values the server returns for emptyReportId and opens it in Word.
        /// onlyWordReportType: the caller found the result to be a Word report.
        /// </summary>
        public void OpenReportInWord(bool onlyWordReportType, Guid emptyReportId)
        {
            if (!onlyWordReportType || ReportResult == null)
                return;
            try
            {
                string path = Path.Combine(ReportHelper.GetReportPath(), ReportResult.ReportName + "_" + emptyReportId.ToString("N") + ReportHelper.WordExtension);
                File.WriteAllBytes(path, ReportResult.Template);

                var word = new WordWrapper();
                word.OpenTemplate(path);
                try
                {
                    var fields = word.GetFields();
                    var contracts = fields.Select(f => new InlineFieldContract { FieldName = f.FieldName.Trim() }).ToArray();
                    var values = _PatientDataSource.AddValueToReportFields(emptyReportId, contracts, true) ?? new InlineFieldContract[0];
                    foreach (var field in fields)
                    {
                        var value = values.FirstOrDefault(v => v.FieldName == field.FieldName.Trim());
                        if (value == null)
                            continue;
                        if (field.FieldType == WordFieldType.Table)
                            field.Table = value.TableValue;
                        else
                            field.FieldString = value.Value;
                    }
                    word.FillInFields(fields);
                    word.Save();
                }
                finally
                {
                    word.Close();
                }
                Process.Start(path);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                State.Error = e;
            }
        }

        public override void Dispose()
        {
            EditDoc = null;
            FixedDoc = null;
            base.Dispose();
        }

        static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ReportResultViewModel));
    }
}
