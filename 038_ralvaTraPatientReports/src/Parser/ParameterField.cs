/*
 * A formula parameter that implements the internal IInlineParameter: a field name, a calculation
 * agent and a temporary value. Each is a plain field with no dependency property and no change
 * notification, and nothing is marked for serialization.
 */
using ralvaTra.Patient.Reports.Parser.Interfaces;
namespace ralvaTra.Patient.Reports.Parser
{
    public class ParameterField : IInlineParameter
    {
        private string _fieldName;
        private string _calculationAgent;
        private string _tempValue;

        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        public string CalculationAgent
        {
            get { return _calculationAgent; }
            set { _calculationAgent = value; }
        }

        public string TempValue
        {
            get { return _tempValue; }
            set { _tempValue = value; }
        }
    }
}
