/*
 * Triple DES encryption and decryption of byte arrays, with string wrappers that encode plaintext
 * as UTF-8 and ciphertext as Base64. The caller supplies the key and IV. CreateEncryptor and
 * CreateDecryptor use the provider's default mode and padding, so the matching Encrypt and Decrypt
 * overloads round-trip data given the same key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Toolbox.Utils
{
    public class Encryption
    {
        // ECG converter 3 and Viewer use Triple DES Encryption, 
        // According to
        // http://msdn.microsoft.com/en-us/library/system.security.cryptography.tripledescryptoserviceprovider.aspx
        //
        // This file is linked between 2 projects (Viewer and ECG Converter) via the same path.
        // Changing this file must be done in both places

        public static string TripleDESEncrypt(string decrypted, byte[] key, byte[] iv)
        {
            var UE = new UTF8Encoding();
            var decryptedBytes = UE.GetBytes(decrypted);
            byte[] encryptedBytes = TripleDESEncrypt(decryptedBytes, key, iv);
            // Base64 turns the arbitrary cipher bytes into text; TripleDESDecrypt(string, ...)
            // reverses this before decrypting.
            return Convert.ToBase64String(encryptedBytes);
        }
        public static byte[] TripleDESEncrypt(byte[] decrypte, byte[] key, byte[] iv)
        {
            var desCrypto = new TripleDESCryptoServiceProvider();
            var memoryStream = new MemoryStream();
            var cryptoStream = new CryptoStream(memoryStream, desCrypto.CreateEncryptor(key, iv),
                                                CryptoStreamMode.Write);
            cryptoStream.Write(decrypte, 0, decrypte.Length);
            // FlushFinalBlock emits the padded last block. With the default padding the output is
            // always a multiple of 8 bytes: 5 plaintext bytes give 8, and 8 give 16.
            cryptoStream.FlushFinalBlock();
            var encryptedBytes = new byte[memoryStream.Length];
            // The stream must be rewound to read back what the CryptoStream wrote into it.
            memoryStream.Position = 0;
            memoryStream.Read(encryptedBytes, 0, encryptedBytes.Length);
            return encryptedBytes;
        }
        public static string TripleDESDecrypt(string encrypted, byte[] key, byte[] iv)
        {
            var UE = new UTF8Encoding();
            var encryptedBytes = Convert.FromBase64String(encrypted);
            byte[] decrtypedBytes = TripleDESDecrypt(encryptedBytes, key, iv);
            // new char[1] holds a single '\0', so Trim strips leading and trailing NUL characters
            // from the decoded text.
            return UE.GetString(decrtypedBytes).Trim(new char[1]); // removes junk
        }
        public static byte[] TripleDESDecrypt(byte[] encrypted, byte[] key, byte[] iv)
        {
            var desCrypto = new TripleDESCryptoServiceProvider();
            var memoryStream = new MemoryStream(encrypted);
            var cryptoStream = new CryptoStream(memoryStream, desCrypto.CreateDecryptor(key, iv),
                                                CryptoStreamMode.Read);
            // The plaintext never exceeds the ciphertext length, so this buffer is large enough.
            // It is then shrunk to the bytes actually produced; for example, 16 cipher bytes
            // holding 5 plaintext bytes leave total at 5.
            var decryptedBytes = new byte[encrypted.Length];
            int total = 0, read;
            // Read can return fewer bytes than requested, so the loop repeats until it returns 0.
            while ((read = cryptoStream.Read(decryptedBytes, total, decryptedBytes.Length - total)) > 0)
                total += read;
            Array.Resize(ref decryptedBytes, total);
            return decryptedBytes;
        }
        private static byte[] Transform(byte[] input, ICryptoTransform cryptoTransform)
        {
            // create the necessary streams
            var memoryStream = new MemoryStream();
            var cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);

            // transform the bytes as requested
            cryptoStream.Write(input, 0, input.Length);
            cryptoStream.Flush();
            memoryStream.Position = 0;
            // Read the memory stream and convert it back into byte array
            var result = new byte[memoryStream.Length];
            memoryStream.Read(result, 0, result.Length);

            // close both streams
            cryptoStream.Close();
            memoryStream.Close();

            // return result
            return result;
        }
    }
}
