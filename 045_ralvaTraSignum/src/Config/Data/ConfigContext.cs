/*
 * Keeps a static ConfigEntities context built from the ConfigEntities connection string in the
 * application configuration.
 */
using System.Configuration;

namespace ralvaTra.Signum.Config.Data
{
    public class ConfigContext
    {
        private static string _connectionString;
        private static ConfigEntities _currentConfigEntity;

        private static ConfigEntities CurrentConfigEntity
        {
            get
            {
                // Reuses the stored context; only an empty slot creates a new one.
                return _currentConfigEntity ?? NewConfigEntity;
            }
        }

        private static ConfigEntities NewConfigEntity
        {
            get
            {
                if(string.IsNullOrEmpty(_connectionString))
                {
                    _connectionString = ConfigurationManager.ConnectionStrings["ConfigEntities"].ConnectionString;
                }

                // Every read of this property creates a fresh context and replaces the stored one.
                _currentConfigEntity = new ConfigEntities(_connectionString);

                return _currentConfigEntity;
            }
        }
    }
}
