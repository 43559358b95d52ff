/*
 * View model for choosing a SQL Server instance, database, authentication mode and credentials,
 * and for creating a database through DbVersionHelper. Most property setters write straight into
 * the shared DatabaseSettings.Current object, so changes stay there until SaveSettingsCommand
 * calls SaveSettings. The constructor seeds the server and database lists from the saved settings,
 * loads the available versions and then wires the commands. Refreshing servers enumerates SQL
 * Server instances visible on the network, while refreshing databases opens a connection built
 * from the current selection and runs sp_databases. ErrorHandler is a lazily created single
 * instance that shows a message for an assigned exception when a message box service is set.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Sql;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using Toolbox.Utils;
using Toolbox.Utils.UITools;
using ralvaTra.Server.DbVersionHelper;
using Toolbox.Utils.ExtensionMethods;
using Toolbox.Utils.Interfaces;
using ralvaTra.Signum.Server.Data;
using log4net;


namespace ralvaTra.Signum.Config.Controls
{
    public class ConfigViewModel : ViewModelBase
    {
        #region Fields
        protected string _selectedDBServer;
        private string _createDatabaseName;
        /// <summary>
        /// Three-state flag; a null value is passed unchanged to UpgradeDbRevision as the
        /// server-side creation argument.
        /// </summary>
        private bool? _isCreatingServerSideDatabase;
        protected string _selectedDatabase;
        protected DatabaseAuthentication _authentication;
        private DatabaseAction _action;
        #endregion

        #region Commands
        /// <summary>
        /// Reads all available server instances
        /// </summary>
        public Command RefreshServerListCommand { get; private set; }

        /// <summary>
        /// Reads all databases in server instance
        /// </summary>
        public Command RefreshDatabaseListCommand { get; private set; }

        /// <summary>
        /// Creates a new database.
        /// </summary>
        public Command CreateDatabaseCommand { get; private set; }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        public Command SaveSettingsCommand { get; private set; }

        #endregion
        #region Properties

        /// <summary>
        /// Reads and writes the settings object directly, with no backing field and no change
        /// notification.
        /// </summary>
        public virtual string DBUserName
        {
            get { return _Settings.ConfigSQLUserName; }
            set
            {
                _Settings.ConfigSQLUserName = value;
            }
        }
        /// <summary>
        /// The view's PasswordBox writes this on every change; _DbConnect uses it only when
        /// authentication is not Windows.
        /// </summary>
        public virtual string DBPassword
        {
            get { return _Settings.ConfigSQLPassword; }
            set
            {
                _Settings.ConfigSQLPassword = value;
            }
        }

        public virtual string SelectedDBServer
        {
            get { return _selectedDBServer; }
            set
            {
                // Equal values are skipped, so no redundant notification fires; assigning "" also
                // stores "" as the configured server name.
                if (_selectedDBServer == value) return;
                _selectedDBServer = value;
                _Settings.ConfigServerName = value;
                _SendPropertyChanged("SelectedDBServer");
            }
        }
        /// <summary>
        /// Plain auto-property, so code that replaces the array must raise the Databases
        /// notification itself, as _RefreshDatabaseList does.
        /// </summary>
        public string[] Databases { get; set; }
        public string CreateDatabaseName
        {
            get { return _createDatabaseName; }
            set
            {
                // The backing field is filled through the out argument of VerifyAlphaNumeric, so
                // the stored name is whatever that extension produces, and the notification fires
                // even when nothing changed.
                value.VerifyAlphaNumeric(out _createDatabaseName);
                _SendPropertyChanged("CreateDatabaseName");
            }
        }
        /// <summary>
        /// CanCreateDatabase requires this target version to be non-blank.
        /// </summary>
        public string SelectedCreateVersion { get; set; }
        public string SelectedVersion { get; set; }
        public bool? IsCreatingServerSideDatabase
        {
            get
            {
                return _isCreatingServerSideDatabase;
            }
            set
            {
                if (_isCreatingServerSideDatabase != value)
                {
                    _isCreatingServerSideDatabase = value;
                    _SendPropertyChanged("IsCreatingServerSideDatabase");
                }
            }
        }
        /// <summary>
        /// The shared DatabaseSettings.Current instance that the setters write into and
        /// SaveSettingsCommand persists.
        /// </summary>
        protected DatabaseSettings _Settings { get; private set; }
        /// <summary>
        /// True only from the start of seeding saved values until the version list has been loaded
        /// in the constructor.
        /// </summary>
        protected bool _Initializing { get; private set; }

        #endregion

        #region Constructors
        public ConfigViewModel()
        {
            _logger.Debug("Constructing");
            // Must be assigned before any property setter runs, because those setters write into
            // _Settings.
            _Settings = DatabaseSettings.Current;
            // Defaults to Windows; a saved mode replaces it only when a saved server name exists.
            Authentication = DatabaseAuthentication.Windows;
            Servers = new ObservableCollection<string>();
            _Initializing = true;
            if (!string.IsNullOrEmpty(_Settings.ConfigServerName) &&
                !string.IsNullOrWhiteSpace(_Settings.ConfigServerName))
            {
                // The saved server is added to the list before it is selected, so the combo box
                // has an item matching the selection.
                Servers.Add(_Settings.ConfigServerName);
                SelectedDBServer = _Settings.ConfigServerName;
                // The saved database is offered as the only list entry until a real refresh
                // replaces it; a blank saved name becomes a null selection through the setter.
                Databases = new[] { _Settings.ConfigDatabaseName };
                SelectedDatabase = _Settings.ConfigDatabaseName;
                Authentication = _Settings.ConfigAuthentication;
            }

            // A failure while loading versions goes to ErrorHandler instead of throwing, so
            // construction continues.
            _RefreshVersionList();
            _Initializing = false;
            DBAction = DatabaseAction.CreateDatabase;

            RefreshServerListCommand = new Command(
                () => { return true; },
                ExecuteRefreshServerList);

            RefreshDatabaseListCommand = new Command(
                CanRefreshDatabaseList,
                ExecuteRefreshDatabaseList);
            CreateDatabaseCommand = new Command(
                CanCreateDatabase,
                ExecuteCreateDatabase);
            // Of the four commands, only create has a real enabled check; the other three are
            // always executable.
            SaveSettingsCommand = new Command(
                () => { return true; },
                () =>
                {
                    _Settings.SaveSettings();
                });
        }

        #endregion
        public virtual string SelectedDatabase
        {
            get { return _selectedDatabase; }
            set
            {
                if (_selectedDatabase == value) return;
                // Blank values clear the selection but leave the configured database name in
                // settings as it was.
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
                {
                    _selectedDatabase = null;
                    _SendPropertyChanged("SelectedDatabase");
                    return;
                }
                _selectedDatabase = value;
                _Settings.ConfigDatabaseName = value;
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
                _Settings.ConfigAuthentication = value;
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
        #region Protected methods
        /// <summary>
        /// A failure is handed to ErrorHandler.Current, which shows a message only if its
        /// MessageBoxService has been set.
        /// </summary>
        protected virtual void _RefreshVersionList()
        {
            try
            {
                var list = DbVersionHelper.RefreshVersionList(DatabaseType.Signum);
                Versions = list.ToArray();
                _SendPropertyChanged("Versions");
            }
            catch (Exception ex)
            {
                ErrorHandler.Current.Error = ex;
            }
        }
        #endregion

        public string[] Versions { get; set; }

        #region Methods wrapping the commands
        public void ExecuteRefreshServerList()
        {
            // The enumeration runs inside a WaitCursor scope that is disposed even if it throws;
            // exceptions from it are not caught here.
            using (new WaitCursor(false))
            {
                _RefreshServerList();
            }
        }

        public bool CanRefreshDatabaseList()
        {
            return true;
        }

        public bool CanCreateDatabase()
        {
            // Create is enabled only when both the new database name and the target version are
            // non-blank.
            return !string.IsNullOrEmpty(CreateDatabaseName) &&
                   !string.IsNullOrWhiteSpace(CreateDatabaseName) &&
                   !string.IsNullOrWhiteSpace(SelectedCreateVersion) &&
                   !string.IsNullOrEmpty(SelectedCreateVersion);
        }

        public void ExecuteCreateDatabase()
        {
            // Parameterless overload used by the command, so the user is always asked to confirm
            // and is then shown the result.
            ExecuteCreateDatabase(true);
        }


        public void ExecuteCreateDatabase(bool message)
        {
            // Creation is expressed as an upgrade from the literal current version "NoVersion",
            // with isCreating set to true.
            UpgradeDatabase(message, CreateDatabaseName, "NoVersion", SelectedCreateVersion, true, IsCreatingServerSideDatabase);
        }

        public void UpgradeDatabase(bool message, string dbName, string dbCurrentVersion, string dbUpgradeVersion, bool isCreating, bool? isCreatingServerSideDatabase)
        {
            IMessageBoxService msgService = _GetService<IMessageBoxService>();
            // When message is true, any answer other than Yes returns before anything is changed.
            if (message && msgService.ShowYesNoQuestion("Create Database", "Database will be created with all relevant database objects needed to run ralvaTra.Patient. Data will also be inserted. Do you want to continue?", null) != MessageBoxResult.Yes) return;

            try
            {
                using (new WaitCursor("UpgradeDatabase: " + dbName, false))
                {
                    // Connection details come from the current properties, and Authentication is
                    // passed as its integer enum value.
                    DbVersionHelper.UpgradeDbRevision(
                               dbName, isCreating, dbCurrentVersion, dbUpgradeVersion, (int)Authentication,
        DBUserName, DBPassword, SelectedDBServer, DatabaseType.Signum, isCreatingServerSideDatabase);

                    if (message)
                        msgService.ShowSucceedMessage("Create Database Succeeded!",
                            "Database was created and Data Inserted!");

                    // After a creation the database list is reloaded and the new name is selected.
                    if (isCreating) _RefreshDatabaseList(dbName);
                }
            }
            catch (Exception e)
            {
                // When message is false the exception propagates to the caller; otherwise it is
                // shown with its full ToString text and swallowed.
                if (!message) throw;
                msgService.ShowErrorMessage("Create Database Failed!!", e.ToString());
            }
        }

        /// <summary>
        /// Builds a connection string from the current server plus either integrated security or
        /// the user name and password, with nulls replaced by empty strings, then opens the
        /// connection. Any failure is reported in a message box and null is returned, so callers
        /// must check for null.
        /// </summary>
        SqlConnection _DbConnect()
        {
            try
            {
                SqlConnection dbConnection = new SqlConnection();

                var builder = new SqlConnectionStringBuilder();
                builder.DataSource = SelectedDBServer ?? string.Empty;
                if (Authentication == DatabaseAuthentication.Windows)
                    builder.IntegratedSecurity = true;
                else
                {
                    builder.UserID = DBUserName ?? string.Empty;
                    builder.Password = DBPassword ?? string.Empty;
                }


                dbConnection.ConnectionString = builder.ConnectionString;
                // The connection is returned open, and the caller owns it and must dispose it.
                dbConnection.Open();

                return dbConnection;
            }
            catch (ArgumentException)
            {
                _GetService<IMessageBoxService>().ShowErrorMessage("Connection Error!", "Connection string is invalid. Check if username/password/servername is valid!");
            }
            catch (SqlException sqlEx)
            {
                _GetService<IMessageBoxService>().ShowErrorMessage("Error Connecting to Database!", sqlEx.Message);
            }
            catch (Exception ex)
            {
                _GetService<IMessageBoxService>().ShowErrorMessage("Unknown Error!", ex.Message);
            }
            return null;
        }
        #endregion

        public ObservableCollection<string> Servers { get; private set; }

        #region Private methods
        public void ExecuteRefreshDatabaseList()
        {
            // Passing an empty name leaves the current database selection as it is.
            _RefreshDatabaseList(string.Empty);
        }

        private void _RefreshDatabaseList(string selectedDb)
        {
            try
            {
                using (new WaitCursor("_RefreshDatabaseList: " + selectedDb, false))
                {
                    // A using block accepts a null resource, so after a failed connect the null
                    // check inside still runs and nothing is disposed.
                    using (SqlConnection dbConnection = _DbConnect())
                    {
                        if (dbConnection == null) return;
                        SqlCommand cmd = new SqlCommand();
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Connection = dbConnection;
                        // sp_databases is SQL Server's system procedure listing the databases on
                        // the server, and its first column holds each database name.
                        cmd.CommandText = "sp_databases";

                        var list = new List<string>();
                        SqlDataReader dr = cmd.ExecuteReader();
                        while (dr.Read())
                        {
                            list.Add(dr.GetString(0));
                        }

                        Databases = list.ToArray();
                        _SendPropertyChanged("Databases");

                        // The explicit notification also fires when the name was already selected,
                        // the case where the setter returns early without notifying.
                        if (!string.IsNullOrEmpty(selectedDb))
                        {
                            SelectedDatabase = selectedDb;
                            _SendPropertyChanged("SelectedDatabase");
                        }
                     }
                }
            }
            catch
            {
            }
        }

        private void _RefreshServerList()
        {
            // GetDataSources blocks while SQL Server instances on the network answer, and returns
            // a table with ServerName and InstanceName columns.
            DataTable dt = SqlDataSourceEnumerator.Instance.GetDataSources();
            // Clearing the list and the selection first drops any earlier server choice, including
            // a typed one, and the empty selection is also written into settings.
            Servers.Clear();
            SelectedDBServer = "";
            _SendPropertyChanged("SelectedDBServer");

            foreach (DataRow row in dt.Rows)
            {
                var server = new DatabaseServer();
                server.ServerName = row["ServerName"].ToString();
                server.InstanceName = row["InstanceName"].ToString();
                // Each data source row becomes one list entry, its DatabaseServer.DisplayName.
                Servers.Add(server.DisplayName);
            }
            _SendPropertyChanged("Servers");
            }
        #endregion
        /// <summary>
        /// Static field initializers run before the first instance is constructed, so the logger is
        /// ready when the constructor logs.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(ConfigViewModel));
    }

    public class ErrorHandler : IErrorHandler
    {
        private static ErrorHandler _current;
        #region Fields
        private Exception _exception;
        #endregion

        #region Properties
        /// <summary>
        /// Created on first access and the same instance is returned afterwards.
        /// </summary>
        public static ErrorHandler Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new ErrorHandler();
                }
                return _current;
            }
        }

        #endregion
        /// <summary>
        /// The add and remove accessors are empty, so handlers are never stored and the event never
        /// reaches any subscriber.
        /// </summary>
        public event EventHandler<ErrorHandlerEventArgs> ExceptionCaught
        {
            add { }
            remove { }
        }
        public IMessageBoxService MessageBoxService { get; set; }
        /// <summary>
        /// Stores the exception, then shows the inner exception's message when there is one and the
        /// exception's own message otherwise; with no MessageBoxService set, the exception is only
        /// stored.
        /// </summary>
        public Exception Error
        {
            get { return _exception; }
            set
            {
                _exception = value;

                if (MessageBoxService != null)
                {
                    if (_exception.InnerException != null)
                        MessageBoxService.ShowErrorMessage("Config Error!", _exception.InnerException.Message);
                    else
                        MessageBoxService.ShowErrorMessage("Config Error!", _exception.Message);
                }
            }
        }
    }
}
