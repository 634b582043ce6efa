// Stand-in for Mindscape Raygun4Net: only the members this tree calls. Nothing is sent anywhere.
using System.Collections;

namespace Mindscape.Raygun4Net
{
    /// <summary>The crash-report client; this stand-in keeps no connection and sends nothing.</summary>
    public class RaygunClient
    {
        public RaygunClient(string apiKey) => ApiKey = apiKey;

        public string ApiKey { get; }

        /// <summary>The user reports are tagged with.</summary>
        public RaygunIdentifierMessage UserInfo { get; set; }

        public void Send(Exception exception) { }
        public void Send(Exception exception, IList<string> tags) { }
        public void Send(Exception exception, IList<string> tags, IDictionary userCustomData) { }

        public Task SendInBackground(Exception exception) => Task.CompletedTask;
        public Task SendInBackground(Exception exception, IList<string> tags) => Task.CompletedTask;
        public Task SendInBackground(Exception exception, IList<string> tags, IDictionary userCustomData) => Task.CompletedTask;
    }

    /// <summary>Who a report is about.</summary>
    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string user) => Identifier = user;

        public string Identifier { get; set; }
        public bool IsAnonymous { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
    }
}

namespace Mindscape.Raygun4Net.Messages
{
    /// <summary>A crash report as it would be sent (the stand-in builds none).</summary>
    public class RaygunMessage
    {
        public DateTime OccurredOn { get; set; }
    }
}
