using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// Keeps the saved login and database passwords protected for the current Windows user. The
    /// settings hold the protected text; in memory a password is a SecureString.
    /// </summary>
    public static class Encryption
    {
        public static string EncryptString(SecureString input)
        {
            byte[] data = Encoding.Unicode.GetBytes(ToInsecureString(input));
            return Convert.ToBase64String(ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Text that was not protected by this user, empty text included, gives an empty password.
        /// </summary>
        public static SecureString DecryptString(string encryptedData)
        {
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(encryptedData), null, DataProtectionScope.CurrentUser);
                return ToSecureString(Encoding.Unicode.GetString(data));
            }
            catch (Exception)
            {
                return new SecureString();
            }
        }

        public static SecureString ToSecureString(string input)
        {
            var secure = new SecureString();
            foreach (char c in input ?? string.Empty)
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToInsecureString(SecureString input)
        {
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            try
            {
                return Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(ptr);
            }
        }
    }
}
