/*
 * Extends IInlineBase with a property name; InlinePropertyValue implements it.
 */
namespace ralvaTra.Patient.Reports.Parser.Interfaces
{
	public interface IPropertyValue : IInlineBase
	{
		string PropertyName { get; set; }
	}
}
