using System;
using System.Security.Cryptography;
using System.Text;

namespace TORDALOR.Security.Cryptography
{
    /// <summary>
    /// The symmetric algorithms text can be decrypted with.
    /// </summary>
    public enum AlgorithmType
    {
        TripleDes
    }

    /// <summary>
    /// Decrypts text that was encrypted with a pass phrase.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Decrypts the base64 cipher text <paramref name="data"/> and returns the UTF-8 plain text.
        /// The key is the MD5 hash of the UTF-8 <paramref name="key"/> (a 16-byte, two-key
        /// Triple DES key); blocks are in ECB mode, as no IV is given; <paramref name="padding"/>
        /// is a <see cref="PaddingMode"/> value (2 is PKCS7).
        /// </summary>
        public static string Decrypt(this string data, AlgorithmType algorithm, string key, int padding)
        {
            byte[] cipher = Convert.FromBase64String(data);
            using (MD5 md5 = MD5.Create())
            using (TripleDES tripleDes = TripleDES.Create())
            {
                tripleDes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                tripleDes.Mode = CipherMode.ECB;
                tripleDes.Padding = (PaddingMode)padding;
                using (ICryptoTransform decryptor = tripleDes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
        }
    }
}
