/*
 * Reads recorder-server settings and checks database reachability. EnsureDbConnection retries
 * opening a connection until it succeeds or its deadline passes. The other methods open a new
 * ConfigDomain on each call, so every call queries the config database again, and on failure they
 * log and return null or false instead of throwing. IsAvi2Mp4Conversion is built on the result of
 * ReadVideoExtensionFromStorage.
 */
using log4net;
using System;
using System.Configuration;

namespace ralvaTra.Signum.RecorderServer.Logics
{
    static class DatabaseHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DatabaseHelper));

        /// <summary>
        /// Tries to open the database until it answers or the timeout has passed; then the last
        /// error is thrown.
        /// </summary>
        public static void EnsureDbConnection(string connectionString, TimeSpan timeout)
        {
            // The deadline is fixed once before the loop, so a zero timeout allows exactly one
            // attempt and rethrows its error.
            DateTime end = DateTime.UtcNow + timeout;
            while (true)
            {
                try
                {
                    using (var connection = new System.Data.SqlClient.SqlConnection(connectionString))
                        connection.Open();
                    return;
                }
                catch (Exception e)
                {
                    // The bare throw keeps the original exception and its stack trace.
                    if (DateTime.UtcNow >= end)
                        throw;
                    _logger.Info("Waiting for database: " + e.Message);
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        public static string ReadVideoExtensionFromStorage()
        {
            try
            {
                string value;
                using (var configDb =
                    new Server.ConfigDomain(Server.Data.ConnectionStringHelper.ConfigConnectionString))
                    value = configDb.GetParameter(Config.Data.ParameterIds.VideoExtension);

                // A null or empty database value falls back to the VideoExtension app setting,
                // which may itself be null.
                if (string.IsNullOrEmpty(value))
                    value = ConfigurationManager.AppSettings["VideoExtension"];

                return value;
            }
            catch (Exception e)
            {
                _logger.Error("Error getting video extension", e);
                // Any failure returns null, so callers must handle a missing extension.
                return null;
            }
        }

        public static bool IsAvi2Mp4Conversion()
        {
            // A null extension compares as unequal, so an error yields false.
            return String.Equals(ReadVideoExtensionFromStorage(),
                ".avi to .mp4", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsSharedCamerasEnabled()
        {
            bool sharedCamerasEnabled = false;

            try
            {
                // TryParse leaves false for a missing or unparsable value.
                using (var configDb = new Server.ConfigDomain(Server.Data.ConnectionStringHelper.ConfigConnectionString))
                    Boolean.TryParse(configDb.GetParameter(Config.Data.ParameterIds.SharedCamerasEnabled),
                        out sharedCamerasEnabled);
            }
            catch (Exception e)
            {
                _logger.Info("Fetching SharedCamerasEnabled parameter did not succeed, IsSharedCamerasEnabled is set to false", e);
            }

            return sharedCamerasEnabled;
        }
    }
}
