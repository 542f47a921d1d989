using System;
using System.Security.Cryptography;
using System.Text;

namespace WpfTimebooking.Properties {

    internal sealed partial class Settings {

        // The password is kept in the user settings file encrypted for the current Windows user.
        public static string Protect(string password) {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        // A value that does not decrypt, such as the empty default or a password saved before it
        // was encrypted, is returned as it is.
        public static string Unprotect(string stored) {
            try {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser));
            } catch (Exception) {
                return stored;
            }
        }
    }
}
