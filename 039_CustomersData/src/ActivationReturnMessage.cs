namespace Customers.Data
{
    using global::System;
    using global::System.Linq;
    using global::System.Runtime.Serialization;

    #region ActivationReturnMessage

    /// <summary>
    /// Return message from activation request.
    /// </summary>
    [DataContract]
    public class ActivationReturnMessage
    {
        /// <summary>
        /// The unique activation key.
        /// </summary>
        [DataMember]
        public string ActivationKey { get; set; }

        /// <summary>
        /// The updated license key.
        /// </summary>
        [DataMember]
        public string UpdatedLicenseSchema { get; set; }

        /// <summary>
        /// If there was any error during activation or retrieving the activation key.
        /// </summary>
        [DataMember]
        public bool Error { get; set; }

        /// <summary>
        /// If Error==true this field will contain the error message.
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// License status of the activation.
        /// </summary>
        [DataMember]
        public LicenseStatus LicenseStatus { get; set; }

        /// <summary>
        /// The time of activation, when present.
        /// </summary>
        [DataMember(IsRequired = false)]
        public Nullable<global::System.DateTime> Timestamp { get; set; }
    }

    #endregion
}
