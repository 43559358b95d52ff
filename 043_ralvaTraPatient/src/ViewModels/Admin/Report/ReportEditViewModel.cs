/*
 * A report administration tab built on ReportBaseDocViewModel. It adds only a NeedSave flag that
 * callers set and read, and its UpdateViewChildren has an empty body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.ViewModels.Admin.Report
{
    public class ReportEditViewModel : ReportBaseDocViewModel
    {
        public ReportEditViewModel(IPatientData source, PatientStateManager state, ReportState reportState) : base(source, state, reportState)
        {
        }

        public bool NeedSave { get; set; }

        public override void UpdateViewChildren()
        {
        }
    }
}
