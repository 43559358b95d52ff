/*
 * Pairs a calculation agent name with a formula string.
 */
namespace ralvaTra.Patient.Reports.Parser.Interfaces
{
	public interface IInlineCalculation
	{
        string CalculationAgent { get; set; }
		string Formula { get; set; }
	}
}
