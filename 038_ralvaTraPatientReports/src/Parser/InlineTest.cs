/*
 * A Run subclass with one plain string property; it sits outside the InlineBase hierarchy.
 */
using System.Windows.Documents;

namespace ralvaTra.Patient.Reports.Parser
{
	public class InlineTest : Run
	{
		public string Testari { get; set; }
	}
}
