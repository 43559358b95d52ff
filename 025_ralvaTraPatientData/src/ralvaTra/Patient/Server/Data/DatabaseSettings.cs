/*
 * Holds the server, database, e-mail and license settings as a singleton created on first access
 * from an XML file in the common application data folder. Current deserializes the file once with
 * XmlSerializer and decrypts the stored passwords. ReloadSettings refreshes that same instance in
 * place, and SaveSettings encrypts the passwords, writes the file, raises SettingsSaved and then
 * reloads, so the in-memory passwords are decrypted again. File sharing conflicts are retried with
 * 100 ms pauses, and a missing file yields default settings. IsFenmerioNetwork, set during the
 * first read, decides what FenmerioSalesServerAddress returns.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using Toolbox.Utils;
using Toolbox.Utils.UITools;

namespace ralvaTra.Patient.Server.Data
{
    [DataContract]
    public sealed class DatabaseSettings
    {
        /// <summary>
        /// Guards both the creation of _current and every _LoadSettings call, so a reload cannot
        /// run while Current is being built.
        /// </summary>
        private static readonly object _singletonLock = new object();
        private static DatabaseSettings _current;
        private static ILog _logger = LogManager.GetLogger(typeof(DatabaseSettings));
        /// <summary>
        /// Holds whatever the file or a setter supplied, even when the getter returns the
        /// production address instead.
        /// </summary>
        private string _fenmerioSalesServerAddress;

        /// <summary>
        /// The same fixed iv and key are used for every password encryption and decryption in this
        /// class, so changing either makes passwords in existing settings files undecryptable.
        /// </summary>
        private static readonly byte[] iv = new byte[] { 0xC2, 0x32, 0x5D, 0xEC, 0xB1, 0xFF, 0x5E, 0xBE };
        private static readonly byte[] key = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_24_BYTES");

        /// <summary>
        /// Created on the first access under the lock; later reads return the same instance, which
        /// ReloadSettings and SaveSettings modify in place.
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

        private const string SettingsFileName = "Patient.Server.Config.Settings.xml";
        /// <summary>
        /// Computed once when the type is initialized, from CommonPaths.CommonAppData.
        /// </summary>
        static readonly string SettingsFilePath = System.IO.Path.Combine(ralvaTra.Patient.Data.CommonPaths.CommonAppData, SettingsFileName);
        
        private static DatabaseSettings _ReadSettings()
        {
            using (new WaitCursor("_ReadSettings"))
            {
                // Must be set before deserializing, because the FenmerioSalesServerAddress getter
                // depends on it.
                IsFenmerioNetwork = LicenseServerHelper.IsConnectedToFenmerioNetwork();

                // Up to ten attempts. FileNotFoundException is caught before IOException and
                // returns defaults; any other IOException waits 100 ms and loops; any other
                // exception is logged and rethrown at once.
                var tries = 0;
                do
                {
                    try
                    {
                        CheckValidProcess();
                        string text = File.ReadAllText(SettingsFilePath);
                        var encoding = new UTF8Encoding();

                        var serializer = new XmlSerializer(typeof(DatabaseSettings));
                        var stream = new MemoryStream(encoding.GetBytes(text));
                        var instance = serializer.Deserialize(stream) as DatabaseSettings;

                        // Decrypts right after deserialization, so readers such as
                        // ConnectionStringHelper get the decrypted values.
                        _DecryptPasswords(instance);
                        // DNSIdentity from the file is overwritten with a fixed value on every
                        // read.
                        instance.DNSIdentity = "Fenmerio Sales";

                        return instance;    
                    }
                    catch (FileNotFoundException e)
                    {
                        _logger.Info("Settings File Does not exists: ", e);
                        // A missing file is not an error: a default instance becomes Current, with
                        // UseAlternateLicensePort true and everything else unset.
                        return new DatabaseSettings();
                    }
                    catch (IOException e)
                    {
                        _logger.Info("Not getting access to the SettingsFile because it is used by another thread... happens i.e. when calling ConnectionsStringHelper", e);
                        Thread.Sleep(100);
                    }
                    catch (Exception ex)
                    {
                        _logger.Info(ex);
                        throw;
                    }
                }
                while (++tries < 10);
                _logger.Info("Unable to open settings file");
                // Reached only after ten IOExceptions in a row.
                throw new Exception("Unable to open settings file");
            }
        }

        /// <summary>
        /// Decrypts four passwords in place, each only if it is non-empty and each in its own try,
        /// so one failure does not stop the others; a password that fails keeps the value read from
        /// the file, and only an error is logged.
        /// </summary>
        private static void _DecryptPasswords(DatabaseSettings settings)
        {
            if (!String.IsNullOrEmpty(settings.SQLPassword))
            {
                try
                {
                    settings.SQLPassword = Encryption.TripleDESDecrypt(settings.SQLPassword, key, iv);
                }
                catch (Exception ex)
                {
                    _logger.Error("Unable to decrypt patman sql password: ", ex);
                }
            }
            if (!String.IsNullOrEmpty(settings.HISSQLPassword))
            {
                try
                {
                    settings.HISSQLPassword = Encryption.TripleDESDecrypt(settings.HISSQLPassword, key, iv);
                }
                catch (Exception ex)
                {
                    _logger.Error("Unable to decrypt his sql password: ", ex);
                }
            }
            if (!String.IsNullOrEmpty(settings.MLPassword))
            {
                try
                {
                    settings.MLPassword = Encryption.TripleDESDecrypt(settings.MLPassword, key, iv);
                }
                catch (Exception ex)
                {
                    _logger.Error("Unable to decrypt his sql password: ", ex);
                }
            }
            if (!String.IsNullOrEmpty(settings.EmailServerPassword))
            {
                try
                {
                    settings.EmailServerPassword = Encryption.TripleDESDecrypt(settings.EmailServerPassword, key, iv);
                }
                catch (Exception ex)
                {
                    _logger.Error("Unable to decrypt email server password: ", ex);
                }
            }
        }

        /// <summary>
        /// Raised by SaveSettings after the file is written and before the reload in its finally
        /// block.
        /// </summary>
        public event Action SettingsSaved;


        public DatabaseSettings()
        {
            // XmlSerializer also runs this constructor, so a file without this element keeps true,
            // which means port 443 and https.
            UseAlternateLicensePort = true;
        }

        /// <summary>
        /// All other fields keep their defaults, and nothing is written to disk until SaveSettings
        /// is called on this instance.
        /// </summary>
        public DatabaseSettings(string serverName, string databaseName)
            : this()
        {
            ServerName = serverName;
            DatabaseName = databaseName;
        }

        /// <summary>
        /// Refreshes this instance from disk in place, under the singleton lock.
        /// </summary>
        public void ReloadSettings()
        {
            _LoadSettings();
        }

        /// <summary>
        /// Returns true when the lowercased process name matches one of the listed patterns; for
        /// example, "PatientServer" becomes "patientserver", which contains "server".
        /// </summary>
        public static bool CheckValidProcess()
        {
            var processName = Process.GetCurrentProcess().ProcessName.ToLower();

            if (processName.Contains("service") || processName.Contains("wizard") || processName.Contains("server") ||
                processName.Equals("vstest.executionengine.x86", StringComparison.InvariantCultureIgnoreCase) // Test Explorer Execution
                || processName.Contains("testhost") // Test Explorer running Dotnet.Core
                || processName.Equals("resharpertestrunner", StringComparison.OrdinalIgnoreCase) // Resharper test execution
                || processName.Equals("iisexpress", StringComparison.OrdinalIgnoreCase) // LicenseServer runs on IISExpress 
                || processName.Contains("fenmerio.review")              )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Static and public; _ReadSettings sets it before deserializing, and _LoadSettings does
        /// not refresh it.
        /// </summary>
        public static bool IsFenmerioNetwork = false;

        /// <summary>
        /// Copies selected fields from the file into this instance, passwords included.
        /// RequiresAuthentication is not copied.
        /// </summary>
        private void _LoadSettings()
        {
            // The singleton lock is held across all retries, including the 100 ms sleeps.
            lock (_singletonLock)
                for (var tries = 0; ; tries++)
                try
                {
                    // The inner catch logs every exception and rethrows it, so a missing file is
                    // logged as an error before the outer handler returns quietly.
                    using (new WaitCursor("_LoadSettings"))
                        try
                        {
                            CheckValidProcess();
                            string text = File.ReadAllText(SettingsFilePath);
                            var encoding = new UTF8Encoding();

                            var serializer = new XmlSerializer(typeof(DatabaseSettings));
                            var stream = new MemoryStream(encoding.GetBytes(text));
                            var tmp = serializer.Deserialize(stream) as DatabaseSettings;

                            ReaderServerInternetAddress = tmp.ReaderServerInternetAddress;
                            ReaderServerIntranetAddress = tmp.ReaderServerIntranetAddress;

                            ServerName = tmp.ServerName;
                            DatabaseName = tmp.DatabaseName;
                            Authentication = tmp.Authentication;
                            SQLUserName = tmp.SQLUserName;
                            SQLPassword = tmp.SQLPassword;
                            HISServerName = tmp.HISServerName;
                            HISDatabaseName = tmp.HISDatabaseName;
                            HISAuthentication = tmp.HISAuthentication;
                            TAUGServerName = tmp.TAUGServerName;
                            TAUGDatabaseName = tmp.TAUGDatabaseName;
                            // Copies through tmp's getter, which returns the stored address only
                            // when IsFenmerioNetwork is true; otherwise the production address is
                            // copied into the backing field.
                            FenmerioSalesServerAddress = tmp.FenmerioSalesServerAddress;
                            UseAlternateLicensePort = tmp.UseAlternateLicensePort;
                            HISSQLUserName = tmp.HISSQLUserName;
                            HISSQLPassword = tmp.HISSQLPassword;
                            PatientServicePort = tmp.PatientServicePort;
                            // The same fixed identity as in _ReadSettings, replacing whatever the
                            // file held.
                            DNSIdentity = "Fenmerio Sales";

                            IntranetSetupLocation = tmp.IntranetSetupLocation;
                            InternetSetupLocation = tmp.InternetSetupLocation;
                            OutsideAccessURL = tmp.OutsideAccessURL;
                            DomainAccessURL = tmp.DomainAccessURL;
                            SystemSenderName = tmp.SystemSenderName;
                            SystemSenderEmail = tmp.SystemSenderEmail;
                            EmailServerAddress = tmp.EmailServerAddress;
                            EmailServerPort = tmp.EmailServerPort;
                            RequiresSSL = tmp.RequiresSSL;
                            EmailServerUserName = tmp.EmailServerUserName;
                            EmailServerPassword = tmp.EmailServerPassword;
                            EmailServerRequiresAuthentication = tmp.EmailServerRequiresAuthentication;

                            MLServerName = tmp.MLServerName;
                            MLDatabaseName = tmp.MLDatabaseName;
                            MLUserName = tmp.MLUserName;
                            MLPassword = tmp.MLPassword;
                            MLAuthentication = tmp.MLAuthentication;

                            AgeInMonths = tmp.AgeInMonths;
                            SizeInMB = tmp.SizeInMB;
                            DumpFolder = tmp.DumpFolder;

                            // Decrypts the passwords just copied from the file.
                            _DecryptPasswords(this);

                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                            throw;
                        }
                    return;
                }
                catch (FileNotFoundException)
                {
                    // A missing file leaves every field of this instance unchanged.
                    return;
                }
                catch (IOException e)
                {
                    Thread.Sleep(100);
                    _logger.Error("Not getting access to the SettingsFile because it is used by another thread... happens i.e. when calling ConnectionsStringHelper", e);
                    // On a sharing conflict, retries on this thread up to 10 times in total,
                    // then rethrows.
                    if (tries >= 9)
                        throw;
                }
        }


        /// <summary>
        /// Between the encryption below and the reload in finally, this instance's password
        /// properties hold encrypted text, including for anyone reading Current.
        /// </summary>
        public void SaveSettings()
        {
            using (new WaitCursor("SaveSettings"))
            {
                try
                {
                    // An encryption failure is swallowed, and the password is written out as it
                    // was.
                    if (!String.IsNullOrEmpty(SQLPassword))
                    {
                        try
                        {
                            SQLPassword = Encryption.TripleDESEncrypt(SQLPassword, key, iv);
                        }
                        catch
                        {
                        }
                    }
                    if (!String.IsNullOrEmpty(HISSQLPassword))
                    {
                        try
                        {
                            HISSQLPassword = Encryption.TripleDESEncrypt(HISSQLPassword, key, iv);
                        }
                        catch
                        {
                        }
                    }
                    if (!String.IsNullOrEmpty(EmailServerPassword))
                    {
                        try
                        {
                            EmailServerPassword = Encryption.TripleDESEncrypt(EmailServerPassword, key, iv);
                        }
                        catch
                        {
                        }
                    }
                    if (!String.IsNullOrEmpty(MLPassword))
                    {
                        try
                        {
                            MLPassword = Encryption.TripleDESEncrypt(MLPassword, key, iv);
                        }
                        catch
                        {
                        }
                    }

                    // XmlSerializer writes every public read/write property: the get-only port and
                    // URL are skipped, and FenmerioSalesServerAddress is written through its
                    // getter, so off the network the production address is what gets saved.
                    var serializer = new XmlSerializer(typeof(DatabaseSettings));
                    var stream = new MemoryStream();
                    var writer = new XmlTextWriter(stream, Encoding.UTF8);
                    serializer.Serialize(writer, this);
                    stream = (MemoryStream)writer.BaseStream;
                    var encoding = new UTF8Encoding();
                    var bytes = new byte[stream.Length];
                    // GetBuffer returns the whole internal buffer, which can be longer than the
                    // data, so only stream.Length bytes are copied.
                    Buffer.BlockCopy(stream.GetBuffer(), 0, bytes, 0, (int)stream.Length);
                    var text = encoding.GetString(bytes);
                    // Removes NUL characters from both ends of the text, then replaces the whole
                    // file.
                    File.WriteAllText(SettingsFilePath, text.Trim('\0'));

                    // Handlers run inside the try, so an exception thrown by a handler is logged
                    // and rethrown, and the reload still runs.
                    if (SettingsSaved != null)
                        SettingsSaved();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    // The exception propagates only after finally has reloaded or decrypted the
                    // settings.
                    throw;
                }
                finally
                {
                    // Runs even when saving fails. It reloads the fields and the decrypted
                    // passwords from the file on disk, or without a file decrypts this instance's.
                    if (File.Exists(SettingsFilePath))
                    {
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
        /// From here on the properties are plain auto-properties: XmlSerializer fills them from the
        /// file, and DataMember marks them for data-contract serialization.
        /// </summary>
        [DataMember]
        public String ServerName { get; set; }

        [DataMember]
        public String DatabaseName { get; set; }

        [DataMember]
        public DatabaseAuthentication Authentication { get; set; }

        [DataMember]
        public String SQLUserName { get; set; }

        [DataMember]
        public String SQLPassword { get; set; }

        [DataMember]
        public String HISServerName { get; set; }

        [DataMember]
        public String HISDatabaseName { get; set; }

        [DataMember]
        public DatabaseAuthentication HISAuthentication { get; set; }

        [DataMember]
        public String HISSQLUserName { get; set; }

        [DataMember]
        public String HISSQLPassword { get; set; }

        [DataMember]
        public Int32 PatientServicePort { get; set; }

        [DataMember]
        public String DNSIdentity { get; set; }

        [DataMember]
        public String IntranetSetupLocation { get; set; }

        [DataMember]
        public String InternetSetupLocation { get; set; }

        [DataMember]
        public String OutsideAccessURL { get; set; }

        [DataMember]
        public String DomainAccessURL { get; set; }

        [DataMember]
        public String SystemSenderName { get; set; }

        [DataMember]
        public String SystemSenderEmail { get; set; }

        [DataMember]
        public String EmailServerAddress { get; set; }

        [DataMember]
        public Int32 EmailServerPort { get; set; }

        [DataMember]
        public Boolean RequiresSSL { get; set; }

        [DataMember]
        public Boolean RequiresAuthentication { get; set; }

        [DataMember]
        public String EmailServerUserName { get; set; }

        [DataMember]
        public String EmailServerPassword { get; set; }

        [DataMember]
        public bool EmailServerRequiresAuthentication { get; set; }

        [DataMember]
        public string MLServerName { get; set; }
        [DataMember]
        public string MLDatabaseName { get; set; }
        [DataMember]
        public DatabaseAuthentication MLAuthentication { get; set; }
        [DataMember]
        public string MLUserName { get; set; }
        [DataMember]
        public string MLPassword { get; set; }

        [DataMember]
        public String ReaderServerInternetAddress { get; set; }
        [DataMember]
        public String ReaderServerIntranetAddress { get; set; }

        [DataMember]
        public String TAUGServerName { get; set; }

        /// <summary>
        /// Has no DataMember, so data-contract serialization leaves it out, while the XmlSerializer
        /// used for the settings file still reads and writes it as a public property.
        /// </summary>
        public String TAUGDatabaseName { get; set; }

        [DataMember]
        public int AgeInMonths { get; set; }

        [DataMember]
        public int SizeInMB { get; set; }

        [DataMember]
        public String DumpFolder { get; set; }


        /// <summary>
        /// Off the Fenmerio network, the stored address is ignored and the production server is
        /// returned.
        /// </summary>
        [DataMember]
        public string FenmerioSalesServerAddress
        {
            get
            {
                if ( IsFenmerioNetwork )
                    return _fenmerioSalesServerAddress;

                return LicenseServerHelper.ProductionSalesServer;
            }

            set { _fenmerioSalesServerAddress = value; }
        }

        /// <summary>
        /// A null value counts as false in FenmerioSalesServerPort and FenmerioSalesServerUrl.
        /// </summary>
        [DataMember]
        public bool? UseAlternateLicensePort { get; set; }

        public int FenmerioSalesServerPort
        {
            get
            {
                // True gives 443; false or null gives 22000.
                return UseAlternateLicensePort.GetValueOrDefault() ? 443 : 22000;
            }
        }

        public String FenmerioSalesServerUrl
        {
            get
            {
                return String.Format("{0}://{1}/{2}", UseAlternateLicensePort.GetValueOrDefault() ? "https" : "net.tcp", FenmerioSalesServerAddress, "LicenseService");
            }
        }
    }
    
}
