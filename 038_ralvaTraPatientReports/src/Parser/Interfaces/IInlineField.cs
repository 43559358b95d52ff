/*
 * Names a field and the calculation agent that produces it.
 */
namespace ralvaTra.Patient.Reports.Parser.Interfaces
{
	public interface IInlineField
	{
		string FieldName { get; set; }
		string CalculationAgent { get; set; }
	}
}
