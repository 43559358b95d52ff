/*
 * Holds the state behind the exam export dialog: the user picks one of three formats and a
 * destination path, sets the video, attachments, anonymize and self-contained flags, and then runs
 * ExportCommand. The flag setters change one another, and choosing a format through _SetExtension
 * enables or disables flags and rewrites the destination's extension. Every option getter first
 * checks the Read bit of CurrentUserAccessLevel. Without it, Anonymize and SelfContained read true
 * and the other options read false. _ExecuteExport checks the path, free space, an existing file
 * and a FAT32 drive, then passes the request to State.Export or State.ExportSelfContained.
 */
using System;
using System.IO;
using System.Linq;
using ralvaTra.Branding;
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using Toolbox.Utils;
using Toolbox.Utils.Converters;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using log4net;

namespace ralvaTra.Patient.ViewModels
{
	public class ExportViewModel : PatientViewModelBase
	{
		private const string _selfContainedExportExtension = ".iso";

		private ILog _logger = LogManager.GetLogger(typeof(ExportViewModel));

		private string _password;

		private bool _includeVideo;

		private bool _includeAttachments;

		private bool _isIncludeVideoEnabled;

		private bool _isIncludeAttachmentsEnabled;

		private bool _isAnonymizeEnabled;

		private bool _anonymize;

		private bool _isSelfContained;

		private AccessLevel _accessLevel;

		private FileFormat _fileformat;

		/// <summary>
		/// Written directly by the constructor and by _SetDestPath; only _SetDestPath raises the
		/// DestPath change notification.
		/// </summary>
		protected string _destPath;

		private bool _result;

		/// <summary>
		/// When true, an export exception is logged and rethrown; otherwise it is logged and stored
		/// in State.Error.
		/// </summary>
		public bool ThrowExportErrors { get; set; }

		/// <summary>
		/// The expression body builds a new Command on every read of the property.
		/// </summary>
		public Command ExportCommand => new Command(_CanExport, _ExecuteExport);

		public Command BrowseCommand => new Command(_CanBrowse, _ExecuteBrowse);

		public Guid ExamId { get; set; }

		public FileFormat[] Fileformats { get; set; }

		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				_password = value;
				_SendPropertyChanged("Password");
			}
		}

		public bool IncludeVideo
		{
			get
			{
				// Without the Read bit the getter reports false whatever was stored, and
				// _ExecuteExport reads this property, so the export request is masked too.
				if ((CurrentUserAccessLevel & AccessLevel.Read) == 0)
				{
					return false;
				}
				return _includeVideo;
			}
			set
			{
				_includeVideo = value;
				_SendPropertyChanged("IncludeVideo");
				// Switching video on clears Anonymize. The Anonymize setter only clears the other
				// options when given true, so the calls do not loop.
				if (value)
				{
					Anonymize = false;
				}
			}
		}

		public bool IncludeAttachments
		{
			get
			{
				if ((CurrentUserAccessLevel & AccessLevel.Read) == 0)
				{
					return false;
				}
				return _includeAttachments;
			}
			set
			{
				_includeAttachments = value;
				_SendPropertyChanged("IncludeAttachments");
				if (value)
				{
					Anonymize = false;
				}
			}
		}

		public bool IsIncludeVideoEnabled
		{
			get
			{
				if ((CurrentUserAccessLevel & AccessLevel.Read) == 0)
				{
					return false;
				}
				return _isIncludeVideoEnabled;
			}
			set
			{
				_isIncludeVideoEnabled = value;
				_SendPropertyChanged("IsIncludeVideoEnabled");
				// Disabling the option also switches it off, so a hidden checkbox can't keep a
				// stale true value.
				if (!value)
				{
					IncludeVideo = false;
				}
			}
		}

		public bool IsIncludeAttachmentsEnabled
		{
			get
			{
				if ((CurrentUserAccessLevel & AccessLevel.Read) == 0)
				{
					return false;
				}
				return _isIncludeAttachmentsEnabled;
			}
			set
			{
				_isIncludeAttachmentsEnabled = value;
				_SendPropertyChanged("IsIncludeAttachmentsEnabled");
				if (!value)
				{
					IncludeAttachments = false;
				}
			}
		}

		public bool IsAnonymizeEnabled
		{
			get
			{
				if ((CurrentUserAccessLevel & AccessLevel.Read) == 0)
				{
					return false;
				}
				return _isAnonymizeEnabled;
			}
			set
			{
				_isAnonymizeEnabled = value;
				_SendPropertyChanged("IsAnonymizeEnabled");
			}
		}

		public bool Anonymize
		{
			get
			{
				// Without the Read bit this reads true, so any export by such a user is
				// anonymized.
				if ((CurrentUserAccessLevel & AccessLevel.Read) == 0)
				{
					return true;
				}
				return _anonymize;
			}
			set
			{
				_anonymize = value;
				_SendPropertyChanged("Anonymize");
				if (value)
				{
					IncludeVideo = false;
					IncludeAttachments = false;
				}
			}
		}

		/// <summary>
		/// IsSelfContained and SelfContained share _isSelfContained. Setting one raises only its
		/// own property name, so a binding on the other is not notified.
		/// </summary>
		public bool IsSelfContained
		{
			get
			{
				if ((CurrentUserAccessLevel & AccessLevel.Read) == 0)
				{
					return false;
				}
				return _isSelfContained;
			}
			set
			{
				_isSelfContained = value;
				_SendPropertyChanged("IsSelfContained");
			}
		}

		public bool SelfContained
		{
			get
			{
				if ((CurrentUserAccessLevel & AccessLevel.Read) == 0)
				{
					return true;
				}
				return _isSelfContained;
			}
			set
			{
				_isSelfContained = value;
				_SendPropertyChanged("SelfContained");
				// Order matters here: Anonymize = true runs last and its setter clears
				// IncludeVideo again. The end state is video off, attachments off and anonymize
				// on.
				if (value)
				{
					IncludeVideo = true;
					IncludeAttachments = false;
					Anonymize = true;
				}
			}
		}

		public string SelfContainedExportPassword { get; set; }

		public AccessLevel CurrentUserAccessLevel
		{
			get
			{
				return _accessLevel;
			}
			set
			{
				_accessLevel = value;
				_SendPropertyChanged("CurrentUserAccessLevel");
			}
		}

		public FileFormat Fileformat
		{
			get
			{
				return _fileformat;
			}
			set
			{
				_fileformat = value;
				_SendPropertyChanged("Fileformat");
				_SetExtension();
			}
		}

		public string DestPath
		{
			get
			{
				return _destPath;
			}
			set
			{
				// The path is stored first and then given the current format's extension. For
				// example, with a FENVEZA format whose FileExtension is ".abc", "C:\x\exam.dat"
				// becomes "C:\x\exam.abcz".
				_SetDestPath(value);
				_SetExtension();
			}
		}

		public bool Result
		{
			get
			{
				return _result;
			}
			set
			{
				_result = value;
				_SendPropertyChanged("Result");
			}
		}

		/// <summary>
		/// Setting Fileformat inside _InitFileFormatsDropdown runs _SetExtension while _destPath is
		/// still null, and Path.ChangeExtension(null, ...) returns null. The path is therefore
		/// assigned afterwards and _SetExtension runs again to apply the extension.
		/// </summary>
		public ExportViewModel(IPatientData source, PatientStateManager state, string destination)
			: base(source, state, isSubViewModel: true)
		{
			ThrowExportErrors = false;
			Result = false;
			IncludeVideo = true;
			IncludeAttachments = true;
			Anonymize = false;
			SelfContained = false;
			_InitFileFormatsDropdown();
			_destPath = destination;
			_SetExtension();
		}

		private bool _CanExport()
		{
			// Only an empty path is rejected here; the directory, file name, space and drive
			// checks happen when the command runs.
			return !string.IsNullOrEmpty(_destPath);
		}

		private bool _CanBrowse()
		{
			return true;
		}

		/// <summary>
		/// A null format (possible for the first two dropdown entries) changes nothing. Every
		/// matched branch sets IsSelfContained to false, which also clears SelfContained because
		/// they share a field. Format ids that match no branch leave all flags and the path as they
		/// were.
		/// </summary>
		private void _SetExtension()
		{
			if (_fileformat == null)
			{
				return;
			}
			if (_fileformat.FileFormatId == FixedFileformats.EDF)
			{
				// Disabling these options through their setters also clears IncludeVideo and
				// IncludeAttachments.
				IsIncludeVideoEnabled = false;
				IsIncludeAttachmentsEnabled = false;
				Anonymize = true;
				IsAnonymizeEnabled = true;
				IsSelfContained = false;
				_SetDestPath(Path.ChangeExtension(DestPath, _fileformat.FileExtension));
			}
			else if (FixedFileformats.IsFenmerioFENVEZA(_fileformat.FileFormatId))
			{
				IsIncludeVideoEnabled = true;
				IsIncludeAttachmentsEnabled = true;
				IsAnonymizeEnabled = true;
				IsSelfContained = false;
				_SetDestPath(Path.ChangeExtension(DestPath, _fileformat.FileExtension + "z"));
			}
			else if (_fileformat.FileFormatId == FixedFileformats.KeepCurrentFileFormat)
			{
				IsIncludeVideoEnabled = true;
				IsIncludeAttachmentsEnabled = false;
				IsAnonymizeEnabled = true;
				IsSelfContained = false;
				_SetDestPath(Path.ChangeExtension(DestPath, ".iso"));
			}
		}

		private void _SetDestPath(string value)
		{
			_destPath = value;
			_SendPropertyChanged("DestPath");
		}

		private void _InitFileFormatsDropdown()
		{
			FileFormat[] fileFormats = _PatientDataSource.GetFileFormats();
			// Uses the brand's FENVEZA format, or else the first Fenmerio FENVEZA format. FirstOrDefault
			// gives null when nothing matches, so the first two entries can be null. The third
			// entry is always built locally.
			FileFormat fileFormat = fileFormats.FirstOrDefault((FileFormat x) => x.FileFormatId == BrandHelper.GetBrand().GetFENVEZAFileFormat()) ?? fileFormats.FirstOrDefault((FileFormat x) => FixedFileformats.IsFenmerioFENVEZA(x.FileFormatId));
			// The order is fixed: FENVEZA first, EDF second, self-contained third. The default
			// selection is index 0, which may be null.
			Fileformats = new FileFormat[3]
			{
				fileFormat,
				fileFormats.FirstOrDefault((FileFormat x) => x.FileFormatId == FixedFileformats.EDF),
				_CreateSelfContainedOption()
			};
			Fileformat = Fileformats[0];
		}

		private void _ExecuteExport()
		{
			try
			{
				if (!_IsExportPathValid(_destPath))
				{
					return;
				}
				// These State calls run before the free-space check and the dialogs, so they
				// happen even when the user later cancels.
				State.CheckSync();
				State.LocalPropertyChanged(LocalServiceHint.Import, Guid.Empty);
				if (!_IsEnoughFreeSpace())
				{
					return;
				}
				_GetService<IMessageBoxService>().ShowWarningMessage(Strings.DataExportCaptionString, Strings.DataExportWarningString);
				bool overwriteExisting = false;
				// If the file exists, Yes marks it for overwriting and any other answer ends the
				// export with nothing changed.
				if (File.Exists(_destPath))
				{
					if (_GetService<IMessageBoxService>().ShowYesNoQuestion(_LoadString("FileExistsString"), _LoadString("FileExistsOverwriteQuestionString")) == MessageBoxResult.Yes)
					{
						overwriteExisting = true;
					}
					else
					{
						return;
					}
				}
				FileInfo fileInfo = new FileInfo(_destPath);
				// The drive format of the destination root is lower-cased before the search, so
				// "FAT32" also matches. On such a drive the export is skipped, Result stays
				// unchanged and an existing file is not deleted.
				if (fileInfo.Directory != null && new DriveInfo(fileInfo.Directory.Root.FullName).DriveFormat.ToLower().Contains("fat32"))
				{
					_GetService<IMessageBoxService>().ShowWarningMessage(_LoadString("ExportExamString"), _LoadString("ExportExamFat32DriveFormat"));
				}
				else
				{
					if (overwriteExisting)
					{
						File.Delete(_destPath);
					}
					// Result is set before the State export call is made.
					Result = true;
					// EDF and Fenmerio formats go through Export. The self-contained option goes
					// through ExportSelfContained.
					if (_fileformat.FileFormatId == FixedFileformats.EDF || FixedFileformats.IsFenmerioFENVEZA(_fileformat.FileFormatId))
					{
						// The option properties are passed rather than their fields, so the
						// Read-access masking applies. The password comes from the raw field.
						State.Export(ExamId, _destPath, _password, IncludeVideo, IncludeAttachments, Anonymize, _fileformat.FileFormatId);
					}
					else if (_fileformat.FileFormatId == FixedFileformats.KeepCurrentFileFormat)
					{
						State.ExportSelfContained(ExamId, _destPath, _password, IncludeVideo, IncludeAttachments, Anonymize, _fileformat.FileFormatId);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				if (ThrowExportErrors)
				{
					throw;
				}
				State.Error = ex;
			}
		}

		private void _ExecuteBrowse()
		{
			try
			{
				bool restoreDirectory;
				// The chosen path is applied only when the dialog's out flag is true; the DestPath
				// setter then rewrites its extension for the current format.
				string selectedPath = _GetService<IFileDialogService>().ShowSaveFileDialog(string.Empty, null, _destPath, out restoreDirectory);
				if (restoreDirectory)
				{
					DestPath = selectedPath;
				}
			}
			catch (Exception error)
			{
				State.Error = error;
			}
		}

		/// <summary>
		/// The name is a resource key built from the brand's short name plus a fixed suffix. The
		/// KeepCurrentFileFormat id routes the export to ExportSelfContained.
		/// </summary>
		private FileFormat _CreateSelfContainedOption()
		{
			return new FileFormat
			{
				FileExtension = ".iso",
				Name = _LoadString(BrandHelper.GetBrand().GetShortBrandName() + "SelfContainedExportString"),
				FileFormatId = FixedFileformats.KeepCurrentFileFormat
			};
		}

		private bool _IsEnoughFreeSpace()
		{
			long examSize = default(long);
			using (new WaitCursor())
			{
				examSize = _PatientDataSource.GetExportExamSize(ExamId, IncludeVideo);
			}
			// The export is blocked only when the free-space query succeeds and the size is
			// larger. If the query fails, the export goes ahead. Example: a 5 GB exam against 4 GB
			// free shows the warning with the formatted size and returns false.
			if (Tools.GetDiskFreeSpaceEx(Path.GetDirectoryName(_destPath), out var pFreeBytesAvailable, out var _, out var _) && (ulong)examSize > pFreeBytesAvailable)
			{
				object formattedSize = new ByteSizeConverter().Convert(examSize, null, "auto", null);
				_GetService<IMessageBoxService>().ShowWarningMessage(_LoadString("DataExportCaptionString"), string.Format(_LoadString("ExportExamMinimumFreeDiskSpace"), formattedSize));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Checks run in order: the path is an existing directory, the parent directory does not
		/// exist, the file name is invalid. Only the first failure is reported.
		/// </summary>
		private bool _IsExportPathValid(string path)
		{
			if (Directory.Exists(path))
			{
				_GetService<IMessageBoxService>().ShowWarningMessage(_LoadString("UserInformationString"), _LoadString("ExportExamPathIsDirectoryString"));
				return false;
			}
			string directoryName = Path.GetDirectoryName(path);
			if (!Directory.Exists(directoryName))
			{
				_GetService<IMessageBoxService>().ShowWarningMessage(_LoadString("UserInformationString"), _LoadString("ExportExamInvalidDirectoryString"));
				return false;
			}
			if (!Tools.IsValidFileName(Path.GetFileName(path)))
			{
				_GetService<IMessageBoxService>().ShowWarningMessage(_LoadString("UserInformationString"), _LoadString("ExportExamInvalidFileNameString"));
				return false;
			}
			return true;
		}

		protected override void _StaticDataRefreshed(RefreshHint hint)
		{
		}
	}
}
