/*
 * Holds the connection settings for the Config and FENVEZAData SQL databases and four server port
 * numbers, stored as XML in one file. Current builds a single shared instance on first use, and
 * ReloadSettings refreshes that instance in place, both under the same static lock. The passwords
 * are kept encrypted in the file and decrypted in memory: SaveSettings encrypts them on the
 * instance, serializes and writes the file, then reloads to bring back plaintext. Reads pause 100
 * ms after each IOException and retry, for at most ten attempts.
 */
namespace ralvaTra.Signum.Server.Data
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using System.Xml.Serialization;

    using log4net;

    using Toolbox.Utils;
    using Toolbox.Utils.UITools;

    using ralvaTra.Patient.Data;
    using ralvaTra.Signum.Data;

    /// <summary>
    /// Settings for Signum.Server.
    /// </summary>
    [DataContract]
    public sealed class DatabaseSettings
    {
        /// <summary>
        /// Object used for locking singleton instance.
        /// </summary>
        private static readonly object _singletonLock = new object();

        /// <summary>
        /// Logger.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(DatabaseSettings));

        /// <summary>
        /// Encryption initialization vector.
        /// </summary>
        private static readonly byte[] _iv = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

        /// <summary>
        /// Encryption key.
        /// </summary>
        private static readonly byte[] _key = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10,
                                                           0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };

        /// <summary>
        /// Singleton instance of Settings.
        /// </summary>
        private static DatabaseSettings _current = null;

        /// <summary>
        /// File path to settings file.
        /// </summary>
        private static readonly string SettingsFilePath = Path.Combine(CommonPaths.CommonAppData, "Signum.Server.Config.Settings.xml");

        /// <summary>
        /// Gets singleton instance of Settings.
        /// </summary>
        public static DatabaseSettings Current
        {
            // The null check sits inside the lock, so only the first caller reads the file and
            // every later caller gets the same instance.
            get
            {
                lock (_singletonLock)
                {
                    if (_current == null)
                    {
                        // A missing file gives a default instance, and it is cached like any
                        // other, so a file created later is only picked up through ReloadSettings.
                        _current = _ReadSettings();
                    }

                    return _current;
                }
            }
        }

        // settings file
        private const string SettingsFileName = "Signum.Server.Config.Settings.xml";

        /// <summary>
        /// Method for instantiation the object by reading the settings file.
        /// </summary>
        private static DatabaseSettings _ReadSettings()
        {
            using (new WaitCursor("_ReadSettings", false))
            {
                // At most ten attempts are made, with a 100 ms pause after each IOException, so a
                // persistently locked file fails after about one second of sleeping.
                int attempts = 0;
                do
                {
                    try
                    {
                        // Read settings file
                        var rawText = File.ReadAllText(DatabaseSettings.SettingsFilePath);

                        // Deserialize the text to a config setting object
                        UTF8Encoding encoding = new UTF8Encoding();
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(DatabaseSettings));

                        MemoryStream memoryStream =
                            new MemoryStream(encoding.GetBytes(rawText));

                        // The passwords are decrypted before the instance is returned, so the
                        // cached Current holds plaintext.
                        var settings = xmlSerializer.Deserialize(memoryStream) as DatabaseSettings;
                        _DecryptPasswords(settings);
                        return settings;
                    }
                    catch (FileNotFoundException)
                    {
                        // Return new instance without loading file
                        return new DatabaseSettings();
                    }
                    catch (IOException fex)
                    {
                        // FileNotFoundException derives from IOException, so it has to be caught
                        // first; any other IOException, such as a sharing conflict, pauses, logs
                        // and falls through to the next attempt.
                        Thread.Sleep(100);
                        _logger.Error("Not getting access to the SettingsFile because it is used by another thread... happens i.e. when calling ConnectionsStringHelper", fex);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                        // Every other exception is logged and rethrown at once, without a retry.
                        throw;
                    }
                } while (++attempts < 10);
                _logger.Warn("Unable to open DatabaseSettings file");
                // Reached only after the tenth IOException in a row.
                throw new Exception("Unable to open settings file");
            }
        }

        private static void _DecryptPasswords(DatabaseSettings settings)
        {
            // A null or empty password is skipped. A failed decryption is logged and leaves the
            // value as read, and the two passwords are handled independently, so one failure does
            // not stop the other.
            if (!String.IsNullOrEmpty(settings.ConfigSQLPassword))
            {
                try
                {
                    settings.ConfigSQLPassword = Encryption.TripleDESDecrypt(settings.ConfigSQLPassword, _key, _iv);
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
                    settings.FENVEZADataSQLPassword = Encryption.TripleDESDecrypt(settings.FENVEZADataSQLPassword, _key, _iv);
                }
                catch (Exception ex)
                {
                    _logger.Error("Unable to decrypt fenveza data sql password: ", ex);
                }
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DatabaseSettings()
        {
        }

        /// <summary>
        /// Constructor with config server and database name.
        /// </summary>
        public DatabaseSettings(string serverName, string databaseName)
        {
            // Only the config server and database are set; the other strings stay null, the ports
            // 0 and the authentication fields their enum default.
            ConfigServerName = serverName;
            ConfigDatabaseName = databaseName;
        }

        /// <summary>
        /// Reloads settings.
        /// </summary>
        public void ReloadSettings()
        {
            // Updates this object in place, so code that holds a reference to Current sees the new
            // values.
            _LoadSettings();
        }

        /// <summary>
        /// Reads settings and resets values of current instance.
        /// </summary>
        private void _LoadSettings()
        {
            lock (_singletonLock)
            {
                // The loop has no exit condition; it ends only through the return below or a
                // thrown exception.
                for (var tries = 0; ; tries++)
                try
                {
                    using (new WaitCursor("_LoadSettings", false))
                    {
                        try
                        {
                            string assemblyDirectory = Path.GetDirectoryName(Assembly.GetAssembly(typeof(DatabaseSettings)).Location);

                            // Path.Combine returns SettingsFilePath unchanged when that path is
                            // already absolute.
                            string filePath = Path.Combine(assemblyDirectory, SettingsFilePath);

                            if (!File.Exists(filePath))
                            {
                                // Writes the current values out first. Monitor locks are
                                // re-entrant, so the reload that SaveSettings runs under the same
                                // lock does not block this thread.
                                SaveSettings();
                            }

                            // Read settings file
                            var rawText = File.ReadAllText(filePath);

                            // Deserialize the text to a config setting object
                            UTF8Encoding encoding = new UTF8Encoding();
                            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DatabaseSettings));

                            MemoryStream memoryStream =
                                    new MemoryStream(encoding.GetBytes(rawText));

                            // Connection names, authentication, user names, passwords and ports
                            // are copied; passwords are decrypted on this instance afterwards.
                            var settings = xmlSerializer.Deserialize(memoryStream) as DatabaseSettings;

                            // The values are copied onto this instance rather than replacing it,
                            // which keeps the singleton's identity. The password strings are still
                            // the encrypted text from the file at this point.
                            ConfigServerName = settings.ConfigServerName;
                            ConfigDatabaseName = settings.ConfigDatabaseName;
                            ConfigAuthentication = settings.ConfigAuthentication;
                            ConfigSQLUserName = settings.ConfigSQLUserName;
                            ConfigSQLPassword = settings.ConfigSQLPassword;

                            FENVEZADataServerName = settings.FENVEZADataServerName;
                            FENVEZADataDatabaseName = settings.FENVEZADataDatabaseName;
                            FENVEZADataAuthentication = settings.FENVEZADataAuthentication;
                            FENVEZADataSQLUserName = settings.FENVEZADataSQLUserName;
                            FENVEZADataSQLPassword = settings.FENVEZADataSQLPassword;

                            ReaderServerIntranetPortNumber = settings.ReaderServerIntranetPortNumber;
                            ReaderServerInternetPortNumber = settings.ReaderServerInternetPortNumber;
                            RecorderServerIntranetPortNumber = settings.RecorderServerIntranetPortNumber;
                            RecorderServerInternetPortNumber = settings.RecorderServerInternetPortNumber;
                            // The passwords decrypted here are the values read from the file.
                            _DecryptPasswords(this);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                            // Rethrowing lets the outer handlers choose between retrying and
                            // failing by exception type.
                            throw;
                        }
                    }
                    return;
                }
                catch (FileNotFoundException)
                {
                    _logger.Warn("_LoadSettings: FileNotFound");
                    // A missing file is not retried; it surfaces as
                    // ConfigSettingsNotFoundException.
                    throw new ConfigSettingsNotFoundException();
                }
                catch (IOException fex)
                {
                    // On a sharing conflict the reload is retried on this thread up to 10 times in
                    // total, then the error is rethrown.
                    Thread.Sleep(100);  //Wait before loading setting
                    _logger.Error("Not getting access to the SettingsFile because it is used by another thread... happens i.e. when calling ConnectionsStringHelper", fex);
                    // tries counts from 0, so the failure seen with tries at 9 is the tenth, and
                    // that one is rethrown.
                    if (tries >= 9)
                        throw;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    // Any other failure is rethrown and the settings file is left in place.
                    throw;
                }
            }
        }


        /// <summary>
        /// Saves settings to file.
        /// </summary>
        public void SaveSettings()
        {
            // Saving changes this instance: the passwords are overwritten with their encrypted
            // form before serialization, and plaintext comes back only through the finally block.
            using (new WaitCursor("SaveSettings", false))
            {
                try
                {
                    // Encrypt database password
                    if (!String.IsNullOrEmpty(ConfigSQLPassword))
                    {
                        try
                        {
                            // The encrypted text replaces the property value itself, because the
                            // serializer reads the properties directly.
                            ConfigSQLPassword = Encryption.TripleDESEncrypt(ConfigSQLPassword, _key, _iv);
                        }
                        catch
                        {
                        }
                    }

                    if (!String.IsNullOrEmpty(FENVEZADataSQLPassword))
                    {
                        try
                        {
                            FENVEZADataSQLPassword = Encryption.TripleDESEncrypt(FENVEZADataSQLPassword, _key, _iv);
                        }
                        catch
                        {
                        }
                    }

                    // XmlSerializer writes the public read/write properties; the DataMember
                    // attributes are not what it reads.
                    XmlSerializer serializer = new XmlSerializer(typeof(DatabaseSettings));
                    MemoryStream ms = new MemoryStream();
                    XmlTextWriter writer = new XmlTextWriter(ms, Encoding.UTF8);

                    // Serialize
                    serializer.Serialize(writer, this);

                    // BaseStream is the same MemoryStream passed to the writer, so it now holds
                    // the serialized bytes.
                    ms = (MemoryStream)writer.BaseStream;

                    UTF8Encoding encoding = new UTF8Encoding();
                    byte[] b = new byte[ms.Length];
                    // GetBuffer returns the whole internal array, which can be larger than the
                    // data; copying only Length bytes drops the unused capacity. Example: 300
                    // bytes in a 512-byte buffer copies 300.
                    Buffer.BlockCopy(ms.GetBuffer(), 0, b, 0, (int)ms.Length);
                    string rawText = encoding.GetString(b);

                    // Write settings file
                    File.WriteAllText(SettingsFilePath, rawText);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    // The error is logged and rethrown, and the finally block still restores the
                    // passwords first.
                    throw;
                }
                finally
                {
                    // Runs even when saving failed, so this instance is reloaded from whatever
                    // file is on disk, or without a file its passwords are decrypted again.
                    if (File.Exists(SettingsFilePath))
                    {
                        // _LoadSettings takes _singletonLock, so a save waits for any concurrent
                        // first read or reload on another thread.
                        _LoadSettings();
                    }
                    else
                    {
                        _DecryptPasswords(this);
                    }
                }
            }
        }

        /// <summary>
        /// These properties are the full serialized content; an empty or missing element leaves the
        /// default, null for strings.
        /// </summary>
        [DataMember]
        public string ConfigServerName { get; set; }

        [DataMember]
        public string ConfigDatabaseName { get; set; }

        [DataMember]
        public DatabaseAuthentication ConfigAuthentication { get; set; }

        [DataMember]
        public string ConfigSQLUserName { get; set; }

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
        /// The port numbers are stored as is with no range check; a value absent from the file
        /// reads as 0.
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
