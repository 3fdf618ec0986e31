// Stand-in for the IxreLio library, which no registry serves: only the members that
// DomainStatistics calls. Decrypt reads what
//   printf '%s' TEXT | openssl enc -aes-256-cbc -pbkdf2 -a -pass pass:KEY
// writes: base64 of "Salted__", an 8-byte salt and AES-256-CBC ciphertext, with key and IV
// derived from KEY by PBKDF2-HMAC-SHA256 over 10000 iterations.
using System;
using System.Security.Cryptography;
using System.Text;

namespace IxreLio
{
    public static class Constants
    {
        public const string IOSEXCHANGE = "DomainStatistics-IOSEXCHANGE";
    }

    public static class SymmIOS
    {
        public static void Decrypt(string input, string key, ref string output)
        {
            byte[] data = Convert.FromBase64String(input);
            byte[] salt = new byte[8];
            Array.Copy(data, 8, salt, 0, 8);

            using (var derive = new Rfc2898DeriveBytes(key, salt, 10000, HashAlgorithmName.SHA256))
            using (var aes = Aes.Create())
            {
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    output = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
        }
    }
}
