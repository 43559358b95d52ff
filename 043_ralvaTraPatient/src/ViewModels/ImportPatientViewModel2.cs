/*
 * Ignores refresh notifications raised while a patient is being selected. When the currently
 * selected visit changes, it reloads that visit and hands it to the permission view model before
 * the base refresh runs.
 */
using System;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Patient.ViewModels
{
    public class ImportPatientViewModel2 : ImportPatientViewModel
    {
		#region Private Fields

		/// <summary>
		/// True only while the SelectedPatient setter is running the base setter, and read by
		/// _RefreshProperty.
		/// </summary>
		private bool _settingSelectedPatient;

		#endregion Private Fields

		#region Public Constructors

		public ImportPatientViewModel2(IPatientData source, PatientStateManager state, ImportExamViewModel importexamvm) : base(
		source, state, importexamvm)
		{
		}

		#endregion Public Constructors

		#region Public Properties

		public override Data.Patient SelectedPatient
		{
			get
			{
				return base.SelectedPatient;
			}

			set
			{
				_settingSelectedPatient = true;
				try
				{
					base.SelectedPatient = value;
				}
				finally
				{
					// Cleared in finally so that an exception from the base setter cannot leave
					// refreshes suppressed.
					_settingSelectedPatient = false;
				}
			}
		}

		#endregion Public Properties

		#region Protected Methods

		protected override void _RefreshProperty(LocalServiceHint hint, Guid uniqueId)
		{
			// Returns before the base refresh, so every hint is dropped while no visit is selected
			// or a patient is being set.
			if (SelectedPatientVisit == null || _settingSelectedPatient)
				return;

			if (hint == LocalServiceHint.VisitChanged)
			{
				if (uniqueId == SelectedPatientVisit.VisitId)
				{
					// Only a change to the selected visit's own id reloads it, and the reloaded
					// instance is what the permission view model receives.
					SelectedPatientVisit = _PatientDataSource.GetVisit(uniqueId, null);
					PermissionViewModel.Visit = SelectedPatientVisit;
				}
			}

			base._RefreshProperty(hint, uniqueId);
		}

		#endregion Protected Methods
	}
}
