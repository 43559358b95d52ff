/*
 * Acts as the client end of a remote-control session with a reader server for one exam: it lazily
 * opens a WCF channel through the base class's _Channel hook, turns incoming commands into
 * impedance or amplifier-status packets, runs them through a processor chain, and republishes
 * amplifier status as a property-change notification on the UI dispatcher. Building the channel
 * first requests an access code for the exam from the patient state proxy, and that code becomes
 * the user name. On channel errors the channel is aborted and dropped, so the next _Channel access
 * rebuilds it after a pause. The constructor builds the processor chain that _ProcessCommand and
 * Dispose rely on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels.Logics;
using System.ServiceModel;
using ralvaTra.Signum.ViewModels.Logics;
using log4net;
using Toolbox.Utils;
using System.ServiceModel.Channels;
using System.Threading;
using System.ServiceModel.Security;
using System.Diagnostics;
using ralvaTra.Signum.ViewModels;
using System.Windows;
using System.Net;
using System.IdentityModel.Selectors;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;


namespace ralvaTra.Signum.ViewModels.Logics
{
    public class ReaderRemoteControl : RemoteControlProxy, INotifyPropertyChanged
    {
        /// <summary>
        /// Taken from the login's selected connection at construction, so a later change of
        /// selection does not move this instance's endpoint; supplies host, port, scheme and DNS
        /// identity.
        /// </summary>
        IConnection _patientConnection;
        PatientStateManagerProxy _proxy;
        Guid _examId;
        List<IProcessor> _processors;
        /// <summary>
        /// Created on first _Channel access and reset to null by _HandleChannelError; reads and
        /// writes in those two members go through _channelLock.
        /// </summary>
        IRemoteControl _channel;
        ILog _logger = LogManager.GetLogger(typeof(ReaderRemoteControl));

        public event EventHandler<EventArgs> RemoteSessionEnded;

        public ReaderRemoteControl(RemoteControlViewModel model, Guid examId, PatientStateManagerProxy proxy) : base(false)
        {
            _logger.Info(String.Format("Create IRemoteControl Reader Proxy({0}): {1}", GetHashCode(), examId));
            _patientConnection = proxy.LoginViewModel.SelectedConnection;
            _proxy = proxy;
            _examId = examId;
            _CreateProcessorChain(model);            
        }

        /// <summary>
        /// The chain holds one client processor, built from the impedance view model and the cached
        /// labels; its AmplifierStatusChanged event is what feeds the AmplifierStatus property.
        /// </summary>
        void _CreateProcessorChain(RemoteControlViewModel model)
        {
            _processors = new List<IProcessor>();
            var clientprocessor = new RemoteControlClientProcessor(model.ImpedanceViewModel.SignumImpedanceViewModel, model.State.ConfigCache.Labels);
            clientprocessor.AmplifierStatusChanged += this._AmplifierStatusChanged;
            _processors.Add(clientprocessor);
        }

        void _AmplifierStatusChanged(object sender, AmplifierStatusEventArgs e)
        {
            // For Changed to the Ui
            this.AmplifierStatus = e.AmplifierStatus.AmplifierStatus;

        }

        AmplifierStatus _amplifierStatus;
        public AmplifierStatus AmplifierStatus
        {
            get { return _amplifierStatus; }
            set
            {
                _amplifierStatus = value;
                this._SendPropertyChanged("AmplifierStatus");
            }
        }


        /// <summary>
        /// Raises PropertyChanged synchronously on the application dispatcher; with no application
        /// or dispatcher the notification is skipped, and exceptions from the invoke or the
        /// handlers are swallowed.
        /// </summary>
        void _SendPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                if (Application.Current == null || Application.Current.Dispatcher == null)
                    return;

                try
                {
                    var dispatcher = Application.Current.Dispatcher;
                    dispatcher.Invoke(() => this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName)));

                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Impedance and amplifier-status commands carry serialized packet data that is loaded into
        /// a fresh packet and pushed through the chain; SessionEnded raises RemoteSessionEnded; any
        /// other command type is ignored.
        /// </summary>
        protected override void _ProcessCommand(RemoteCommand command)
        {
            if (command.CommandTypeId == RemoteCommandTypes.Impedance)
            {
                var impacketrecv = new ImpedancePacket();
                impacketrecv.SerializedData = command.CommandData;
                _ProcessPacket(impacketrecv);
                return;
            }
            else if (command.CommandTypeId == RemoteCommandTypes.AmplifierStatus)
            {
                var packet = new AmplifierStatusPacket();
                packet.SerializedData = command.CommandData;
                _ProcessPacket(packet);
                return;
            }
            else if (command.CommandTypeId == RemoteCommandTypes.SessionEnded)
            {
                if (this.RemoteSessionEnded != null)
                    this.RemoteSessionEnded(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each processor receives only the first packet output by the previous one, so a processor
        /// must output at least one packet for the next step to index; the last processor's output
        /// is discarded.
        /// </summary>
        void _ProcessPacket(IPacket packet)
        {
            var packets = new IPacket[] { packet };

            foreach (var processor in _processors)
            {
                packet = packets[0];
                processor.Process(packet, out packets);
            }
        }
        object _channelLock = new object();

        /// <summary>
        /// Creating the channel under the lock lets concurrent callers share one instance; each
        /// rebuild also performs a new access request through _GetNewChannelFactory, whose
        /// exception propagates to the caller.
        /// </summary>
        protected override IRemoteControl _Channel
        {
            get
            {
                lock (_channelLock)
                {
                    if (_channel == null)
                    {
                        _logger.Info(String.Format("({0}) Creating IRemoteControl channel to Reader Server: {1}", GetHashCode(), _patientConnection.LocationString));
                        var factory = this._GetNewChannelFactory();
                        _channel = factory.CreateChannel();

                    }
                    return _channel;
                }
            }
        }

        /// <summary>
        /// A fault whose code name is ExamRemoteControlNotAvailable means the session is not open
        /// yet: the channel is kept and the caller is held 10 seconds. Any other error aborts and
        /// discards the channel and holds the caller 5 seconds.
        /// </summary>
        protected override void _HandleChannelError(Exception ex)
        {
            var faultException = ex as System.ServiceModel.FaultException;
            if (faultException != null && faultException.Code.Name == FaultCodes.ExamRemoteControlNotAvailable)
            {
                _logger.Debug("RemoteControl session is not available");
                Thread.Sleep(10000);
                return;
            }
            _logger.Debug(String.Format("({0}) Channel Error:", GetHashCode()), ex);
            lock (_channelLock)
            {
                // Drop the current channel so the next access creates a new one.
                var communicationObject = _channel as ICommunicationObject;
                if (communicationObject != null)
                {
                    try
                    {
                        communicationObject.Abort();
                    }
                    catch (Exception abortEx)
                    {
                        _logger.Debug(abortEx);
                    }
                }
                _channel = null;
            }
            // The pause happens outside the lock, so other threads can still reach _Channel and
            // rebuild the channel meanwhile.
            Thread.Sleep(5000);
        }

        protected System.ServiceModel.ChannelFactory<IRemoteControl> _GetNewChannelFactory()
        {
            // The access code is requested for this exam and the reader remote-control application
            // type; a null result or an empty GUID stops channel creation with
            // AccessViolationException.
            var access = _proxy.RequestAccessInfo(_examId, RalvaTraClientDataContractUtils.ExamApplicationTypeIds.ReaderRemoteControlId, AccessApplicationTypes.ReaderRemoteControl);

            if (access == null || access.AccessCode == Guid.Empty)
            {
                _logger.Error(String.Format("({0}): {1}", GetHashCode(), "Can't get IRemoteControl access!"));
                throw new AccessViolationException("Can't get IRemoteControl access!");
            }

            var axAmplifierHostUri = new Uri(_patientConnection.LocationString);
            var bindingsfactory = new BindingsFactory(_patientConnection.ConnectionScheme, true, false);
            // The endpoint reuses only the host and port of the connection's location: a location
            // on port 8443 yields a remote-control endpoint on the same host at port 8443, with
            // the rest chosen by the bindings factory.
            var ampliferHostUri = bindingsfactory.CreateRemoteControlEndpointUri(axAmplifierHostUri.Port, true, axAmplifierHostUri.Host);
            var endpoint = new EndpointAddress(ampliferHostUri, new DnsEndpointIdentity(_patientConnection.Identity));
            var factory = new ChannelFactory<IRemoteControl>(bindingsfactory.CreateRemoteControlBinding(), endpoint);

            // Set the authentication mode
            factory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
            var validator = new FenmerioClientCertificateValidator();
            factory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = validator;

            // The access GUID, in hyphenated "d" form, is the user name and the password is empty,
            // so the access code alone identifies the session.
            factory.Credentials.UserName.UserName = access.AccessCode.ToString("d");
            factory.Credentials.UserName.Password = String.Empty;

            // This handler is process-wide, but only connections to this remote control host are
            // checked by this validator; others get the decision of the handlers registered
            // before it. Only the first chain element, the server's own certificate, is
            // checked, and any exception rejects the connection.
            RemoteCertificateValidationCallback prev = ServicePointManager.ServerCertificateValidationCallback;
            ServicePointManager.ServerCertificateValidationCallback += (SecurityMode, cert, chain, sslerror) =>
            {
                // Requests are matched on host alone, ignoring case, so every port and path on
                // that host is judged by the validator.
                if (!(SecurityMode is HttpWebRequest request) || !string.Equals(request.RequestUri.Host, ampliferHostUri.Host, StringComparison.OrdinalIgnoreCase))
                    return prev != null ? prev(SecurityMode, cert, chain, sslerror) : sslerror == SslPolicyErrors.None;
                try
                {
                    return validator.IsCertificateTrusted(chain.ChainElements[0].Certificate);
                }
                catch
                {
                    return false;
                }

            };

            return factory;
            

        }

        /// <summary>
        /// Closes the channel gracefully after the base disposal, logging rather than rethrowing
        /// close failures, then disposes and clears every processor.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (this._channel != null && this._channel is ICommunicationObject)
            {
                try
                {
                    (this._channel as ICommunicationObject).Close();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }

            foreach (var processor in _processors)
            {
                processor.Dispose();
            }
            _processors.Clear();

        }

        /// <summary>
        /// Raised only through _SendPropertyChanged, on the UI dispatcher.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Going through _Channel creates the channel if none exists, so the first ping also
        /// performs the access request and opens the connection.
        /// </summary>
        internal void Ping()
        {
            this._Channel.Ping();
        }
    }

}
