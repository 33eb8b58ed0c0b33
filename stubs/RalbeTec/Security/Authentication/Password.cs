// Stands in for the maker's shared library: the one-way hash that the Staff table stores.
using System;
using System.Security.Cryptography;
using System.Text;

namespace RalbeTec.Security.Authentication
{
    public static class Password
    {
        /// <summary>
        /// SHA-256 of the UTF-8 text, in Base64.
        /// </summary>
        public static string Encrypt(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }
    }
}
