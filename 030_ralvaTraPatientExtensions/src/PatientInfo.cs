/*
 * Holds a patient as a plain object whose DataMember properties cross WCF. The copy constructor
 * takes every IPatientInfo property across. InfoType, UniqueId and FullName carry no DataMember,
 * so they are worked out on each read and not sent. RemoveHtmlTags is a static text helper that
 * uses no instance state.
 */
using System;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// Serializable copy of an <see cref="IPatientInfo"/>, as sent to recorders and file formats.
	/// </summary>
	[DataContract]
	public class PatientInfo : IPatientInfo
	{
		/// <summary>
		/// Leaves every property at its default: Guid.Empty ids, null strings and a
		/// DateTime.MinValue birth date, which IPatientInfo reads as "not given".
		/// </summary>
		public PatientInfo() { }

		/// <summary>
		/// Copies by plain assignment, so the strings and the ImageOfPatient byte array are shared
		/// with the source and not cloned. A null patient throws at the first read.
		/// </summary>
		public PatientInfo(IPatientInfo patient)
		{
			PatientId = patient.PatientId;
			Id = patient.Id;
			LastName = patient.LastName;
			FirstName = patient.FirstName;
			MiddleNames = patient.MiddleNames;
			DateOfBirth = patient.DateOfBirth;
			Height = patient.Height;
			Weight = patient.Weight;
			StreetAddress = patient.StreetAddress;
			City = patient.City;
			PostalCode = patient.PostalCode;
			Country = patient.Country;
			Telephone = patient.Telephone;
			Email = patient.Email;
			GenderMale = patient.GenderMale;
			SocialSecurityNumber = patient.SocialSecurityNumber;
			GSM = patient.GSM;
			Salutation = patient.Salutation;
			MothersMaidenName = patient.MothersMaidenName;
			HandDominanceId = patient.HandDominanceId;
			Notes = patient.Notes;
			GestationalAge = patient.GestationalAge;
			ImageOfPatient = patient.ImageOfPatient;
			PatientHistory = patient.PatientHistory;
			ServerId = patient.ServerId;
			LastUpdated = patient.LastUpdated;
		}

		public Guid InfoType { get { return ExtensionInfoTypes.PatientInfo; } }

		/// <summary>
		/// Worked out from PatientId on every read, so it follows any later change to PatientId.
		/// </summary>
		public string UniqueId { get { return PatientId.ToString(); } }

		[DataMember]
		public Guid PatientId { get; set; }

		[DataMember]
		public string Id { get; set; }

		[DataMember]
		public string LastName { get; set; }

		[DataMember]
		public string FirstName { get; set; }

		[DataMember]
		public string MiddleNames { get; set; }

		/// <summary>
		/// Not a DataMember, so it is not serialized; a receiver rebuilds it from the three name
		/// parts.
		/// </summary>
		public string FullName
		{
			get { return NameBuilder.GetFullNameString(FirstName, MiddleNames, LastName, true); }
		}

		[DataMember]
		public DateTime DateOfBirth { get; set; }

		[DataMember]
		public double Height { get; set; }

		[DataMember]
		public double Weight { get; set; }

		[DataMember]
		public string StreetAddress { get; set; }

		[DataMember]
		public string City { get; set; }

		[DataMember]
		public string PostalCode { get; set; }

		[DataMember]
		public string Country { get; set; }

		[DataMember]
		public string Telephone { get; set; }

		[DataMember]
		public string Email { get; set; }

		[DataMember]
		public bool? GenderMale { get; set; }

		[DataMember]
		public string SocialSecurityNumber { get; set; }

		[DataMember]
		public string GSM { get; set; }

		[DataMember]
		public string Salutation { get; set; }

		[DataMember]
		public string MothersMaidenName { get; set; }

		[DataMember]
		public int HandDominanceId { get; set; }

		[DataMember]
		public string Notes { get; set; }

		[DataMember]
		public int GestationalAge { get; set; }

		[DataMember]
		public byte[] ImageOfPatient { get; set; }

		[DataMember]
		public string PatientHistory { get; set; }

		[DataMember]
		public Guid ServerId { get; set; }

		[DataMember]
		public DateTime? LastUpdated { get; set; }

		/// <summary>
		/// Removes every markup tag, e.g. "&lt;p&gt;Epilepsy&lt;/p&gt;" gives "Epilepsy"; null stays null.
		/// </summary>
		public static string RemoveHtmlTags(string html)
		{
			// The pattern runs from a '<' to the next '>', so a '<' with no closing '>' is kept:
			// "a < b" stays "a < b". Entities such as "&amp;" are not decoded.
			return html == null ? null : Regex.Replace(html, "<[^>]*>", string.Empty);
		}
	}
}
