/*
 * Wraps one AES instance set to CBC mode, 128-bit blocks and zero padding, using the given IV and
 * key. Encrypt and Decrypt each run their whole input through a CryptoStream, using transforms
 * created once in the constructor.
 */
using System.Security.Cryptography;
using System.IO;

namespace SelraLor
{
    public class StratusCryptoHelper
    {
        private Aes _aesAlg;
        private ICryptoTransform _encryptor;
        private ICryptoTransform _decryptor;

        public StratusCryptoHelper(byte[] crypto_iv, byte[] crypto_key)
        {
            _aesAlg = Aes.Create();
            _aesAlg.Mode = CipherMode.CBC;
            _aesAlg.KeySize = 256;
            _aesAlg.BlockSize = 128;
            _aesAlg.FeedbackSize = 128;
            // Zero padding rounds each output up to a whole 16-byte block, and decryption does not
            // strip the added zeros; input that is already a multiple of 16 keeps its length both
            // ways.
            _aesAlg.Padding = PaddingMode.Zeros;

            _aesAlg.Key = crypto_key;
            _aesAlg.IV = crypto_iv;

            _encryptor = _aesAlg.CreateEncryptor(_aesAlg.Key, _aesAlg.IV);
            _decryptor = _aesAlg.CreateDecryptor(_aesAlg.Key, _aesAlg.IV);
        }

        public byte[] Encrypt(byte[] raw_data)
        {
            return _Transform(_encryptor, raw_data);
        }

        public byte[] Decrypt(byte[] encrypted_data)
        {
            return _Transform(_decryptor, encrypted_data);
        }

        private byte[] _Transform(ICryptoTransform cryptoTransform, byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                    // The final block is flushed before ToArray, so the last padded block is
                    // included in the result.
                    cs.FlushFinalBlock();
                    return ms.ToArray();
                }
            }
        }
    }
}
