/*
 * Content of the progress window shown while a preview is written. Its DataContext is the
 * XpsDocumentWriter, whose progress events move CurrentPage toward TotalPages. The Cancel button
 * cancels the asynchronous write and closes the hosting window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents.Serialization;

namespace ralvaTra.Signum.Controls.Print
{
	public partial class PrintPreviewInProgress
	{
		public static readonly DependencyProperty TotalPagesProperty =
			DependencyProperty.Register("TotalPages", typeof (int), typeof (PrintPreviewInProgress));

		public static readonly DependencyProperty CurrentPageProperty =
			DependencyProperty.Register("CurrentPage", typeof(int), typeof(PrintPreviewInProgress));

		public int TotalPages
		{
			get { return (int) GetValue(TotalPagesProperty); }
			set { SetValue(TotalPagesProperty, value); }
		}

		public int CurrentPage
		{
			get { return (int)GetValue(CurrentPageProperty); }
			set { SetValue(CurrentPageProperty, value); }
		}

		public PrintPreviewInProgress()
		{
			InitializeComponent();
			DataContextChanged += _PrintPreviewInProgressDataContextChanged;
		}

		/// <summary>
		/// The data context is the writer printing the document; its progress moves the page counter.
		/// </summary>
		private void _PrintPreviewInProgressDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Moves the progress subscription from the old writer to the new one so only the
			// current writer updates the counter.
			if (e.OldValue is System.Windows.Xps.XpsDocumentWriter oldWriter)
				oldWriter.WritingProgressChanged -= _WritingProgressChanged;
			if (e.NewValue is System.Windows.Xps.XpsDocumentWriter writer)
				writer.WritingProgressChanged += _WritingProgressChanged;
		}

		private void _WritingProgressChanged(object sender, WritingProgressChangedEventArgs e)
		{
			// Lower page numbers are ignored so the counter never moves backwards.
			if (e.Number < CurrentPage)
				return;
			SetValue(CurrentPageProperty, e.Number);
		}

		/// <summary>
		/// The writer is cancelled before the window closes. This control must be a Window's direct
		/// content and have a writer as its DataContext.
		/// </summary>
		private void _Cancel(object sender, RoutedEventArgs e)
		{
			((DataContext as System.Windows.Xps.XpsDocumentWriter)).CancelAsync();
			((Parent as Window)).Close();
		}
	}
}
