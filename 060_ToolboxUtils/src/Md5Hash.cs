/*
 * Produces MD5 digests as 32-character lowercase hex strings and checks a string against an
 * expected digest regardless of hex case.
 */
using System;
using System.Security.Cryptography;

namespace Toolbox.Utils
{
    public static class Md5Hash
    {
        public static string GetMd5Hash(string input)
        {
            var md5Hasher = new MD5CryptoServiceProvider();
            // Strings are turned into bytes with Encoding.Default before hashing. A hash passed to
            // VerifyMd5Hash must therefore come from the same encoding; the byte overload hashes
            // bytes as given.
            var data = md5Hasher.ComputeHash(System.Text.Encoding.Default.GetBytes(input));
            var sBuilder = new System.Text.StringBuilder();
            for(int i = 0; i < data.Length; i++)
                sBuilder.Append(data[i].ToString("x2"));
            return sBuilder.ToString();
        }

        public static string GetMd5Hash(byte[] input)
        {
            var md5Hasher = new MD5CryptoServiceProvider();
            var data = md5Hasher.ComputeHash(input);
            var sBuilder = new System.Text.StringBuilder();
            for(int i = 0; i < data.Length; i++)
                sBuilder.Append(data[i].ToString("x2"));
            return sBuilder.ToString();
        }


        public static bool VerifyMd5Hash(string input, string hash)
        {
            // Hash the input.
            string hashOfInput = GetMd5Hash(input);

            // The ordinal ignore-case comparison accepts an expected hash written in uppercase or
            // lowercase hex.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            if(0 == comparer.Compare(hashOfInput, hash) )
                return true;
            else
                return false;

        }
    }
}
