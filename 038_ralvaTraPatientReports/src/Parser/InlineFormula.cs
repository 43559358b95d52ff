/*
 * Adds a formula, its name and a parameter array to the property-value inline; Parameters stays
 * null until it is set.
 */
namespace ralvaTra.Patient.Reports.Parser
{
	public class InlineFormula : InlinePropertyValue
	{
		public string Formula { get; set; }
        public string FormulaName { get; set; }
		private ParameterField[] _fields;
		public ParameterField[] Parameters { get { return _fields; } set { _fields = value; } }
    }
}
