/*
 * Preview toolbar whose import is enabled by the standalone state's ImportEnabled. The import
 * saves the prune intervals of the current events through PruneInfoFile for the exam file path,
 * then shuts the application down.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.ViewModels;
using System;
using System.Linq;
using System.Windows;

namespace ralvaTra.Signum.Standalone
{
	public class StandaloneExamToolbarScaleableViewModel : ExamToolbarScalableViewModel
	{
		public override bool IsPreview { get { return true; } }

		private StandaloneReaderStateManager _ReaderState { get { return State as StandaloneReaderStateManager; } }

		public StandaloneExamToolbarScaleableViewModel(ReaderStateManager state, PatientStateManager patientState)
			: base(state, patientState)
		{ }

		protected override Boolean _CanImport()
		{
			return _ReaderState.ImportEnabled;
		}

		protected override void _ExecuteImport()
		{
			try
			{
				PruneInfoFile.SaveFile(this._ReaderState.ExamFilePath, this.State.Events.GetPruneInfos2().Select(p => new PruneInfo2(p.Start, p.End, p.PruneType)));
				// Shutdown is reached only after a successful save. A failed write leaves the
				// application open with the failure stored in State.Error.
				Application.Current.Shutdown();
			}
			catch (UnauthorizedAccessException)
			{
				// Missing write access is reported as a new exception carrying a fixed message
				// name, while other failures are stored unchanged.
				this.State.Error = new Exception("UnableToImportFromPreviewNoWriteAccessString");
			}
			catch (Exception ex)
			{
				this.State.Error = ex;
			}
		}
	}
}
