/*
 * Specializes MainViewModel for routine acquisition by overriding the state manager factory to
 * build a RoutineRecorderStateManager paired with a RoutineReviewDisplayViewModel.
 */
#region Namespaces

using ralvaTra.Acquire.ViewModels;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using ralvaTra.Signum.ViewModels.Logics;
using System;
using System.Windows;

#endregion 

namespace ralvaTra.Acquire.Routine
{
	internal class RoutineMainViewModel : MainViewModel
	{
		public RoutineMainViewModel(IPatientData patientData, AcquirePatientStateManagerProxy patientState) : base(patientData, patientState)
		{

		}

		#region MainViewModel overrides

		protected override void _CreateStateManager(IPatientData dataSource, PatientStateManager patientState, Guid instanceId)
		{
            State = new RoutineRecorderStateManager(dataSource, patientState, instanceId) { ConfigCache = Config };
		    // The display is constructed from State, so State must be assigned first. The
		    // Thickness leaves 25 units above the traces, 10 below and none at the sides.
		    State.SetInterfaces(new RoutineReviewDisplayViewModel(State, DataSource, PatientState) { TraceMargin = new Thickness(0, 25, 0, 10) });
		}

		protected override void _LoadSettings()
		{
			base._LoadSettings();
		}

		#endregion 
	}
}
