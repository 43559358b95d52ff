/*
 * A report administration tab built on ReportBaseDocViewModel that adds nothing but an empty
 * UpdateViewChildren, so all else comes from the base class.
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
    public class ReportXamlViewModel : ReportBaseDocViewModel
    {
        public ReportXamlViewModel(IPatientData source, PatientStateManager state, ReportState reportState) : base(source, state, reportState)
        {
        }

        public override void UpdateViewChildren()
        {
        }
    }
}
