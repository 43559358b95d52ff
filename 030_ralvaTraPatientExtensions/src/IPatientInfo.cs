using System;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Patient data handed between the patient data model, recorders and file formats.
	/// DateOfBirth uses DateTime.MinValue, and Height, Weight and GestationalAge use 0, for "not
	/// given".
	/// </summary>
	public interface IPatientInfo : IInfoBase
	{
		Guid PatientId { get; set; }
		string Id { get; set; }
		string LastName { get; set; }
		string FirstName { get; set; }
		string MiddleNames { get; set; }
		DateTime DateOfBirth { get; set; }
		double Height { get; set; }
		double Weight { get; set; }
		string StreetAddress { get; set; }
		string City { get; set; }
		string PostalCode { get; set; }
		string Country { get; set; }
		string Telephone { get; set; }
		string Email { get; set; }
		bool? GenderMale { get; set; }
		string SocialSecurityNumber { get; set; }
		string GSM { get; set; }
		string Salutation { get; set; }
		string MothersMaidenName { get; set; }
		int HandDominanceId { get; set; }
		string Notes { get; set; }
		int GestationalAge { get; set; }
		byte[] ImageOfPatient { get; set; }
		string PatientHistory { get; set; }
		Guid ServerId { get; set; }
		DateTime? LastUpdated { get; set; }
	}
}
