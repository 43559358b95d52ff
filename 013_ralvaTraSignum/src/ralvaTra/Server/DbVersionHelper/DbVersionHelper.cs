using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using log4net;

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
    }
}
