/*
 * AES-CBC encrypts and decrypts byte arrays under one key hashed from a constant string; Encrypt
 * prepends a fresh random 16-byte IV, which Decrypt splits off again.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Assets.Puzzle.Scripts.Utility.Data
{
    /// <summary>
    /// Encrypts the saved data (AES with a random IV in front of the cipher text).
    /// </summary>
    public static class Cryption
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Puzzle.Scripts.Data.User"));

        public static byte[] Encrypt(byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                // PKCS7 padding is the default, so 20 data bytes give 32 cipher bytes, 48 in all
                // with the IV.
                return aes.IV.Concat(aes.EncryptCbc(data, aes.IV)).ToArray();
            }
        }

        public static byte[] Decrypt(byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                var iv = data.Take(16).ToArray();
                return aes.DecryptCbc(data.Skip(16).ToArray(), iv);
            }
        }
    }
}
