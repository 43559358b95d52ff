/*
 * Finds, installs and moves a certificate in the local machine certificate store. The constructor
 * looks up an already installed certificate and keeps the first match in _installed.
 * AddCertificateToMyStore replaces it with a newly imported certificate and opens its private key
 * file to authenticated users, and MoveToTempStore shifts it into a store named tempstore. The
 * reading methods all work on _installed, and all but GetSubjectFromLoadedCertificate dereference
 * it directly, so they need IsCertificateInstalled to be true first.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using log4net;
using Toolbox.Utils;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ralvaTra.Patient.Data.License
{
    public class CertificateLogic
    {
        /// <summary>
        /// Null until a certificate is found by the constructor or added; it is the single instance
        /// every accessor reads.
        /// </summary>
        private X509Certificate2 _installed;

        public CertificateLogic()
        {
            _CheckCertificate();
        }

        public void AddCertificateToMyStore(byte[] cert)
        {
            X509Store personalCertStore = null;
            try
            {
                // MachineKeySet with PersistKeySet keeps the private key in the machine key store
                // after import, which lets _AddAccessToCertificate find the key file below.
                // _installed is assigned before the store is opened, so it holds the new
                // certificate even if adding it to the store then fails.
                _installed = new X509Certificate2(cert,
                                                  "", //no password inserted claiming the low trust
                                                  X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                personalCertStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                personalCertStore.Open(OpenFlags.ReadWrite);
                personalCertStore.Add(_installed);
                // Grants Authenticated Users read and execute rights on the private key file.
                _AddAccessToCertificate(_installed);
            }
            finally
            {
                if (personalCertStore != null)
                {
                    personalCertStore.Close();
                }
            }
        }

        private static void _AddAccessToCertificate(X509Certificate2 cert)
        {
            // Only a CSP-backed RSA key is handled; for any other key type the cast gives null and
            // no permission changes.
            var rsa = cert.PrivateKey as RSACryptoServiceProvider;
            if (rsa != null)
            {
                // The unique container name is also the name of the key file on disk.
                string keyFilePath = _FindKeyLocation(rsa.CspKeyContainerInfo.UniqueKeyContainerName);
                string fullpath = Path.Combine(keyFilePath, rsa.CspKeyContainerInfo.UniqueKeyContainerName);
                var fileInfo = new FileInfo(fullpath);
                FileSecurity fileSecurity = fileInfo.GetAccessControl();
                var account = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(account,
                                                                     FileSystemRights.ReadAndExecute,
                                                                     AccessControlType.Allow));
                fileInfo.SetAccessControl(fileSecurity);
            }
        }

        /// <summary>
        /// Searches the machine key folder under common application data first, then each subfolder
        /// of the current user's RSA folder under application data, and returns the first folder
        /// holding a file with that name.
        /// </summary>
        private static string _FindKeyLocation(string keyFileName)
        {
            // check all users
            string allUsersProfilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                      @"Microsoft\Crypto\RSA\MachineKeys");
            string[] files = Directory.GetFiles(allUsersProfilePath, keyFileName);
            if (files.Length > 0)
                return allUsersProfilePath;

            // check current user
            string[] keypaths = Directory.GetDirectories(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                             @"Microsoft\Crypto\RSA\"));
            if (keypaths.Length > 0)
            {
                foreach (string path in keypaths)
                {
                    files = Directory.GetFiles(path, keyFileName);
                    if (files.Length > 0)
                        return path;
                }
            }

            return "Private key exists but is not accessible";
        }

        public bool IsCertificateInstalled()
        {
            return _installed != null;
        }

        public string CustomerName()
        {
            return _installed.GetNameInfo(X509NameType.SimpleName, false);
        }

        public string Subject()
        {
            return _installed.Subject;
        }

        public string ExpiryDate()
        {
            return _installed.GetExpirationDateString();
        }

        public string CertificateHash()
        {
            return _installed.Thumbprint;
        }

        public DateTime EffectiveDate()
        {
            // GetEffectiveDateString formats NotBefore in local time, so the parsed result is a
            // local DateTime.
            return DateTime.Parse(_installed.GetEffectiveDateString());
        }

        private void _CheckCertificate()
        {
            X509Certificate2Collection certificates = LicenseServerHelper.FindFenmerioSalesCertificate();
            if (certificates.Count > 0)
            {
                _installed = certificates[0];
            }
        }

        public void MoveToTempStore()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            X509Store tempStore = new X509Store("tempstore", StoreLocation.LocalMachine);
            tempStore.Open(OpenFlags.ReadWrite);
            try
            {
                // Adding to the temporary store before removing from the personal store means a
                // failed add leaves the certificate where it was. _installed is not cleared, so
                // IsCertificateInstalled stays true for this instance.
                tempStore.Add(_installed);
                store.Remove(_installed);
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                }
                if (tempStore != null)
                {
                    tempStore.Close();
                }
            }
        }


        public string GetSubjectFromLoadedCertificate()
        {
            // Unlike the other accessors, this returns null when no certificate is loaded.
            return _installed?.Subject;
        }
    }
}
