/*
 * Creates and checks PBKDF2 password hashes. The constructor draws a random 32-byte salt and
 * derives a hash, storing both as Base64 strings. Verify recomputes the hash from a stored salt
 * and compares the strings.
 */
using System;

using System.Security.Cryptography;

namespace Barter.Services
{
    public class SaltedHash
    {
        public string Salt { get; private set; }
        public string Hashcode { get; private set; }

        public SaltedHash(string password)
        {
            byte[] byteSalt = new byte[32];
            using (var csp = new RNGCryptoServiceProvider())
            {
                // Every salt byte is random and non-zero. The 32 bytes encode to a 44-character
                // Base64 Salt.
                csp.GetNonZeroBytes(byteSalt);
            }
            Salt = Convert.ToBase64String(byteSalt);
            Hashcode = ComputeHash(Salt, password);
        }

        static string ComputeHash(string salt, string password)
        {
            var saltBytes = Convert.FromBase64String(salt);
            // With 1000 iterations, this constructor uses HMAC-SHA1 by default.
            using (var rfc2898 = new Rfc2898DeriveBytes(password, saltBytes, iterations: 1000))
            {
                // Takes 256 derived bytes, which Base64 turns into a 344-character string.
                return Convert.ToBase64String(rfc2898.GetBytes(256));
            }
        }

        public static bool Verify(string salt, string hashCode, string password)
        {
            // Returns true only if the salt and password reproduce the exact stored string. A salt
            // that is not valid Base64 makes Convert.FromBase64String throw FormatException.
            return hashCode == ComputeHash(salt, password);
        }
    }
}
