/*
 * Holds four data-contract fields (an access code, two reader server addresses and a timestamp)
 * and turns the whole object into an encrypted byte payload or back. EncryptFile serializes this
 * instance, reads the bytes as UTF-8 text and passes that text to the TripleDES helper with the
 * class key and IV. DecryptFile reads a file as UTF-8 text, decrypts it with the same key and IV,
 * and deserializes the result. Encrypt and Decrypt apply the same key pair to any string, so a
 * string encrypted by one is reversed by the other.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Toolbox.Utils;
namespace ralvaTra.Patient.Data
{
    [DataContract]
    public class ClickOnceExamData
    {
        /// <summary>
        /// _iv and _key are shared by every method here, so changing either one means payloads
        /// written earlier can no longer be decrypted by this class.
        /// </summary>
        private static byte[] _iv = Encoding.UTF8.GetBytes("IV_PLACE");
        private static byte[] _key = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_24_CHARS");
        
        /// <summary>
        /// Only fields marked [DataMember] go through serialization, so a new field without the
        /// attribute is left out of the encrypted payload.
        /// </summary>
        [DataMember]
        private string _accessCode;
        [DataMember]
        private string _readerServerInternet;
        [DataMember]
        private string _readerServerIntranet;
        [DataMember]
        private DateTime _timeStamp;

        public ClickOnceExamData()
        {
        }

        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }
        public string ReaderServerInternet
        {
            get { return _readerServerInternet; }
            set { _readerServerInternet = value; }
        }
        public string ReaderServerIntranet
        {
            get { return _readerServerIntranet; }
            set { _readerServerIntranet = value; }
        }
        public string AccessCode
        {
            get { return _accessCode; }
            set { _accessCode = value; }
        }

        public byte[] EncryptFile()
        {
            var data = Tools.DataContractSerialize<ClickOnceExamData>(this);
            var sb = new StringBuilder();
            // The serialized bytes are turned into UTF-8 text because the encryption helper takes
            // a string; DecryptFile re-encodes the decrypted text as UTF-8 before deserializing,
            // which mirrors this step.
            sb.Append(Encoding.UTF8.GetChars(data));
            var res = Encryption.TripleDESEncrypt(sb.ToString(), _key, _iv);
            // The encrypted string is returned as UTF-8 bytes, the same form that
            // _GetEncryptedFileContents decodes back to a string when the file is read.
            return Encoding.UTF8.GetBytes(res);
        }

        public static string Encrypt(string data)
        {
            return Encryption.TripleDESEncrypt(data, _key, _iv);
        }

        public static ClickOnceExamData DecryptFile(string path)
        {
            var data = Encryption.TripleDESDecrypt(_GetEncryptedFileContents(path), _key, _iv);
            return Tools.DataContractDeserialize<ClickOnceExamData>(Encoding.UTF8.GetBytes(data));
        }

        public static string Decrypt(string data)
        {
            return Encryption.TripleDESDecrypt(data, _key, _iv);
        }

        private static String _GetEncryptedFileContents(String path)
        {
            using (FileStream fsCryptoFile = File.OpenRead(path))
            {
                // The whole file is read into one array sized from Length, and cnt tracks the
                // write offset as chunks of up to 1024 bytes arrive; for example, a 2500-byte file
                // is copied as 1024, 1024 and 452 bytes.
                var bytes = new byte[fsCryptoFile.Length];
                var buffer = new byte[1024];
                int cnt = 0;
                int bytesRead = 0;
                while ((bytesRead = fsCryptoFile.Read(buffer, 0, 1024)) > 0)
                {
                    Buffer.BlockCopy(buffer, 0, bytes, cnt, bytesRead);
                    cnt += bytesRead;
                }

                return Encoding.UTF8.GetString(bytes);
            }
        }
    }
}
