/*
 * Immutable bundle of the values RefreshLicense posts to the license server.
 */
using System;
using System.Security;

namespace ValvoTec.FendeVio.Licensing.Web
{
    public class RefreshLicenseRequest
    {
        /// <summary>
        /// Fixed when the object is created, not when it is sent, as UTC in the round-trip "o"
        /// format, shaped like yyyy-MM-ddTHH:mm:ss.fffffffZ.
        /// </summary>
        public string Timestamp { get; } = DateTime.UtcNow.ToString("o");

        public string Email { get; }
        public string RefreshCode { get; }
        public string MachineId { get; }
        public string ProductVersion { get; }

        public RefreshLicenseRequest(string email, string refreshCode, string machineId, string productVersion)
        {
            Email = email;
            RefreshCode = refreshCode;
            MachineId = machineId;
            ProductVersion = productVersion;
        }
    }
}
