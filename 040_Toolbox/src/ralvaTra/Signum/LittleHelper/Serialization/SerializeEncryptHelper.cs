/*
 * Serializes an object with DataContractSerializer into an AES cipher text led by its IV, and
 * reverses it. Decrypting needs the same key and the IV-first layout that encrypting writes.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace ralvaTra.Signum.LittleHelper.Serialization
{
	/// <summary>
	/// Data contract serialization encrypted with AES (CBC, PKCS7) under the key given; the random
	/// IV is written before the cipher text.
	/// </summary>
	public class SerializeEncryptHelper
	{
		private readonly byte[] _key;

		public SerializeEncryptHelper(byte[] key)
		{
			_key = key;
		}

		public byte[] DataContractSerializeEncrypt<T>(T info) where T : class
		{
			using (var aes = Aes.Create())
			using (var output = new MemoryStream())
			{
				aes.Key = _key;
				aes.GenerateIV();
				// A new random IV is made on each call and stored in clear, so decryption can
				// rebuild it.
				output.Write(aes.IV, 0, aes.IV.Length);
				using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
				{
					new DataContractSerializer(typeof(T)).WriteObject(crypto, info);
				}
				// This is read after the CryptoStream is disposed, which writes the final padded
				// block.
				return output.ToArray();
			}
		}

		public T DataContractDeserializeDecrypt<T>(byte[] buffer) where T : class
		{
			using (var aes = Aes.Create())
			{
				// BlockSize is in bits, so AES's 128 gives 16 IV bytes.
				var iv = new byte[aes.BlockSize / 8];
				System.Array.Copy(buffer, iv, iv.Length);
				aes.Key = _key;
				aes.IV = iv;
				using (var input = new MemoryStream(buffer, iv.Length, buffer.Length - iv.Length))
				using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
				{
					return (T)new DataContractSerializer(typeof(T)).ReadObject(crypto);
				}
			}
		}
	}
}
