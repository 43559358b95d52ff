/*
 * Extends the import dialog with a compression option, a spike-and-seizure flag and a patient
 * mismatch warning. Compression becomes visible and on at login, but the effective Compress value
 * also depends on the import file's extension. Before an import, _ShouldContinue copies Compress
 * into the import info. For GZip transfers it checks the temp drive's free space and may switch
 * compression off. Changing the selected patient compares that patient with the exam file's
 * patient data and raises a warning text when they differ.
 */
using System;
using System.ComponentModel;
using System.IO;
using ralvaTra.Localization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using log4net;

namespace ralvaTra.Patient.ViewModels
{
	public class ImportViewModel2 : ImportViewModel
	{
		private bool _isCompressVisible;

		private bool _compress;

		private bool _performSpikeAndSeizure;

		private bool _showPossiblePatientMismatchWarning;

		private string _patientDataMismatchString;

		public bool IsCompressVisible
		{
			get
			{
				return _isCompressVisible;
			}
			set
			{
				_isCompressVisible = value;
				_SendPropertyChanged("IsCompressVisible");
			}
		}

		/// <summary>
		/// Recomputed on every read; the base ImportPath setter raises this name and Compress so
		/// that bindings refresh when the path changes.
		/// </summary>
		public bool IsCompressAvailable
		{
			get
			{
				// Files that are already in Fenmerio zip format cannot be compressed again. With no
				// path, compression counts as available.
				if (ImportPath != null)
				{
					return !FixedFileformats.IsFenmerioFENVEZAZip(Path.GetExtension(ImportPath));
				}
				return true;
			}
		}

		/// <summary>
		/// The stored flag is combined with availability. For example, a true flag with a zip path
		/// reads false.
		/// </summary>
		public bool Compress
		{
			get
			{
				if (_compress)
				{
					return IsCompressAvailable;
				}
				return false;
			}
			set
			{
				_compress = value;
				_SendPropertyChanged("Compress");
			}
		}

		public bool PerformSpikeAndSeizure
		{
			get
			{
				return _performSpikeAndSeizure;
			}
			set
			{
				_performSpikeAndSeizure = value;
				_SendPropertyChanged("PerformSpikeAndSeizure");
			}
		}

		public bool ShowPossiblePatientMismatchWarning
		{
			get
			{
				return _showPossiblePatientMismatchWarning;
			}
			set
			{
				_showPossiblePatientMismatchWarning = value;
				_SendPropertyChanged("ShowPossiblePatientMismatchWarning");
				if (_showPossiblePatientMismatchWarning)
				{
					// Builds the warning text as a caption line, then tab-aligned name and
					// date-of-birth lines, with the date in short date format; _examInfo and its
					// Patient must be set.
					PatientDataMismatchString = string.Format("{0}\n{1}:\t\t{2}\n{3}:\t{4:d}", _LoadString("AssignedPatientDoesNotMatchInfoInExamDataFileString"), _LoadString("NameString"), _examInfo.Patient.FullName, _LoadString("DateOfBirthString"), _examInfo.Patient.DateOfBirth);
				}
			}
		}

		public string PatientDataMismatchString
		{
			get
			{
				return _patientDataMismatchString;
			}
			set
			{
				_patientDataMismatchString = value;
				_SendPropertyChanged("PatientDataMismatchString");
			}
		}

		public ImportViewModel2(IPatientData source, PatientStateManager state)
			: base(source, state)
		{
		}

		protected override void _LoggedIn(object sender, EventArgs e)
		{
			try
			{
				// The option is shown and defaults to on before the base login handling runs; any
				// exception is only logged.
				IsCompressVisible = true;
				Compress = IsCompressVisible;
				base._LoggedIn(sender, e);
			}
			catch (Exception exception)
			{
				_Logger.Error(exception);
			}
		}

		protected override bool _ShouldContinue(IMessageBoxService msg, ExamDataImportInfo importInfo)
		{
			importInfo.Compress = Compress;
			// The space check and the base check run only for GZip transfers with compression on;
			// every other case returns true without calling the base.
			if (_transferMethod == TransferMethod.GZipFile && importInfo.Compress)
			{
				bool continueImport = true;
				string tempPath = Path.GetTempPath();
				if (!_CheckDriveHasEnoughSpaceForCompressedData(msg, importInfo, tempPath))
				{
					// Answering No stops the import. Answering Yes continues without compression
					// rather than failing on a full temp drive.
					if (msg.ShowYesNoQuestion(_LoadString("InsufficientSpaceToCompressCaptionString"), string.Format(_LoadString("InsufficientSpaceToCompressQuestionString"), Path.GetPathRoot(tempPath))) == MessageBoxResult.No)
					{
						continueImport = false;
					}
					else
					{
						importInfo.Compress = false;
					}
				}
				return continueImport && base._ShouldContinue(msg, importInfo);
			}
			return true;
		}

		protected override void _ImportPatientViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedPatient")
			{
				// A mismatch needs a selected patient and either a known exam birth date (not
				// MinValue) that differs from the selected one, where a missing date counts as
				// MinValue, or a non-empty exam last name that differs by exact comparison.
				// Example: an exam with a birth date and a selected patient without one is
				// reported.
				if (base.ImportPatientViewModel.SelectedPatient != null && ((_examInfo.Patient.DateOfBirth != DateTime.MinValue && _examInfo.Patient.DateOfBirth != base.ImportPatientViewModel.SelectedPatient.DateOfBirth.GetValueOrDefault(DateTime.MinValue)) || (!string.IsNullOrEmpty(_examInfo.Patient.LastName) && _examInfo.Patient.LastName != base.ImportPatientViewModel.SelectedPatient.LastName)))
				{
					ShowPossiblePatientMismatchWarning = true;
				}
				else
				{
					ShowPossiblePatientMismatchWarning = false;
				}
			}
			base._ImportPatientViewModelPropertyChanged(sender, e);
		}

		protected override ExamDataImportInfo _SetupImport()
		{
			// The base may return null; the flag is set only on a real import info.
			ExamDataImportInfo examDataImportInfo = base._SetupImport();
			if (examDataImportInfo != null)
			{
				examDataImportInfo.PerformSpikeAndSeizure = _performSpikeAndSeizure;
			}
			return examDataImportInfo;
		}

		private bool _CheckDriveHasEnoughSpaceForCompressedData(IMessageBoxService msg, ExamDataImportInfo importInfo, string tempPath)
		{
			if (!importInfo.Compress)
			{
				return true;
			}
			Tools.GetDiskFreeSpaceEx(tempPath, out var pFreeBytesAvailable, out var _, out var _);
			// The free space must be strictly greater than the total size; equal values count as
			// not enough.
			return pFreeBytesAvailable > (ulong)importInfo.TotalSize;
		}

		protected override void _Clear()
		{
			// The base clears ImportPath first; Compress is left as it was.
			base._Clear();
			PerformSpikeAndSeizure = false;
		}
	}
}
