/*
 * Backs the File menu in review and analysis. It exposes commands for saving, exporting, pruning,
 * undoing a prune, deleting video, switching to the print, demographics and report views, and
 * StartLoreta. Several can-execute and execute hooks are virtual. Their base versions disable the
 * command or do nothing until a derived class overrides them. The modify permission is cached from
 * the state on each ExamOpened, which gates saving and pruning. Most actions close the menu.
 * Pruning first saves any pending changes, but only after the user answers Yes.
 */
using ralvaTra.Patient.Data;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using System;
using System.Linq;
using ralvaTra.Patient.ViewModels;
using ralvaTra.Signum.MachineLearning.Data;
using ralvaTra.Patient.Extensions;
using ralvaTra.Signum.Data;

namespace ralvaTra.Signum.ViewModels
{
	/// <summary>
	/// The view model for the "File" menu in review and analysis.
	/// </summary>
	public class FileMenuViewModel : SignumViewModelBase
	{
		#region nested type

		/// <summary>
		/// Indexes of the menu's tabs. _selectedTabItemIndex starts on Export, which is 0.
		/// </summary>
		private enum FileTabs
		{
			Export = 0,
			Prune,
			Print
		}

		#endregion nested type

		/// <summary>
		/// Stays false until an ExamOpened notification copies state.CanModify, so save and prune
		/// stay disabled before any exam is opened.
		/// </summary>
		protected bool _canModify;
		protected int _selectedTabItemIndex = (int)FileTabs.Export;
		private bool _isFileMenuOpen;

		#region public properties

		/// <summary>
		/// There will be binding to this value.
		/// </summary>
		public bool IsFileMenuOpen
		{
			get
			{
				return _isFileMenuOpen;
			}
			set
			{
				_isFileMenuOpen = value;
				_SendPropertyChanged("IsFileMenuOpen");
			}
		}

		public Command SaveExamCommand { get; protected set; }
		public Command ExportCommand { get; protected set; }
		public Command PruneCommand { get; protected set; }
		public Command UndoPruneCommand { get; protected set; }
		public Command ShowPrintViewCommand { get; private set; }
		public Command ShowDemographicsViewCommand { get; private set; }
		public Command ShowReportViewCommand { get; private set; }
		public Command DeleteVideoCommand { get; protected set; }
		public Command StartLoretaCommand { get; protected set; }
		public PrintMainViewModel PrintMainViewModel { get; set; }
		public DetectionsViewModel DetectionsViewModel { get; private set; }

		#endregion

		public FileMenuViewModel(ReaderStateManager state, IPatientData patientData, PatientStateManager patientStatePatientState) : base(state, patientData, patientStatePatientState)
		{			
			SaveExamCommand = new Command(_CanSaveExam, _ExecuteSaveExam);
			ExportCommand = new Command(_CanExecteExport, _ExecuteExport);
			PruneCommand = new Command(_CanSavePrunedExam, _ExecuteSavePrunedExam);
			UndoPruneCommand = new Command(_CanUndoPrune, _ExecuteUndoPrune);
			ShowPrintViewCommand = new Command(_CanShowPrintView, _ExecuteShowPrintView);
			ShowDemographicsViewCommand = new Command(_CanShowDemographicsView, _ExecuteShowProperiesView);
			ShowReportViewCommand = new Command(_CanShowReportsView, _ExecuteShowReportsView);
			DeleteVideoCommand = new Command(_CanDeleteVideo, _ExecuteDeleteVideo);
			StartLoretaCommand = new Command(_CanStartLoreta, _ExecuteStartLoreta);

			PrintMainViewModel = new PrintMainViewModel(state, patientData, patientStatePatientState);

			DetectionsViewModel = new DetectionsViewModel(state, patientStatePatientState);

			// The permission is re-read on every exam open, so it follows the exam currently
			// loaded.
			state.ExamOpened += () => 
			{
				_canModify = state.CanModify;
			};
		}

		/// <summary>
		/// Undo needs both the virtual-prune undo hook and the ordinary prune preconditions. The
		/// base hook returns false, so the command stays disabled unless a subclass overrides it.
		/// Exceptions are logged and treated as disabled.
		/// </summary>
		private bool _CanUndoPrune()
		{
			try
			{
				if (!_CanUndoVirtualPrune())
				{
					return false;
				}

				return _CanSavePrunedExam();
			}
			catch (Exception e)
			{
				_Logger.Error(e);
			}

			return false;
		}

		protected virtual bool _CanUndoVirtualPrune()
		{
			return false;
		}

		protected virtual bool _CanVirtualPrune()
		{
			return false;
		}

		protected virtual bool _CanDeleteVideo()
		{
			return false;
		}

		private void _ExecuteUndoPrune()
		{
			// Close the menu before opening a message box.
			_DispatcherInvokeAsync(() => IsFileMenuOpen = false);

			((ReaderStateManager)State).UndoPrune();
		}

		/// <summary>
		/// The base export is disabled and _ExecuteExport does nothing. A subclass supplies both.
		/// </summary>
		protected virtual bool _CanExecteExport()
		{
			return false;
		}

		protected virtual void _ExecuteExport()
		{
		}

		protected virtual bool _CanShowDemographicsView()
		{
			return true;
		}

		protected void _ExecuteShowProperiesView()
		{
			// The view is switched first. The menu is then closed through the dispatcher
			// asynchronously.
			State.CurrentView = SignumView.Demographics;
			_DispatcherInvokeAsync(() => IsFileMenuOpen = false);            
        }

		protected virtual bool _CanShowReportsView()
		{
			return true;
		}

		protected void _ExecuteShowReportsView()
		{
			// The report command also switches to the Demographics view. It closes the menu
			// synchronously before the patient state opens the report.
			State.CurrentView = SignumView.Demographics;

			// Close the menu before opening a message box.			
			IsFileMenuOpen = false;

			_PatientState.OpenReport();
		}

		protected virtual void _ExecuteDeleteVideo()
		{
		}

		protected virtual bool _CanShowPrintView()
		{
			return true;
		}

		protected void _ExecuteShowPrintView()
		{
			State.CurrentView = SignumView.Print;
			// The print preview is started after the view switch, with the menu closed afterwards
			// through the dispatcher.
			this.PrintMainViewModel.StartPrintPreview();
            _DispatcherInvokeAsync(() => IsFileMenuOpen = false);
        }

		protected virtual bool _CanSaveExam()
		{
			// Depends only on the cached permission, not on whether there are pending changes.
			// Execution checks those.
			return _canModify;
		}

		protected virtual void _ExecuteSaveExam()
		{
			// Close the file menu. 
			IsFileMenuOpen = false;

			// With nothing pending, the menu is still closed but nothing is saved.
			if (!((ReaderStateManager)State).PendingChanges)
			{
				return;
			}

			using (new WaitCursor(false))
			{
				((ReaderStateManager)State).SavePendingChanges();
			}
		}

		protected virtual bool _CanSavePrunedExam()
		{
			// Pruning requires modify permission, at least one prune event, an open exam, and a
			// workflow state other than Recording. The "== true" comparison treats a null Events
			// as no prune events.
			return _canModify && (State?.Events?.HasPruneEvents == true) && State?.CurrentExam != null && State.CurrentExam.WorkflowStateId != ralvaTra.Patient.Data.FixedWorkflowStates.Recording;
		}

		protected virtual void _ExecuteSavePrunedExam()
		{
			// Close the menu before opening a message box. 
			_DispatcherInvokeAsync(() => IsFileMenuOpen = false);

			try
			{
				if (((ReaderStateManager)State).PendingChanges)
				{
					// Shown only when unsaved changes exist. The question text is built from three
					// loaded resource strings.
					MessageBoxResult result = Toolbox.Utils.ServiceContainer.Current.GetService<IMessageBoxService>().ShowYesNoQuestion(_LoadString("PendingChangesString"), _LoadString("SaveChangesToExamQuestion") + " " + _LoadString("MustSelectYesToPruneString"));
					// Any answer other than Yes aborts the prune, so unsaved changes are never
					// left out of the pruned exam.
					if (result != MessageBoxResult.Yes)
					{
						return;
					}
					else if (result == MessageBoxResult.Yes)
					{
						using (new WaitCursor(false))
						{
							((ReaderStateManager)State).SavePendingChanges();
						}
					}
				}

				using (new WaitCursor(false))
				{
					Guid examId = ((ReaderStateManager)State).CurrentExam.ExamId;
					// Each event type flagged IsPrune becomes one PruneInfo carrying its id, its
					// prune type as an int and its keep-before and keep-after seconds. A type with
					// KeepSecondsBefore 5 and KeepSecondsAfter 10 yields SecondsBefore 5 and
					// SecondsAfter 10.
					PruneInfo[] prunetypes = State.ConfigCache.EventTypes.Where(e => e.IsPrune)
																		 .Select(e => new PruneInfo()
																		 {
																			 EventTypeId = e.EventTypeId,
																			 PruneType = (int)e.PruneType,
																			 SecondsBefore = e.KeepSecondsBefore,
																			 SecondsAfter = e.KeepSecondsAfter
																		 })
																		 .ToArray();

					_PatientData.PruneExamByEventTypes(examId, prunetypes, false);
				}
			}
			catch (Exception ex)
			{
				// Any failure in confirming, saving or pruning is stored in State.Error rather
				// than thrown.
				State.Error = ex;
			}
		}

		/// <summary>
		/// Enabled by default, but the base execute does nothing.
		/// </summary>
		protected virtual bool _CanStartLoreta()
		{
			return true;
		}

		protected virtual void _ExecuteStartLoreta()
		{
		}
		/// <summary>
		/// The print view model is disposed and cleared before the base class is disposed.
		/// </summary>
		public override void Dispose()
		{
			this.PrintMainViewModel?.Dispose();
			this.PrintMainViewModel = null;

			base.Dispose();
		}
	}
}
