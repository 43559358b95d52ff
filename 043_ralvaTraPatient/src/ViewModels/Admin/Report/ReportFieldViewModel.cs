/*
 * Fields come from State.ReportFields. Add, Save, Delete and Cancel work on the edit copy or the
 * list selection and clear them when they succeed. Save inserts when there is no list selection
 * and updates otherwise, then asks State to refresh its static data with RefreshHint.ReportTypes;
 * _StaticDataRefreshed answers a refresh carrying that hint by telling the view to re-read
 * ReportFields. Delete takes the same refresh path after a confirmation and a successful server
 * delete, and failures are put into State.Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels.Admin.Report
{
    /// <summary>
    /// Edits one report field at a time: the list selection is copied into SelectedReportField,
    /// which Save writes through the data source and Cancel drops. A new field belongs to the
    /// calculator for extra fields. Editing is off on bedside stations.
    /// </summary>
    public class ReportFieldViewModel : PatientViewModelBase
    {
        private ReportField _listSelectedReportField;
        private ReportField _selectedReportField;
        /// <summary>
        /// Cached after the first successful read; it is null while unread or after a failed read,
        /// so the next access tries again.
        /// </summary>
        private ReportValueType[] _reportValueTypes;

        public Command AddCommand { get; private set; }
        public Command DeleteCommand { get; private set; }
        public Command SaveCommand { get; private set; }
        public Command CancelCommand { get; private set; }

        public ReportFieldViewModel(IPatientData source, PatientStateManager state) : base(source, state, true)
        {
            AddCommand = new Command(CanAdd, ExecuteAdd);
            DeleteCommand = new Command(CanDelete, ExecuteDelete);
            SaveCommand = new Command(CanSave, ExecuteSave);
            CancelCommand = new Command(CanCancel, ExecuteCancel);
        }

        public ReportField[] ReportFields
        {
            get { return State.ReportFields; }
        }

        /// <summary>
        /// The value types a field can have, read from the data source when first shown.
        /// </summary>
        public ReportValueType[] ReportValueTypes
        {
            get
            {
                if (_reportValueTypes == null)
                {
                    try
                    {
                        _reportValueTypes = _PatientDataSource.GetReportValueTypes();
                    }
                    catch (Exception ex)
                    {
                        State.Error = ex;
                    }
                }
                return _reportValueTypes;
            }
        }

        public ReportField ListSelectedReportField
        {
            get { return _listSelectedReportField; }
            set
            {
                _listSelectedReportField = value;
                _SendPropertyChanged("ListSelectedReportField");
                // Edits go to a copy, so the list entry stays as it is until Save and Cancel just
                // drops the copy.
                SelectedReportField = _listSelectedReportField != null ? Tools.Copy(_listSelectedReportField) : null;
            }
        }

        public ReportField SelectedReportField
        {
            get { return _selectedReportField; }
            set
            {
                _selectedReportField = value;
                _SendPropertyChanged("SelectedReportField");
            }
        }

        public bool CanAdd()
        {
            return !State.IsBedside;
        }

        public void ExecuteAdd()
        {
            try
            {
                // First throws when no calculator has ForExtraFields, and also when
                // ReportValueTypes is null after a failed read; either error lands in State.Error
                // and no new field is started.
                var calculator = _PatientDataSource.GetReportCalculators().First(c => c.ForExtraFields);
                var valueType = ReportValueTypes.First();
                // Must precede the next line: the list setter also sets SelectedReportField to
                // null, so in the other order it would wipe out the new field.
                ListSelectedReportField = null;
                // The id starts empty, so CanSave stays false until the user types a name.
                SelectedReportField = ReportField.CreateReportField(string.Empty, calculator.ReportCalculatorId, valueType.ValueTypeId, DateTime.Now);
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        public bool CanSave()
        {
            // The name is the field's key: a new one must not be taken, an existing one cannot be
            // renamed.
            if (State.IsBedside || SelectedReportField == null || string.IsNullOrWhiteSpace(SelectedReportField.ReportFieldId))
                return false;
            // The comparison is exact: renaming "Weight" to "weight" on an existing field disables
            // Save.
            if (ListSelectedReportField != null)
                return SelectedReportField.ReportFieldId == ListSelectedReportField.ReportFieldId;
            // For a new field the check trims and lowercases both sides, so " Height" counts as
            // taken when "height" exists.
            return !State.ReportFields.Any(f => f.ReportFieldId.Trim().ToLower() == SelectedReportField.ReportFieldId.Trim().ToLower());
        }

        public void ExecuteSave()
        {
            try
            {
                using (new WaitCursor())
                {
                    // Stamped on the copy, which is the object sent to the server.
                    SelectedReportField.LastChanged = DateTime.Now;
                    if (ListSelectedReportField == null)
                        _PatientDataSource.InsertReportField(SelectedReportField);
                    else
                        _PatientDataSource.UpdateReportField(SelectedReportField);
                    State.RefreshStaticData(RefreshHint.ReportTypes);
                }
                // Clearing the list selection would also clear the copy through its setter. Both
                // are reset only after a successful write, so a failure keeps the user's edits.
                SelectedReportField = null;
                ListSelectedReportField = null;
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        public bool CanCancel()
        {
            return !State.IsBedside && SelectedReportField != null;
        }

        public void ExecuteCancel()
        {
            SelectedReportField = null;
            ListSelectedReportField = null;
        }

        public bool CanDelete()
        {
            return !State.IsBedside && ListSelectedReportField != null;
        }

        public void ExecuteDelete()
        {
            try
            {
                var msgbox = _GetService<IMessageBoxService>();
                // The field id is formatted into the localized question; any answer but Yes leaves
                // everything as it was.
                if (msgbox.ShowYesNoQuestion(_LoadString("ReportFieldString"),
                                             string.Format(_LoadString("DeleteReportFieldQuestion"), ListSelectedReportField.ReportFieldId))
                    != MessageBoxResult.Yes)
                {
                    return;
                }

                bool deleted;
                using (new WaitCursor())
                {
                    // False means the server kept the field (predefined or in use).
                    deleted = _PatientDataSource.DeleteReportField(ListSelectedReportField.ReportFieldId);
                }
                if (!deleted)
                {
                    // No refresh and no selection change when the server keeps the field.
                    msgbox.ShowErrorMessage(_LoadString("DeleteReportFieldCaptionError"), _LoadString("DeleteReportFieldBodyError"));
                    return;
                }
                using (new WaitCursor())
                {
                    State.RefreshStaticData(RefreshHint.ReportTypes);
                }
                // The list setter clears the edit copy as well.
                ListSelectedReportField = null;
            }
            catch (Exception ex)
            {
                State.Error = ex;
            }
        }

        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            // The hint is a flag set, so only the ReportTypes bit is tested; a refresh for other
            // data alone raises nothing.
            if ((hint & RefreshHint.ReportTypes) == RefreshHint.ReportTypes)
                _SendPropertyChanged("ReportFields");
        }
    }
}
