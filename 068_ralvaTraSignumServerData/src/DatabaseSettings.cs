/*
 * Stores the connection settings for two databases and four server port numbers as XML in a shared
 * application-data file, with the SQL passwords Triple-DES encrypted on disk and decrypted in
 * memory. Current lazily creates one process-wide instance under a lock through _ReadSettings,
 * which retries IO failures up to ten times with 100 ms pauses and returns defaults when the file
 * is missing. SaveSettings encrypts the passwords in place, serializes the instance with
 * XmlSerializer and writes the file. Its finally block then calls _LoadSettings, which reads the
 * file back into this same instance and decrypts again. ReloadSettings refreshes an existing
 * instance in the same way.
 */
using System;
using System.Linq;
using System.Text;
using log4net;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Reflection;
using System.Threading;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data;



namespace ralvaTra.Signum.Server.Data
{
	/// <summary>
	/// Chooses how connection strings authenticate; Windows is 0, so it is also the value a fresh
	/// or defaulted instance has.
	/// </summary>
	public enum DatabaseAuthentication
	{
		Windows = 0,
		SQLServer = 1,
	}

	public enum DatabaseAction
	{
		Create = 1,
		Update = 2,
	}

	[DataContract]
	public sealed class DatabaseSettings
	{
		/// <summary>
		/// Guards both the lazy creation of _current and every _LoadSettings run. A lock is
		/// reentrant for the same thread, so the nested _LoadSettings calls made through
		/// SaveSettings and through the retry recursion do not block.
		/// </summary>
		private static readonly object _singletonLock = new object();

		private static log4net.ILog _logger  =log4net.LogManager.GetLogger(typeof(DatabaseSettings));

		/// <summary>
		/// Eight-byte IV and 24-byte key, matching Triple-DES block and three-key sizes; encryption
		/// and decryption must use the same pair or stored passwords cannot be read back.
		/// </summary>
		static readonly byte[] _iv = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
		static readonly byte[] _key = {
									0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C,
									0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18
		};
		private const string SettingsFileName = "Signum.Server.Config.Settings.xml";

	    /// <summary>
	    /// Every process using this class reads and writes this one file under the shared
	    /// application-data folder.
	    /// </summary>
	    private static readonly string SettingsFilePath = Path.Combine(CommonPaths.CommonAppData,
	        SettingsFileName);

		private static DatabaseSettings _current = null;
		/// <summary>
		/// Only the first call reads the file; later calls return the cached object even if the
		/// file changes, unless ReloadSettings or SaveSettings is called on it.
		/// </summary>
		public static DatabaseSettings Current
		{
			get
			{
				lock (_singletonLock)
				{
					if (_current == null)
						_current = _ReadSettings();
					return _current;
				}
			}
		}

		//The static readsettings function is used from the static property Current
		//This readsettings handle the IO-Exception which occur whenever the _LoadSettings function
		//is tried from a ConnectionStringHelper called from a different thread than the main...
		private static DatabaseSettings _ReadSettings()
		{
			using (Toolbox.Utils.UITools.WaitCursor tt = new Toolbox.Utils.UITools.WaitCursor(false))
				for (int retries = 0; retries < 10; retries++)
				{
					// Each attempt reads the whole file, deserializes a new object and decrypts
					// its passwords before it is returned and cached by Current.
					try
					{
                        var xmlData = File.ReadAllText(SettingsFilePath);

						//UTF8 does not set emptycharacter i the memory stream on encoding
						System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
						//read
						System.Xml.Serialization.XmlSerializer serializer =
							new System.Xml.Serialization.XmlSerializer(typeof(DatabaseSettings));

						System.IO.MemoryStream memoryStream = new MemoryStream(encoder.GetBytes(xmlData));
						DatabaseSettings tmp = serializer.Deserialize(memoryStream) as DatabaseSettings;

						_DecryptPasswords(tmp);
						return tmp;
					}
					catch (FileNotFoundException)
					{
						// Caught ahead of the IOException case because FileNotFoundException
						// derives from it. Current then becomes an all-default instance: null
						// names, Windows authentication and zero ports.
						return new DatabaseSettings();
					}
					catch (IOException ex)
					{
						//This is the normal load -wait and try again
						System.Threading.Thread.Sleep(100);
						// The loop then tries again; ten IO failures in a row, about one second of
						// pauses, fall through to the exception after the loop. A missing folder
						// raises DirectoryNotFoundException, an IOException, so it takes this
						// retry path rather than returning defaults.
						var logDatabase = log4net.LogManager.GetLogger(typeof(DatabaseSettings));
						logDatabase.Error("Not getting access to the SettingsFile because it is used by another thread... happens i.e. when calling ConnectionsStringHelper", ex);
					}
					catch (Exception ex)
					{
						// Any other failure, such as XML that will not deserialize, deletes the
						// file and rethrows, so the next read finds no file and gets defaults.
						var logDatabase = log4net.LogManager.GetLogger(typeof(DatabaseSettings));
						logDatabase.Error(ex);
					    File.Delete(SettingsFilePath);
						throw;
					}
				}

			_logger.Warn("Unable to open DatabaseSettings file");
			throw new Exception("Unable to open settings file");
		}

		/// <summary>
		/// Replaces each non-empty password with its decryption in place. If one fails, the error
		/// is logged and that field keeps its stored text, while the other password is still
		/// processed.
		/// </summary>
		private static void _DecryptPasswords(DatabaseSettings settings)
		{

			if (!String.IsNullOrEmpty(settings.ConfigSQLPassword))
			{
				try
				{
				    settings.ConfigSQLPassword = Toolbox.Utils.Encryption.TripleDESDecrypt(settings.ConfigSQLPassword.ToString(), _key, _iv);
				}
				catch (Exception ex)
				{
					_logger.Error("Unable to decrypt config sql password: ", ex);
				}
			}
			
			if (!String.IsNullOrEmpty(settings.FENVEZADataSQLPassword))
			{
				try
				{
					settings.FENVEZADataSQLPassword = Toolbox.Utils.Encryption.TripleDESDecrypt(settings.FENVEZADataSQLPassword.ToString(), _key, _iv);
				}
				catch (Exception ex)
				{
					_logger.Error("Unable to decrypt fenveza data sql password: ", ex);
				}
			}
		}

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to create instances during
		/// deserialization.
		/// </summary>
		public DatabaseSettings() { }

		/// <summary>
		/// Sets only the config database server and name; everything else keeps its default.
		/// </summary>
		public DatabaseSettings(string serverName, string databaseName)
		{
			this.ConfigServerName = serverName;
			this.ConfigDatabaseName = databaseName;
		}

	    /// <summary>
	    /// Overwrites this object's fields from the file; called on Current, it changes what
	    /// ConnectionStringHelper builds next.
	    /// </summary>
	    public void ReloadSettings()
	    {
            _LoadSettings();	
	    }

		/// <summary>
		/// The tries argument counts recursive retries after IO failures.
		/// </summary>
		private void _LoadSettings(int tries = 0)
		{
			lock (_singletonLock)
			{
				try
				{
	                using (Toolbox.Utils.UITools.WaitCursor tt = new Toolbox.Utils.UITools.WaitCursor(false))
					{
						try
						{
							string path = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(DatabaseSettings)).Location);
							// Path.Combine returns its second argument unchanged when that
							// argument is rooted, so when SettingsFilePath is absolute the
							// assembly directory has no effect.
							string fileName = System.IO.Path.Combine(path, SettingsFilePath);
							// A missing file is first written from this object's current values.
							// SaveSettings ends by calling _LoadSettings again, which re-enters
							// this lock on the same thread.
							if (!File.Exists(fileName))
							{
								SaveSettings();
							}

							string xmlData = System.IO.File.ReadAllText(fileName);

							//UTF8 does not set emptycharacter i the memory stream on encoding
							System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
							//read
							System.Xml.Serialization.XmlSerializer serializer =
								new System.Xml.Serialization.XmlSerializer(typeof(DatabaseSettings));

							System.IO.MemoryStream memoryStream = new MemoryStream(encoder.GetBytes(xmlData));
							DatabaseSettings tmp = serializer.Deserialize(memoryStream) as DatabaseSettings;

							// Copies field by field instead of replacing the object, so existing
							// references, such as the cached Current, see the new values.
							this.ConfigServerName = tmp.ConfigServerName;
							this.ConfigDatabaseName = tmp.ConfigDatabaseName;
							this.ConfigAuthentication = tmp.ConfigAuthentication;
							this.ConfigSQLUserName = tmp.ConfigSQLUserName;
							this.ConfigSQLPassword = tmp.ConfigSQLPassword;

							this.FENVEZADataServerName = tmp.FENVEZADataServerName;
							this.FENVEZADataDatabaseName = tmp.FENVEZADataDatabaseName;
							this.FENVEZADataAuthentication = tmp.FENVEZADataAuthentication;
							this.FENVEZADataSQLUserName = tmp.FENVEZADataSQLUserName;
							this.FENVEZADataSQLPassword = tmp.FENVEZADataSQLPassword;

						    ReaderServerIntranetPortNumber = tmp.ReaderServerIntranetPortNumber;
						    ReaderServerInternetPortNumber = tmp.ReaderServerInternetPortNumber;
						    RecorderServerIntranetPortNumber = tmp.RecorderServerIntranetPortNumber;
						    RecorderServerInternetPortNumber = tmp.RecorderServerInternetPortNumber;

							_DecryptPasswords(this);
						}
						catch (Exception ex)
						{
							_logger.Error(ex);
							throw ex;
						}
					}
				}
				catch (FileNotFoundException)
				{
					_logger.Warn("_LoadSettings: FileNotFound");
                    throw new ConfigSettingsNotFoundException();
				}
				catch (IOException ex)
				{
					//This is the normal load -wait and try again
					System.Threading.Thread.Sleep(100);
					var logDatabase = log4net.LogManager.GetLogger(typeof(DatabaseSettings));
					logDatabase.Error("Not getting access to the SettingsFile because it is used by another thread... happens i.e. when calling ConnectionsStringHelper", ex);
					// The first call passes tries 0, so attempts run with tries 0 through 9. The
					// tenth IO failure rethrows; earlier ones recurse while still holding the
					// lock.
					if (tries >= 9)
						throw;
					_LoadSettings(tries + 1);
				}
				catch (Exception ex)
				{
					var logDatabase = log4net.LogManager.GetLogger(typeof(DatabaseSettings));
					logDatabase.Error(ex);
				    File.Delete(SettingsFilePath);
					throw ex;
				}
			}
		}

		/// <summary>
		/// The passwords are encrypted in place, so this object briefly holds ciphertext. The
		/// finally block's _LoadSettings resets every field from the file as it then stands, even
		/// when writing failed. If encrypting a password throws, the error is ignored and that
		/// password is written as it is.
		/// </summary>
		public void SaveSettings()
		{
            using (Toolbox.Utils.UITools.WaitCursor tt = new Toolbox.Utils.UITools.WaitCursor(false))
			{
				try
				{

					if (!string.IsNullOrEmpty(ConfigSQLPassword))
						try
						{
						    ConfigSQLPassword = Toolbox.Utils.Encryption.TripleDESEncrypt(ConfigSQLPassword, _key, _iv);
						}
						catch { }

					if (!string.IsNullOrEmpty(FENVEZADataSQLPassword))
						try
						{
						    FENVEZADataSQLPassword = Toolbox.Utils.Encryption.TripleDESEncrypt(FENVEZADataSQLPassword, _key, _iv);
						}
						catch { }

					//write
					System.Xml.Serialization.XmlSerializer serializer =
						new System.Xml.Serialization.XmlSerializer(typeof(DatabaseSettings));

					MemoryStream stream = new MemoryStream();
					System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(stream, Encoding.UTF8);
					serializer.Serialize(writer, this);
					stream = (MemoryStream)writer.BaseStream;

					//UTF8 does not set emptycharacter i the memory stream on encoding
					System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
					// GetBuffer can return more bytes than were written, so only the first
					// stream.Length bytes are copied before decoding.
					byte[] byteArray = new Byte[stream.Length];
					Byte[] bb = stream.GetBuffer();
					System.Buffer.BlockCopy(bb, 0, byteArray, 0, (int)stream.Length);
					string xmldata = encoder.GetString(byteArray);
					System.IO.File.WriteAllText(SettingsFilePath, xmldata);
				}
				catch (Exception e)
				{
					_logger.Error(e);
					throw e;
				}
				finally
				{
					_LoadSettings();
				}
			}
		}



		/// <summary>
		/// XmlSerializer writes and reads every public read/write property below; the DataContract
		/// and DataMember attributes do not affect it.
		/// </summary>
		[DataMember]
		public string ConfigServerName { get; set; }

		[DataMember]
		public string ConfigDatabaseName { get; set; }

		[DataMember]
		public DatabaseAuthentication ConfigAuthentication { get; set; }

		[DataMember]
		public string ConfigSQLUserName { get; set; }

		/// <summary>
		/// Plaintext in memory after any load; Triple-DES ciphertext in the file.
		/// </summary>
		[DataMember]
		public string ConfigSQLPassword { get; set; }

		[DataMember]
		public string FENVEZADataServerName { get; set; }

		[DataMember]
		public string FENVEZADataDatabaseName { get; set; }

		[DataMember]
		public DatabaseAuthentication FENVEZADataAuthentication { get; set; }

		[DataMember]
		public string FENVEZADataSQLUserName { get; set; }

		[DataMember]
		public string FENVEZADataSQLPassword { get; set; }

	    /// <summary>
	    /// The four port numbers are copied on every load and default to 0 when the file lacks
	    /// them.
	    /// </summary>
	    [DataMember]
	    public int ReaderServerIntranetPortNumber { get; set; }

	    [DataMember]
	    public int ReaderServerInternetPortNumber { get; set; }

	    [DataMember]
	    public int RecorderServerIntranetPortNumber { get; set; }

	    [DataMember]
	    public int RecorderServerInternetPortNumber { get; set; }
	}

}
