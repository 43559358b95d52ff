/*
 * An assembly-internal extension of IInlineField that adds a temporary string value.
 */
namespace ralvaTra.Patient.Reports.Parser.Interfaces
{
	internal interface IInlineParameter : IInlineField
    {
		string TempValue { get; set; }
	}
}
