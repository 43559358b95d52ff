/*
 * A document Section that holds one extra Block, HeaderBlock, in a dependency property registered
 * without metadata, so it reads null until set.
 */
using System.Windows;
using System.Windows.Documents;

namespace ralvaTra.Patient.Reports.Parser.Document
{
	public class HeaderSection : Section
    {
		public Block HeaderBlock
		{
			get { return (Block)GetValue(HeaderBlockProperty); }
			set { SetValue(HeaderBlockProperty, value); }
		}

		public static readonly DependencyProperty HeaderBlockProperty =
			DependencyProperty.Register("HeaderBlock", typeof(Block), typeof(HeaderSection));
	}
}
