/*
 * Implements IInlineCalculation explicitly, so CalculationAgent and Formula are reachable only
 * through an IInlineCalculation reference.
 */
using ralvaTra.Patient.Reports.Parser.Interfaces;

namespace ralvaTra.Patient.Reports.Parser
{
	public class InlineCalculationValue : IInlineCalculation
	{
        public string Value { set { } }

        string IInlineCalculation.CalculationAgent { get; set; }
        string IInlineCalculation.Formula { get; set; }
    }
}
