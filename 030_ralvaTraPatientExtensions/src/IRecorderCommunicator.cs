using System;
using System.ServiceModel;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Link to an external (third party) recorder program: patient and exam data are written to it
	/// and read back, and its state is polled. Served over PatientNervusWrapperPipeHelper's pipe.
	/// </summary>
	[ServiceContract]
	public interface IRecorderCommunicator
	{
		[OperationContract]
		long AddPatientInfo(string firstName, string lastName, string middleName, string alternativeId, string patientId, string streetAddress,
			string country, int gender, string City, string State, string Telephone, float Height, float Weight, DateTime DOB, string Notes, int handDominance);

		[OperationContract]
		long UpdatePatientInfo(string firstName, string lastName, string middleName, string alternativeId, string patientId, string streetAddress,
			string country, int gender, string City, string State, string Telephone, float Height, float Weight, DateTime DOB, string Notes, int handDominance);

		[OperationContract]
		long UpdatePartialPatientInfo(string firstName, string lastName, string id, DateTime DOB);

		[OperationContract]
		long SetExamInfo(string examId, string Id, double hoursSinceLastMeal, string patientState, string medication, string examNotes);

		[OperationContract]
		RecorderPatientInfo GetPatientInfo();

		[OperationContract]
		RecorderExamInfo GetExamInfo();

		[OperationContract]
		string GetCurrentExamFilename();

		[OperationContract]
		string GetCurrentVideoPath();

		[OperationContract]
		ExternalRecorderMode GetRecorderMode();

		[OperationContract]
		bool IsRecorderRunning();

		[OperationContract]
		void Ping();
	}

	/// <summary>
	/// State of the external recorder. A failed or unsupported reading gives None (0); UNKNOWN marks
	/// a state not read yet.
	/// </summary>
	public enum ExternalRecorderMode
	{
		None = 0,
		Monitoring = 1,
		Impedance = 2,
		Recording = 3,
		UNKNOWN = 4,
	}
}
