/*
 * Declares a contract of settable patient record fields: identity, name parts, demographics,
 * phones, email and address, plus a log number and a message control id. Every property is a
 * string except DateOfBirth (DateTime) and LogId (int).
 */
using System;

namespace ralvaTra.Patient.Data.HL7.Interfaces
{
    public interface ISRPatient
    {
        string City { get; set; }
        string Country { get; set; }
        DateTime DateOfBirth { get; set; }
        string Email { get; set; }
        string FirstName { get; set; }
        string Gender { get; set; }
        string Mobile { get; set; }
        string PatientID { get; set; }
        string LastName { get; set; }
        int LogId { get; set; }
        string MaidenName { get; set; }
        string MiddleNames { get; set; }
        string OfficePhone { get; set; }
        string Salutation { get; set; }
        string SocialSecurityNumber { get; set; }
        string State { get; set; }
        string StreetAddress { get; set; }
        string Telephone { get; set; }
        string MessageControlId { get; set; }
    }
}
