/*
 * A page information view for printed pages that adds a page counter and patient and exam text to
 * the base PageInfoView. Values set on the dependency properties are copied into TextBlocks found
 * by name in the control template. The base page information line gets " - " and OtherInfo
 * appended whenever the page start, duration, recorded start or OtherInfo changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ralvaTra.Signum.Controls.TraceControls;

namespace ralvaTra.Signum.Controls.Print
{
	/// <summary>
	/// The template may supply these named parts; a missing one stays null and its updates are
	/// skipped.
	/// </summary>
	[TemplatePart(Name = ElementTextBlock, Type = typeof(TextBlock))]
	[TemplatePart(Name = ElementPagesInfo, Type = typeof(TextBlock))]
	[TemplatePart(Name = ElementPatientInfo, Type = typeof(TextBlock))]
	[TemplatePart(Name = ElementExamInfo, Type = typeof(TextBlock))]
	public class PrintPageInfoView : PageInfoView
	{
		protected const string ElementPagesInfo = "PART_PagesInfo";
		protected const string ElementPatientInfo = "PART_PatientInfo";
		protected const string ElementExamInfo = "PART_ExamInfo";

		protected TextBlock _pagesInfo;
		protected TextBlock _patientInfo;
		protected TextBlock _examInfo;

		/// <summary>
		/// Registered in the static constructor below. Only OtherInfo gets an explicit default.
		/// </summary>
		public static readonly DependencyProperty CurrentPageProperty;
		public static readonly DependencyProperty TotalPagesProperty;
		public static readonly DependencyProperty PatientInformationProperty;
		public static readonly DependencyProperty ExamInformationProperty;
		public static readonly DependencyProperty OtherInfoProperty;
		
		static PrintPageInfoView()
		{
			CurrentPageProperty =
				DependencyProperty.Register("CurrentPage", typeof (int), typeof (PrintPageInfoView));
			TotalPagesProperty =
				DependencyProperty.Register("TotalPages", typeof (int), typeof (PrintPageInfoView));
			PatientInformationProperty =
				DependencyProperty.Register("PatientInformation", typeof (string), typeof (PrintPageInfoView));
			ExamInformationProperty =
				DependencyProperty.Register("ExamInformation", typeof (string), typeof (PrintPageInfoView));
			// Defaults to an empty string, so an unset OtherInfo still adds the " - " separator to
			// the page line.
			OtherInfoProperty =
				DependencyProperty.Register("OtherInfo", typeof(string), typeof(PrintPageInfoView), new PropertyMetadata(""));

			// Makes WPF look up the default style keyed by this type rather than the base class's
			// style.
			DefaultStyleKeyProperty.OverrideMetadata(typeof (PrintPageInfoView), new FrameworkPropertyMetadata(typeof (PrintPageInfoView)));
		}

		public int CurrentPage
		{
			get { return (int) GetValue(CurrentPageProperty); }
			set { SetValue(CurrentPageProperty, value); }
		}

		public int TotalPages
		{
			get { return (int) GetValue(TotalPagesProperty); }
			set { SetValue(TotalPagesProperty, value); }
		}

		public string PatientInformation
		{
			get { return (string) GetValue(PatientInformationProperty); }
			set { SetValue(PatientInformationProperty, value); }
		}

		public string ExamInformation
		{
			get { return (string) GetValue(ExamInformationProperty); }
			set { SetValue(ExamInformationProperty, value); }
		}

		public string OtherInfo
		{
			get
			{
				return (string)GetValue(OtherInfoProperty);
			}
			set
			{
				SetValue(OtherInfoProperty, value);
			}
		}

		/// <summary>
		/// The text fields are filled only on later property changes. A value set before the
		/// template is applied is not copied until it changes again.
		/// </summary>
		public override void OnApplyTemplate()
		{
			_pagesInfo = GetTemplateChild(ElementPagesInfo) as TextBlock;
			_patientInfo = GetTemplateChild(ElementPatientInfo) as TextBlock;
			_examInfo = GetTemplateChild(ElementExamInfo) as TextBlock;
			base.OnApplyTemplate();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.Property == CurrentPageProperty || e.Property == TotalPagesProperty)
			{
				if (_pagesInfo != null)
				{
					// For example, CurrentPage 2 and TotalPages 5 show "2/5".
					_pagesInfo.Text = string.Format("{0}/{1}", CurrentPage, TotalPages);
				}
			}
			else if (e.Property == PatientInformationProperty)
			{
				if (_patientInfo != null)
					_patientInfo.Text = PatientInformation;
			}
			else if (e.Property == ExamInformationProperty)
			{
				if (_examInfo != null)
					_examInfo.Text = ExamInformation;
			}

			// The base class handles the change first. For the listed properties, the page line it
			// maintains is then overwritten with PageInfoStringBuild, " - " and OtherInfo.
			base.OnPropertyChanged(e);
			// Make pageinformation (time,index,numPages)
			if ((e.Property == PageStartProperty) ||
				(e.Property == PageDurationProperty) ||
				(e.Property == PageStartRecordedSecondsProperty) ||
				(e.Property == OtherInfoProperty))
				_pageInfo.Text = PageInfoStringBuild + " - " + OtherInfo;
		}
	}
}
