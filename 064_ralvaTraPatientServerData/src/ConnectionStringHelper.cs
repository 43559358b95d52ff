/*
 * Builds SQL Server connection strings from the values in DatabaseSettings.Current. Some are plain
 * SqlClient strings; the others are Entity Framework EntityClient strings that wrap a SqlClient
 * string with the metadata resources of one model. The main, ML and HIS entity strings are built
 * once, cached in static fields under their own locks, and returned from the cache until Reset
 * clears them. The other properties rebuild their string on every read, so settings changes show
 * up at once.
 */
using System.Data.SqlClient;
using ralvaTra.Patient.Server.Data;

namespace ralvaTra.Patient.Server.Data
{
    public class ConnectionStringHelper
    {
        /// <summary>
        /// Resets stored values
        /// </summary>
        public static void Reset()
        {
            _connectionString = null;
            _mlConnectionString = null;
            _hisConnectionString = null;
        }

        /// <summary>
        /// _lock guards both OldConnectionString and ConnectionString. ConnectionString reads
        /// OldConnectionString while already holding it, which works because a C# lock can be
        /// re-entered by the thread that holds it.
        /// </summary>
        static readonly object _lock = new object();
        static readonly object _basicLock = new object();
        static readonly object _mlLock = new object();
        static readonly object _hisLock = new object();

        
        /// <summary>
        /// Rebuilt on every read, with multiple active result sets enabled. Windows sets integrated
        /// security; any other Authentication value uses the SQL user name and password. A null
        /// DatabaseName stays null here.
        /// </summary>
        public static string BasicConnectionString
        {
            get
            {
                lock (_basicLock)
                {
                    var settings = DatabaseSettings.Current;

                    var scsb = new SqlConnectionStringBuilder();
                    scsb.DataSource = settings.ServerName;
                    scsb.InitialCatalog = settings.DatabaseName;
                    scsb.MultipleActiveResultSets = true;

                    if (settings.Authentication == DatabaseAuthentication.Windows)
                    {
                        scsb.IntegratedSecurity = true;
                    }
                    else
                    {
                        scsb.UserID = settings.SQLUserName;
                        scsb.Password = settings.SQLPassword;
                        scsb.IntegratedSecurity = false;
                    }
                    return scsb.ToString();
                }
            }
        }

        public static string OldConnectionString
        {
            get
            {
                lock (_lock)
                {
                    var settings = DatabaseSettings.Current;

                    var scsb = new SqlConnectionStringBuilder();
                    scsb.DataSource = settings.ServerName;
                    // Only a null DatabaseName is replaced by this fixed text; an empty string is
                    // kept, because ?? tests for null only.
                    scsb.InitialCatalog = settings.DatabaseName ?? @"localhost\sqlexpress";
                    scsb.MultipleActiveResultSets = true;

                    if (settings.Authentication == DatabaseAuthentication.Windows)
                    {
                        scsb.IntegratedSecurity = true;
                    }
                    else
                    {
                        scsb.UserID = settings.SQLUserName;
                        scsb.Password = settings.SQLPassword;
                        scsb.IntegratedSecurity = false;
                    }
                    return scsb.ToString();
                }
            }
        }





        public static string ConnectionString
        {
            get
            {
                lock (_lock)
                {
                    // A non-null cache skips the build, so the settings are read only on the first
                    // successful call after start-up or Reset.
                    if (_connectionString != null)
                        return _connectionString;

                    try
                    {
                        var entityModel = new System.Data.EntityClient.EntityConnectionStringBuilder();
                        entityModel.Provider = "System.Data.SqlClient";
                        entityModel.ProviderConnectionString = OldConnectionString;
                        entityModel.Metadata = "res://*/PatientModel.csdl|res://*/PatientModel.ssdl|res://*/PatientModel.msl";

                        _connectionString = entityModel.ToString();

                        return _connectionString;
                    }
                    catch
                    {
                      // Any failure, including one thrown while DatabaseSettings.Current reads the
                      // settings file, becomes ServerNotConfiguredException without the original
                      // exception. The cache stays null, so the next read tries again.
                      throw new ServerNotConfiguredException();
                    }
                }
            }
        }


        /// <summary>
        /// Cache for ConnectionString; null means not yet built.
        /// </summary>
        static string _connectionString = default(string);
        /// <summary>
        /// Same caching pattern as ConnectionString, under _mlLock, built from the ML server,
        /// database, authentication and credentials and bound to the MachineLearning model
        /// resources.
        /// </summary>
        public static string MLConnectionString
        {
            get
            {
                lock (_mlLock)
                {
                    if (_mlConnectionString != null)
                        return _mlConnectionString;

                    try
                    {
                        var settings = DatabaseSettings.Current;

                        var scsb = new SqlConnectionStringBuilder();
                        scsb.DataSource = settings.MLServerName;
                        scsb.InitialCatalog = settings.MLDatabaseName;
                        scsb.MultipleActiveResultSets = true;

                        if (settings.MLAuthentication == DatabaseAuthentication.Windows)
                        {
                            scsb.IntegratedSecurity = true;
                        }
                        else
                        {
                            scsb.UserID = settings.MLUserName;
                            scsb.Password = settings.MLPassword;
                            scsb.IntegratedSecurity = false;
                        }

                        var entityModel = new System.Data.EntityClient.EntityConnectionStringBuilder();
                        entityModel.Provider = "System.Data.SqlClient";
                        entityModel.ProviderConnectionString = scsb.ToString();
                        entityModel.Metadata = "res://*/MachineLearning.csdl|res://*/MachineLearning.ssdl|res://*/MachineLearning.msl";

                        _mlConnectionString = entityModel.ToString();

                        return _mlConnectionString;
                    } catch
                    {
                      throw new ServerNotConfiguredException();
                    }
                }
            }
        }
        static string _mlConnectionString = default(string);

        /// <summary>
        /// Built by concatenation on every read, without a lock or cache. It always uses integrated
        /// security (SSPI) and a 30-second connect timeout, ignoring Authentication and the SQL
        /// credentials.
        /// </summary>
        public static string iFENVEZAConnectionString
        {
            get
            {
                var databaseSettings = DatabaseSettings.Current;
                return "Persist Security Info=False;Integrated Security=SSPI;database=" + databaseSettings.DatabaseName + ";server=" + databaseSettings.ServerName + ";Connect Timeout=30";
            }
        }

        /// <summary>
        /// Same form as iFENVEZAConnectionString, but pointed at the TAUG server and database.
        /// </summary>
        public static string TAUGConnectionString
        {
            get
            {
                var databaseSettings = DatabaseSettings.Current;
                return "Persist Security Info=False;Integrated Security=SSPI;database=" + databaseSettings.TAUGDatabaseName + ";server=" + databaseSettings.TAUGServerName + ";Connect Timeout=30";
            }
        }

        /// <summary>
        /// Cached like ConnectionString under _hisLock, built from the HIS settings and bound to
        /// the HL7.HL7Model resources.
        /// </summary>
        public static string HISConnectionString
        {
            get
            {
                lock (_hisLock)
                {
                    if (_hisConnectionString != null)
                        return _hisConnectionString;

                    try
                    {
                        var settings = DatabaseSettings.Current;

                        var scsb = new SqlConnectionStringBuilder();
                        scsb.DataSource = settings.HISServerName;
                        scsb.InitialCatalog = settings.HISDatabaseName;
                        scsb.MultipleActiveResultSets = true;

                        if (settings.HISAuthentication == DatabaseAuthentication.Windows)
                        {
                            scsb.IntegratedSecurity = true;
                        }
                        else
                        {
                            scsb.UserID = settings.HISSQLUserName;
                            scsb.Password = settings.HISSQLPassword;
                            scsb.IntegratedSecurity = false;
                        }

                        var entityModel = new System.Data.EntityClient.EntityConnectionStringBuilder();
                        entityModel.Provider = "System.Data.SqlClient";
                        entityModel.ProviderConnectionString = scsb.ToString();
                        entityModel.Metadata = "res://*/HL7.HL7Model.csdl|res://*/HL7.HL7Model.ssdl|res://*/HL7.HL7Model.msl";

                        var tmp = entityModel.ToString();
                        _hisConnectionString = tmp;

                        return _hisConnectionString;
                    } catch
                    {
                      throw new ServerNotConfiguredException();
                    }
                }
            }
        }

        static string _hisConnectionString = default(string);
    }
}
