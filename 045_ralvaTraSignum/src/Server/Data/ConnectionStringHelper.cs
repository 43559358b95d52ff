/*
 * Builds SQL Server and Entity Framework connection strings from DatabaseSettings.Current for a
 * configuration database and a FENVEZA data database. Each SQL part takes the server and database
 * names from the settings and turns on multiple active result sets. It then uses either integrated
 * security or a SQL login, depending on the authentication setting. The entity variants wrap that
 * SQL part in an EntityConnectionStringBuilder with the SqlClient provider and metadata resources
 * for the matching model. Reading the settings and building the SQL part happen while
 * _patientMutex is held, so threads do this one at a time.
 */
using ralvaTra.Signum.Data;
using System.Data.EntityClient;
using System.Data.SqlClient;
using System.Threading;

namespace ralvaTra.Signum.Server.Data
{
    public class ConnectionStringHelper
    {
        static Mutex _hisMutex = new Mutex();
        /// <summary>
        /// Shared by all three getters that read DatabaseSettings.Current. ReleaseMutex in each
        /// finally hands it back even when building the string throws.
        /// </summary>
        static Mutex _patientMutex = new Mutex();

        public static string OldConfigConnectionString
        {
            get
            {
                try
                {
                    _patientMutex.WaitOne();
                    DatabaseSettings _settings = DatabaseSettings.Current;

                    SqlConnectionStringBuilder _builder = new SqlConnectionStringBuilder();
                    _builder.DataSource = _settings.ConfigServerName;
                    _builder.InitialCatalog = _settings.ConfigDatabaseName;
                    _builder.MultipleActiveResultSets = true;

                    // With Windows authentication only IntegratedSecurity is set, so the result
                    // has no User ID or Password keys. Otherwise both credentials come from the
                    // settings, and IntegratedSecurity is set to false explicitly.
                    if (_settings.ConfigAuthentication == DatabaseAuthentication.Windows)
                    {
                        _builder.IntegratedSecurity = true;
                    }
                    else
                    {
                        _builder.UserID = _settings.ConfigSQLUserName;
                        _builder.Password = _settings.ConfigSQLPassword;
                        _builder.IntegratedSecurity = false;
                    }
                    return _builder.ToString();
                }
                finally
                {
                    _patientMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Takes no lock itself. The mutex is held only inside OldConfigConnectionString while the
        /// SQL part is built. The result is an entity string whose provider connection string is
        /// that SQL part.
        /// </summary>
        public static string ConfigConnectionString
        {
            get
            {
                EntityConnectionStringBuilder builder = new EntityConnectionStringBuilder();
                builder.Provider = "System.Data.SqlClient";
                builder.ProviderConnectionString = OldConfigConnectionString.ToString();
                builder.Metadata = "res://*/Config.Config.csdl|res://*/Config.Config.ssdl|res://*/Config.Config.msl";

                return builder.ToString();
            }
        }

        /// <summary>
        /// Plain SQL string for the FENVEZA data database, built the same way as the config one but
        /// from the FENVEZAData settings.
        /// </summary>
        public static string FENVEZADataConnectionString
        {
            get
            {
                try
                {
                    _patientMutex.WaitOne();
                    DatabaseSettings _settings = DatabaseSettings.Current;

                    SqlConnectionStringBuilder _builder = new SqlConnectionStringBuilder();
                    _builder.DataSource = _settings.FENVEZADataServerName;
                    _builder.InitialCatalog = _settings.FENVEZADataDatabaseName;
                    _builder.MultipleActiveResultSets = true;
                    if (_settings.FENVEZADataAuthentication == DatabaseAuthentication.Windows)
                    {
                        _builder.IntegratedSecurity = true;
                    }
                    else
                    {
                        _builder.UserID = _settings.FENVEZADataSQLUserName;
                        _builder.Password = _settings.FENVEZADataSQLPassword;
                        _builder.IntegratedSecurity = false;
                    }
                    return _builder.ToString();
                }
                finally
                {
                    _patientMutex.ReleaseMutex();
                }
            }
        }
        /// <summary>
        /// Same SQL part as FENVEZADataConnectionString, wrapped for the FENVEZA data entity model.
        /// </summary>
        public static string FENVEZADataEntityConnectionString
        {
            get
            {
                try
                {
                    _patientMutex.WaitOne();

                    DatabaseSettings _settings = DatabaseSettings.Current;

                    SqlConnectionStringBuilder _builder = new SqlConnectionStringBuilder();
                    _builder.DataSource = _settings.FENVEZADataServerName;
                    _builder.InitialCatalog = _settings.FENVEZADataDatabaseName;
                    _builder.MultipleActiveResultSets = true;
                    if (_settings.FENVEZADataAuthentication == DatabaseAuthentication.Windows)
                    {
                        _builder.IntegratedSecurity = true;
                    }
                    else
                    {
                        _builder.UserID = _settings.FENVEZADataSQLUserName;
                        _builder.Password = _settings.FENVEZADataSQLPassword;
                        _builder.IntegratedSecurity = false;
                    }

                    // Both the SQL part and the entity wrapper are built inside the locked region,
                    // so the mutex is released only after the full entity string is ready.
                    EntityConnectionStringBuilder builder = new EntityConnectionStringBuilder();
                    builder.Provider = "System.Data.SqlClient";
                    builder.ProviderConnectionString = _builder.ToString();
                    // Points Entity Framework at the SignumFENVEZAData conceptual, storage and
                    // mapping resources in any loaded assembly.
                    builder.Metadata = "res://*/Data.SignumFENVEZAData.csdl|res://*/Data.SignumFENVEZAData.ssdl|res://*/Data.SignumFENVEZAData.msl";

                    return builder.ToString();
                }
                finally
                {
                    _patientMutex.ReleaseMutex();
                }
            }
        }
    }
}
