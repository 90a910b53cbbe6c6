/*
 * Encrypts and decrypts whole byte arrays with AES in ECB mode and PKCS7 padding under one fixed
 * key. Each call builds a fresh Aes through CreateAes and processes the array with a single
 * TransformFinalBlock. Encrypt's output is the input rounded up to the next 16-byte block: 10
 * bytes give 16, and 16 bytes give 32.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SafePrinter.Tools
{
    /// <summary>
    /// AES in ECB mode with PKCS7 padding ("aesecb"), the encryption the printer and the settings
    /// clients share.
    /// </summary>
    public static class AESHelper
    {
        /// <summary>
        /// The string is 16 ASCII characters, which makes a 16-byte key and so AES-128.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("LSP30-AES-KEY-16");

        public static byte[] Encrypt(byte[] data)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform transform = aes.CreateEncryptor())
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public static byte[] Decrypt(byte[] data)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform transform = aes.CreateDecryptor())
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Key;
            return aes;
        }
    }
}
