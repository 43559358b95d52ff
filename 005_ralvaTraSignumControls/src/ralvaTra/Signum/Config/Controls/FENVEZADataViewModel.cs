/*
 * Lets a user choose a SQL Server instance, an authentication mode and a database, list the
 * databases on a server, and create a new database from versioned Schema.sql scripts kept in
 * folders beside the executing assembly. The constructor seeds the server and database lists from
 * the saved settings, so the pickers show the stored values before any server is queried. Every
 * database operation opens its own connection through _DbConnect, which reports its own errors and
 * returns null, so callers simply stop on null. Creating a database runs the scripts in version
 * order up to the chosen one, then stores the name and reloads the database list with it selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Reflection;
using ralvaTra.Patient.Data;

using ralvaTra.Signum.Server.Data;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using Toolbox.Utils.Interfaces;

using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace ralvaTra.Signum.Config.Controls
{
    /// <summary>
    /// Backs the FENVEZA data database settings. Every setter except DBAction writes straight into
    /// DatabaseSettings.Current, so edits reach the shared settings object at once;
    /// SaveSettingsCommand persists them.
    /// </summary>
    public class FENVEZADataViewModel : ViewModelBase
    {
        /// <summary>
        /// Built in the constructor, where each command is paired with the method that decides
        /// whether it can run.
        /// </summary>
        public Command RefreshServerListCommand { get; private set; }
        public Command RefreshDatabaseListCommand { get; private set; }
        public Command CreateDatabaseCommand { get; private set; }
        public Command SaveSettingsCommand { get; private set; }

        protected string _selectedDBServer;
        protected string _selectedDatabase;
        /// <summary>
        /// Backing field for Authentication; the setter also writes every change through to the
        /// settings.
        /// </summary>
        protected DatabaseAuthentication _authentication;
        /// <summary>
        /// Kept only on this view model; unlike the other selections, DBAction is never written to
        /// the settings.
        /// </summary>
        private DatabaseAction _action;

        public virtual string DBUserName
        {
            get { return _Settings.FENVEZADataSQLUserName; }
            set
            {
                _Settings.FENVEZADataSQLUserName = value;
            }
        }

        public virtual string DBPassword
        {
            get { return _Settings.FENVEZADataSQLPassword; }
            set
            {
                _Settings.FENVEZADataSQLPassword = value;
            }
        }

        public virtual string SelectedDBServer
        {
            get
            {
                return _selectedDBServer;
            }
            set
            {
                if (_selectedDBServer == value) return;
                _selectedDBServer = value;

                _Settings.FENVEZADataServerName = value;

                _SendPropertyChanged("SelectedDBServer");
            }
        }

        public string[] Databases { get; set; }
        public string CreateDatabaseName { get; set; }

        public string SelectedCreateVersion { get; set; }
        public string SelectedVersion { get; set; }

        protected DatabaseSettings _Settings { get; private set; }
        /// <summary>
        /// True only while the constructor is seeding values from the saved settings.
        /// </summary>
        protected bool _Initializing { get; private set; }

        public FENVEZADataViewModel()
        {
            _Settings = DatabaseSettings.Current;

            // Starts in Windows authentication; because the setter writes through, this reaches
            // the settings whenever it changes the field.
            Authentication = DatabaseAuthentication.WindowsAuthentication;

            Servers = new ObservableCollection<string>();

            _Initializing = true;

            // Only a non-blank saved server name seeds the lists; the single-entry Servers and
            // Databases arrays give the pickers a value to show before any enumeration runs.
            if (!string.IsNullOrEmpty(_Settings.FENVEZADataServerName) && !string.IsNullOrWhiteSpace(_Settings.FENVEZADataServerName))
            {
                Servers.Add(_Settings.FENVEZADataServerName);
                SelectedDBServer = _Settings.FENVEZADataServerName;


                Databases = new string[] { _Settings.FENVEZADataDatabaseName};
                // A blank saved database name becomes a null selection here, because the setter
                // rejects blank values.
                SelectedDatabase = _Settings.FENVEZADataDatabaseName;

                Authentication = _Settings.FENVEZADataAuthentication;
            }


            // Versions must be filled before creation, because ExecuteCreateDatabase looks up the
            // selected version's index in this array.
            _RefreshVersionList();

            _Initializing = false;

            // Runs after initialization has finished, so it raises a change notification whenever
            // it changes the field.
            DBAction = DatabaseAction.None;

            RefreshServerListCommand = new Command(() => true, ExecuteRefreshServerList);
            RefreshDatabaseListCommand = new Command(CanRefreshDatabaseList, ExecuteRefreshDatabaseList);

            CreateDatabaseCommand = new Command(CanCreateDatabase, ExecuteCreateDatabase);

            // Persists whatever the setters have already written into the shared settings object.
            SaveSettingsCommand = new Command(() => true, () => { _Settings.SaveSettings(); });
        }

        public virtual string SelectedDatabase
        {
            get { return _selectedDatabase; }
            set
            {
                if (_selectedDatabase == value) return;
                // Blank or whitespace names clear the selection to null without touching the
                // settings, so the stored name keeps its previous value; for example, "   "
                // becomes null.
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                {
                    _selectedDatabase = null;
                    _SendPropertyChanged("SelectedDatabase");
                    return;
                }

                _selectedDatabase = value;

                _Settings.FENVEZADataDatabaseName = value;

                _SendPropertyChanged("SelectedDatabase");
            }
        }

        public virtual DatabaseAuthentication Authentication
        {
            get { return _authentication; }
            set
            {
                if (_authentication == value) return;
                _authentication = value;

                _Settings.FENVEZADataAuthentication = value;

                _SendPropertyChanged("Authentication");
            }
        }

        public DatabaseAction DBAction
        {
            get { return _action; }
            set
            {
                if (_action == value) return;
                _action = value;
                _SendPropertyChanged("DBAction");
            }
        }

        protected virtual void _RefreshVersionList()
        {
            try
            {
                // Searches only the subdirectories of the executing assembly's folder whose names
                // start with the version prefix.
                var di = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                var versions = new List<string>();

                foreach (var d in di.GetDirectories())
                {
                    if (d.Name.StartsWith("SignumDataVersion"))
                    {
                        versions.Add(d.Name);
                    }
                }

                // Order matters: creation runs every script from index 0 up to the selected
                // version, so this sort defines which scripts are applied.
                versions.Sort(new DatabaseVersionSort());

                this.Versions = versions.ToArray();
                _SendPropertyChanged("Versions");
            }
            catch (Exception ex)
            {
                // On failure Versions keeps its previous value, which is null if no earlier load
                // succeeded.
                ErrorHandler.Current.Error = ex;
            }
        }

        public string[] Versions { get; set; }

        public void ExecuteRefreshServerList()
        {
            using (new WaitCursor(false))
            {
                // Calls the parameterless overload, which enumerates server instances rather than
                // databases.
                _RefreshDatabaseList();
            }
        }

        public bool CanRefreshDatabaseList()
        {
            return true;
        }

        public bool CanCreateDatabase()
        {
            // Creation needs both a non-blank database name and a chosen version.
            var res = !string.IsNullOrEmpty(CreateDatabaseName) && !string.IsNullOrWhiteSpace(CreateDatabaseName) &&
                !string.IsNullOrWhiteSpace(SelectedCreateVersion) && !string.IsNullOrEmpty(SelectedCreateVersion) ;

            return res;
        }

        public void ExecuteCreateDatabase()
        {
            var msgbox = _GetService<IMessageBoxService>();

            if (msgbox.ShowYesNoQuestion("Create Database", "Database will be created with all relevant database objects needed to run ralvaTra.Patient. Data will also be inserted. Do you want to continue?") != MessageBoxResult.Yes) return;

            try
            {
                using (new WaitCursor(false))
                {
                    using (var cnn = _DbConnect())
                    {
                        // _DbConnect has already shown the error message, so this just stops.
                        if (cnn == null) return;

                        var versions = this.Versions.ToList();
                        // If the chosen version is not in the list, IndexOf returns -1, the loop
                        // below runs zero times and only an empty database is created.
                        var selectedVersionIx = versions.IndexOf(SelectedCreateVersion);

                        SqlCommand cmd;

                        // Bracket-quoting doubles any closing bracket, so the name a]b becomes
                        // [a]]b] and cannot end the identifier early.
                        cmd = new SqlCommand { Connection = cnn, CommandText = string.Format("CREATE DATABASE [{0}]", this.CreateDatabaseName.Replace("]", "]]")) };
                        cmd.ExecuteNonQuery();

                        // SMO reuses the connection that is already open, so the scripts run
                        // against the database just created.
                        var dbserver = new Microsoft.SqlServer.Management.Smo.Server(new Microsoft.SqlServer.Management.Common.ServerConnection(cnn));

                        // Example: with versions V1, V2 and V3 and V2 selected, the index is 1, so
                        // the V1 and then the V2 scripts run.
                        for (int ix = 0; ix <= selectedVersionIx; ++ix)
                        {
                            // The path resolves against the folder of the executing assembly,
                            // where the version folders are searched.
                            using (var sr = File.OpenText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), versions[ix], "Schema.sql")))
                            {
                                var script = sr.ReadToEnd();
                                // If a script fails, the new database stays on the server with the
                                // earlier scripts already applied, and the error goes to the catch
                                // blocks below.
                                dbserver.Databases[this.CreateDatabaseName].ExecuteNonQuery(script);
                            }

                        }

                        //Save the created database in the settings
                        _Settings.FENVEZADataDatabaseName = CreateDatabaseName;

                        msgbox.ShowSucceedMessage("Create Database Succeeded!", "Database was created and Data Inserted!");

                        // Passing the new name reloads the list and selects the new database,
                        // which also writes it to the settings.
                        _RefreshDatabaseList(CreateDatabaseName); 
                        
                    }
                }

            }
            catch (ExecutionFailureException ex)
            {
                //Show error message
                if (ex.InnerException != null)
                {
                    // A message appears only when the failure has an inner exception; otherwise
                    // the exception is caught and nothing is shown.
                    msgbox.ShowErrorMessage("Create Database Failed!!", ex.ToString());
                }
            }
            catch (Exception ex)
            {
                //Show error message
                msgbox.ShowErrorMessage("Create Database Failed!!", ex.ToString());
            }
        }

        /// <summary>
        /// Returns an open connection that the caller must dispose, or null after showing a message
        /// box for the error.
        /// </summary>
        private SqlConnection _DbConnect()
        {
            try
            {
                var cnn = new SqlConnection();

                string security;
                if (Authentication == DatabaseAuthentication.WindowsAuthentication)
                {
                    security = "Integrated Security=SSPI";
                }
                else
                {
                    // The builder escapes the user name and password; for example, the password
                    // x;y is quoted so its semicolon cannot start a new keyword.
                    security = new SqlConnectionStringBuilder { UserID = DBUserName ?? string.Empty, Password = DBPassword ?? string.Empty }.ConnectionString;
                }

                // No database is named, so the connection uses the login's default database;
                // sp_databases and CREATE DATABASE both work at server level.
                cnn.ConnectionString = string.Format("Server={0};{1}", SelectedDBServer, security);

                cnn.Open();

                return cnn;
            }
            catch (ArgumentException)
            {
                var msgbox = _GetService<IMessageBoxService>();

                msgbox.ShowErrorMessage("Connection Error!", "Connection string is invalid. Check if username/password/servername is valid!");

            }
            catch (SqlException ex)
            {
                var msgbox = _GetService<IMessageBoxService>();

                msgbox.ShowErrorMessage("Error Connecting to Database!", ex.Message);
            }
            catch (Exception ex)
            {
                var msgbox = _GetService<IMessageBoxService>();

                msgbox.ShowErrorMessage("Unknown Error!", ex.Message);
            }

            return null;
        }

        public ObservableCollection<string> Servers { get; private set; }

        public void ExecuteRefreshDatabaseList()
        {
            _RefreshDatabaseList(string.Empty);
        }

        /// <summary>
        /// Replaces Databases with the first column of each sp_databases row; an empty selectedDb
        /// leaves the current selection unchanged, and any exception is ignored.
        /// </summary>
        private void _RefreshDatabaseList(string selectedDb)
        {
            try
            {
                using (new WaitCursor(false))
                {
                    using (var cnn = _DbConnect())
                    {
                        if (cnn == null) return;
                        
                        var cmd = new SqlCommand();
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Connection = cnn;
                        cmd.CommandText = "sp_databases";
                        var dbnames = new List<string>();
                        var dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            dbnames.Add(dr.GetString(0));
                        }

                        this.Databases = dbnames.ToArray();
                        _SendPropertyChanged("Databases");

                        if (!string.IsNullOrEmpty(selectedDb))
                        {
                            SelectedDatabase = selectedDb;
                            // This notifies again even when the setter has already raised the same
                            // change.
                            _SendPropertyChanged("SelectedDatabase");
                        }
                    }
                }
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Enumerates SQL Server instances visible on the network, which can take some time, hence
        /// the wait cursor in the calling command.
        /// </summary>
        private void _RefreshDatabaseList()
        {
            var servers = SqlDataSourceEnumerator.Instance.GetDataSources();

            Servers.Clear();
            // The setter writes the empty name into the settings, so the stored server stays blank
            // until the user picks one again.
            SelectedDBServer = "";
            _SendPropertyChanged("SelectedDBServer");
            
            foreach (DataRow server in servers.Rows)
            {

                var dbservername = new DatabaseServer();
                dbservername.ServerName = server["ServerName"].ToString();
                // A default instance has no instance name, so its value converts to an empty
                // string.
                dbservername.InstanceName = server["InstanceName"].ToString();

                Servers.Add(dbservername.DisplayName);
            }
            _SendPropertyChanged("Servers");
        }
    }
}
