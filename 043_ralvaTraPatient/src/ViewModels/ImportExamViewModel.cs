using System;

namespace ralvaTra.Patient.ViewModels
{
	/// <summary>
	/// View model for the data of an exam to be imported, but not yet added
	/// to the database. Derived from <see cref="EditExamViewModel"/>.
	/// </summary>
	public class ImportExamViewModel : EditExamViewModel
	{
		/// <summary>
		/// Passes true to the base constructor; what that flag controls is defined in
		/// EditExamViewModel.
		/// </summary>
		public ImportExamViewModel(Data.IPatientData source, PatientStateManager state)
			: base(source, state, true)
		{ }

		/// <summary>
		/// The exam to be imported.
		/// </summary>
		public override Data.Exam Exam
		{
			get => _exam;
			set
			{
				bool refreshUsers = false;
				// A null exam or a visit other than the one whose permissions are cached forces a
				// full user refresh.
				if (value == null || value.VisitId != _permittedUsersVisitId)
					refreshUsers = true; // refresh all users we do not know or the ones of the new visit

				_exam = value;
				if (value != null)
					IsReadOnly = value.ReadOnly;

				_SendPropertyChanged("Exam");
				// Raised on every assignment so bindings re-read the ID's editability together
				// with the new exam.
				_SendPropertyChanged("IsExamIdReadOnly");
				_RefreshPermittedUsers(refreshUsers);
			}
		}

		/// <summary>
		/// Is the ID not editable.
		/// </summary>
		public override bool IsExamIdReadOnly => false;

		/// <summary>
		/// Special behavior for the import exam. Default behavior is overwritten to allow auto
		/// select a selected visit if none is set and to restore the permissions but not the
		/// visit data (this object is not yet added to the database).
		/// </summary>
		protected override void _RefreshProperty(Extensions.LocalServiceHint hint, Guid uniqueId)
		{
			if (Exam == null)
				return;

			if (hint == Extensions.LocalServiceHint.MODIFY_VISIT)
			{
				if (Visit == null && uniqueId != Guid.Empty)
				{
					// automatically set the visit when it was a possible one
					Visit = _PatientDataSource.GetVisit(uniqueId, null);
					// Keeps the exam's VisitId in step with the visit chosen automatically.
					Exam.VisitId = Visit.VisitId;
				}
				if (Visit != null && Visit.VisitId == uniqueId)
				{
					_permittedUsers = null;
					_modifyAccessUsers = null;

					// Clearing the cached visit ID makes the next permission lookup reload the
					// users instead of reusing the cleared lists.
					_permittedUsersVisitId = Guid.Empty; // force to refresh visit permissions
					_SendPropertyChanged("PermittedUsers");
					_SendPropertyChanged("ModifyAccessUsers");
				}
			}
		}
	}
}
