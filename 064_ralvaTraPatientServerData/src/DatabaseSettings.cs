/*
 * Holds the server configuration and stores it as XML in the file at SettingsFilePath. That covers
 * the main, HIS, ML and TAUG databases, mail, access URLs, the license sales server and dump
 * limits. Current reads the file once into a shared instance that other code, such as
 * ConnectionStringHelper, reads from; ReloadSettings refreshes an instance in place and
 * SaveSettings writes one back. Passwords are TripleDES-encrypted in the file and decrypted on
 * every load, so loaded instances hold plain text. A fixed DNS identity overrides the file's value
 * on every load.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Toolbox.Utils.UITools;
using Toolbox.Utils;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Serialization;
using ralvaTra.Patient.Data;
using System.Xml;
using Toolbox.Utils.Enterprise;
using System.Threading;
using log4net;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Server.Data
{
    /// <summary>
    /// Windows selects integrated security in the connection string builders; SQLServer selects the
    /// stored user name and password.
    /// </summary>
    public enum DatabaseAuthentication
    {
        Windows,
        SQLServer
    }

    /// <summary>
    /// The file is written and read with XmlSerializer, which ignores [DataContract]/[DataMember].
    /// It stores every public read/write property, so TAUGDatabaseName is saved even without
    /// [DataMember], while the get-only port and URL properties are not.
    /// </summary>
    [DataContract]
    public sealed class DatabaseSettings
    {
        [DataMember]
        public string ServerName
        {
            get;
            set;
        }

        [DataMember]
        public string DatabaseName
        {
            get;
            set;
        }

        [DataMember]
        public DatabaseAuthentication Authentication
        {
            get;
            set;
        }

        [DataMember]
        public string SQLUserName
        {
            get;
            set;
        }

        /// <summary>
        /// Plain text after a load, but holds the encrypted form while SaveSettings serializes. The
        /// same holds for HISSQLPassword, MLPassword and EmailServerPassword.
        /// </summary>
        [DataMember]
        public string SQLPassword
        {
            get;
            set;
        }

        #region HIS DB
        [DataMember]
        public string HISServerName
        {
            get;
            set;
        }

        [DataMember]
        public string HISDatabaseName
        {
            get;
            set;
        }

        [DataMember]
        public DatabaseAuthentication HISAuthentication
        {
            get;
            set;
        }

        [DataMember]
        public string HISSQLUserName
        {
            get;
            set;
        }

        [DataMember]
        public string HISSQLPassword
        {
            get;
            set;
        }

        #endregion

        [DataMember]
        public int PatientServicePort
        {
            get;
            set;
        }

        /// <summary>
        /// Every load replaces the file's value with a fixed string, so a value set here lasts only
        /// until the next read or reload, although it is still written on save.
        /// </summary>
        [DataMember]
        public string DNSIdentity
        {
            get;
            set;
        }

        [DataMember]
        public string IntranetSetupLocation
        {
            get;
            set;
        }

        [DataMember]
        public string InternetSetupLocation
        {
            get;
            set;
        }

        [DataMember]
        public string OutsideAccessURL
        {
            get;
            set;
        }

        [DataMember]
        public string DomainAccessURL
        {
            get;
            set;
        }

        [DataMember]
        public string SystemSenderName
        {
            get;
            set;
        }

        [DataMember]
        public string SystemSenderEmail
        {
            get;
            set;
        }

        [DataMember]
        public string EmailServerAddress
        {
            get;
            set;
        }

        [DataMember]
        public int EmailServerPort
        {
            get;
            set;
        }

        [DataMember]
        public bool RequiresSSL
        {
            get;
            set;
        }

        [DataMember]
        public bool RequiresAuthentication
        {
            get;
            set;
        }

        [DataMember]
        public string EmailServerUserName
        {
            get;
            set;
        }

        [DataMember]
        public string EmailServerPassword
        {
            get;
            set;
        }

        [DataMember]
        public bool EmailServerRequiresAuthentication
        {
            get;
            set;
        }

        [DataMember]
        public string MLServerName
        {
            get;
            set;
        }

        [DataMember]
        public string MLDatabaseName
        {
            get;
            set;
        }

        [DataMember]
        public DatabaseAuthentication MLAuthentication
        {
            get;
            set;
        }

        [DataMember]
        public string MLUserName
        {
            get;
            set;
        }

        [DataMember]
        public string MLPassword
        {
            get;
            set;
        }

        [DataMember]
        public string ReaderServerInternetAddress
        {
            get;
            set;
        }

        [DataMember]
        public string ReaderServerIntranetAddress
        {
            get;
            set;
        }


        [DataMember]
        public string TAUGServerName
        {
            get;
            set;
        }

        public string TAUGDatabaseName
        {
            get;
            set;
        }


        [DataMember]
        public int AgeInMonths
        {
            get;
            set;
        }

        [DataMember]
        public int SizeInMB
        {
            get;
            set;
        }

        [DataMember]
        public string DumpFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Backing field for the sales server address; null or empty means the built-in default
        /// applies.
        /// </summary>
        string _fenmerioSalesServerAddress;

        [DataMember]
        public string FenmerioSalesServerAddress
        {
            get
            {
                // Reading the property writes the default into the field, so once read it never
                // returns empty. The copy made in _LoadSettings therefore also carries the default
                // into the file on the next save.
                if (string.IsNullOrEmpty(_fenmerioSalesServerAddress))
                {
                    _fenmerioSalesServerAddress = "sales.fenmerio.example";
                }
                return _fenmerioSalesServerAddress;
            }
            set { _fenmerioSalesServerAddress = value; }
        }

        [DataMember]
        public bool? UseAlternateLicensePort
        {
            get;
            set;
        }

        public int FenmerioSalesServerPort
        {
            get
            {
                // True gives 443; false or null (not present in the file) gives 22000.
                if (UseAlternateLicensePort.GetValueOrDefault())
                    return 443;
                else
                    return 22000;
            }
        }

        public string FenmerioSalesServerUrl
        {
            get
            {
                string proto = "net.tcp";
                if (UseAlternateLicensePort.GetValueOrDefault())
                    proto = "https";

                return string.Format("{0}://{1}/{2}", proto, FenmerioSalesServerAddress, "LicenseService");
            }
        }

        #region Writing / Reading settings

        /// <summary>
        /// Guards creation of the shared instance and every in-place reload, so a reader of Current
        /// waits while a reload, including its retry sleeps, is running.
        /// </summary>
        static readonly object _singletonLock = new object();
        static DatabaseSettings _current;

        private const string SettingsFileName = "Patient.Server.Config.Settings.xml";

        /// <summary>
        /// Resolved once when the type initializes; every read, reload, save and delete uses this
        /// one path.
        /// </summary>
        static readonly string SettingsFilePath = Path.Combine(CommonPaths.CommonAppData, SettingsFileName);

        private static ILog _logger = LogManager.GetLogger(typeof(DatabaseSettings));

        #region Security settings

        /// <summary>
        /// The same IV and key serve every encrypt in SaveSettings and every decrypt in
        /// _DecryptPasswords, so a saved file can only be read back with these exact arrays.
        /// </summary>
        private static readonly byte[] iv = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
        private static readonly byte[] key = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 }; //Must be 24 chars for 192 bit key

        #endregion

        /// <summary>
        /// Loads once, then returns the same instance to all callers. Nothing here clears _current,
        /// so file changes reach it only through ReloadSettings on that instance. A missing file
        /// caches an empty instance.
        /// </summary>
        public static DatabaseSettings Current
        {
            get
            {
                lock (_singletonLock)
                {
                    if (_current == null)
                    {
                        _current = _ReadSettings();
                    }
                    return DatabaseSettings._current;
                }
            }
        }

        /// <summary>
        /// Makes up to 10 attempts. A missing file returns default settings; an IOException (file
        /// busy) waits 100 ms and retries. Any other failure, such as malformed XML, deletes the
        /// file and rethrows. Ten busy attempts end in a plain Exception.
        /// </summary>
        static DatabaseSettings _ReadSettings()
        {
            using (new WaitCursor(false))
            {
                int retries = 0;
                do
                {
                    try
                    {
                        var xml = File.ReadAllText(SettingsFilePath);
                        var encoding = new UTF8Encoding();
                        var ser = new XmlSerializer(typeof(DatabaseSettings));

                        var strm = new MemoryStream(encoding.GetBytes(xml));
                        // DTD processing is prohibited and no XmlResolver is set, so the document
                        // cannot pull in external entities or resources.
                        var tmp = ser.Deserialize(XmlReader.Create(strm, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })) as DatabaseSettings;

                        _DecryptPasswords(tmp);
                        tmp.DNSIdentity = "Fenmerio Sales";

                        return tmp;
                    }
                    catch (FileNotFoundException fe)
                    {
                        _logger.Info("Settings File Does not exists: ", fe);
                        return new DatabaseSettings();
                    }
                    catch (IOException ioe)
                    {
                        _logger.Info("Not getting access to the SettingsFile because it is used by another thread... happens i.e. when calling ConnectionsStringHelper", ioe);
                        Thread.Sleep(100);
                    }
                    catch (Exception e)
                    {
                        _logger.Info(e);
                        // After the delete, the next read finds no file and falls back to default
                        // settings instead of failing again.
                        File.Delete(SettingsFilePath);
                        throw;
                    }
                    finally { retries++; }
                } while (retries < 10);

                _logger.Info("Unable to open settings file");
                throw new Exception("Unable to open settings file");
            }

        }

        /// <summary>
        /// Each non-empty password is handled on its own. If one fails, the error is logged, that
        /// password keeps its stored encrypted text, and the rest are still processed.
        /// </summary>
        static void _DecryptPasswords(DatabaseSettings settings)
        {
            if (!string.IsNullOrEmpty(settings.SQLPassword))
            {
                try
                {
                    settings.SQLPassword = Toolbox.Utils.Encryption.TripleDESDecrypt(settings.SQLPassword, key, iv);
                }
                catch (Exception e) { _logger.Error("Unable to decrypt patman sql password: ", e); }
            }

            if (!string.IsNullOrEmpty(settings.HISSQLPassword))
            {
                try
                {
                    settings.HISSQLPassword = Toolbox.Utils.Encryption.TripleDESDecrypt(settings.HISSQLPassword, key, iv);
                }
                catch (Exception e) { _logger.Error("Unable to decrypt his sql password: ", e); }
            }

            if (!string.IsNullOrEmpty(settings.MLPassword))
            {
                try
                {
                    settings.MLPassword = Toolbox.Utils.Encryption.TripleDESDecrypt(settings.MLPassword, key, iv);
                }
                catch (Exception e) { _logger.Error("Unable to decrypt his sql password: ", e); }
            }

            if (!string.IsNullOrEmpty(settings.EmailServerPassword))
            {
                try
                {
                    settings.EmailServerPassword = Toolbox.Utils.Encryption.TripleDESDecrypt(settings.EmailServerPassword, key, iv);
                }
                catch (Exception e) { _logger.Error("Unable to decrypt email server password: ", e); }
            }
        }

        public DatabaseSettings()
        {

        }

        /// <summary>
        /// Sets only the main server and database; nothing is read from or written to the file.
        /// </summary>
        public DatabaseSettings(string serverName, string databaseName)
        {
            ServerName = serverName;
            DatabaseName = databaseName;
        }

        /// <summary>
        /// Refreshes this instance in place rather than replacing it, so holders of Current see new
        /// values. Strings cached in ConnectionStringHelper stay as they were until its Reset runs.
        /// </summary>
        public void ReloadSettings()
        {
            _LoadSettings();
        }

        /// <summary>
        /// tries counts busy-file retries. Each IOException sleeps 100 ms and recurses with tries +
        /// 1 under the re-entrant _singletonLock; after the last attempt it logs and returns,
        /// keeping old values. A missing file is ignored and keeps current values; any other
        /// failure deletes the file and rethrows.
        /// </summary>
        void _LoadSettings(int tries = 0)
        {
            lock (_singletonLock)
            {
                try
                {
                    using (new WaitCursor(false))
                    {
                        try
                        {
                            var xml = File.ReadAllText(SettingsFilePath);
                            var encoding = new UTF8Encoding();
                            var ser = new XmlSerializer(typeof(DatabaseSettings));

                            var strm = new MemoryStream(encoding.GetBytes(xml));
                            var tmp = ser.Deserialize(XmlReader.Create(strm, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })) as DatabaseSettings;

                            // Values are copied one by one instead of swapping the object, so
                            // existing references stay valid. A property added to the class must
                            // also be added to this list, or a reload keeps its old value.
                            this.ReaderServerInternetAddress = tmp.ReaderServerInternetAddress;
                            this.ReaderServerIntranetAddress = tmp.ReaderServerIntranetAddress;
                            ServerName = tmp.ServerName;
                            DatabaseName = tmp.DatabaseName;
                            Authentication = tmp.Authentication;
                            SQLUserName = tmp.SQLUserName;
                            HISServerName = tmp.HISServerName;
                            HISDatabaseName = tmp.HISDatabaseName;
                            HISAuthentication = tmp.HISAuthentication;
                            TAUGServerName = tmp.TAUGServerName;
                            TAUGDatabaseName = tmp.TAUGDatabaseName;
                            FenmerioSalesServerAddress = tmp.FenmerioSalesServerAddress;
                            UseAlternateLicensePort = tmp.UseAlternateLicensePort;
                            HISSQLUserName = tmp.HISSQLUserName;
                            PatientServicePort = tmp.PatientServicePort;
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
                            EmailServerRequiresAuthentication = tmp.EmailServerRequiresAuthentication;
                            MLServerName = tmp.MLServerName;
                            MLDatabaseName = tmp.MLDatabaseName;
                            MLUserName = tmp.MLUserName;
                            MLAuthentication = tmp. MLAuthentication;
                            AgeInMonths = tmp.AgeInMonths;
                            SizeInMB = tmp.SizeInMB;
                            DumpFolder = tmp.DumpFolder;
                            RequiresAuthentication = tmp.RequiresAuthentication;
                            // Passwords are copied still encrypted and decrypted together by
                            // _DecryptPasswords(this) afterwards.
                            SQLPassword = tmp.SQLPassword;
                            HISSQLPassword = tmp.HISSQLPassword;
                            MLPassword = tmp.MLPassword;
                            EmailServerPassword = tmp.EmailServerPassword;

                            _DecryptPasswords(this);
                        }
                        catch (Exception ex)
                        {
                            // Logs every failure, busy-file ones included, then rethrows so the
                            // outer handlers choose by exception type.
                            _logger.Error(ex);
                            throw ex;
                        }
                    }
                }
                catch (FileNotFoundException fe)
                {
                   
                }
                catch (IOException ioe)
                {
                    Thread.Sleep(100);
                    _logger.Error("Not getting access to the SettingsFile because it is used by another thread... happens i.e. when calling ConnectionsStringHelper", ioe);

                    // tries runs 0 to 9: the first call plus nine retries, about 1 second of
                    // sleeping before giving up.
                    if (tries < 9)
                        _LoadSettings(tries + 1);
                    else
                        _logger.Error("Unable to open settings file");
                }
                catch (Exception e)
                {
                    File.Delete(SettingsFilePath);
                    throw e;                    
                }
            }
        }

        /// <summary>
        /// Encrypts the passwords in place, serializes this instance, writes the file and raises
        /// SettingsSaved. The final reload turns the passwords back into plain text. It runs even
        /// when the save fails, so the in-memory values are then replaced by what the file still
        /// holds.
        /// </summary>
        public void SaveSettings()
        {
            using (new WaitCursor(false))
            {
                try
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(SQLPassword))
                        {
                            try { SQLPassword = Toolbox.Utils.Encryption.TripleDESEncrypt(SQLPassword, key, iv); }
                            catch { }
                        }

                        if (!string.IsNullOrEmpty(HISSQLPassword))
                        {
                            try { HISSQLPassword = Toolbox.Utils.Encryption.TripleDESEncrypt(HISSQLPassword, key, iv); }
                            catch { }
                        }


                        if (!string.IsNullOrEmpty(EmailServerPassword))
                        {
                            try { EmailServerPassword = Toolbox.Utils.Encryption.TripleDESEncrypt(EmailServerPassword, key, iv); }
                            catch { }
                        }

                        if (!string.IsNullOrEmpty(MLPassword))
                        {
                            try { MLPassword = Toolbox.Utils.Encryption.TripleDESEncrypt(MLPassword, key, iv); }
                            catch { }
                        }

                        var ser = new XmlSerializer(typeof(DatabaseSettings));
                        var ms = new MemoryStream();

                        var xw = new XmlTextWriter(ms, System.Text.Encoding.UTF8);
                        ser.Serialize(xw, this);
                        ms = (MemoryStream)xw.BaseStream;
                        var encoding = new UTF8Encoding();

                        byte[] tmp = new byte[ms.Length];
                        var tmpstrm = ms.GetBuffer();

                        // Copies only ms.Length bytes, because GetBuffer returns the whole
                        // underlying buffer, which can be longer than the written data.
                        System.Buffer.BlockCopy(tmpstrm, 0, tmp, 0, (int)ms.Length);
                        var res = encoding.GetString(tmp);

                        File.WriteAllText(SettingsFilePath, res.Trim(new char[] { (char)0 }));

                        // Raised before the reload in finally, so handlers see this instance with
                        // its passwords still encrypted.
                        if (this.SettingsSaved != null)
                            this.SettingsSaved();
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                        throw e;
                    }
                }
                finally
                {
                    _LoadSettings();
                }
            }
        }

        #endregion

        #region Application Events

        /// <summary>
        /// Raised by SaveSettings only after the file has been written.
        /// </summary>
        public event Action SettingsSaved;
        #endregion

    }

}
