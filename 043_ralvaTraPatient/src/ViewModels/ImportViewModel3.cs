/*
 * Extends ImportViewModel2 with a permissions dialog, an ImportPatientViewModel2 patient picker
 * and a separate setup path for FENVEZA-only imports. After login the permissions command becomes
 * usable, and it follows CanImport. For ordinary imports the base setup runs and, when State is
 * acquiring on a single connection, Playback is added to the import behavior.
 */
using System;
using System.IO;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.ViewModels
{
	public class ImportViewModel3 : ImportViewModel2
	{
		private bool _isPermissionsVisible;

		public bool IsPermissionsVisible
		{
			get
			{
				return _isPermissionsVisible;
			}
			set
			{
				_isPermissionsVisible = value;
				_SendPropertyChanged("IsPermissionsVisible");
			}
		}

		/// <summary>
		/// A new Command is built on every read; it can run only when permissions are visible and
		/// CanImport allows it.
		/// </summary>
		public Command ShowPermissionsCommand => new Command(_CanShowPermissions, _ExecuteShowPermissions);

		public ImportViewModel3(IPatientData source, PatientStateManager state)
			: base(source, state)
		{
		}

		protected override ImportPatientViewModel _GetPatientViewModel()
		{
			// ImportExamViewModel is assigned before the patient view model is created, because
			// the new view model receives it.
			ImportExamViewModel = new ImportExamViewModel(_PatientDataSource, State);
			return new ImportPatientViewModel2(_PatientDataSource, State, ImportExamViewModel);
		}

		protected override void _LoggedIn(object sender, EventArgs e)
		{
			try
			{
				IsPermissionsVisible = true;
				base._LoggedIn(sender, e);
			}
			catch (Exception exception)
			{
				_Logger.Error(exception);
			}
		}

		private bool _CanShowPermissions()
		{
			if (IsPermissionsVisible)
			{
				return CanImport();
			}
			return false;
		}

		private void _ExecuteShowPermissions()
		{
			try
			{
				// When the dialog result is false, the permissions are reloaded from their source;
				// a thrown exception goes to State.Error.
				if (!(bool)_GetService<ralvaTra.Patient.Data.IDialogService>().ShowTransparentDialog("ralvaTra.Patient.Controls.PatientViewControls.PermissionsDialog", "ralvaTra.Patient.Controls", ImportPatientViewModel.PermissionViewModel))
				{
					ImportPatientViewModel.PermissionViewModel.ReloadPermissions();
				}
			}
			catch (Exception error)
			{
				State.Error = error;
			}
		}

		protected override ExamDataImportInfo _SetupImport()
		{
			// For FENVEZA-only imports, the base setup is skipped entirely: two files, the data file
			// with its own extension and the sibling "tev" file. For "C:\d\a.x" that is
			// "C:\d\a.tev". The compress and spike flags are not set here.
			if (_importFENVEZAOnly)
			{
				// The import info uses the selected connection's server certificate thumbprint and
				// always carries Initalize and Playback.
				return new ExamDataImportInfo(State.LoginViewModel.SelectedConnection.ServerCertificateThumbprint, ExamToImport.ExamId, new ImportFileInfo[2]
				{
					new ImportFileInfo(ImportPath, new string[1] { Path.GetExtension(ImportPath) }),
					new ImportFileInfo(Path.ChangeExtension(ImportPath, "tev"), new string[0])
				}, true, ImportBehavior.Initalize | ImportBehavior.Playback, FileTransferJobType.Normal);
			}
			ExamDataImportInfo examDataImportInfo = base._SetupImport();
			// Playback is added only when State is acquiring without a dual connection and the
			// base produced an import info.
			if (State.IsAcquire && !State.IsDualConnection && examDataImportInfo != null)
			{
				examDataImportInfo.ImportBehavior |= ImportBehavior.Playback;
			}
			return examDataImportInfo;
		}
	}
}
