/*
 * Hashes passwords with PBKDF2-SHA256 and a random 16-byte salt, and checks a password against
 * either that format or a legacy unsalted SHA-256 hex digest. HashPassword and VerifyPassword both
 * go through Derive, so a stored hash is rebuilt from its own salt and iteration count.
 * IsLegacyHash decides which of the two checks VerifyPassword runs.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AlriLia.Infrastructure.Data
{
    /// <summary>
    /// Salted PBKDF2 hashes, stored as "PBKDF2$iterations$salt$hash" (Base64).
    /// Any other stored value is a legacy hash: unsalted SHA-256 in hex.
    /// </summary>
    public static class PasswordHelper
    {
        private const string Prefix = "PBKDF2$";
        private const int Iterations = 10000;

        public static string HashPassword(string password)
        {
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            return Prefix + Iterations + "$" + Convert.ToBase64String(salt) + "$" +
                Convert.ToBase64String(Derive(password, salt, Iterations));
        }

        public static bool IsLegacyHash(string hash)
        {
            return hash == null || !hash.StartsWith(Prefix, StringComparison.Ordinal);
        }

        public static bool VerifyPassword(string password, string hash)
        {
            if (IsLegacyHash(hash))
                return string.Equals(hash, LegacyHash(password), StringComparison.OrdinalIgnoreCase);
            var parts = hash.Split('$');
            // Iterations come from the stored string, not the constant, so changing Iterations
            // leaves older hashes verifiable; for example "PBKDF2$10000$salt$hash" splits into
            // four parts, with the salt at 2 and the hash at 3, because Base64 never contains '$'.
            byte[] actual = Derive(password, Convert.FromBase64String(parts[2]), int.Parse(parts[1]));
            return Convert.ToBase64String(actual) == parts[3];
        }

        private static string LegacyHash(string password)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(password))).Replace("-", "");
        }

        private static byte[] Derive(string password, byte[] salt, int iterations)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations, HashAlgorithmName.SHA256))
                return pbkdf2.GetBytes(32);
        }
    }
}
