using System;
using System.Security.Cryptography;
using System.Text;

namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// Protects the argument line handed to the card helper program, which runs as the same user:
    /// Windows data protection for the current user, as Base64 text.
    /// </summary>
    internal static class EncryptionHelper
    {
        public static string Encrypt(string plainText)
        {
            var cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(cipher);
        }
    }
}
