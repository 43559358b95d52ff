/*
 * Contract for inlines that carry a value object and its format string.
 */
namespace ralvaTra.Patient.Reports.Parser.Interfaces
{
	public interface IInlineBase
	{
		string Format { get; set; }
		object Value { get; set; }
	}
}
