/*
 * Keeps the user's list of server connections, stores it in a data file under the local
 * application data folder, and offers commands to add, edit, delete and import entries. On disk
 * the file holds a serialized version header followed by an array of connections. Loading reads
 * the header to choose the array type, and converts version 2 content to ConnectionV1, rewriting
 * the file. Each save, delete or import replaces Connections with a sorted copy, writes it with
 * _SaveConnections and then calls _LoadConnections, so the in-memory objects are always the ones
 * read back from the file. Edits are made on a copy held in SelectedConnection and reach the list
 * only on save.
 */
using ralvaTra.Patient.Data;
using ralvaTra.Patient.ViewModels.Logics;
using ralvaTra.Signum.Data.Packets;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using Toolbox.Utils;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.ViewModels
{
    public class ConnectionsViewModel : ViewModelBase
    {
        /// <summary>
        /// A placeholder with the updated Desktop Connection details that is connected with the local ralvaTra Identity server
        /// </summary>
        static ConnectionV1 _desktopConnection;
        /// <summary>
        /// Created on first read and then shared by every instance through the static field; its
        /// name is the local host's FQDN and it is kept apart from Connections.
        /// </summary>
        public static ConnectionV1 DesktopConnection
        {
            get
            {
                if (_desktopConnection == null)
                {
                    _desktopConnection = new ConnectionV1() { ConnectionId = Data.ConnectionTypes.DesktopConnectionId, ConnectionName = Toolbox.Utils.Tools.GetLocalhostFQDN(), Port = 0, Host = "localhost", Identity = "desktop" };
                }

                return _desktopConnection;
            }
        }

        /// <summary>
        /// Desktop ids resolve to the shared DesktopConnection; any other id is looked up in
        /// Connections, giving null when absent, and SingleOrDefault throws if two entries share
        /// the id.
        /// </summary>
        public IConnection GetConnection(Guid connectionId)
        {
            if (Data.ConnectionTypes.IsDesktopConnection(connectionId))
                return DesktopConnection;

            return Connections.SingleOrDefault(c => c.ConnectionId == connectionId);

        }
        private static ILog _logger = LogManager.GetLogger(typeof(ConnectionsViewModel));
        /// <summary>
        /// Static, so a value given to the string constructor applies to every instance, including
        /// those made with the other constructor; left empty, the data file sits directly in the
        /// local application data folder.
        /// </summary>
        private static string _applicationFolderName = "";

        private string ConnectionsFileName = "ralvaTra.Patient.Connections.dat";

        /// <summary>
        /// Creates the folder on each read if it is missing, so callers can create or open the file
        /// without checking; a folder name of "Clinic" gives
        /// LocalAppData\Clinic\ralvaTra.Patient.Connections.dat.
        /// </summary>
        public string FullFileName
        {
            get
            {
                var path = CommonPaths.LocalAppData;
                if (!Directory.Exists(Path.Combine(path, _applicationFolderName)))
                {
                    Directory.CreateDirectory(Path.Combine(path, _applicationFolderName));

                }
                return Path.Combine(path, _applicationFolderName, ConnectionsFileName);
            }
        }
        
        /// <summary>
        /// Pairs a ConnectionType with its localized display name; the entries in ConnectionTypes
        /// fill ConnectionTypeName on loaded and imported connections.
        /// </summary>
        public class ConnectionTypeDefinition
        {
            public ConnectionType ConnectionType { get; private set; }
            public string ConnectionTypeName { get; private set; }
            public ConnectionTypeDefinition(ConnectionType type, string name)
            {
                ConnectionType = type;
                ConnectionTypeName = name;
            }
        }

        IConnection[] _connections;
        public Command AddConnectionCommand { get; private set; }
        public Command SaveCommand { get; private set; }
        public Command CancelCommand { get; private set; }
        public Command DeleteConnectionCommand { get; private set; }
        public Command ImportConnectionCommand { get; private set; }
        public IConnection[] Connections
        {
            get { return _connections; }
            private set
            {
                _connections = value;
                _SendPropertyChanged("Connections");
            }
        }
        /// <summary>
        /// Only the bool constructor sets this; when true, a successful save also downloads company
        /// info for all connections.
        /// </summary>
        bool _loadIconsAndBanners = false;
        public ConnectionsViewModel(String applicationFolderName)
        {
            _applicationFolderName = applicationFolderName;

            _InitModel();
        }
        public ConnectionsViewModel(bool loadIconsAndBanners = true)
        {
            _loadIconsAndBanners = loadIconsAndBanners;
            _InitModel();
        }
        /// <summary>
        /// ConnectionTypes must exist before loading, because _LoadConnections and
        /// _ImportConnections look up type names in it. A load failure is only logged; if the list
        /// is then null or empty, the fallback import below runs.
        /// </summary>
        private void _InitModel()
        {
            ConnectionTypes = new ConnectionTypeDefinition[]
                {
                new ConnectionTypeDefinition(ConnectionType.UserPassword,_LoadString("UserPasswordAuthenticationString")),
                new ConnectionTypeDefinition(ConnectionType.DomainUser,_LoadString("DomainUserAuthenticationString"))
            };
            AddConnectionCommand = new Command(CanAddConnection, ExecuteAddConnection);
            CancelCommand = new Command(CanCancel, ExecuteCancel);
            SaveCommand = new Command(CanSave, ExecuteSave);
            DeleteConnectionCommand = new Command(CanDelete, ExecuteDelete);
            ImportConnectionCommand = new Command(() => true, ExecuteImportConnections);
            _SendPropertyChanged("ConnectionTypes");
            try
            {
                _LoadConnections();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            // With no saved connections, seeds the list from ServerConnections.xml, resolved
            // against the current working directory; a missing file does nothing and any import
            // error is ignored so the view model still opens.
            if (Connections == null || Connections.Length == 0)
            {
                try
                {
                    _ImportConnections("ServerConnections.xml");
                }
                catch
                {

                }
            }

        }

        /// <summary>
        /// Import new connections from a selected xml file.
        /// </summary>

        public void ExecuteImportConnections()
        {
            // Only a single chosen file is imported; a null result does nothing. XmlSerializer
            // raises InvalidOperationException for XML it cannot deserialize, which gets the
            // localized invalid-file message; any other failure, including the
            // NotSupportedException from the content checks, shows the full exception text.
            try
            {
                var fd = _GetService<IFileDialogService>();
                var filter = "Xml Document (*.xml)|*.xml;";
                var result = fd.ShowOpenFileDialog(filter, ".xml", false, null);
                if (result != null && result.Length == 1)
                {
                    _ImportConnections(result[0]);
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.Error(ex);
                var messageBoxService = ServiceContainer.Current.GetService<IMessageBoxService>();
                if (messageBoxService != null)
                {
                    messageBoxService.ShowErrorMessage(_LoadString("ErrorString"), _LoadString("InvalidConnectionFileErrorString"));
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                var messageBoxService = ServiceContainer.Current.GetService<IMessageBoxService>();
                if (messageBoxService != null)
                {
                    messageBoxService.ShowErrorMessage(_LoadString("ErrorString"), ex.ToString());
                }
            }
        }
        /// <summary>
        /// Imported entries are appended to the current list rather than replacing it, and their
        /// names are not compared with existing ones.
        /// </summary>
        private void _ImportConnections(String file)
        {
            if (File.Exists(file))
            {
                /*
                 //
                 // minimum checks of the file content.
                 //
                 */
                using (var sr = File.OpenText(file))
                {
                    // Quick check before parsing: at least one of the first two lines must contain
                    // '<', so an empty or plain-text file is rejected; ReadLine returns null past
                    // the end, hence the ?? fallback.
                    var line1 = sr.ReadLine();
                    var line2 = sr.ReadLine();
                    if (!((line1 ?? String.Empty).Contains("<")) && !((line2 ?? String.Empty).Contains("<")))
                        throw new NotSupportedException(_LoadString("InvalidConnectionFileErrorString"));
                    // Rejects files larger than 1 MiB (1024 * 1024 = 1,048,576 bytes), measured on
                    // the underlying stream, before the whole content is read into memory.
                    if (sr.BaseStream.Length > 1024 * 1024)
                        throw new NotSupportedException(_LoadString("InvalidConnectionFileErrorString"));
                }
                // Reopens the file from the start, encodes the text as UTF-8 and deserializes a
                // SimpleConnection array from the in-memory bytes.
                using (var sr = File.OpenText(file))
                {
                    var content = sr.ReadToEnd();
                    sr.Close();
                    UTF8Encoding encoding = new UTF8Encoding();
                    XmlSerializer serializer = new XmlSerializer(typeof(SimpleConnection[]));
                    MemoryStream stream = new MemoryStream(encoding.GetBytes(content));
                    var connectionsfromFile = serializer.Deserialize(stream) as SimpleConnection[];
                    List<IConnection> importedConnections = new List<IConnection>();
                    //
                    // Map the imported object to the expected format....
                    //
                    foreach (var connection in connectionsfromFile)
                    {
                        // Each imported entry gets a fresh Guid and AutoLogin off;
                        // ConnectionTypeName stays unset when its type has no entry in
                        // ConnectionTypes.
                        var connectionToApend = new ConnectionV1();
                        connectionToApend.AutoLogin = false;
                        connectionToApend.ConnectionId = Guid.NewGuid();
                        connectionToApend.ConnectionName = connection.Name;
                        connectionToApend.ConnectionType = connection.ConnectionType;
                        connectionToApend.Identity = connection.Identity;
                        connectionToApend.Host = connection.Host;
                        connectionToApend.Port = connection.Port;
                        //
                        // find matching Connection Name using the conneciton type...
                        //
                        var typeName = ConnectionTypes.FirstOrDefault(c => c.ConnectionType == connection.ConnectionType);
                        if (typeName != null)
                        {
                            connectionToApend.ConnectionTypeName = typeName.ConnectionTypeName;
                        }
                        importedConnections.Add(connectionToApend);

                    }
                    // Merges, sorts by name, writes the file and reloads it, so the new entries
                    // become the objects read back from disk.
                    var newConnections = new List<IConnection>(Connections);
                    newConnections.AddRange(importedConnections);
                    Connections = newConnections.OrderBy(co => co.ConnectionName).ToArray();
                    _SaveConnections();
                    _LoadConnections();
                }
            }
        }
        public bool CanSave()
        {
            return (SelectedConnection != null && ((ConnectionV1)SelectedConnection).Error.Length == 0);

        }
        /// <summary>
        /// Deleting needs an item chosen in the list, not just an entry open in the editor.
        /// </summary>
        public bool CanDelete()
        {
            return (ListSelectedConnection != null);
        }
        public void ExecuteDelete()
        {
            // Nothing changes unless the user answers Yes.
            if (_GetService<IMessageBoxService>().ShowYesNoQuestion(_LoadString("ConfirmDeleteString"), _LoadString("DeleteSelectedItemQuestion")) != MessageBoxResult.Yes)
                return;


            var list = new List<IConnection>();
            list.AddRange(Connections);
            // List.Remove drops the first entry equal to the selected item; the rest is re-sorted,
            // saved and reloaded, then both selections are cleared.
            list.Remove(ListSelectedConnection);

            Connections = list.OrderBy(co => co.ConnectionName).ToArray();
            _SaveConnections();
            _LoadConnections();
            ListSelectedConnection = null;
            SelectedConnection = null;
        }
        /// <summary>
        /// async void, so failures cannot reach the caller; the try block logs them and shows the
        /// exception text instead.
        /// </summary>
        public async void ExecuteSave()
        {
            try
            {
                // Matching by ConnectionId tells an edit of a stored entry from a new one.
                var connection = Connections.FirstOrDefault(c => c.ConnectionId == SelectedConnection.ConnectionId);
                var sameNameConnection = Connections.FirstOrDefault(c => c.ConnectionName.Equals(SelectedConnection.ConnectionName, StringComparison.OrdinalIgnoreCase));
                // Names must be unique ignoring case. An edit fails when the first same-named
                // entry is a different object; a new entry fails when any entry has that name.
                // With "Clinic" and "Lab" stored, renaming "Lab" to "clinic" finds "Clinic" first
                // and is refused, while "Lab" to "LAB" matches itself and passes.
                if ((connection != null && sameNameConnection != null && connection != sameNameConnection) || ((connection == null && Connections.Count(c => c.ConnectionName.Equals(SelectedConnection.ConnectionName, StringComparison.OrdinalIgnoreCase)) > 0)))
                {
                    _GetService<IMessageBoxService>().ShowErrorMessage(_LoadString("ErrorString"), _LoadString("InvalidConnectionNameNotUniqueString"));
                    return;
                }

                // A new entry is copied into a fresh ConnectionV1 so the editor object itself is
                // not stored, then the list is re-sorted.
                if (connection == null)
                {
                    connection = new ConnectionV1();
                    SelectedConnection.CopyTo(connection);
                    var list = new List<IConnection>();
                    list.AddRange(Connections);
                    list.Add(connection);
                    Connections = list.OrderBy(co => co.ConnectionName).ToArray();
                }
                else
                {
                    // For an edit the values are copied onto the stored object, and AutoLogin is
                    // cleared on every other entry, so in this branch the saved one is the only
                    // connection that can keep it.
                    SelectedConnection.CopyTo(connection);
                    foreach (ConnectionV1 co in Connections)
                    {
                        if ((object)co != connection)
                        {
                            co.AutoLogin = false;

                        }

                    }
                }
                // Reloading replaces the in-memory objects with freshly deserialized ones and
                // clears AutoLogin for non-DomainUser entries; the editor is closed before the
                // optional company info download.
                _SaveConnections();
                _LoadConnections();
                SelectedConnection = null;
                ListSelectedConnection = null;
                if (_loadIconsAndBanners)
                {
                    await new CompanyInfoHelper().DownloadCompanyInfoAsync(Connections);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                var messageBoxService = ServiceContainer.Current.GetService<IMessageBoxService>();
                if (messageBoxService != null)
                {
                    messageBoxService.ShowErrorMessage(_LoadString("ErrorString"), ex.ToString());
                }
            }
        }
        public bool CanCancel()
        {
            return true;
        }
        public void ExecuteCancel()
        {
            SelectedConnection = null;
            ListSelectedConnection = null;
        }
        public bool CanAddConnection()
        {
            return true;
        }
        /// <summary>
        /// Opens the editor on an unsaved template using HTTPS on port 443 and user/password
        /// authentication; it only enters Connections when ExecuteSave succeeds.
        /// </summary>
        public void ExecuteAddConnection()
        {
            SelectedConnection = new ConnectionV1()
            {
                ConnectionType = ConnectionType.UserPassword,
                ConnectionName = "New Connection",
                ConnectionScheme = Scheme.Https,
                Port = 443,
                AutoLogin = false,
                Identity = String.Empty,
                SetPortOnConnectionScheme = true
            };
        }
        IConnection _selectedConnection;
        public IConnection SelectedConnection
        {
            get { return _selectedConnection; }
            private set
            {
                _selectedConnection = value;
                _SendPropertyChanged("SelectedConnection");
            }
        }
        ConnectionV1 _listSelectedConnection;
        /// <summary>
        /// Choosing a list item puts a separate ConnectionV1 copy into SelectedConnection with
        /// SetPortOnConnectionScheme on, so form edits leave the stored entry alone until saved;
        /// setting null closes the editor.
        /// </summary>
        public ConnectionV1 ListSelectedConnection
        {
            get { return _listSelectedConnection; }
            set
            {
                _listSelectedConnection = value;
                _SendPropertyChanged("ListSelectedConnection");
                if (ListSelectedConnection != null)
                {
                    SelectedConnection = new ConnectionV1();
                    _listSelectedConnection.CopyTo(SelectedConnection);
                    (SelectedConnection as ConnectionV1).SetPortOnConnectionScheme = true;
                    _SendPropertyChanged("SelectedConnection");
                }
                else
                    SelectedConnection = null;
            }
        }

        /// <summary>
        /// File.Create overwrites any earlier file. Header and array are written back to back into
        /// one stream, the layout _LoadConnections expects, and the cast requires every entry to be
        /// a ConnectionV1.
        /// </summary>
        private void _SaveConnections()
        {

            using (new WaitCursor(false))
            {
                using (var fs = File.Create(FullFileName))
                {
                    /*
                     * Encode the version header information to /enable support for upgrades, rather then legacy mess !...
                     */

                    var header = new ConnectionVersionHeader();
                    DataContractSerializer headerserializer = new DataContractSerializer(typeof(ConnectionVersionHeader));
                    headerserializer.WriteObject(fs, header);

                    DataContractSerializer serializer = new DataContractSerializer(typeof(ConnectionV1[]));
                    var connections = Connections.Cast<ConnectionV1>().ToArray();
                    serializer.WriteObject(fs, connections);

                }
            }
        }

        private void _LoadConnections()
        {
            // Starts from an empty array so a missing file yields an empty list rather than null.
            Connections = new ConnectionV1[] { };
            if (!File.Exists(FullFileName))
                return;
            using (new WaitCursor(false))
            {
                try
                {
                    /*
                     * Support for DataContract version 2 / V2...
                     */
                    bool needsSave = false;
                    using (var fs = File.OpenRead(FullFileName))
                    {
                        /*
                         * Decode the existing header using an empty header, a nasty way of decoding an element from a stream... 
                         * create a dummy memorystream with a new header element that can be decoded in a second step..
                         */
                        var header = new ConnectionVersionHeader();


                        // The header's length is not stored, so a default header is serialized
                        // into memory to learn it, that many bytes are read from the file and
                        // deserialized. This relies on the stored header serializing to the same
                        // byte count as a new one, and leaves the file stream right after it for
                        // the array.
                        DataContractSerializer headerserializer = new DataContractSerializer(typeof(ConnectionVersionHeader));

                        MemoryStream msHeader = new MemoryStream();
                        headerserializer.WriteObject(msHeader, header);
                        msHeader.Flush();
                        byte[] headerBytes = new byte[msHeader.Length];

                        var read = fs.Read(headerBytes, 0, headerBytes.Length);


                        header = headerserializer.ReadObject(new MemoryStream(headerBytes)) as ConnectionVersionHeader;

                        // Version 2 files hold a ConnectionV2 array; any other version is read as
                        // ConnectionV1.
                        if (header.Version == 2)
                        {
                            //
                            // the raw stream stream should only have version content...
                            //

                            DataContractSerializer serializer = new DataContractSerializer(typeof(ConnectionV2[]));
                            Connections = serializer.ReadObject(fs) as ConnectionV2[];
                            foreach (ConnectionV2 connection in Connections)
                            {
                                // Fills the localized type name and clears AutoLogin for any entry
                                // whose type is not DomainUser, as the V1 branch below also does.
                                var typeName = ConnectionTypes.FirstOrDefault(c => c.ConnectionType == connection.ConnectionType);
                                if (typeName != null)
                                {
                                    connection.ConnectionTypeName = typeName.ConnectionTypeName;
                                }
                                if (connection.ConnectionType != ConnectionType.DomainUser)
                                {
                                    connection.AutoLogin = false;
                                }
                            }
                            //
                            // resave using the correct stand-off ConnectionV1
                            //

                            List<ConnectionV1> connectionsV1 = new List<ConnectionV1>();
                            // Converts each V2 entry into a ConnectionV1, sorts by name and marks
                            // the file for rewriting in the V1 layout.
                            foreach (IConnection connection in Connections)
                            {
                                var connv2 = connection as ConnectionV2;
                                var connv1 = new ConnectionV1();
                                connv2.CopyTo(connv1);
                                connectionsV1.Add(connv1);
                            }
                            Connections = connectionsV1.OrderBy(co => co.ConnectionName).ToArray();
                            needsSave = true;
                        }
                        else
                        {
                            DataContractSerializer serializer = new DataContractSerializer(typeof(ConnectionV1[]));
                            var connections = serializer.ReadObject(fs) as ConnectionV1[];
                            Connections = connections.OrderBy(co => co.ConnectionName).ToArray();
                            foreach (ConnectionV1 connection in Connections)
                            {
                                var typeName = ConnectionTypes.FirstOrDefault(c => c.ConnectionType == connection.ConnectionType);
                                if (typeName != null)
                                {
                                    connection.ConnectionTypeName = typeName.ConnectionTypeName;
                                }
                                if (connection.ConnectionType != ConnectionType.DomainUser)
                                {
                                    connection.AutoLogin = false;
                                }
                            }

                        }



                    }
                    // Runs after the read stream is closed: the V2 file is renamed to the .org
                    // extension, replacing an earlier .org copy, and the converted list is written
                    // under the original name with a default header.
                    if (needsSave)
                    {
                        //
                        // move the old file away, save the new content.
                        var newFullFileName = Path.ChangeExtension(FullFileName, ".org");
                        if (File.Exists(newFullFileName))
                            File.Delete(newFullFileName);
                        File.Move(FullFileName, newFullFileName);
                        
                        _SaveConnections();
                    }

                }
                catch (FileNotFoundException) { /* if the file doesn't exist that's still OK, it may be the first time the app is opened! */}
                catch
                {
                    // Any failure other than FileNotFoundException deletes the data file and
                    // rethrows the original exception, so the next load starts with no saved
                    // connections; if the delete itself fails, that exception is thrown instead.
                    try
                    {
                        File.Delete(FullFileName);
                    }
                    catch
                    {

                        throw;
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Holds the two authentication types offered to the user; filled in _InitModel.
        /// </summary>
        public ConnectionTypeDefinition[] ConnectionTypes { get; private set; }

        /// <summary>
        /// Re-reads the data file, replacing Connections with whatever the file now holds.
        /// </summary>
        internal void Reload()
        {
            _LoadConnections();
        }
    }
}
