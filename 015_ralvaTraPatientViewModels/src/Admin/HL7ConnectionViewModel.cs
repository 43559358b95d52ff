/*
 * Backs an admin screen that lists HL7 servers from the shared HL7 state and edits a copy of one
 * of them. Picking a server in the list copies it into SelectedServer, and every change to
 * SelectedServer is also handed to the MessageTypeViewModel. Saving checks the name, IP address
 * and port, rebuilds the server's message types from the ids chosen in that child view model,
 * writes the server through the data source and then tells the shared state to reload. The server
 * list and connection status are read from State.HL7State, and change notices are passed on to the
 * view.
 */
using System;
using System.Linq;
using System.Net;

using ralvaTra.Patient.Data;
using ralvaTra.Patient.Data.HL7;
using ConnectionStatus = ralvaTra.Patient.Data.HL7.ConnectionStatus;

using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels.Admin
{
    /// <summary>
    /// Commands are built in the constructor, and each one's enabled state comes from the paired
    /// Can method.
    /// </summary>
    public class HL7ConnectionViewModel : HL7ViewModelBase
    {
        public Command TestConnectionCommand { get; private set; }

        public Command AddMessageCommand { get; private set; }

        public Command DeleteMessageCommand { get; private set; }

        public Command AddServerCommand { get; private set; }

        public Command DeleteServerCommand { get; private set; }

        public Command SaveCommand { get; private set; }

        public Command CancelCommand { get; private set; }


        /// <summary>
        /// Holds the server being edited. It is either a copy of the list entry or a new server
        /// from ExecuteAddServer that is not in the list yet.
        /// </summary>
        private HL7Server _selectedServer;
        public HL7Server SelectedServer
        {
            get
            {
                return _selectedServer;
            }
            set
            {
                _selectedServer = value;
                _SendPropertyChanged("SelectedServer");
                // Null is passed on as well, so the message type editor always follows the current
                // edit target.
                MessageTypeViewModel.HL7Server = _selectedServer;
            }
        }

        private HL7Server _listSelectedServer;

        public HL7Server ListSelectedServer
        {
            get
            {
                return _listSelectedServer;
            }
            set
            {
                _listSelectedServer = value;
                _SendPropertyChanged("ListSelectedServer");

                // make a copy of the selected server for the service editing part
                if (_listSelectedServer != null)
                {
                    // Edits go to the copy, so Cancel or a new list pick drops them without
                    // changing the list entry. Changes reach the list only after ExecuteSave
                    // writes them and the state reloads.
                    SelectedServer = _listSelectedServer.Copy();
                }
                else
                {
                    SelectedServer = null;
                }
            }
        }



        public HL7ConnectionViewModel(IPatientData source, PatientStateManager state) : base(source, state)
        {
            // server list
            TestConnectionCommand = new Command(CanTestConnection, ExecuteTestConnection);
            AddMessageCommand = new Command(CanAddMessage, ExecuteAddMessage);
            DeleteMessageCommand = new Command(CanDeleteMessage, ExecuteDeleteMessage);
            AddServerCommand = new Command(CanAddServer, ExecuteAddServer);
            DeleteServerCommand = new Command(CanDeleteServer, ExecuteDeleteServer);

            // server configuration
            SaveCommand = new Command(CanSave, ExecuteSave);
            CancelCommand = new Command(CanCancel, ExecuteCancel);

            MessageTypeViewModel = new MessageTypeViewModel(source, state);

            // Only ConnectionStatus changes are passed on, so the bound ConnectionStatus property
            // reads the state again.
            State.HL7State.PropertyChanged += HL7State_PropertyChanged;
        }

        private void HL7State_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConnectionStatus")
            {
                _SendPropertyChanged("ConnectionStatus");
            }
        }

        #region Server Configuration

        public MessageTypeViewModel MessageTypeViewModel { get; private set; }

        public bool CanSave()
        {
            return SelectedServer != null;
        }

        public void ExecuteSave()
        {
            try
            {
                IMessageBoxService messageBoxService = _GetService<IMessageBoxService>();

                // This rejects null, empty or blank names, for example "   ".
                if (string.IsNullOrWhiteSpace(SelectedServer.ServerName) || string.IsNullOrEmpty(SelectedServer.ServerName))
                {
                    messageBoxService.ShowErrorMessage(_LoadString("SaveServerSettingsString"), _LoadString("ServerNameMissingError"), null);
                    return;
                }


                IPAddress address;
                // Only IP address text passes this check. A host name such as "server1" fails and
                // the save stops.
                if (!IPAddress.TryParse(SelectedServer.IpAddress, out address))
                {
                    messageBoxService.ShowErrorMessage(_LoadString("SaveServerSettingsString"), _LoadString("IPAddressError"), null);
                    return;
                }

                // The range is inclusive, so port 0 passes, and that is the value ExecuteAddServer
                // sets. Ports of -1 or 65536 are rejected.
                if (SelectedServer.Port < 0 || SelectedServer.Port > 65535)
                {
                    messageBoxService.ShowErrorMessage(_LoadString("SaveServerSettingsString"), string.Format(_LoadString("MailPortBodyError"), 0, 65535), null);
                    return;
                }

                using (WaitCursor cursor = new WaitCursor(false))
                {
                    // The list is cleared before the lookup. If an id matches no type, or more
                    // than one, Single throws and the catch below takes it. The copy then has no
                    // message types and nothing is written.
                    SelectedServer.MessageTypes.Clear();
                    int[] types = MessageTypeViewModel.SupportedMessageTypes;
                    MessageType[] supportedTypes = _GetMessageTypes(false);

                    foreach (int id in types)
                    {
                        SelectedServer.MessageTypes.Add(supportedTypes.Single(t => t.MessageTypeId == id));
                    }
                    // New and existing servers both go through this update call. A new server is
                    // told apart by the Guid set in ExecuteAddServer.
                    _PatientDataSource.UpdateHL7Server(SelectedServer);

                    // The reload lets HL7Servers, which reads from the state, show the saved
                    // values.
                    State.HL7State.RefreshHL7StaticData();
                }
            }
            catch (Exception ex)
            {
                // Errors are stored in the shared state rather than shown here.
                State.Error = ex;
            }
        }

        public ConnectionStatus ConnectionStatus
        {
            get
            {
                return State.HL7State.ConnectionStatus;
            }
        }

        #endregion

        #region ServerList

        public void ExecuteDeleteServer()
        {
            // This runs only when CanDeleteServer found a list selection. SelectedServer is left
            // as it was.
            _PatientDataSource.DeleteHL7Server(ListSelectedServer);
            State.HL7State.RefreshHL7StaticData();
            // Raising this notice makes the view read the selection again after the list has been
            // reloaded.
            _SendPropertyChanged("ListSelectedServer");
        }

        public bool CanDeleteServer()
        {
            return ListSelectedServer != null;
        }

        public bool CanAddServer()
        {
            return true;
        }

        public void ExecuteAddServer()
        {
            // The list selection stays as it is. The setter hands the new object to
            // MessageTypeViewModel first, and the lines below then fill in that same object.
            SelectedServer = new HL7Server();
            SelectedServer.ServerId = Guid.NewGuid();
            SelectedServer.Port = 0;
            SelectedServer.IpAddress = "127.0.0.1";

        }

        #endregion

        #region Helper

        public bool CanCancel()
        {
            return SelectedServer != null;
        }

        public void ExecuteCancel()
        {
            SelectedServer = null;
            // Setting the list selection to null also sets SelectedServer to null through its
            // setter.
            ListSelectedServer = null;
        }

        #endregion

        #region MessageType
        public bool CanAddMessage()
        {
            return true;
        }

        public void ExecuteAddMessage()
        {
        }

        public bool CanDeleteMessage()
        {
            return true;
        }

        public void ExecuteDeleteMessage()
        {

        }
        #endregion

        #region Logging and Tests

        public bool CanTestConnection()
        {
            return true;
        }

        public void ExecuteTestConnection()
        {
        }


        #endregion

        public HL7Server[] HL7Servers
        {
            get
            {
                if (State.HL7State.HL7Servers == null) return null;
                return State.HL7State.HL7Servers;
            }
        }

        public MessageType[] MessageTypes
        {
            get
            {
                try
                {
                    // Message types are fetched only after the state has loaded them. If they are
                    // not loaded, or the fetch throws, the property returns null.
                    if (State.HL7State.MessageTypes != null)
                    {
                        return _GetMessageTypes(false);
                    }
                }
                catch (Exception ex)
                {
                    State.Error = ex;
                }
                return null;
            }
        }

        protected override void _StaticDataRefreshed(RefreshHint hint)
        {
            // A database HL7 refresh only renews the list and keeps both selections. A full static
            // data refresh also clears the list selection and the edited copy.
            if (RefreshHint.DatabaseHL7Refreshed == hint)
            {
                _SendPropertyChanged("HL7Servers");
            }

            if (RefreshHint.StaticDataRefreshed == hint)
            {
                _SendPropertyChanged("HL7Servers");
                ListSelectedServer = null;
                SelectedServer = null;
            }
        }

        protected override void _StaticHL7DataRefreshed(HL7State.HL7RefreshHint hint)
        {
        }
    }
}
