/*
 * Checks a licence signature against this machine's hardware. For each hardware string from
 * IHardwareStream, the licence text is encrypted with a Rijndael key and IV derived from that
 * string, and the ciphertext is hashed with SHA-1. That hash is then checked against the given
 * signature with an RSA public key held in a resource. A signature passes if any hardware string
 * gives a match, so a licence keeps working as long as at least one of the machine's signature
 * strings still matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using log4net;
using System.IO;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Проверяет подпись лицензи
    /// </summary>
    public class VerifySign
    {
        private static ILog _logger = LogManager.GetLogger(typeof(VerifySign));
        /// <summary>
        /// _hw supplies the hardware strings; the second constructor lets a caller pass its own
        /// IHardwareStream.
        /// </summary>
        private IHardwareStream _hw;
        /// <summary>
        /// The salt is fixed, so the same hardware string always derives the same key and IV, which
        /// keeps the computed bytes the same across runs.
        /// </summary>
        private byte[] _salt = new byte[] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };


        public VerifySign()
        {
            _hw = new HardwareStream();
        }
        public VerifySign(IHardwareStream hw)
        {
            _hw = hw;
        }

        public bool CheckTextSignature(string text, byte[] signature, bool isDeskTop)
        {
            // A null or empty signature fails at once, before any hardware or key is read.
            if (signature == null || signature.Length == 0)
            {
                return false;
            }
            List<string> mediumCodes;
            // Callers that are not desktop try the cheaper simple signatures first (MAC only, when
            // any MAC exists); if those fail, and always for desktop callers, the full signatures
            // are tried.
            if (!isDeskTop)
            {
                mediumCodes = _hw.GetHardwareStreamArray(true);
                foreach (var mc in mediumCodes)
                {
                    byte[] calculated = _EntangleTextWithHardware(text, mc);
                    if (_VerifySignature(signature, calculated))
                    {
                        return true;
                    }
                }
            }
            // Если клиенская машина не прошла простую проверку MAC адресса то проводим освнную проверку проверку
            mediumCodes = _hw.GetHardwareStreamArray(false);
            foreach (var mc in mediumCodes)
            {
                byte[] calculated = _EntangleTextWithHardware(text, mc);
                if (_VerifySignature(signature, calculated))
                {
                    return true;
                }
            }
            // Only the first full signature is logged.
            _logger.Warn(string.Format("Invalid hardware key: {0}", mediumCodes.First()));
            return false;
        }

        public bool CheckTextStringSignature(string text, string signature, bool suppressTracing = false)
        {
            byte[] data = Convert.FromBase64String(signature);
            // The third parameter is passed as isDeskTop, so suppressTracing = true takes the
            // desktop path, which skips the simple check.
            return CheckTextSignature(text, data, suppressTracing);
        }

        private byte[] _EntangleTextWithHardware(string text, string hw)
        {
            var rm = new RijndaelManaged();
            // Key and IV are the first and next 16 bytes of one PBKDF2 stream, so they differ from
            // each other but both depend only on hw and the salt.
            var pdb = new Rfc2898DeriveBytes(hw,_salt);
            rm.Key = pdb.GetBytes(16);
            rm.IV = pdb.GetBytes(16);
            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, rm.CreateEncryptor(), CryptoStreamMode.Write);
            var sw = new StreamWriter(cs);
            sw.Write(text);
            sw.Flush();
            // Closing the CryptoStream writes the final padded block, so reading ms before this
            // point would miss it; the StreamWriter encodes the text as UTF-8.
            cs.Close();
            byte[] calculated = ms.ToArray();
            return calculated;
        }


        private bool _VerifySignature(byte[] sign, byte[] calculated)
        {
            var sha = new SHA1Managed();

            // The RSA signature has to cover the SHA-1 hash of the ciphertext, not of the plain
            // text.
            byte[] hash = sha.ComputeHash(calculated);
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();

            // Without the public key nothing can be verified, so the signature is refused.
            byte[] key = null;
            // A missing manifest resource is caught so that it leads to the same refusal as an
            // empty key.
            try
            {
                key = License.Resource._public;
            }
            catch (System.Resources.MissingManifestResourceException)
            {
            }
            if (key == null || key.Length == 0)
            {
                _logger.Error("The public key (resource _public) is missing: the licence signature cannot be verified and is refused.");
                return false;
            }
            // The key bytes are decoded in the system default code page as XML text and then
            // loaded into RSA.
            string publicKey = Encoding.Default.GetString(key);
            RSA.FromXmlString(publicKey);
            // VerifyHash returns false on a mismatch, so a wrong signature ends with false rather
            // than an exception.
            return RSA.VerifyHash(hash, "SHA1", sign);
        }
    }

}
