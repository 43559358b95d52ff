/*
 * A property-value inline with no members of its own; only its type distinguishes it.
 */
namespace ralvaTra.Patient.Reports.Parser
{
	public class InlineDocument : InlinePropertyValue
	{
	}
}
