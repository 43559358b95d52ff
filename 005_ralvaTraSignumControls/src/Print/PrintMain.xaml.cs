/*
 * Keeps a print preview in step with a PrintMainViewModel and sends pages to a printer. Becoming
 * visible, getting a data context or receiving the view model's Refreshed event clears the old
 * preview. The current page is then written to a temporary XPS file in the background, and that
 * file is shown in PART_PrintPreviewViewer. Hiding the control clears the viewer, asks the view
 * model to clear, and deletes the file. One PrintDialog and one PrintPaginator are created on
 * demand and reused; the paginator is dropped when the data context changes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using ralvaTra.Localization;
using ralvaTra.Signum.ViewModels;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Button = System.Windows.Controls.Button;
using Clipboard = System.Windows.Forms.Clipboard;
using Path = System.IO.Path;
using ToolTip = System.Windows.Controls.ToolTip;

namespace ralvaTra.Signum.Controls.Print
{
	public partial class PrintMain
	{
		private static ILog _logger = LogManager.GetLogger(typeof(PrintMain));
		/// <summary>
		/// Created on first use by _CheckDialog. It keeps the chosen printer, ticket and page range
		/// between clicks.
		/// </summary>
		private PrintDialog _dialog;

		/// <summary>
		/// The preview file currently shown. _PurgeXpsFile closes it and deletes it from disk.
		/// </summary>
		XpsDocument _xps;
		/// <summary>
		/// Reused across previews and prints and resized each time. It is set to null so the next
		/// request builds one for the new view model.
		/// </summary>
		private PrintPaginator _viewPaginator;

		public PrintMain()
		{
			InitializeComponent();
			// Starts hidden; the preview is only built once OnPropertyChanged sees the control
			// become visible.
			Visibility = Visibility.Collapsed;
			DataContextChanged += _PrintMainDataContextChanged;
		}

		private void _PrintMainDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				// Unsubscribes from the old view model so its refreshes stop rebuilding this
				// preview.
				if (e.OldValue != null)
					(e.OldValue as PrintMainViewModel).Refreshed -= _PrintMainRefreshed;
				if (e.NewValue == null || e.NewValue != e.OldValue)
					_viewPaginator = null;
				if (DataContext != null)
					(DataContext as PrintMainViewModel).Refreshed += _PrintMainRefreshed;
			}
			catch (Exception ex)
			{
				_logger.Error("_PrintMainDataContextChanged failed.", ex);
			}
		}

		/// <summary>
		/// Clearing first purges the old file and the view model's data before a fresh preview is
		/// written.
		/// </summary>
		private void _PrintMainRefreshed(object sender, EventArgs e)
		{
			_ClearDocument();
			_PrintPreview();
		}

		private void _CheckDialog()
		{
			if (_dialog == null)
				_dialog = new PrintDialog();
		}

		/// <summary>
		/// The pages to print, sized to the printer's printable area in the selected orientation:
		/// the pages the user chose in the dialog, or else the page shown in the reader.
		/// </summary>
		private PrintPaginator _GetPaginator(bool userPages)
		{
			_CheckDialog();
			var vm = DataContext as PrintMainViewModel;
			_dialog.PrintTicket.PageOrientation = vm.SelectedOrientation;
			double width = _dialog.PrintableAreaWidth, height = _dialog.PrintableAreaHeight;
			// The printable area is given upright; landscape swaps its sides.
			var size = (vm.SelectedOrientation == System.Printing.PageOrientation.Landscape) == (width < height)
				? new Size(height, width) : new Size(width, height);
			// A margin of 20 units on every side, which the paginator applies to the page view.
			var margin = new Size(20, 20);
			if (_viewPaginator == null)
				_viewPaginator = new PrintPaginator(vm, size, margin);
			else
				_viewPaginator.UpdateSize(size, margin);
			// In shown-page mode the paginator pushes the current data instead of seeking. The
			// range 1..1 then gives exactly one page.
			_viewPaginator.CurrentPage = !userPages;
			_viewPaginator.PageStart = userPages ? _dialog.PageRange.PageFrom : 1;
			_viewPaginator.PageEnd = userPages ? _dialog.PageRange.PageTo : 1;
			return _viewPaginator;
		}

		private void _PrintToSelectedPrinter()
		{
			// The dialog's From/To range is used only for a user page selection; any other
			// selection prints just the page in the reader. The PageRangeSelection is read before
			// _GetPaginator checks the dialog, which is why the click handlers create it first.
			_dialog.PrintDocument(_GetPaginator(_dialog.PageRangeSelection == PageRangeSelection.UserPages), "Signum");
		}

		/// <summary>
		/// Writes the page shown in the reader to a temporary XPS file in the background, with a
		/// progress window; _WriterCompleted then shows it in the viewer.
		/// </summary>
		private void _PrintPreview()
		{
			_PurgeXpsFile();
			var paginator = _GetPaginator(false);
			// A GUID file name gives each preview its own file in the temp folder.
			_xps = new XpsDocument(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xps"), FileAccess.ReadWrite);
			XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(_xps);
			// The progress window is owned by the window hosting this control, and its content
			// follows the writer's page progress.
			var progress = new Window
			{
				Content = new PrintPreviewInProgress { DataContext = writer, TotalPages = paginator.PageCount },
				SizeToContent = SizeToContent.WidthAndHeight,
				WindowStyle = WindowStyle.ToolWindow,
				Owner = Window.GetWindow(this)
			};
			// Both handlers run when writing ends: one closes the progress window, the other shows
			// the result.
			writer.WritingCompleted += (sender, e) => progress.Close();
			writer.WritingCompleted += _WriterCompleted;
			progress.Show();
			// Returns at once; the paginator's GetPage is then called as each page is written.
			writer.WriteAsync(paginator);
		}

		private void PrintClick(object sender, RoutedEventArgs e)
		{
			try
			{
				_CheckDialog();

				_PrintToSelectedPrinter();
			}
			catch (Exception ex)
			{
				_logger.Error("PrintClick failed.", ex);
			}
		}

		private void _WriterCompleted(object sender, WritingCompletedEventArgs e)
		{
			try
			{
				// An error is reported but does not stop the method, so a partly written file can
				// still be shown below.
				if (e.Error != null)
				{
					ServiceContainer.Current
						.GetService<IMessageBoxService>()
						.ShowErrorMessage(Strings.MessageBoxErrorCaptionString, e.Error.Message, null);
				}
				// A cancelled write, such as one from the progress window's Cancel button, leaves
				// the viewer empty.
				if (e.Cancelled)
				{
					PART_PrintPreviewViewer.Document = null;
					return;
				}
				if (_xps != null)
					PART_PrintPreviewViewer.Document = _xps.GetFixedDocumentSequence();
			}
			catch (Exception ex)
			{
				(DataContext as PrintMainViewModel).State.Error = ex;
			}
		}

		private void _PurgeXpsFile()
		{
			try
			{
				// Only file-based packages are closed and deleted. _xps is reset only after the
				// delete succeeds, and failures are logged.
				if (_xps != null && _xps.Uri.IsFile)
				{
					_xps.Close();
					File.Delete(_xps.Uri.LocalPath);
					_xps = null;
				}
			}
			catch (Exception ex)
			{
				_logger.Error("_PurgeXpsFile failed.", ex);
			}
		}

		private void PrintSettingsClick(object sender, RoutedEventArgs e)
		{
			try
			{
				_CheckDialog();
				bool? dialogResult = _dialog.ShowDialog();

				var vm = DataContext as PrintMainViewModel;
				if (vm != null)
				{
					// The dialog's orientation is copied to the view model even when the user
					// cancels the dialog.
					if (_dialog.PrintTicket.PageOrientation != null)
						if (vm.SelectedOrientation != _dialog.PrintTicket.PageOrientation.Value)
							vm.SelectedOrientation = _dialog.PrintTicket.PageOrientation.Value;
				}

				// Only an OK result prints.
				if (true == dialogResult)
				{
					try
					{
						_PrintToSelectedPrinter();
					}
					catch (Exception ex)
					{
						_logger.Error("PrintSettingsClick failed.", ex);
						(DataContext as PrintMainViewModel).State.Error = ex;
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error("PrintSettingsClick failed.", ex);
			}
		}

		private void _ClearDocument()
		{
			try
			{
				// When the viewer holds a FixedDocument, its first page's visuals are emptied
				// before the document is dropped.
				var fd = PART_PrintPreviewViewer.Document as FixedDocument;
				if (fd != null)
					fd.Pages[0].Child.Children.Clear();
				PART_PrintPreviewViewer.Document = null;

				(DataContext as PrintMainViewModel).Clear();

				_PurgeXpsFile();
			}
			catch (Exception ex)
			{
				_logger.Error("_ClearDocument failed.", ex);
			}

		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			try
			{
				base.OnPropertyChanged(e);

				// Without a data context nothing happens. Otherwise, hidden means clear and
				// visible means build the preview, for either kind of change.
				if (e.Property == VisibilityProperty ||
					e.Property == DataContextProperty)
				{
					if (DataContext == null)
						return;

					if (Visibility != Visibility.Visible)
						_ClearDocument();
					else
						_PrintPreview();
				}
			}
			catch (Exception ex)
			{
				_logger.Error("OnPropertyChanged failed.", ex);
			}
		}

		private void _CloseTabItemSelected(Object sender, RoutedEventArgs e)
		{
			try
			{
				// Deselects the close tab and selects tab 1 so the close tab never stays selected,
				// then runs the close command. Handled stops the event from bubbling further.
				PART_CloseTabItem.IsSelected = false;
				PART_PrintTabControl.SelectedIndex = 1;
				(DataContext as PrintMainViewModel).ClosePrintViewCommand.Execute(null);
				e.Handled = true;
			}
			catch (Exception ex)
			{
				_logger.Error("_CloseTabItemSelected failed.", ex);
			}
		}
	}
}
