// Written from the sign-in screens' calls: email syntax check and formatting, password length rule.
using System.Text.RegularExpressions;

namespace SolsaVel.Core.Utilities
{
    public static class AuthenticationUtilities
    {
        // The screens' message says a password needs at least this many characters.
        private const int MinPasswordLength = 4;
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s.]+(\.[^@\s.]+)+$");

        public static bool IsValidEmail(string email) => !string.IsNullOrEmpty(email) && EmailRegex.IsMatch(email);

        public static bool IsValidPassword(string password) => password != null && password.Length >= MinPasswordLength;

        public static string FormatEmailAddress(string email) => email?.Trim();
    }
}
