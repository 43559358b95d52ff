/*
 * Opens report windows for report results on the application's dispatcher thread. Each public
 * entry point wraps its work in a synchronous Dispatcher.Invoke, and each asks the list model for
 * a new ReportResultViewModel. Windows opened through _Show and _OpenInNative restore their saved
 * placement under the key "Report" and save it again when closing. New opens a created report
 * either in Word or in a window; if creation fails, it deletes the result from the list and
 * disposes the model. Calculate opens a window only when creation succeeds.
 */
#region

using System;
using System.Windows;
using Toolbox.Utils;
using Toolbox.Utils.UITools;

#endregion

namespace ralvaTra.Patient.Controls.ViewModelServices
{
    public class ReportViewService : ralvaTra.Patient.ViewModels.IReportViewService
    {
		public void Show(Guid reportResultId, bool editMode, ralvaTra.Patient.ViewModels.ReportsListViewModelBase listmodel)
		{
			// The model is obtained before dispatching, on the caller's thread.
			var model = listmodel.AddReportResultViewModel();
			Action act = () => {
				_Show(reportResultId, editMode, model);
			};
			// Invoke blocks the caller until the window is shown.
			Application.Current.Dispatcher.Invoke(act);
		}
		void _Show(Guid reportResultId, bool editMode, ViewModels.ReportResultViewModel model)
        {
            model.Show(reportResultId); 
            var view = new ReportControls.ReportWindow{DataContext  = model};
            view.Closing += reportWindow_Closing;
			WpfWindow.Restore(view, "Report");
            view.Show();
        }
		void _New(Guid reportResultId, ViewModels.ReportsListViewModel listmodel, bool isWord)
		{
			var model = listmodel.AddReportResultViewModel();
			// A false result sends control to the cleanup branch, and nothing is opened.
			bool ok = model.NewReport(reportResultId);
			if (ok)
			{
				if (isWord)
				{
					model.OpenReportInWord(onlyWordReportType: isWord, emptyReportId: reportResultId);
				}
				else
					_OpenInNative(model);
			}
			else
			{
				// Removes the result id from the list before the unused model is disposed.
				listmodel.ExecuteDelete(reportResultId);
				model.Dispose();
			}
		}

		void _OpenInNative(ViewModels.ReportResultViewModel model)
        {
            var view = new ReportControls.ReportWindow{DataContext  = model};
            view.Closing += reportWindow_Closing;
            WpfWindow.Restore(view, "Report");
            view.Show();
        }

        void reportWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			var view = (sender as Window);
			// Saves the placement under the same key that Restore reads, so the next report window
			// reopens there.
			WpfWindow.Backup(view,"Report");
		}

		public void New(Guid reportResultId, ViewModels.ReportsListViewModel listmodel, bool onlyWordReportType)
		{
			Action act = () => {
				// The wait cursor covers report creation and opening, and ends when the using
				// block disposes it.
				using(new UITools.WaitCursor(false))
				{
					_New(reportResultId, listmodel, onlyWordReportType); 
				}
			};
			Application.Current.Dispatcher.Invoke(act);
		}
        public void Calculate(Guid reportResultId, ViewModels.ReportsListViewModel listmodel)
		{
			Action act = () => {
				_Calculate(reportResultId, listmodel);
			};
			Application.Current.Dispatcher.Invoke(act);
		}
		void _Calculate(Guid reportResultId, ViewModels.ReportsListViewModel listmodel)
		{
			var model = listmodel.AddReportResultViewModel();
			if (model.NewReport(reportResultId))
			{
				// Unlike the other paths, this window has no Closing handler and no Restore call,
				// so its placement is neither loaded nor saved.
				var view = new ReportControls.ReportWindow{DataContext  = model};
				view.Show();
			}
		}
    }
}
