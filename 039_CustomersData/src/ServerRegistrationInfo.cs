using Toolbox.Utils;
using System.Linq;
using System.Runtime.Serialization;

namespace Customers.Data
{
    /// <summary>
    /// Represents the registration information of a server.
    /// </summary>
    [DataContract]
    public class ServerRegistrationInfo : NotifyPropertyChanged
    {
        /// <summary>
        /// Name of the machine where server is to be installed.
        /// </summary>
        [DataMember]
        private string _serverName = null;

        /// <summary>
        /// Represents the customer name.
        /// </summary>
        [DataMember]
        private string _customerName = null;


        /// <summary>
        /// Represents the name of the machine where service is to be installed.
        /// </summary>
        public string ServerName
        {
            get
            {
                return _serverName;
            }

            set
            {
                _serverName = value;
                _SendPropertyChanged("ServerName");
            }
        }

        /// <summary>
        /// Used to represent the customer name.
        /// </summary>
        public string CustomerName
        {
            get
            {
                return _customerName;
            }
            set
            {
                _customerName = value;
                _SendPropertyChanged("CustomerName");
            }
        }

        /// <summary>
        /// The password to use for the certificates.
        /// </summary>
        [DataMember]
        public string CertificatePassword { get; set; }

        /// <summary>
        /// The version string of the software.
        /// </summary>
        [DataMember]
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// The system user name.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// The ID of the time zone (Olson or .NET format).
        /// </summary>
        [DataMember]
        public string TimeZoneId { get; set; }

        /// <summary>
        /// The hardware string for the system installation.
        /// </summary>
        [DataMember]
        public string HardwareString { get; set; }

        /// <summary>
        /// Overridden to. Provides serialized string of the object.
        /// </summary>
        /// <returns>Serialized string of the object.</returns>
        public override string ToString()
        {
            // CertificatePassword and HardwareString are left out of the text.
            return "ServerName: " + ServerName +
                ", CustomerName: " + CustomerName +
                ", UserName: " + UserName +
                ", SoftwareVersion: " + SoftwareVersion +
                ", TimeZoneId: " + TimeZoneId;
        }
    }

    /// <summary>
    /// Alternate implementation.
    /// </summary>
    [DataContract]
    public class ServerRegistrationInfo3 : ServerRegistrationInfo
    {
        /// <summary>
        /// Default ctor.
        /// </summary>
        public ServerRegistrationInfo3()
        {
        }

        /// <summary>
        /// Copy ctor.
        /// </summary>
        /// <param name="registration">The registration to copy from.</param>
        public ServerRegistrationInfo3(ServerRegistrationInfo registration)
        {
            // A null source leaves every property at its default instead of throwing.
            if (registration == null)
            {
                return;
            }

            // The setters are used so property change notifications are raised during the copy.
            ServerName = registration.ServerName;
            CustomerName = registration.CustomerName;
            CertificatePassword = registration.CertificatePassword;
            SoftwareVersion = registration.SoftwareVersion;
            UserName = registration.UserName;
            TimeZoneId = registration.TimeZoneId;
            // IsServer is not on the base type and stays false after the copy.
            HardwareString = registration.HardwareString;
        }

        /// <summary>
        /// Forces this to be a server installation.
        /// </summary>
        [DataMember]
        public bool IsServer { get; set; }

        public override string ToString()
        {
            var result = base.ToString();
            // IsServer is written first, ahead of the base text.
            return "IsServer: "
                + IsServer.ToString() + ", "
                + result;
        }
    }
}
