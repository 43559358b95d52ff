using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.ViewModels.Admin
{
    public class WorkflowStatesViewModel : PatientViewModelBase
    {
        public WorkflowStatesViewModel(IPatientData source, PatientStateManager state) : base(source, state, true)
        {
        }
    }
}
