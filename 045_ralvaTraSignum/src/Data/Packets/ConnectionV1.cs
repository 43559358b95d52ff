using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.Extensions;

namespace ralvaTra.Signum.Data.Packets
{
    /// <summary>
    /// A server connection as stored in the connection list and sent to the recorder as info.
    /// For editing it offers the port as text, reports what is missing (IDataErrorInfo), and
    /// can follow the scheme's standard port when the scheme changes.
    /// </summary>
    [DataContract]
    public class ConnectionV1 : Connection, IConnection, IInfoBase, IDataErrorInfo
    {
        /// <summary>
        /// A new connection points at the patient server's default port until a port is set;
        /// a deserialized one keeps its stored port (constructors don't run then).
        /// </summary>
        public ConnectionV1()
        {
            Port = BindingsFactory.DefaultTcpPort;
        }

        /// <summary>
        /// When set, choosing Https or Http also sets the port to that scheme's standard port.
        /// </summary>
        public bool SetPortOnConnectionScheme { get; set; }

        /// <summary>
        /// Display name of ConnectionType; set from the connection type list on load, not stored.
        /// </summary>
        public string ConnectionTypeName { get; set; }

        /// <summary>
        /// Access code of the exam this connection syncs (remote-server sync); Guid.Empty = none.
        /// </summary>
        [DataMember]
        public Guid AccessCode { get; set; }

        public new Scheme ConnectionScheme
        {
            get { return base.ConnectionScheme; }
            set
            {
                base.ConnectionScheme = value;
                if (SetPortOnConnectionScheme && value == Scheme.Https)
                    Port = BindingsFactory.DefaultHttpPort;
                else if (SetPortOnConnectionScheme && value == Scheme.Http)
                    Port = 80;
            }
        }

        public string PortString
        {
            get { return Port.ToString(); }
            set
            {
                int port;
                Port = int.TryParse(value, out port) ? port : 0;
            }
        }

        public string Error
        {
            get { return this["ConnectionName"] + this["Host"] + this["Port"]; }
        }

        public string this[string columnName]
        {
            get
            {
                if (columnName == "ConnectionName" && string.IsNullOrWhiteSpace(ConnectionName))
                    return "Name is missing. ";
                if (columnName == "Host" && string.IsNullOrWhiteSpace(Host))
                    return "Host is missing. ";
                if ((columnName == "Port" || columnName == "PortString") && (Port < 0 || Port > 65535))
                    return "Port must be between 0 and 65535. ";
                return string.Empty;
            }
        }

        public Guid InfoType
        {
            get { return InfoTypes.ConnectionInfo; }
        }

        public string UniqueId
        {
            get { return ConnectionId.ToString(); }
        }
    }
}
