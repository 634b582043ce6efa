/*
 * Stands in for the network under HttpClient. SendAsync reads the request body, records the
 * request, and returns whatever the test's answer function builds. Json and Read use the same JSON
 * settings as the application, so serialized values match what the client writes and expects.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json;
using FendeVio.Models.Json;

namespace Estimating.Tests.Data;

/// <summary>
/// Serves the API side of a test in process: each request, with its body read, goes to the test's
/// answer function; every request is recorded.
/// </summary>
internal sealed class ApiHandler : HttpMessageHandler
{
    private readonly Func<HttpRequestMessage, string, HttpResponseMessage> _answer;

    public List<(HttpMethod Method, Uri Uri, string Body)> Requests { get; } = new();

    public ApiHandler(Func<HttpRequestMessage, string, HttpResponseMessage> answer)
    {
        _answer = answer;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The body is read before the answer runs, so the function gets it as text; a request
        // without content is recorded with a null body.
        var body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
        // The lock keeps concurrent sends from adding to the list at the same time.
        lock (Requests)
        {
            Requests.Add((request.Method, request.RequestUri, body));
        }
        return _answer(request, body);
    }

    public static JsonSerializerSettings Settings { get; } = JsonSettings.CreateJsonSettings();

    public static HttpResponseMessage Json(object value, HttpStatusCode status = HttpStatusCode.OK, string mediaType = "application/json")
        => new HttpResponseMessage(status) { Content = new StringContent(JsonConvert.SerializeObject(value, Settings), Encoding.UTF8, mediaType) };

    public static T Read<T>(string body) => JsonConvert.DeserializeObject<T>(body, Settings);

    /// <summary>
    /// Returns null when the query has no parameter with that name.
    /// </summary>
    public static string Query(HttpRequestMessage request, string name)
        => System.Web.HttpUtility.ParseQueryString(request.RequestUri.Query)[name];
}
