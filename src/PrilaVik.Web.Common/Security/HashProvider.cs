/*
 * Creates random Base64 salts and Base64 SHA-256 hashes of the password followed by the salt.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PrilaVik.Web.Common.Security
{
    public class HashProvider : IPasswordHash
    {
        public string CreateSalt(int size)
        {
            byte[] salt = new byte[size];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(salt);
            }
            // For example, size 16 gives 24 Base64 characters.
            return Convert.ToBase64String(salt);
        }

        public string Hash(string password, string salt)
        {
            using (var sha256 = SHA256.Create())
            {
                // The salt is appended as its Base64 text without being decoded; the 32-byte
                // digest encodes to 44 characters.
                return Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(password + salt)));
            }
        }
    }
}
