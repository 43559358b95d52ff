/*
 * Builds SQL Server and Entity Framework connection strings for two databases, a configuration
 * database and the FENVEZAData database, from the process-wide DatabaseSettings.Current. Each
 * plain string comes from SqlConnectionStringBuilder with multiple active result sets enabled, and
 * uses either Windows integrated security or the stored SQL user name and password. The entity
 * variants wrap that provider string with the SqlClient provider name and the model's embedded
 * metadata resources. Every read of the settings happens while holding a static mutex, so
 * concurrent callers in this process take turns reading them.
 */
using System.Data.SqlClient;
using System.Data.EntityClient;
using System.Threading;

namespace ralvaTra.Signum.Server.Data
{
	public class ConnectionStringHelper
	{
		private static Mutex _hisMutex = new Mutex();
		/// <summary>
		/// Unnamed mutex held around each settings read below; being unnamed, it only orders
		/// threads inside this process. Mutex ownership belongs to a thread, so each ReleaseMutex
		/// runs in a finally on the same thread that waited.
		/// </summary>
		private static Mutex _patientMutex = new Mutex();

		public static string OldConfigConnectionString
		{
			get
			{
				try
				{
					_patientMutex.WaitOne();
					DatabaseSettings settings = DatabaseSettings.Current;

					SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();

					builder.DataSource = settings.ConfigServerName;
					builder.InitialCatalog = settings.ConfigDatabaseName;
					builder.MultipleActiveResultSets = true;
					// Windows authentication ignores any stored user name and password; any other
					// value, such as SQLServer, puts the stored SQL credentials into the string.
					if (settings.ConfigAuthentication == DatabaseAuthentication.Windows)
					{
						builder.IntegratedSecurity = true;
					}
					else
					{
						builder.UserID = settings.ConfigSQLUserName;
						builder.Password = settings.ConfigSQLPassword;
						builder.IntegratedSecurity = false;
					}
					return builder.ToString();
				}
				finally
				{
					_patientMutex.ReleaseMutex();
				}
			}
		}

		public static string ConfigConnectionString
		{
			get
			{
				EntityConnectionStringBuilder builder = new EntityConnectionStringBuilder();
				builder.Provider = "System.Data.SqlClient";
				// The mutex is taken inside OldConfigConnectionString and released before this
				// builder runs, so this getter holds no lock of its own.
				builder.ProviderConnectionString = OldConfigConnectionString.ToString();
				builder.Metadata = @"res://*/Config.csdl|res://*/Config.ssdl|res://*/Config.msl";
				return builder.ToString();
			}
		}

		public static string FENVEZADataConnectionString
		{
			get
			{
				try
				{
					_patientMutex.WaitOne();
					DatabaseSettings settings = DatabaseSettings.Current;

					SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();

					builder.DataSource = settings.FENVEZADataServerName;
					builder.InitialCatalog = settings.FENVEZADataDatabaseName;
					builder.MultipleActiveResultSets = true;
					if (settings.FENVEZADataAuthentication == DatabaseAuthentication.Windows)
					{
						builder.IntegratedSecurity = true;
					}
					else
					{
						builder.UserID = settings.FENVEZADataSQLUserName;
						builder.Password = settings.FENVEZADataSQLPassword;
						builder.IntegratedSecurity = false;
					}
					return builder.ToString();
				}
				finally
				{
					_patientMutex.ReleaseMutex();
				}
			}
		}

		public static string FENVEZADataEntityConnectionString
		{
			get
			{
				try
				{
					_patientMutex.WaitOne();
					DatabaseSettings settings = DatabaseSettings.Current;

					// Repeats the plain FENVEZAData string build inline, because calling
					// FENVEZADataConnectionString here would not share this getter's settings
					// read.
					SqlConnectionStringBuilder builder1 = new SqlConnectionStringBuilder();
					builder1.DataSource = settings.FENVEZADataServerName;
					builder1.InitialCatalog = settings.FENVEZADataDatabaseName;
					builder1.MultipleActiveResultSets = true;
					if (settings.FENVEZADataAuthentication == DatabaseAuthentication.Windows)
					{
						builder1.IntegratedSecurity = true;
					}
					else
					{
						builder1.UserID = settings.FENVEZADataSQLUserName;
						builder1.Password = settings.FENVEZADataSQLPassword;
						builder1.IntegratedSecurity = false;
					}

					EntityConnectionStringBuilder builder = new EntityConnectionStringBuilder();
					builder.Provider = "System.Data.SqlClient";
					builder.ProviderConnectionString = builder1.ToString();
					// Same metadata pattern as the config string, pointing at the
					// Data.SignumFENVEZAData model resources.
					builder.Metadata = @"res://*/Data.SignumFENVEZAData.csdl|res://*/Data.SignumFENVEZAData.ssdl|res://*/Data.SignumFENVEZAData.msl";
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
