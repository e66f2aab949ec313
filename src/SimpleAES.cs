/*
 * Encrypts strings with AES under one fixed 32-byte key and 16-byte vector and returns Base64
 * text; DecryptString reverses EncryptToString. Each call builds its own Aes object, so calls
 * share no state, and the same text always gives the same output.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VPN_Client
{
    public class SimpleAES
    {
        private static readonly byte[] Key = { 50, 162, 112, 39, 44, 69, 107, 50, 69, 235, 49, 158, 62, 121, 175, 157, 225, 94, 184, 162, 244, 114, 213, 101, 65, 107, 28, 173, 237, 182, 79, 193 };
        private static readonly byte[] Vector = { 146, 64, 191, 111, 23, 3, 113, 119, 231, 121, 221, 112, 79, 32, 114, 156 };

        public string EncryptToString(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Key, Vector))
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                // Text is UTF-8 encoded and padded to whole 16-byte blocks, so an empty string
                // still gives one block, 24 Base64 characters.
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public string DecryptString(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, Vector))
            {
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
