/*
 * A Section that carries report-level metadata, a name and a title, as string dependency
 * properties.
 */
using System.Windows;
using System.Windows.Documents;

namespace ralvaTra.Patient.Reports.Parser.Document
{
	public class ReportPropertiesSection : Section
    {
		public string ReportName
		{
			get { return (string)GetValue(ReportNameProperty); }
			set { SetValue(ReportNameProperty, value); }
		}

		/// <summary>
		/// UIPropertyMetadata(null) makes the default null, so reading ReportName or ReportTitle
		/// before any set gives null rather than an empty string.
		/// </summary>
		public static readonly DependencyProperty ReportNameProperty =
			DependencyProperty.Register("ReportName",
				typeof(string),
				typeof(ReportPropertiesSection),
				new UIPropertyMetadata(null));

		public string ReportTitle
		{
			get { return (string)GetValue(ReportTitleProperty); }
			set { SetValue(ReportTitleProperty, value); }
		}

		public static readonly DependencyProperty ReportTitleProperty =
			DependencyProperty.Register("ReportTitle",
				typeof(string),
				typeof(ReportPropertiesSection),
				new UIPropertyMetadata(null));
	}
}
