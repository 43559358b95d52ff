/*
 * Declares a server connection as settable properties: id, name, type, host, port, identity,
 * certificate thumbprint, scheme, auto-login flag and desired id. It also declares read-only
 * location and image paths, copying into another connection, and raising their change notice.
 */
using ralvaTra.Patient.Extensions;
using System;

namespace ralvaTra.Patient.Data
{
    public interface IConnection
    {
        Guid ConnectionId { get; set; }
        string ConnectionName { get; set; }
        ConnectionType ConnectionType { get; set; }
        string Host { get; set; }
        int Port { get; set; }

        string Identity { get; set; }

        string ServerCertificateThumbprint { get; set; }

        void CopyTo(IConnection connection);
        bool AutoLogin { get; set; }
        string LocationString { get; }
        Scheme ConnectionScheme { get; set; }
        Guid DesiredConnectionId { get; set; }
        string IconPath { get; }
        string BannerPath { get; }

        void SendIconAndBannerPropertyChanged();
    }
}
