/*
 * Keeps one shared static ConfigEntities context, built on first read from the "ConfigEntities"
 * connection string in the application configuration; that string is looked up once and reused for
 * every later context.
 */
using System.Configuration;

namespace ralvaTra.Signum.Config.Data
{
    public class ConfigContext
    {
        #region Properties

        private static string _connectionString;
        private static ConfigEntities _currentConfigEntity;
        private static ConfigEntities CurrentConfigEntity
        {
            get
            {
                if (_currentConfigEntity == null)
                    return NewConfigEntity;

                return _currentConfigEntity;
            }
        }

        /// <summary>
        /// Each read builds a fresh context and replaces the cached one; CurrentConfigEntity calls
        /// this only while no context is cached yet.
        /// </summary>
        private static ConfigEntities NewConfigEntity
        {
            get
            {
                if (string.IsNullOrEmpty(_connectionString))
                {
                    _connectionString =
                        ConfigurationManager.ConnectionStrings["ConfigEntities"].ConnectionString;
                }
                _currentConfigEntity = new ConfigEntities(_connectionString);
                return _currentConfigEntity;
            }
        }
        #endregion
    }
}
