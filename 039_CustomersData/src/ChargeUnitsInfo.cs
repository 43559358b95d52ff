/*
 * Data contracts that carry a charge of units together with the user, description and thumbprint
 * behind it. ChargeUnitsInfo3 extends the base with site, customer and exam details, most of them
 * optional. Both types override ToString to give a one-line text summary of their main fields.
 */
namespace Customers.Data
{
    using global::System;
    using global::System.Runtime.Serialization;
    using global::System.ServiceModel;
    using Toolbox.Utils;
    using Toolbox.Utils.AmazonServices;

    #region ChargeUnitsInfo
    [DataContract]
    public class ChargeUnitsInfo
    {
        [DataMember] public int Units { get; set; }
        [DataMember] public string User { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Thumbprint { get; set; }
        /// <summary>
        /// String concatenation turns null members into empty text; for example, Units 3 and User
        /// "a" with the rest null gives "Units: 3, User: a, Description: , Thumbprint: ".
        /// </summary>
        public override string ToString()
        {
            return "Units: " + Units.ToString() + ", User: " + User +
                ", Description: " + Description + ", Thumbprint: " + Thumbprint;
        }
    }
    #endregion

    #region ChargeUnitsInfo3
    [DataContract]
    public class ChargeUnitsInfo3 : ChargeUnitsInfo
    {
        [DataMember] public Guid SiteId { get; set; }
        [DataMember] public string SiteName { get; set; }
        [DataMember] public Guid CustomerId { get; set; }
        /// <summary>
        /// Members marked IsRequired = false may be missing from an incoming message; the nullable
        /// ones then stay null, while the non-nullable Guid members UsageClass and LicenseUsageId
        /// stay Guid.Empty.
        /// </summary>
        [DataMember(IsRequired = false)] public bool? HasVideo { get; set; }
        [DataMember(IsRequired = false)] public double? ExamTotalHours { get; set; }
        [DataMember(IsRequired = false)] public int? ChannelCount { get; set; }
        [DataMember(IsRequired = false)] public long? ExamSize { get; set; }
        [DataMember(IsRequired = false)] public Guid UsageClass { get; set; }
        [DataMember(IsRequired = false)] public Guid LicenseUsageId { get; set; }
        [DataMember(IsRequired = false)] public string IdOfExam { get; set; }
        [DataMember(IsRequired = false)] public DateTime? DateOfExam { get; set; }
        [DataMember(IsRequired = false)] public int? ArchiveOverdueDays { get; set; }
        [DataMember(IsRequired = false)] public Guid? BedId { get; set; }
        [DataMember(IsRequired = false)] public string BedName { get; set; }
        [DataMember(IsRequired = false)] public string RecorderVersion { get; set; }
        [DataMember(IsRequired = false)] public string RecorderSerial { get; set; }

        /// <summary>
        /// Puts site and customer first and then appends the base text; none of the optional exam,
        /// bed or recorder members appear in the result.
        /// </summary>
        public override string ToString()
        {
            var s = base.ToString();
            return "SiteId: " + SiteId.ToString() + ", SiteName: " + SiteName +
                ", CustomerId: " + CustomerId.ToString() + ", " + s;
        }
    }
    #endregion
}
