using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security.Tokens;
using log4net;

namespace ralvaTra.Patient.Data;

public class BindingsFactory
{
    /// <summary>
    /// Used to record URI build failures and clock-skew adjustment problems; those errors are
    /// logged, not swallowed silently, except in _FixClockSkew, which logs and falls back.
    /// </summary>
    private static readonly ILog _logger = LogManager.GetLogger(typeof(BindingsFactory));

    public const int DefaultTcpPort = 23150;
    /// <summary>
    /// Endpoint-URI methods, apart from CreateVideoSourceEndpointUri, replace the caller's port
    /// with this value whenever Scheme is Https.
    /// </summary>
    public const int DefaultHttpPort = 443;

    /// <summary>
    /// NamedPipe and Net_Tcp are aliases sharing the values of NetPipe and NetTcp, so either
    /// spelling parses. _GetScheme has no case for NetTcpWithTransportSecurity or HttpWithGZip and
    /// throws for them.
    /// </summary>
    public enum Schemes
    {
        NetTcp,
        Https,
        NetPipe,
        Http,
        NetTcpWithTransportSecurity,
        HttpWithGZip,
        NamedPipe = NetPipe,
        Net_Tcp = NetTcp
    }

    private readonly Schemes _scheme;
    /// <summary>
    /// Chooses whether _FixClockSkew adjusts the client-side or the service-side security settings.
    /// </summary>
    private readonly bool _client;
    /// <summary>
    /// Only CreatePatientBinding reads this, switching its NetTcp message credential from UserName
    /// to Windows.
    /// </summary>
    private readonly bool _intranet;

    public const string RecorderServerPath = "/ieeg/2/1/IRecorder";

    public Schemes Scheme { get { return _scheme; } }
    public bool Http { get { return Scheme == Schemes.Https; } }

    /// <summary>
    /// Dots are stripped and parsing ignores case, so "net.tcp" becomes "nettcp" and maps to
    /// NetTcp, and "Net.Pipe" maps to NetPipe. An unknown name makes Enum.Parse throw
    /// ArgumentException, and a null string throws before parsing.
    /// </summary>
    public BindingsFactory(string scheme, bool client = false, bool intranet = false)
        :this((Schemes) Enum.Parse(typeof (Schemes), scheme.Replace(".", string.Empty), true), client, intranet)
    {
    }

    /// <summary>
    /// Takes the scheme of a stored connection (Scheme): Https and Http keep their names, every
    /// other value is NetTcp.
    /// </summary>
    public BindingsFactory(Scheme scheme, bool client = false, bool intranet = false)
        : this(scheme == global::ralvaTra.Patient.Data.Scheme.Https ? Schemes.Https : scheme == global::ralvaTra.Patient.Data.Scheme.Http ? Schemes.Http : Schemes.NetTcp, client, intranet)
    {
    }

    public BindingsFactory(Schemes scheme = Schemes.NetTcp, bool client = false, bool intranet = false)
    {
        // Https plus intranet is rejected here; Http and the other schemes are accepted with
        // intranet set.
        if ((scheme == Schemes.Https) && intranet)
        {
            throw new ArgumentException("can't use both http transport and intranet");
        }
        _scheme = scheme;
        _client = client;
        _intranet = intranet;
    }


    #region CompanyInfo


    public Binding CreateCompanyInfoBinding()
    {
        Binding binding;
        if (Scheme == Schemes.Http)
        {
            // The plain HTTP binding is wrapped in GZip compression and limited to 5 * 1024 * 1024
            // = 5,242,880 received bytes.
            binding = new CompressingBinding(new BasicHttpBinding() { Name = "CompanyInfoBinding", MaxReceivedMessageSize = 5 * 1024 * 1024 }, CompressionFormat.GZip);
        }
        else
        {
            throw new NotImplementedException("Scheme is not supported");
        }
        return binding;
    }

    public Uri CreateCompanyInfoEndpointUri(int port, string host = null)
    {
        string scheme = _GetScheme();
        if (Scheme == Schemes.Https)
        {
            port = DefaultHttpPort;
        }
        try
        {
            return new Uri(String.Format("{0}://{1}:{2}/{3}", scheme, host == null ? "localhost" : host.Trim(), port, "CompanyInfo"));
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            // A malformed host makes the Uri constructor throw; the exception is logged and
            // rethrown with its original stack.
            throw;
        }
    }

    #endregion


    #region Patient

    public Binding CreatePatientBinding()
    {
        const string BindingName = "PatientBinding";
        const int receiveTimeout = 10; //the *maximum* allowed time for a METHOD CALL - not a connection!  *Smallest* timeout wins!
        const int sendTimeout = 2;

        // Windows credentials apply only on NetTcp; the Https branch always uses UserName
        // regardless of the intranet flag.
        var messageCredentialType = (_intranet) ? MessageCredentialType.Windows : MessageCredentialType.UserName;
        Binding binding;
        switch (Scheme)
        {
            case Schemes.NetTcp:
                // NetTcp uses message-level security, so the clock fix below looks for a symmetric
                // security element (transport = false) rather than a transport one.
                binding = _CreateNetTcpBinding(BindingName, receiveTimeout, sendTimeout, SecurityMode.Message, messageCredentialType);
                binding = _FixClockSkew(binding, false, _client);
                break;
            case Schemes.Https:
                // Https uses transport security carrying message credentials, so the clock fix is
                // applied in transport mode.
                binding = _CreateHttpBinding(BindingName, receiveTimeout, sendTimeout, SecurityMode.TransportWithMessageCredential, MessageCredentialType.UserName);
                binding = _FixClockSkew(binding, true, _client);
                break;
            default:
                throw new NotImplementedException("Scheme is not supported");
        }
        return binding;
    }

    public Uri CreatePatientEndpointUri(int port, string host = null, ConnectionType connectionType = ConnectionType.UserPasswordAuthentication)
    {
        string scheme = _GetScheme();
        if (Scheme == Schemes.Https)
        {
            port = DefaultHttpPort;
        }
        try
        {
            return new Uri(String.Format("{0}://{1}:{2}/{3}", scheme, host == null ? "localhost" : host.Trim(), port, _GetPatientServiceName(connectionType)));
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw;
        }
    }

    #endregion


    #region FileTransfer

    public Binding CreateFileTransferBinding()
    {
        const string BindingName = "FileTransferBinding";
        const int receiveTimeout = 1;
        const int sendTimeout = 5;
        Binding binding;
        switch (Scheme)
        {
            case Schemes.NetTcp:
                // Transport security with no client credential and no message credential, so no
                // clock-skew fix is applied; the cast works because the helper returns a
                // NetTcpBinding.
                binding = _CreateNetTcpBinding(BindingName, receiveTimeout, sendTimeout, SecurityMode.Transport, MessageCredentialType.None, TcpClientCredentialType.None);
                                ((NetTcpBinding)binding).TransferMode = TransferMode.Streamed;
                break;
            case Schemes.Https:
                // The Https branch keeps the default buffered transfer mode; only the NetTcp
                // binding is switched to streaming.
                binding = _CreateHttpBinding(BindingName, receiveTimeout, sendTimeout, SecurityMode.Transport, MessageCredentialType.None, HttpClientCredentialType.None);
                break;
            default:
                throw new NotImplementedException("Scheme is not supported");
        }
        return binding;
    }

    public Uri CreateFileTransferEndpointUri(int patientPort, string host = null)
    {
        string scheme = _GetScheme();
        if (Scheme == Schemes.Https)
        {
            patientPort = DefaultHttpPort;
        }
        // Unlike the patient and company-info methods, a Uri failure here propagates without being
        // logged.
        return new Uri(String.Format("{0}://{1}:{2}/{3}", scheme, host == null ? "localhost" : host.Trim(), patientPort, "PatientService_FileStream"));
    }

    #endregion


    #region Reader


    public Binding CreateReaderBinding()
    {
        const string BindingName = "ReaderBinding";
        const int receiveTimeout = 2;
        const int sendTimeout = 2;
        Binding binding;
        switch (Scheme)
        {
            case Schemes.NetTcp:
                // Transport security with UserName message credentials and no transport client
                // credential, then the 12-hour clock skew is applied to the transport security
                // element.
                binding = _CreateNetTcpBinding(BindingName, receiveTimeout, sendTimeout, SecurityMode.TransportWithMessageCredential, MessageCredentialType.UserName, TcpClientCredentialType.None);
                binding = _FixClockSkew(binding, true, _client);
                break;
            case Schemes.Https:
                binding = _CreateHttpBinding(BindingName, receiveTimeout, sendTimeout, SecurityMode.TransportWithMessageCredential, MessageCredentialType.UserName, HttpClientCredentialType.None);
                binding = _FixClockSkew(binding, true, _client);
                break;
            case Schemes.NetPipe:
                // The named-pipe reader binding is built inline rather than through
                // _CreateNetPipeBinding: default security, 1-hour receive and 30-minute send
                // timeouts, and MaxDepth raised to int.MaxValue - 1 instead of 11.
                binding = new NetNamedPipeBinding
                {
                    ReceiveTimeout = TimeSpan.FromHours(1),
                    SendTimeout = TimeSpan.FromMinutes(30),
                    MaxReceivedMessageSize = int.MaxValue - 1,
                    MaxBufferPoolSize = int.MaxValue - 1,
                    MaxBufferSize = int.MaxValue - 1,
                    ReaderQuotas =
                    {
                        MaxArrayLength = int.MaxValue - 1,
                        MaxBytesPerRead = int.MaxValue - 1,
                        MaxDepth = int.MaxValue - 1,
                        MaxNameTableCharCount = int.MaxValue - 1,
                        MaxStringContentLength = int.MaxValue - 1,
                    }
                };
                break;
            default:
                throw new NotImplementedException("Scheme is not supported");
        }
        return binding;
    }

    public Uri CreateReaderEndpointUri(int port, string host = null)
    {
        if (Scheme == Schemes.NetPipe)
        {
            // Named pipes ignore port and host and always address the local machine.
            return new Uri("net.pipe://localhost/ieeg/reader");
        }

        string scheme = _GetScheme();
        if (Scheme == Schemes.Https)
        {
            port = DefaultHttpPort;
        }
        return new Uri(String.Format("{0}://{1}:{2}/{3}", scheme, host == null ? "localhost" : host.Trim(), port, "ReaderServer"));
    }

    #endregion


    #region Recorder

    public Binding CreateRecorderBinding()
    {
        const string BindingName = "RecorderBinding";
        const int receiveTimeout = 5;
        const int sendTimeout = 5;
        Binding binding;
        switch (Scheme)
        {
            case Schemes.NetTcp:
                // Both branches rely on the helpers' defaults: TransportWithMessageCredential
                // security with UserName message credentials.
                binding = _CreateNetTcpBinding(BindingName, receiveTimeout, sendTimeout);
                binding = _FixClockSkew(binding, true, _client);
                break;
            case Schemes.Https:
                binding = _CreateHttpBinding(BindingName, receiveTimeout, sendTimeout);
                binding = _FixClockSkew(binding, true, _client);
                break;
            default:
                throw new NotImplementedException("Scheme is not supported");
        }
        return binding;
    }

    public Uri CreateRecorderEndpointUri(int port, string host = null)
    {
        string scheme = _GetScheme();
        if (Scheme == Schemes.Https)
        {
            port = DefaultHttpPort;
        }
        return _CreateRecorderEndpointUri(port, host, scheme);
    }

    protected static Uri _CreateRecorderEndpointUri(int port, string host, string scheme, string path = null)
    {
        if (host != null)
        {
            host = host.Trim();
        }
        var builder = new UriBuilder(scheme, host ?? "localhost", port, path ?? RecorderServerPath);
        return builder.Uri;
    }

    #endregion


    #region RemoteControl


    public Binding CreateRemoteControlBinding()
    {
        const string BindingName = "RemoteControlBinding";
        // Timeouts here are doubles in minutes because the helpers convert them with
        // TimeSpan.FromMinutes.
        const double receiveTimeout = 2; // minutes
        const double sendTimeout = 1;
        Binding remoteControlbinding;
        switch (Scheme)
        {
            case Schemes.NetTcp:
                remoteControlbinding = _CreateNetTcpBinding(BindingName, receiveTimeout, sendTimeout);
                remoteControlbinding = _FixClockSkew(remoteControlbinding, true, _client);
                break;
            case Schemes.Https:
                remoteControlbinding = _CreateHttpBinding(BindingName, receiveTimeout, sendTimeout);
                remoteControlbinding = _FixClockSkew(remoteControlbinding, true, _client);
                break;
            case Schemes.NetPipe:
                // The pipe binding uses the helper's defaults: Transport security and a 24-hour
                // receive timeout.
                remoteControlbinding = _CreateNetPipeBinding(BindingName);
                break;
            default:
                throw new NotImplementedException("Scheme is not supported");
        }
        return remoteControlbinding;
    }

    public Binding CreateRemoteControlBindingLegacy()
    {
        const string BindingName = "RemoteControlBinding";
        const double receiveTimeout = 1;// minutes
        const double sendTimeout = 1;
        Binding remoteControlbinding;
        switch (Scheme)
        {
            case Schemes.NetTcp:
                // Wraps the TCP binding in Deflate compression before the clock fix, which
                // converts the result to a CustomBinding unless it already is one.
                remoteControlbinding = new CompressingBinding(_CreateNetTcpBinding(BindingName, receiveTimeout, sendTimeout), CompressionFormat.Deflate);
                remoteControlbinding = _FixClockSkew(remoteControlbinding, true, _client);
                break;
            case Schemes.Https:
                remoteControlbinding = new CompressingBinding(_CreateHttpBinding(BindingName, receiveTimeout, sendTimeout), CompressionFormat.Deflate);
                remoteControlbinding = _FixClockSkew(remoteControlbinding, true, _client);
                break;
            case Schemes.NetPipe:
                // Same pipe settings as the non-legacy method; the security mode is only spelled
                // out here.
                remoteControlbinding = _CreateNetPipeBinding(BindingName, NetNamedPipeSecurityMode.Transport);
                break;
            default:
                throw new NotImplementedException("Scheme is not supported");
        }
        return remoteControlbinding;
    }

    /// <param name="client">false is server</param>
    public Uri CreateRemoteControlEndpointUri(int port, bool client, string host = null, bool pre22endpoint = false)
    {
        if (Scheme == Schemes.NetPipe)
        {
            // The pipe address is the same for client and server, so the client flag only matters
            // for network schemes.
            return new Uri(@"net.pipe://localhost/RemoteControl/");
        }
        string scheme = _GetScheme();
        if (Scheme == Schemes.Https)
        {
            port = DefaultHttpPort;
        }
        if (pre22endpoint)
        {
            // With the pre22endpoint flag the client path is RemoteClient; otherwise it is
            // RemoteClient2. The server side is RemoteController in both cases.
            return new Uri(String.Format("{0}://{1}:{2}/{3}", scheme, host == null ? "localhost" : host.Trim(), port, client ? "RemoteClient" : "RemoteController"));
        }
        return new Uri(String.Format("{0}://{1}:{2}/{3}", scheme, host == null ? "localhost" : host.Trim(), port, client ? "RemoteClient2" : "RemoteController"));
    }

    #endregion


    #region Streamer

    public Binding CreateStreamerBinding(bool client = false)
    {
        // Always a named-pipe binding, whatever Scheme the factory holds.
        var binding = _CreateNetPipeBinding("StreamerNamedPipe");
        if(client)
        {
            // Only the client side gets a 15-second send timeout; the service keeps the binding's
            // default.
            binding.SendTimeout = TimeSpan.FromSeconds(15);
        }
        return binding;
    }

    public Uri CreateStreamerEndpointUri()
    {
        // Pairs with CreateStreamerBinding, which ignores Scheme, so a factory built for any other
        // scheme can create the binding but not the address.
        if (Scheme != Schemes.NetPipe)
        {
            throw new InvalidOperationException("Streamer can currently only be named pipe");
        }
        return new Uri(@"net.pipe://localhost/ieeg/streamer");
    }

    #endregion


    #region Remote Acquire


    public Binding CreateRemoteAcquireBinding(string name = "RANetTCP")
    {
        const double receiveTimeout = 1;// minutes
        const double sendTimeout = 1;

        Binding binding;
        switch (Scheme)
        {
            case Schemes.NetTcp:
                // NetTcp uses message security, so the clock fix targets the symmetric security
                // element, as in the patient binding.
                binding = _CreateNetTcpBinding(name, receiveTimeout, sendTimeout, SecurityMode.Message, MessageCredentialType.UserName);
                binding = _FixClockSkew(binding, false, _client);
                break;
            case Schemes.Https:
                // Https takes the helper defaults: TransportWithMessageCredential with UserName
                // credentials.
                binding = _CreateHttpBinding(name, receiveTimeout, sendTimeout);
                binding = _FixClockSkew(binding, true, _client);
                break;
            case Schemes.NetPipe:
                // The caller's name replaces the default "RANetTCP" in every branch, including the
                // pipe binding.
                binding = _CreateNetPipeBinding(name);
                break;
            default:
                throw new NotImplementedException("Scheme is not supported");
        }
        return binding;
    }


    #endregion


    #region Service Binding Helpers

    /// <summary>
    /// receiveTimeout and sendTimeout are minutes, so 0.5 gives 30 seconds. The message credential
    /// type is set even when securityMode carries no message security; the transport credential
    /// changes only when one is passed.
    /// </summary>
    private NetTcpBinding _CreateNetTcpBinding(
        string name,
        double receiveTimeout,
        double sendTimeout = 1,
        SecurityMode securityMode = SecurityMode.TransportWithMessageCredential,
        MessageCredentialType messageCredentialType = MessageCredentialType.UserName,
        TcpClientCredentialType? tcpClientCredentialType = null)
    {
        var binding = new NetTcpBinding(securityMode);
        binding.Name = name;
        int netTcpMaximumConnections;
        // A missing or non-numeric setting makes TryParse fail, so the limit falls back to 200;
        // the backlog below follows the same rule.
        if(!int.TryParse(ConfigurationManager.AppSettings["WcfNetTcpMaxConnections"], out netTcpMaximumConnections))
        {
            netTcpMaximumConnections = 200;
        }
        int netTcpListenBacklog;
        if (!int.TryParse(ConfigurationManager.AppSettings["WcfNetTcpListenBacklog"], out netTcpListenBacklog))
        {
            netTcpListenBacklog = 200;
        }
        // these huge max buffer and lists are needed for some WCF services
        binding.MaxConnections = netTcpMaximumConnections; //per bindings This Specifies the maximum number of connections to allow for this binding on the server.
        binding.ListenBacklog = netTcpListenBacklog; //per .configs The number of calls to accept pending connections on a socket. 
        
        // Port sharing lets several services listen on the same TCP port.
        binding.PortSharingEnabled = true;
        binding.MaxBufferPoolSize = Int32.MaxValue - 1;
        binding.MaxBufferSize = Int32.MaxValue - 1;
        binding.MaxReceivedMessageSize = Int32.MaxValue - 1;
        binding.ReceiveTimeout = TimeSpan.FromMinutes(receiveTimeout);
        binding.SendTimeout = TimeSpan.FromMinutes(sendTimeout);
        binding.Security.Message.ClientCredentialType = messageCredentialType;
        if (tcpClientCredentialType != null)
        {
            binding.Security.Transport.ClientCredentialType = tcpClientCredentialType.GetValueOrDefault();
        }
        // Depth stays bounded at 20 while the other reader quotas are raised to int.MaxValue - 1.
        binding.ReaderQuotas.MaxDepth = 20;
        binding.ReaderQuotas.MaxStringContentLength = int.MaxValue - 1;
        binding.ReaderQuotas.MaxArrayLength = int.MaxValue - 1;
        binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue - 1;
        binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue - 1;
        return binding;
    }

    /// <summary>
    /// Same timeout units and credential rules as the TCP helper, but without connection limits or
    /// port sharing.
    /// </summary>
    private WSHttpBinding _CreateHttpBinding(
        string name,
        double receiveTimeout,
        double sendTimeout = 1,
        SecurityMode securityMode = SecurityMode.TransportWithMessageCredential,
        MessageCredentialType messageCredentialType = MessageCredentialType.UserName,
        HttpClientCredentialType? httpClientCredentialType = null)
    {
        var binding = new WSHttpBinding(securityMode);
        binding.Name = name;
        // these huge max buffer and lists are needed for some WCF services
        binding.MaxBufferPoolSize = Int32.MaxValue - 1;
        binding.MaxReceivedMessageSize = Int32.MaxValue - 1;
        binding.ReceiveTimeout = TimeSpan.FromMinutes(receiveTimeout);
        binding.SendTimeout = TimeSpan.FromMinutes(sendTimeout);
        binding.Security.Message.ClientCredentialType = messageCredentialType;
        if (httpClientCredentialType != null)
        {
            binding.Security.Transport.ClientCredentialType = httpClientCredentialType.GetValueOrDefault();
        }
        binding.ReaderQuotas.MaxDepth = 20;
        binding.ReaderQuotas.MaxStringContentLength = int.MaxValue - 1;
        binding.ReaderQuotas.MaxArrayLength = int.MaxValue - 1;
        binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue - 1;
        binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue - 1;
        return binding;
    }

    /// <summary>
    /// Returns a CustomBinding whose security elements accept up to 12 hours of clock difference.
    /// If the expected security element or secure-conversation parameters are missing, or a cast
    /// fails, it logs and returns the binding it was given.
    /// </summary>
    private Binding _FixClockSkew(Binding binding, bool transport, bool client)
    {
        try
        {
            var clockSkewForFixes = TimeSpan.FromHours(12);
            // A binding that is already a CustomBinding is edited in place; any other binding is
            // copied into a new CustomBinding built from its elements.
            var customBinding = binding as CustomBinding ?? new CustomBinding(binding);
            SecureConversationSecurityTokenParameters secureParameters = null;
            SecurityBindingElement securityElement = null;
            if (transport)
            {
                securityElement = customBinding.Elements.Find<TransportSecurityBindingElement>();
                if (securityElement == null)
                {
                    _logger.Error("could not find TransportSecurityBindingElement");
                    return binding;
                }
                // Transport-secured bindings carry secure conversation as an endorsing supporting
                // token, so the first such token is used.
                secureParameters = securityElement
                    .EndpointSupportingTokenParameters
                    .Endorsing
                    .OfType<SecureConversationSecurityTokenParameters>()
                    .FirstOrDefault();
            }
            else
            {
                securityElement = customBinding.Elements.Find<SymmetricSecurityBindingElement>();
                if (securityElement == null)
                {
                    _logger.Error("could not find SymmetricSecurityBindingElement");
                    return binding;
                }
                // Message-secured bindings keep secure conversation in the protection token; if it
                // is of another type the cast throws and the catch below falls back.
                secureParameters = (SecureConversationSecurityTokenParameters)(securityElement as SymmetricSecurityBindingElement).ProtectionTokenParameters;
            }

            // Clients and services keep separate clock-skew settings, so only the side matching
            // the factory's role is changed.
            if (client)
            {
                securityElement.LocalClientSettings.MaxClockSkew = clockSkewForFixes;
            }
            else
            {
                securityElement.LocalServiceSettings.MaxClockSkew = clockSkewForFixes;
            }

            if (secureParameters != null)
            {
                // Secure conversation starts with its own bootstrap security element, which has
                // its own clock-skew limit and must be widened too.
                var securityBindingElement = secureParameters.BootstrapSecurityBindingElement;
                if (client)
                {
                    securityBindingElement.LocalClientSettings.MaxClockSkew = clockSkewForFixes;
                }
                else
                {
                    securityBindingElement.LocalServiceSettings.MaxClockSkew = clockSkewForFixes;
                }
            }
            else
            {
                // Thrown to reach the shared catch, so the caller receives the original binding
                // rather than a partially adjusted one.
                throw new Exception("unable to apply clock skew fix");
            }
            return customBinding;
        }
        catch (Exception ex)
        {
            _logger.Error("Failed to apppy clock skew", ex);
        }
        return binding;
    }

    #endregion

    #region Common Helpers


    private string _GetPatientServiceName(ConnectionType type)
    {

        // ConnectionType values other than these two throw NotImplementedException, which
        // CreatePatientEndpointUri logs and rethrows.
        switch (type)
        {
            case ConnectionType.DomainUserAuthentication:
                return "PatientServiceD";
            case ConnectionType.UserPasswordAuthentication:
                return "PatientServiceUP";
            default:
                throw new NotImplementedException("Connection Type not Recognized!");
        }
    }

    /// <summary>
    /// Shared named-pipe settings: Transport security by default, 24-hour receive timeout, reader
    /// depth 11, other quotas int.MaxValue - 1.
    /// </summary>
    private Binding _CreateNetPipeBinding(string name, NetNamedPipeSecurityMode security = NetNamedPipeSecurityMode.Transport)
    {
        return new NetNamedPipeBinding(security)
        {
            Name = name,
            MaxBufferPoolSize = int.MaxValue - 1,
            MaxBufferSize = int.MaxValue - 1,
            MaxReceivedMessageSize = int.MaxValue - 1,
            ReceiveTimeout = TimeSpan.FromHours(24),
            ReaderQuotas =
            {
                MaxDepth = 11,
                MaxStringContentLength = int.MaxValue - 1,
                MaxArrayLength = int.MaxValue - 1,
                MaxBytesPerRead = int.MaxValue - 1,
                MaxNameTableCharCount = int.MaxValue - 1,
            }
        };
    }
    
    /// <summary>
    /// Maps Scheme to the URI prefix; NamedPipe and Net_Tcp resolve through their aliased values,
    /// while the two remaining members throw InvalidOperationException.
    /// </summary>
    private string _GetScheme()
    {
        switch (Scheme)
        {
            case Schemes.NetTcp:
                return "net.tcp";
            case Schemes.Https:
                return "https";
            case Schemes.NetPipe:
                return "net.pipe";
            case Schemes.Http:
                return "http";
            default:
                throw new InvalidOperationException("Invalid scheme");
        }
    }


    #endregion


    #region VideoSource


    public Binding CreateVideoSourceBinding()
    {
        const string BindingName = "VideoSourceBinding";
        const int receiveTimeout = 5;
        const int sendTimeout = 5;

        Binding binding;
        switch (Scheme)
        {
            case Schemes.NetTcp:
                binding = _CreateNetTcpBinding(BindingName, receiveTimeout, sendTimeout);
                binding = _FixClockSkew(binding, true, _client);
                break;
            case Schemes.Https:
                binding = _CreateHttpBinding(BindingName, receiveTimeout, sendTimeout);
                binding = _FixClockSkew(binding, true, _client);
                break;
            case Schemes.NetPipe:
                // Video over pipes uses no security, unlike the remote-control and patient pipes.
                binding = _CreateNetPipeBinding(BindingName, NetNamedPipeSecurityMode.None);
                break;
            default:
                throw new NotImplementedException("Scheme is not supported");
        }
        return binding;
    }

    public Uri CreateVideoSourceEndpointUri(int port, string host = null, bool isPreview = false, bool isRecorder = false)
    {
        if (Scheme == Schemes.NetPipe)
        {
            if (isPreview)
            {
                return new Uri(@"net.pipe://localhost/StandaloneVideo" + Process.GetCurrentProcess().Id);
            }
            else
            {
                if (isRecorder)
                {
                    return new Uri(@"net.pipe://localhost/VideoSource/recorder/");
                }
                else
                {
                    return new Uri(@"net.pipe://localhost/VideoSource/");
                }
            }
        }
        else
        {
            var scheme = _GetScheme();
            // The port is used as given here, including for Https.
            return new Uri(String.Format("{0}://{1}:{2}/{3}", scheme, host == null ? "localhost" : host.Trim(), port, "VideoSource"));
        }
    }

    public Binding CreateVideoFluxSourceBinding(SecurityMode mode = SecurityMode.TransportWithMessageCredential)
    {
        const string BindingName = "VideoFluxSourceBinding";
        const int receiveTimeout = 1;
        const int sendTimeout = 1;

        Binding binding;
        switch (Scheme)
        {
            case Schemes.NetTcp:
                // The caller's security mode goes to both TCP and HTTP; only TCP also gets an
                // explicit None transport credential.
                binding = _CreateNetTcpBinding(BindingName, receiveTimeout, sendTimeout, securityMode: mode, tcpClientCredentialType: TcpClientCredentialType.None);
                binding = _FixClockSkew(binding, true, _client);
                break;
            case Schemes.Https:
                binding = _CreateHttpBinding(BindingName, receiveTimeout, sendTimeout, securityMode: mode);
                binding = _FixClockSkew(binding, true, _client);
                break;
            case Schemes.NetPipe:
                binding = _CreateNetPipeBinding(BindingName, NetNamedPipeSecurityMode.None);
                break;
            default:
                throw new NotImplementedException("Scheme is not supported");
        }
        return binding;
    }

    public Uri CreateVideoSourceFluxEndpointUri(int port, bool isClient,string host = null)
    {
        if (Scheme == Schemes.NetPipe)
        {
            return new Uri(@"net.pipe://localhost/VideoFluxSource/");
        }
        var scheme = _GetScheme();
        if (Scheme == Schemes.Https)
        {
            port = DefaultHttpPort;
        }
        // Network addresses end in VideoFluxClient for clients and VideoFluxSource for the source
        // side, while the pipe address is shared by both.
        return new Uri(String.Format("{0}://{1}:{2}/{3}", scheme, host == null ? "localhost" : host.Trim(), port,isClient ? "VideoFluxClient" : "VideoFluxSource"));
    }

    #endregion
}
