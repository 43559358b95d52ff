/*
 * Serializable record of one named field: its value, the calculation agent text and the calculator
 * id. TableValue holds a list of lists of further instances, so a field can nest rows of
 * sub-fields. AddValue overwrites name, agent and value together and leaves TableValue and
 * CalculatorId unchanged.
 */
namespace ralvaTra.Patient.Data
{
	using System;
	using System.Runtime.Serialization;
	using System.Collections.Generic;

	[DataContract]
    public class InlineFieldContract
    {
        [DataMember]
        public string FieldName { get; set; }
        [DataMember]
        public string CalculationAgent { get; set; }
        [DataMember]
        public string Value { get; set; }
        [DataMember]
        public List<List<InlineFieldContract>> TableValue { get; set; }
        [DataMember]
        public Guid CalculatorId { get; set; }

        public void AddValue(string fieldName, string calculationAgent, string value)
        {
            FieldName = fieldName;
            CalculationAgent = calculationAgent;
            Value = value;
        }

        public InlineFieldContract(){ }
        public InlineFieldContract(string fieldName, string calculationAgent)
        {
            FieldName = fieldName;
            CalculationAgent = calculationAgent;
        }
    }
}
