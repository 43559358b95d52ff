/*
 * Serializable set of connection settings that implements IConnection. CopyTo transfers the
 * settings to another IConnection, and the copy constructor fills a new instance by calling the
 * source's CopyTo. LocationString builds the patient endpoint address from the scheme, port, host
 * and connection type.
 */
using System;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    [DataContract]
    public class Connection : IConnection
    {
        /// <summary>
        /// Left out of the serialized data when null; while it is null, DesiredConnectionId reads
        /// as ConnectionId.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        private Guid? _desiredConnectionId;

        public Connection() {
        }

        public Connection(IConnection connection) {
            connection.CopyTo(this);
        }

        #region IConnection Members

        [DataMember]
        public Guid ConnectionId { get; set; }

        [DataMember]
        public String ConnectionName { get; set; }

        [DataMember]
        public ConnectionType ConnectionType { get; set; }

        [DataMember]
        public String Host { get; set; }

        [DataMember]
        public Int32 Port { get; set; }

        [DataMember]
        public String Identity { get; set; }

        [DataMember]
        public String ServerCertificateThumbprint { get; set; }

        public void CopyTo(IConnection connection) {
            connection.AutoLogin = AutoLogin;
            connection.ConnectionId = ConnectionId;
            connection.ConnectionName = ConnectionName;
            connection.ConnectionScheme = ConnectionScheme;
            connection.ConnectionType = ConnectionType;
            connection.Host = Host;
            connection.Identity = Identity;
            connection.Port = Port;
            connection.ServerCertificateThumbprint = ServerCertificateThumbprint;
            // Only an explicitly set desired id is passed on; otherwise the target's
            // DesiredConnectionId is left untouched.
            if (_desiredConnectionId != null) {
                connection.DesiredConnectionId = DesiredConnectionId;
            }
        }

        [DataMember]
        public bool AutoLogin { get; set; }

        public String LocationString {
            get {
                // ConnectionScheme is cast to BindingsFactory.Schemes by numeric value, so the two
                // enums need matching values.
                var bindingFactory = new BindingsFactory((BindingsFactory.Schemes) ConnectionScheme);
                return bindingFactory.CreatePatientEndpointUri(Port, Host, ConnectionType).ToString();
            }
        }

        [DataMember]
        public Scheme ConnectionScheme { get; set; }

        public Guid DesiredConnectionId {
            get {
                return _desiredConnectionId.GetValueOrDefault(ConnectionId);
            }
            set {
                _desiredConnectionId = value;
            }
        }

        public string IconPath { get; private set; }

        public string BannerPath { get; private set; }

        public void SendIconAndBannerPropertyChanged() {
            // Every call throws NotSupportedException. IconPath and BannerPath are not assigned
            // anywhere in this class.
            throw new NotSupportedException();
        }

        #endregion
    }
}
