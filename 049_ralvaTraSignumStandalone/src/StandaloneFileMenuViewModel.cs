/*
 * Preview file menu that never offers saving a pruned exam. Its export asks for a target path
 * through the file dialog service, offering EDF or the brand's Signum extension. It then passes
 * that path, with exam and patient info, to the standalone state's ConvertCurrentFileAsync.
 */
using ralvaTra.Branding;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels;
using System;
using Toolbox.Utils.Interfaces;

namespace ralvaTra.Signum.Standalone
{
	public class StandaloneFileMenuViewModel : FileMenuViewModel
	{
		private const String _edfFilter = "EDF Document (*.edf)|*.edf";
		private String _signumFilter = String.Format("Signum Document (*{0})|*{0}", BrandHelper.GetBrand().GetFENVEZAFileExtension());

		public override bool IsPreview { get { return true; } }

		public StandaloneFileMenuViewModel(ReaderStateManager state, IPatientData patientData, PatientStateManager patientStatePatientState)
			: base(state, patientData, patientStatePatientState)
		{
		}

		protected override Boolean _CanSavePrunedExam()
		{
			return false;
		}

		protected override void _ExecuteSavePrunedExam()
		{
			throw new NotImplementedException();
		}

		protected override Boolean _CanExecteExport()
		{
			return true;
		}

		protected override void _ExecuteExport()
		{
			try
			{
				IFileDialogService dialogService = _GetService<IFileDialogService>();
				// Joining two description|pattern pairs with "|" gives the dialog two file type
				// choices. The default extension is the brand's Signum one.
				String filter = _edfFilter + "|" + _signumFilter;
				Boolean dialogResult;
				String currentFilePath = dialogService.ShowSaveFileDialog(filter, BrandHelper.GetBrand().GetFENVEZAFileExtension(), String.Empty, String.Empty, out dialogResult);
				if (dialogResult)
				{
					var standaloneState = this.State as StandaloneReaderStateManager;
					var examInfo = new ExamInfo();
					// This path-only exam info is kept only when CurrentExam is null; otherwise an
					// ExamInfo built from the current exam replaces it.
					examInfo.Path = standaloneState.ExamFilePath;
					var patientInfo = new PatientInfo();
					if (standaloneState.CurrentExam != null)
					{
						examInfo = new ExamInfo(standaloneState.CurrentExam);
					}
					if (standaloneState.CurrentPatient != null)
					{
						patientInfo = new PatientInfo(standaloneState.CurrentPatient);
					}
					// The call is not awaited here, so the catch covers only exceptions thrown
					// before it returns.
					standaloneState.ConvertCurrentFileAsync(currentFilePath, examInfo, patientInfo);
				}
			}
			catch (Exception ex)
			{
				this.State.Error = ex;
			}
		}
	}
}
