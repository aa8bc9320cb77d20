// Part of the stand-in for the Soltedex licence library: the settings file's encoding (AES with a
// key of this stand-in's own) and reading a SecureString back as text.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace SoltedexLicense
{
    public static class CredentialChecker
    {
        /// <summary>
        /// The stand-in's fixed AES-256 key, derived from its own passphrase.
        /// </summary>
        private static readonly byte[] _key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("SoltedexLicense stand-in settings key"));

        /// <summary>
        /// Encrypts the text with AES-CBC under a fresh IV; returns Base64 of the IV followed by
        /// the cipher text.
        /// </summary>
        public static string EncryptString(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                aes.GenerateIV();
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(text);
                        cs.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// Reverses EncryptString; throws on text it did not produce.
        /// </summary>
        public static string DecryptToString(string encrypted)
        {
            byte[] data = Convert.FromBase64String(encrypted);
            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        /// <summary>
        /// The plain text a SecureString holds.
        /// </summary>
        public static string ToInsecureString(SecureString value)
        {
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
