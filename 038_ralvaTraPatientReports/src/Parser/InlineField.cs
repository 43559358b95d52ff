/*
 * An inline that names a report field and its calculation agent and carries a ValueType string.
 * All three are plain fields, not dependency properties.
 */
using System.Runtime.Serialization;
using ralvaTra.Patient.Reports.Parser.Interfaces;

namespace ralvaTra.Patient.Reports.Parser
{
	[DataContract]
	public class InlineField : InlinePropertyValue, IInlineField
	{
        [DataMember]
        private string _fieldName;
        [DataMember]
        private string _calculationAgent;
        /// <summary>
        /// Unlike the two fields above, this one has no DataMember attribute, so data-contract
        /// serialization leaves ValueType out.
        /// </summary>
        private string _valueType;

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
        public string ValueType
        {
            get { return _valueType; }
            set { _valueType = value; }
        }
	}
}
