namespace CentrumAPI
{
    /// <summary>
    /// One patient record as exchanged through ICentrum; the fields mirror the server's patient.
    /// Nullable where the server's are, so an unset date or gender stays null.
    /// </summary>
    public class PatientData
    {
        public System.Guid PatientId { get; set; }
        public string Id { get; set; }
        public string SocialSecurityNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleNames { get; set; }
        public string Salutation { get; set; }
        public System.DateTime? DateOfBirth { get; set; }
        public System.Guid ServerId { get; set; }
        public System.DateTime? LastUpdated { get; set; }
        public bool? GenderMale { get; set; }
        public string StreetAddress { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Telephone { get; set; }
        public string GSM { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
        public string PatientHistory { get; set; }
        public string MothersMaidenName { get; set; }
    }
}
