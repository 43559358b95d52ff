/*
 * Provides the shared base for import dialogs: the import path, the Browse, Import, Cancel and
 * Preview commands, and hooks that derived classes override. Browse clears the state, shows an
 * open-file dialog and stores the chosen path. Preview starts the Reader application with the path
 * and server access data. When that process exits, a prune info file that points back to the same
 * path triggers an import on the UI thread. ExecuteImport and _SetupImport are empty hooks here.
 */
using System;
using System.IO;
using System.Reflection;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Patient.ViewModels
{
	public class ImportViewModelBase : PatientViewModelBase
	{
		/// <summary>
		/// Derived classes can write this field directly, but doing so skips the change
		/// notifications that the ImportPath setter raises.
		/// </summary>
		protected string _importPath;

		public Command BrowseCommand { get; protected set; }

		public Command ImportCommand { get; protected set; }

		public Command CancelCommand { get; protected set; }

		public Command PreviewCommand { get; protected set; }

		public bool ImportPathExists
		{
			get
			{
				if (ImportPath == null)
				{
					return false;
				}
				return File.Exists(ImportPath);
			}
		}

		public string ImportPath
		{
			get
			{
				return _importPath;
			}
			set
			{
				// It also raises IsCompressAvailable, Compress and AvailableExamTypes, which are
				// computed from the path, so their bindings refresh on every path change.
				_importPath = value;
				_SendPropertyChanged("IsCompressAvailable");
				_SendPropertyChanged("Compress");
				_SendPropertyChanged("ImportPath");
				_SendPropertyChanged("ImportPathExists");
				_SendPropertyChanged("AvailableExamTypes");
			}
		}

		public int FileDialogFilterIndex { get; set; }

		public ImportViewModelBase(IPatientData source, PatientStateManager state)
			: base(source, state, isSubViewModel: true)
		{
			// Unlike the expression-bodied commands elsewhere, these are created once and kept.
			BrowseCommand = new Command(CanBrowse, ExecuteBrowse);
			ImportCommand = new Command(CanImport, ExecuteImport);
			CancelCommand = new Command(CanCancel, ExecuteCancel);
			PreviewCommand = new Command(CanPreview, ExecutePreview);
		}

		public virtual bool CanBrowse()
		{
			return true;
		}

		public virtual string Filter => string.Empty;

		public virtual string DefaultExtension => string.Empty;

		public virtual string InitialDirectory => string.Empty;

		public virtual void ExecuteBrowse()
		{
			// _Clear runs before the dialog, so the state is reset even if the user cancels, and
			// the base version has already set the path passed to the dialog to null.
			_Clear();
			Tuple<string, int> tuple = _GetService<IFileDialogService>().ShowOpenFileDialog(Filter, DefaultExtension, ImportPath, InitialDirectory);
			// A null result or an empty file name leaves the cleared state; otherwise the filter
			// index is stored before the path.
			if (tuple != null && tuple.Item1.Length > 0)
			{
				FileDialogFilterIndex = tuple.Item2;
				ImportPath = tuple.Item1;
			}
		}

		public virtual bool CanImport()
		{
			return true;
		}

		public virtual void ExecuteImport()
		{
		}

		public virtual bool CanPreview()
		{
			return !string.IsNullOrEmpty(ImportPath);
		}

		public virtual void ExecutePreview()
		{
			try
			{
				// The Reader executable is looked for next to the entry assembly, under the name
				// that ILaunchService gives for "Reader".
				string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
				ILaunchService service = ServiceContainer.Current.GetService<ILaunchService>();
				path = Path.Combine(path, service.GetApplicationName("Reader"));
				string arguments = string.Format("\"{0}\"", ImportPath);
				AccessInfo accessInfo = State.RequestAccessInfo(Guid.Empty, AccessLevel.None, AccessApplicationTypes.Reader);
				// The arguments are the quoted import path, an "rsa=" value made of the server
				// address, identity and version separated by "|", and an "acd=" access code
				// formatted with "d".
				arguments = string.Format("\"{0}\" \"rsa={1}|{2}|{3}\" \"acd={4:d}\"", ImportPath, State.GetReaderServerAddress(), State.GetServerIdentity(), State.ServerVersion, accessInfo.AccessCode);
				ServiceContainer.Current.GetService<IRunProcessService>().RunWithExitAction(path, arguments, _OnPreviewExit);
			}
			catch (Exception error)
			{
				State.Error = error;
			}
		}

		private void _OnPreviewExit(object sender, EventArgs e)
		{
			// LoadFile may return null. The import starts only when the file's local data path
			// equals ImportPath, compared case-insensitively.
			using (PruneInfoFile data = PruneInfoFile.LoadFile(ImportPath))
			{
				if (data != null && data.LocalDataFilePath.Equals(ImportPath, StringComparison.OrdinalIgnoreCase))
				{
					// The import or the error message runs through the application dispatcher, so
					// it happens on the UI thread.
					System.Windows.Application.Current.Dispatcher.Invoke(delegate
					{
						if (CanImport())
						{
							ExecuteImport();
						}
						else
						{
							_GetService<IMessageBoxService>().ShowErrorMessage(_LoadString("UnableToImportCaptionString"), _LoadString("UnableToImportMessageString"));
						}
					});
				}
			}
		}

		private void CheckVideoOption(ref string arguments)
		{
			if (this is ImportViewModel importViewModel && !importViewModel.CanPlayVideo && importViewModel.ExamToImport.HasVideo.HasValue && importViewModel.ExamToImport.HasVideo == true)
			{
				arguments += " \"DISABLEVIDEO\"";
				_GetService<IMessageBoxService>().ShowInfoMessage(_LoadString("UserInformationString"), _LoadString("PreviewVideoIsNotAvailable"));
			}
		}

		/// <summary>
		/// Returns null here; derived overrides check for null before changing the result.
		/// </summary>
		protected virtual ExamDataImportInfo _SetupImport()
		{
			return null;
		}

		public virtual bool CanCancel()
		{
			return true;
		}

		public virtual void ExecuteCancel()
		{
			_Clear();
		}

		protected virtual void _Clear()
		{
			// Clearing goes through the property so that every path-dependent notification fires.
			ImportPath = null;
		}

		protected override void _StaticDataRefreshed(RefreshHint hint)
		{
		}
	}
}
