/*
 * A document Section that holds one extra Block, FooterBlock, in a dependency property registered
 * without metadata, so it reads null until set.
 */
using System.Windows;
using System.Windows.Documents;

namespace ralvaTra.Patient.Reports.Parser.Document
{
	public class FooterSection : Section
    {
		public Block FooterBlock
		{
			get { return (Block)GetValue(FooterBlockProperty); }
			set { SetValue(FooterBlockProperty, value); }
		}

		public static readonly DependencyProperty FooterBlockProperty =
			DependencyProperty.Register("FooterBlock", typeof(Block), typeof(FooterSection));
	}
}
