/*
 * A secret kept as plain text in memory (Value) and shown only encrypted (ToString): AES with a key
 * inside this class and a random IV in front of the cipher text, all in Base64.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace XmlMapper.Crypt
{
    public class EncryptedString
    {
        private static readonly byte[] _key = SHA256.HashData(Encoding.UTF8.GetBytes("XmlMapper.Crypt.EncryptedString"));

        public string Value { get; private set; }

        public EncryptedString(string value, bool encrypted)
        {
            if (!encrypted)
            {
                Value = value;
                return;
            }

            var bytes = Convert.FromBase64String(value);
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                Value = Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16)));
            }
        }

        public static explicit operator EncryptedString(string plain)
        {
            return new EncryptedString(plain, false);
        }

        public override string ToString()
        {
            var iv = RandomNumberGenerator.GetBytes(16);
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                return Convert.ToBase64String(iv.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(Value), iv)).ToArray());
            }
        }
    }
}
