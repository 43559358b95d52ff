/*
 * A Section that carries a HeaderHeight double as a dependency property.
 */
using System.Windows;
using System.Windows.Documents;

namespace ralvaTra.Patient.Reports.Parser
{
	public class SectionReportHeader : Section
    {
		public double HeaderHeight
		{
			get { return (double)GetValue(HeaderHeightProperty); }
			set { SetValue(HeaderHeightProperty, value); }
		}

		/// <summary>
		/// No metadata is supplied, so HeaderHeight reads 0.0 until it is set.
		/// </summary>
		public static readonly DependencyProperty HeaderHeightProperty =
			DependencyProperty.Register("HeaderHeight", typeof(double), typeof(SectionReportHeader));
	
		
	}
}
