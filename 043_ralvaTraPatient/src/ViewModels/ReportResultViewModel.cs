using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.ViewModels
{
    public class ReportResultViewModel : PatientViewModelBase
    {
        public ReportResultViewModel(IPatientData source, PatientStateManager state) : base(source, state, true)
        {
        }
    }
}
