using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace FendeVio.Analytics
{
    /// <summary>
    /// What identifies the program in its hits: tracking id, application name and version.
    /// </summary>
    public class MeasurementConfiguration
    {
        public MeasurementConfiguration(string trackingId, string applicationName, string applicationVersion)
        {
            TrackingId = trackingId;
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
        }

        public string TrackingId { get; }

        public string ApplicationName { get; }

        public string ApplicationVersion { get; }
    }

    /// <summary>
    /// Records sessions, screen views, events and exceptions as measurement hits (form-encoded
    /// key=value lines). The store folder keeps the anonymous client id, the user's opt-out choice and
    /// the hits not sent. A hit is posted only to the address the FENDEVIO_ANALYTICS_URL setting names;
    /// with no address, hits stay in the store. Nothing is recorded once the user has opted out; the
    /// first hit asks the user (the prompt) when no choice is stored yet.
    /// </summary>
    public class AnalyticsClient
    {
        public const string AddressSetting = "FENDEVIO_ANALYTICS_URL";

        private const string ClientIdFile = "client-id.txt";
        private const string OptOutFile = "opt-out.txt";
        private const string PendingFile = "pending-hits.txt";

        private readonly MeasurementConfiguration configuration;
        private readonly string storeDirectory;
        private readonly Func<bool> optOutPrompt;
        private readonly string clientId;
        private string userId;

        public AnalyticsClient(MeasurementConfiguration configuration, string storeDirectory, Func<bool> optOutPrompt)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.storeDirectory = storeDirectory ?? throw new ArgumentNullException(nameof(storeDirectory));
            this.optOutPrompt = optOutPrompt;

            Directory.CreateDirectory(storeDirectory);
            string idPath = Path.Combine(storeDirectory, ClientIdFile);
            if (File.Exists(idPath))
            {
                clientId = File.ReadAllText(idPath).Trim();
            }
            if (string.IsNullOrEmpty(clientId))
            {
                clientId = Guid.NewGuid().ToString();
                File.WriteAllText(idPath, clientId);
            }
        }

        /// <summary>The address hits are posted to, or null when none is set.</summary>
        public static string Address => Environment.GetEnvironmentVariable(AddressSetting);

        /// <summary>True once the user opted out; false when no choice is stored yet.</summary>
        public bool GetOptOut()
        {
            return ReadOptOut() ?? false;
        }

        public void SetOptOut(bool optOut)
        {
            File.WriteAllText(Path.Combine(storeDirectory, OptOutFile), optOut ? "1" : "0");
            if (optOut)
            {
                File.Delete(Path.Combine(storeDirectory, PendingFile));
            }
        }

        /// <summary>The user is identified by a hash of the e-mail, never the address itself.</summary>
        public void SetUserIdFromEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                userId = null;
                return;
            }

            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(email.Trim().ToLowerInvariant()));
                userId = string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        public void SendSessionActivity(bool isStart)
        {
            Send("screenview", new Dictionary<string, string> { { "cd", "Session" }, { "sc", isStart ? "start" : "end" } });
        }

        public void SendScreenView(string screenName)
        {
            Send("screenview", new Dictionary<string, string> { { "cd", screenName } });
        }

        public void SendEvent(string eventName, string category, string label = null)
        {
            Dictionary<string, string> values = new Dictionary<string, string> { { "ec", category }, { "ea", eventName } };
            if (label != null)
            {
                values.Add("el", label);
            }
            Send("event", values);
        }

        public void SendException(string description, bool isFatal)
        {
            Send("exception", new Dictionary<string, string> { { "exd", description }, { "exf", isFatal ? "1" : "0" } });
        }

        private bool? ReadOptOut()
        {
            string path = Path.Combine(storeDirectory, OptOutFile);
            if (!File.Exists(path))
            {
                return null;
            }
            return File.ReadAllText(path).Trim() == "1";
        }

        private void Send(string hitType, Dictionary<string, string> values)
        {
            bool? optOut = ReadOptOut();
            if (optOut == null && optOutPrompt != null)
            {
                optOut = optOutPrompt();
                SetOptOut(optOut.Value);
            }
            if (optOut == true)
            {
                return;
            }

            Dictionary<string, string> hit = new Dictionary<string, string>
            {
                { "v", "1" },
                { "tid", configuration.TrackingId },
                { "cid", clientId },
                { "t", hitType },
                { "an", configuration.ApplicationName },
                { "av", configuration.ApplicationVersion },
                { "qt", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture) }
            };
            if (userId != null)
            {
                hit.Add("uid", userId);
            }
            foreach (KeyValuePair<string, string> value in values)
            {
                hit[value.Key] = value.Value ?? string.Empty;
            }

            string line = string.Join("&", hit.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
            string pendingPath = Path.Combine(storeDirectory, PendingFile);
            File.AppendAllText(pendingPath, line + Environment.NewLine);

            string address = Address;
            if (string.IsNullOrEmpty(address))
            {
                return;
            }

            // Pending hits go out together; they are kept if the address does not take them.
            string batch = File.ReadAllText(pendingPath);
            using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            using (StringContent content = new StringContent(batch, Encoding.UTF8, "application/x-www-form-urlencoded"))
            {
                HttpResponseMessage response = client.PostAsync(address, content).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    File.Delete(pendingPath);
                }
            }
        }
    }
}
