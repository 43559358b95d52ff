/*
 * Two data contracts with public fields carrying patient and exam details. RecorderPatientInfo
 * sets defaults for date, measurement and enum fields in its constructor.
 */
using System;
using System.Runtime.Serialization;
using ralvaTra.InheritanceNeutralAssembly;

namespace ralvaTra.Patient.Extensions
{
	[DataContract]
	public class RecorderPatientInfo
	{
		[DataMember]
		public String PatientId;
		[DataMember]
		public String Id;
		[DataMember]
		public String FirstName;
		[DataMember]
		public String LastName;
		[DataMember]
		public String MiddleName;
		[DataMember]
		public String StreetAddress;
		[DataMember]
		public int Gender;
		[DataMember]
		public String Telephone;
		[DataMember]
		public float Height;
		[DataMember]
		public float Weight;
		[DataMember]
		public DateTime DOB;
		[DataMember]
		public String Notes;
		[DataMember]
		public int HandDominance;

		public RecorderPatientInfo()
		{
			// DOB defaults to tick 0, i.e. DateTime.MinValue, and Height and Weight to negative
			// infinity.
			DOB = new DateTime(0);
			Height = float.NegativeInfinity;
			Weight = float.NegativeInfinity;
			// Gender and HandDominance hold GenderType and HandDominanceType values cast to int,
			// starting at UNKNOWN; deserialization runs no constructor, so these defaults apply
			// only to instances created in code.
			Gender = (int)GenderType.UNKNOWN;
			HandDominance = (int)HandDominanceType.UNKNOWN;
		}
	}

	/// <summary>
	/// No constructor, so fields start at CLR defaults, e.g. DurationSeconds 0 and strings null.
	/// </summary>
	[DataContract]
	public class RecorderExamInfo
	{
		[DataMember]
		public String ExamId;
		[DataMember]
		public String Id;
		[DataMember]
		public double HoursSinceLastMeal;
		[DataMember]
		public String PatientState;
		[DataMember]
		public String Medication;
		[DataMember]
		public String ExamNotes;
		[DataMember]
		public long DurationSeconds;
	}
}
