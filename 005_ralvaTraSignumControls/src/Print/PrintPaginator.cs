/*
 * Supplies pages for printing and XPS preview by rendering one reused PrintView bound to the
 * PrintMainViewModel. On each GetPage call it either pushes the view model's current data
 * (shown-page mode) or seeks to the start time of the requested page. It then lays out the view
 * and returns it as the page. PageCount follows PageStart and PageEnd, and UpdateSize resizes the
 * view when the paper or orientation changes.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using ralvaTra.Signum.ViewModels;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.Print
{
	public class PrintPaginator : DocumentPaginator
	{
	    private PrintView _printView;

		private static ILog _logger = LogManager.GetLogger(typeof(PrintPaginator));

		public PrintPaginator(PrintMainViewModel printMainVM, Size printableAreaSize, Size marginSize)
		{
			try
			{
				PrintMainVM = printMainVM;
				_printView = new PrintView();

				UpdateSize(printableAreaSize, marginSize);
			}
			catch (Exception ex)
			{
				_logger.Error("PrintPaginator failed.", ex);
			}
		}

		public void UpdateSize(Size printableAreaSize, Size marginSize)
		{
			try
			{
				// The view is measured and arranged at the full printable size, with the margin
				// inside, before any page is requested.
				PageSize = printableAreaSize;
				_printView.Margin = new Thickness(marginSize.Width, marginSize.Height, marginSize.Width, marginSize.Height);	
				_printView.Measure(printableAreaSize);
				_printView.Arrange(new Rect(0,0, printableAreaSize.Width, printableAreaSize.Height));
			}
			catch (Exception ex)
			{
				_logger.Error("UpdateSize failed.", ex);
			}
		}

		public int PageStart { get; set; }

		public int PageEnd { get; set; }

		public PrintMainViewModel PrintMainVM { get; set; }

		public bool CurrentPage { get; set; }

		// The GetPage method implements pagination when
		// it is called by the dialog box system.
		public override DocumentPage GetPage(int pageNumber)
		{
			try
			{
				if (!IsPageCountValid)
					return null;

				// pageNumber is zero-based. For example, PageStart 3 and pageNumber 0 give index
				// 2, which seeks to 2 × PageDuration.
				int index = PageStart + pageNumber - 1;
				if (_printView.DataContext == null)
				    _printView.DataContext = PrintMainVM;
				// Page info gets a one-based number and the total count.
				PrintMainVM.PageInfo.SetPagesInfo(pageNumber + 1, PageCount);

				if (CurrentPage)
					PrintMainVM.PushData();
				else
				{
					var seekTo = PrintMainVM.PageDuration.Mult(index);
					PrintMainVM.SeekToPosition(seekTo);
				}

				_printView.UpdateLayout();

				// Every page returned wraps the same PrintView, so its content reflects the most
				// recent GetPage call.
				return new DocumentPage(_printView, PageSize, new Rect(), new Rect());
			}
			catch (Exception ex)
			{
				_logger.Error("GetPage failed.", ex);
				return null;
			}
		}

		public override bool IsPageCountValid
		{
			// For example, PageStart 1 and PageEnd 1 give one page. A To value below From gives
			// zero or fewer pages, and GetPage then returns null.
			get { return PageCount > 0; }
		}

		public override int PageCount
		{
			get { return PageEnd - PageStart + 1; }
		}

        public override Size PageSize { get; set; }

        public override IDocumentPaginatorSource Source
		{
			get { return null; }
		}
	}
}
