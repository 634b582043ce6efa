/*
 * Immutable bundle of sign-in values, keeping the password as a SecureString until ApiService
 * converts it.
 */
using System;
using System.Security;

namespace ValvoTec.FendeVio.Licensing.Web
{
    public class SignInRequest
    {
        /// <summary>
        /// Captured once at construction in UTC round-trip "o" format, so a request object reused
        /// later still carries its original creation time.
        /// </summary>
        public string Timestamp { get; } = DateTime.UtcNow.ToString("o");
        public SignInRequest(string email, SecureString password, string machineId, string productVersion)
        {
            Email = email;
            Password = password;
            MachineId = machineId;
            ProductVersion = productVersion;
        }

        public string Email { get; }
        public SecureString Password { get; }
        public string MachineId { get; }
        public string ProductVersion { get; }
    }
}
