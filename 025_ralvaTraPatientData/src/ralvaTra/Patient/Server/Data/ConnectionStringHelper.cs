/*
 * Builds SQL Server and Entity Framework connection strings from DatabaseSettings.Current for the
 * main, ML and HIS databases, plus several plain SqlClient variants. The entity strings for the
 * main, ML and HIS models are cached in static fields after the first successful build, and Reset
 * clears those caches so the next read rebuilds them from the current settings; the other
 * properties rebuild on every read. Any failure while building a cached string comes out as
 * ServerNotConfiguredException.
 */
using System;

namespace ralvaTra.Patient.Server.Data
{
    public class ConnectionStringHelper
    {
        /// <summary>
        /// _lock guards ConnectionString, OldConnectionString and Reset; the ML and HIS caches each
        /// use their own lock, and BasicConnectionString and SQLuserConnectionString share
        /// _basicLock.
        /// </summary>
        private static readonly object _lock = new object();
        private static readonly object _basicLock = new object();
        private static readonly object _mlLock = new object();
        private static readonly object _hisLock = new object();

        private static string _connectionString;
        private static string _mlConnectionString;
        private static string _hisConnectionString;

        /// <summary>
        /// Call this after the settings change, because the cached strings otherwise keep the old
        /// server and credentials.
        /// </summary>
        public static void Reset()
        {
            lock (_lock)
            {
                _connectionString = null;
                _mlConnectionString = null;
                _hisConnectionString = null;
            }
        }

        public static string BasicConnectionString
        {
            get
            {
                // Nothing is cached here, so each read reflects the current settings.
                lock (_basicLock)
                {
                    var settings = DatabaseSettings.Current;
                    var builder = new System.Data.SqlClient.SqlConnectionStringBuilder();
                    builder.DataSource = settings.ServerName;
                    builder.InitialCatalog = settings.DatabaseName;
                    builder.MultipleActiveResultSets = true;
                    // Windows authentication uses the process identity and ignores the stored SQL
                    // user and password; any other Authentication value uses them.
                    if (settings.Authentication == DatabaseAuthentication.WindowsAuthentication)
                        builder.IntegratedSecurity = true;
                    else
                    {
                        builder.UserID = settings.SQLUserName;
                        builder.Password = settings.SQLPassword;
                        builder.IntegratedSecurity = false;
                    }

                    // Returns the plain SqlClient string, without Entity Framework metadata.
                    return builder.ToString();
                }
            }
        }

        /// <summary>
        /// Builds the same string as BasicConnectionString but under _lock, which lets
        /// ConnectionString call it while holding that lock.
        /// </summary>
        public static string OldConnectionString
        {
            get
            {
                lock (_lock)
                {
                    var settings = DatabaseSettings.Current;
                    var builder = new System.Data.SqlClient.SqlConnectionStringBuilder();
                    builder.DataSource = settings.ServerName;
                    builder.InitialCatalog = settings.DatabaseName ?? @"localhost\sqlexpress2";
                    builder.MultipleActiveResultSets = true;
                    if (settings.Authentication == DatabaseAuthentication.WindowsAuthentication)
                        builder.IntegratedSecurity = true;
                    else
                    {
                        builder.UserID = settings.SQLUserName;
                        builder.Password = settings.SQLPassword;
                        builder.IntegratedSecurity = false;
                    }

                    return builder.ToString();
                }
            }
        }

        public static string ConnectionString
        {
            get
            {
                lock (_lock)
                {
                    // An empty cached value counts as missing and triggers a rebuild, while the ML
                    // and HIS getters check only for null.
                    if(!String.IsNullOrEmpty(_connectionString))
                        return _connectionString;

                    try
                    {
                        var entityBuilder = new System.Data.EntityClient.EntityConnectionStringBuilder();
                        entityBuilder.Provider = "System.Data.SqlClient";
                        // Reads OldConnectionString while this thread already holds _lock; this
                        // works because a C# lock is re-entrant on the same thread.
                        entityBuilder.ProviderConnectionString = OldConnectionString;
                        entityBuilder.Metadata = @"res://*/PatientModel.csdl|res://*/PatientModel.ssdl|res://*/PatientModel.msl";

                        // The value is cached only after the whole build succeeds, so after a
                        // failure the field stays empty and the next read tries again.
                        _connectionString = entityBuilder.ToString();

                        return _connectionString;
                    }
                    catch
                    {
                        // Any exception, including one raised while loading the settings, is
                        // replaced by ServerNotConfiguredException, and the original exception is
                        // not attached.
                        throw new ServerNotConfiguredException();
                    }
                }
            }
        }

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
                        // The settings are read inside the try, so a failure while loading them
                        // also becomes ServerNotConfiguredException.
                        var settings = DatabaseSettings.Current;
                        var connectionStringBuilder = new System.Data.SqlClient.SqlConnectionStringBuilder();
                        connectionStringBuilder.DataSource = settings.MLServerName;
                        connectionStringBuilder.InitialCatalog = settings.MLDatabaseName;
                        connectionStringBuilder.MultipleActiveResultSets = true;
                        // Follows the same rule as the main database, but is driven by
                        // MLAuthentication and the ML user name and password.
                        if (settings.MLAuthentication == DatabaseAuthentication.WindowsAuthentication)
                            connectionStringBuilder.IntegratedSecurity = true;
                        else
                        {
                            connectionStringBuilder.UserID = settings.MLUserName;
                            connectionStringBuilder.Password = settings.MLPassword;
                            connectionStringBuilder.IntegratedSecurity = false;
                        }

                        var entityBuilder = new System.Data.EntityClient.EntityConnectionStringBuilder();
                        entityBuilder.Provider = "System.Data.SqlClient";
                        entityBuilder.ProviderConnectionString = connectionStringBuilder.ToString();
                        entityBuilder.Metadata = @"res://*/MachineLearning.csdl|res://*/MachineLearning.ssdl|res://*/MachineLearning.msl";
                        // Cached only after a complete build; Reset clears it as well.
                        _mlConnectionString = entityBuilder.ToString();

                        return _mlConnectionString;
                    }
                    catch
                    {
                        throw new ServerNotConfiguredException();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilt on each read from DatabaseName and ServerName, always with integrated security
        /// and a 30-second connect timeout, whatever Authentication says.
        /// </summary>
        public static string iFENVEZAConnectionString
        {
            get
            {
                return @"Persist Security Info=False;Integrated Security=SSPI;database=" + DatabaseSettings.Current.DatabaseName + ";server=" + DatabaseSettings.Current.ServerName + ";Connect Timeout=30";
            }
        }

        /// <summary>
        /// Uses the supplied credentials instead of the stored ones, and unlike the other builders
        /// it leaves multiple active result sets off.
        /// </summary>
        public static string SQLuserConnectionString(string user , string password)
        {
            lock (_basicLock)
            {
                var settings = DatabaseSettings.Current;
                return
                    new System.Data.SqlClient.SqlConnectionStringBuilder
                        {
                            DataSource = settings.ServerName,
                            InitialCatalog = settings.DatabaseName,
                            UserID = user,
                            Password = password,
                            IntegratedSecurity = false
                        }.ToString();
            }
        }

        public static string TAUGConnectionString
        {
            get
            {
                // Uses the same fixed format as iFENVEZAConnectionString, but against the TAUG
                // server and database.
                return @"Persist Security Info=False;Integrated Security=SSPI;database=" + DatabaseSettings.Current.TAUGDatabaseName + ";server=" + DatabaseSettings.Current.TAUGServerName + ";Connect Timeout=30";
            }
        }

        /// <summary>
        /// Entity Framework string for the HL7 (HIS) model, built once from the HIS settings and cached.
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

                        var builder = new System.Data.SqlClient.SqlConnectionStringBuilder();
                        builder.DataSource = settings.HISServerName;
                        builder.InitialCatalog = settings.HISDatabaseName;
                        builder.MultipleActiveResultSets = true;
                        // Credentials come from HISSQLUserName and HISSQLPassword unless
                        // HISAuthentication selects Windows authentication.
                        if (settings.HISAuthentication == DatabaseAuthentication.WindowsAuthentication)
                            builder.IntegratedSecurity = true;
                        else
                        {
                            builder.UserID = settings.HISSQLUserName;
                            builder.Password = settings.HISSQLPassword;
                            builder.IntegratedSecurity = false;
                        }

                        var entityBuilder = new System.Data.EntityClient.EntityConnectionStringBuilder();
                        entityBuilder.Provider = "System.Data.SqlClient";
                        entityBuilder.ProviderConnectionString = builder.ToString();
                        entityBuilder.Metadata = @"res://*/HL7.HL7Model.csdl|res://*/HL7.HL7Model.ssdl|res://*/HL7.HL7Model.msl";
                        // Written only on success, so the next call retries after a failure; Reset
                        // also clears this field.
                        _hisConnectionString = entityBuilder.ToString();

                        return _hisConnectionString;
                    }
                    catch
                    {
                        throw new ServerNotConfiguredException();
                    }
                }
            }
        }
    }
}
