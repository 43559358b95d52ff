/*
 * Relays byte commands for one exam between a single controller and a set of remote clients.
 * Commands from the controller's access code are broadcast to clients whose type flags match, and
 * commands from any other access code are forwarded to the controller. Clients are kept in a
 * concurrent dictionary keyed by ClientIdentifier, and adds and removes are serialized by one
 * lock. SetController sets the controller and NotifyControllerDisconnect clears it; commands are
 * dropped while it is null.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.Packets;
using ralvaTra.Patient.Extensions;
using log4net;

namespace ralvaTra.Signum.Server.RemoteControl
{
    public class RemoteControllerLogics : IDisposable
    {
        /// <summary>
        /// Connected clients keyed by ClientIdentifier, with at most one client per identifier.
        /// </summary>
        private ConcurrentDictionary<Guid, RemoteClient> _channels = null;
        private Guid _examId;
        private static ILog _logger = LogManager.GetLogger(typeof (RemoteControllerLogics));
        /// <summary>
        /// Guards both AddClient and RemoveClient, so the identity check in RemoveClient cannot
        /// interleave with a replacement.
        /// </summary>
        private object _addClientLock = new object();

        public class ExamEventArgs : EventArgs
        {
            public Guid ExamId { get; private set; }

            public ExamEventArgs(Guid examId)
            {
                ExamId = examId;
            }
        }

        private RemoteController _controller;
        /// <summary>
        /// Returned by CheckBackwardsCompatible; it starts true and changes only through
        /// SetCompatible.
        /// </summary>
        private bool _compatible = true;

        public RemoteControllerLogics(Guid examId)
        {
            _examId = examId;
            _channels = new ConcurrentDictionary<Guid, RemoteClient>();
        }

        public Guid ExamId
        {
            get { return _examId; }
        }

        public void SetController(RemoteController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// True only when the controller's AccessCode equals this exam id and it is the same object
        /// stored by SetController. A null controller yields false, because null?.AccessCode never
        /// equals a Guid.
        /// </summary>
        public bool IsMyController(RemoteController controller)
        {
            if (controller?.AccessCode != _examId)
                return false;
            return _controller == controller;
        }

        /// <summary>
        /// A new client with an existing identifier replaces the old one, so a reconnect supersedes
        /// the stale entry. accessCode is used only for logging.
        /// </summary>
        public void AddClient(Guid accessCode, RemoteClient client)
        {
            lock (_addClientLock)
            {
                if (_channels.TryRemove(client.ClientIdentifier, out var existingClient))
                {
                    _logger.Info("Remote Client Already existed, removed old client, accesscode:" +
                                        accessCode);
                }
                _channels.TryAdd(client.ClientIdentifier,client);
            }
        }

        /// <summary>
        /// Removes the entry only if it holds the same instance passed in. If a reconnect has
        /// already replaced it, the newer client stays and a warning is logged.
        /// </summary>
        public void RemoveClient(RemoteClient client)
        {
            lock (_addClientLock)
            {
                var accessCode = client.AccessCode;

                if (_channels.ContainsKey(client.ClientIdentifier))
                {
                    if (_channels[client.ClientIdentifier] == client)
                    {
                        _channels.TryRemove(client.ClientIdentifier, out _);
                        _logger.Debug("Removing client with access code: " + accessCode);
                    }
                    else
                    {
                        _logger.Warn("Trying to remove client, but inccorrect instance : " + accessCode);
                    }
                }
            }
        }

        public void ProcessCommands(Guid accessCode, byte[] command)
        {
            ProcessCommands(accessCode, RemoteClientType.RemoteControl, command);
        }

        /// <summary>
        /// Ignores a null command, and logs and drops any command while no controller is set. The
        /// sender's access code decides the direction: equal to the controller's means a broadcast
        /// to clients filtered by remoteClientType, and anything else goes to the controller.
        /// </summary>
        public void ProcessCommands(Guid accessCode, RemoteClientType remoteClientType, byte[] command)
        {
            if (command == null)
            {
                return;
            }

            if (_controller == null)
            {
                _logger.Info("_controller == null, Stopping Thread for Controller ExamId = " + _examId);
                return;
            }

            if (accessCode == _controller.AccessCode)
            {
                _ProcessControllerCommand(command, remoteClientType); 
            }
            else
            {
                _ProcessClientCommand(command);
            }
        }

        private void _ProcessControllerCommand(byte[] command, RemoteClientType remoteClientType)
        {
            _SendCommandToClients(command, remoteClientType);
        }

        /// <summary>
        /// HasFlag is true when all of the client's flags are contained in the requested type:
        /// requesting RemoteControl reaches a RemoteControl client but not a RemoteControlOut one.
        /// PushAsync errors are not caught here, unlike in _SendCommandToController.
        /// </summary>
        private void _SendCommandToClients(byte[] command, RemoteClientType remoteClientType)
        {
            foreach (var client in _channels.Values)
            {
                if (remoteClientType.HasFlag(client.GetRemoteClientTypes()))
                {
                    client.PushAsync(command);
                }
            }
        }

        /// <summary>
        /// Errors from the controller's PushAsync are logged and swallowed, so a failing controller
        /// does not break the sending client's call.
        /// </summary>
        private void _SendCommandToController(byte[] command)
        {
            try
            {
                _controller.PushAsync(command);
            }
            catch(Exception e)
            {
                _logger.Error("Error sending command to Controller: ",e);
            }
        }

        private void _ProcessClientCommand(byte[] command)
        {
            _logger.Debug("Client sending a message");
            _SendCommandToController(command);
        }

        /// <summary>
        /// Forgets all clients without notifying them; the controller reference is kept.
        /// </summary>
        public void Dispose()
        {
            _channels.Clear();
        }

        public bool HasClients
        {
            get
            {
                return (_channels.Count > 0);
            }
        }

        /// <summary>
        /// Counts only clients whose type is exactly RemoteControl; a client with combined flags
        /// does not match.
        /// </summary>
        public bool HasRemoteControlClients
        {
            get
            {
                return _channels.Any(x => x.Value.GetRemoteClientTypes() == RemoteClientType.RemoteControl);
            }
        }

        /// <summary>
        /// Builds a flag set from clients whose type is exactly RemoteControl or RemoteControlOut.
        /// With one of each it returns RemoteControl | RemoteControlOut; with neither, None.
        /// </summary>
        public RemoteClientType GetRemoteControlType()
        {
            RemoteClientType remoteControlType = _channels.Any(x => x.Value.GetRemoteClientTypes() == RemoteClientType.RemoteControl) ? RemoteClientType.RemoteControl : RemoteClientType.None;
            RemoteClientType remoteControlOutType = _channels.Any(x => x.Value.GetRemoteClientTypes() == RemoteClientType.RemoteControlOut) ? RemoteClientType.RemoteControlOut : RemoteClientType.None;

            return remoteControlType | remoteControlOutType;
        }

        /// <summary>
        /// Returns the same value as the dictionary count in every case.
        /// </summary>
        public int ClientCount
        {
            get
            {
                if (!HasClients)
                {
                    return 0;
                }
                return (_channels.Count);
            }
        }

        public bool HasController
        {
            get { return (_controller != null); }
        }

        /// <summary>
        /// Tells every client whose type fits RemoteClientType.All that the controller left, then
        /// clears the controller, so later commands are dropped until SetController runs again.
        /// </summary>
        public void NotifyControllerDisconnect()
        {
            var info = new NotifyInfoPacket(InfoTypes.NotifyRemoteControllerDisconnect);
            byte[] message = PacketSerializer.Serialize(info);

            _SendCommandToClients(message, RemoteClientType.All);

            _controller = null;
        }

        public bool HasRemoteClientInList(RemoteClient remoteClient)
        {
            return _channels.ContainsKey(remoteClient.ClientIdentifier);
        }

        internal void NotifyClientDisconnect()
        {

        }

        public bool CheckBackwardsCompatible()
        {
            return (_compatible);
        }

        public void SetCompatible(bool value)
        {
            _compatible = value;
        }
    }
}
