using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using log4net;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Config.Data;

namespace ralvaTra.Server.DbVersionHelper
{
    /// <summary>The databases a server needs: Operation = the patient and the config database.</summary>
    [Flags]
    public enum DbTypes
    {
        Patient = 1,
        Config = 2,
        Operation = Patient | Config,
    }

    /// <summary>The script sets databases are created and upgraded with.</summary>
    public enum DatabaseType
    {
        Signum,
        PicoDB,
    }

    public static class DbVersionHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DbVersionHelper));

        /// <summary>
        /// Opens each database of the given types; one that does not answer throws EntityException
        /// (the servers stop on it).
        /// </summary>
        public static bool CheckDbVersions(DbTypes dbTypes)
        {
            var connectionStrings = new List<string>();
            if ((dbTypes & DbTypes.Patient) != 0)
                connectionStrings.Add(ralvaTra.Patient.Server.Data.ConnectionStringHelper.OldConnectionString);
            if ((dbTypes & DbTypes.Config) != 0)
                connectionStrings.Add(ralvaTra.Signum.Server.Data.ConnectionStringHelper.OldConfigConnectionString);

            foreach (var connectionString in connectionStrings)
            {
                try
                {
                    using (var connection = new SqlConnection(connectionString))
                    {
                        connection.Open();
                        _logger.Info("Database reachable: " + connection.Database);
                    }
                }
                catch (SqlException e)
                {
                    throw new EntityException("Database not reachable: " + e.Message, e);
                }
            }
            return true;
        }

        /// <summary>
        /// The version folders ("Version 2.1", ...) of the type's scripts beside this assembly
        /// (Databases\SignumConfig for Signum, Databases\PicoDB for PicoDB), oldest first.
        /// </summary>
        public static List<string> RefreshVersionList(DatabaseType type)
        {
            var versions = new DirectoryInfo(_GetScriptFolder(type)).GetDirectories("Version *").Select(d => d.Name).ToList();
            versions.Sort(new DatabaseVersionSort());
            return versions;
        }

        /// <summary>
        /// Brings the database up to targetVersion ("Latest" = the newest folder): runs Schema.sql of each
        /// version folder above the current version, oldest first, and stores each version reached in the
        /// version parameters. currentVersion "" reads the current version from the database, "NoVersion"
        /// starts from none; isCreating creates the database first. Errors are thrown to the caller.
        /// </summary>
        public static void UpgradeDbRevision(string database, bool isCreating, string currentVersion, string targetVersion,
            int authentication, string user, string password, string server, DatabaseType type, bool? isCreatingServerSideDatabase = null)
        {
            var versions = RefreshVersionList(type);
            var target = targetVersion == "Latest" ? versions.LastOrDefault() : versions.FirstOrDefault(v => v == targetVersion);
            if (target == null)
                throw new ArgumentException("Unknown database version: " + targetVersion);

            var builder = new SqlConnectionStringBuilder { DataSource = server ?? string.Empty };
            if (authentication == (int)ralvaTra.Signum.Server.Data.DatabaseAuthentication.Windows)
                builder.IntegratedSecurity = true;
            else
            {
                builder.UserID = user ?? string.Empty;
                builder.Password = password ?? string.Empty;
            }
            if (isCreating)
            {
                _logger.Info("Creating database " + database + (isCreatingServerSideDatabase == true ? " (server side)" : ""));
                using (var connection = new SqlConnection(builder.ConnectionString))
                using (var command = new SqlCommand("DECLARE @sql nvarchar(max) = N'CREATE DATABASE ' + QUOTENAME(@name); EXEC (@sql);", connection))
                {
                    command.Parameters.AddWithValue("@name", database);
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }

            builder.InitialCatalog = database;
            using (var connection = new SqlConnection(builder.ConnectionString))
            {
                connection.Open();
                var current = currentVersion == "NoVersion" ? new Version(0, 0)
                    : string.IsNullOrEmpty(currentVersion) ? _ReadVersion(connection) : _ToVersion(currentVersion);
                foreach (var name in versions.Take(versions.IndexOf(target) + 1).Where(v => _ToVersion(v) > current))
                {
                    _logger.Info("Upgrading " + database + " to " + name);
                    _Execute(File.ReadAllText(Path.Combine(_GetScriptFolder(type), name, "Schema.sql")), connection);
                    _WriteVersion(connection, _ToVersion(name));
                }
            }
        }

        /// <summary>
        /// Runs one script file on the database, with Windows authentication.
        /// </summary>
        public static void ExecuteScript(string path, string server, string database)
        {
            var builder = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database, IntegratedSecurity = true };
            using (var connection = new SqlConnection(builder.ConnectionString))
            {
                connection.Open();
                _Execute(File.ReadAllText(path), connection);
            }
        }

        private static string _GetScriptFolder(DatabaseType type)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(DbVersionHelper).Assembly.Location), "Databases",
                type == DatabaseType.Signum ? "SignumConfig" : type.ToString());
        }

        /// <summary>
        /// "Version 2.1" or "2.1" as a Version.
        /// </summary>
        private static Version _ToVersion(string name)
        {
            return new Version(name.Substring(name.IndexOf(' ') + 1));
        }

        /// <summary>
        /// GO lines separate the batches, as in SQL Server Management Studio.
        /// </summary>
        private static void _Execute(string script, SqlConnection connection)
        {
            foreach (var batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(b => !string.IsNullOrWhiteSpace(b)))
            {
                using (var command = new SqlCommand(batch, connection) { CommandTimeout = 0 })
                    command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The stored version; the minor value may carry the hotfix ("0.1"), as ConfigDomain.GetDBVersion
        /// reads it. No version parameters = no version.
        /// </summary>
        private static Version _ReadVersion(SqlConnection connection)
        {
            string major = null, minor = null;
            using (var command = new SqlCommand("SELECT ParameterId, Value FROM dbo.Parameter WHERE ParameterId IN (@majorId, @minorId)", connection))
            {
                command.Parameters.AddWithValue("@majorId", ParameterIds.MajorVersion);
                command.Parameters.AddWithValue("@minorId", ParameterIds.MinorVersion);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader.GetGuid(0) == ParameterIds.MajorVersion)
                            major = reader.GetString(1);
                        else
                            minor = reader.GetString(1);
                    }
                }
            }
            return major == null ? new Version(0, 0) : new Version(major + "." + (minor ?? "0"));
        }

        private static void _WriteVersion(SqlConnection connection, Version version)
        {
            using (var command = new SqlCommand("UPDATE dbo.Parameter SET Value = @major WHERE ParameterId = @majorId; " +
                                                "UPDATE dbo.Parameter SET Value = @minor WHERE ParameterId = @minorId;", connection))
            {
                command.Parameters.AddWithValue("@majorId", ParameterIds.MajorVersion);
                command.Parameters.AddWithValue("@minorId", ParameterIds.MinorVersion);
                command.Parameters.AddWithValue("@major", version.Major.ToString());
                command.Parameters.AddWithValue("@minor", version.Build >= 0 ? version.Minor + "." + version.Build : version.Minor.ToString());
                command.ExecuteNonQuery();
            }
        }
    }
}
