/*
 * Sends a bug report to the API in one POST with the report as the body. The returned task carries
 * no result, and the short overload uses CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class BugReportService : ApiServiceBase, IBugReportService
{
    public BugReportService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task SubmitAsync(BugReport bugReport) => SubmitAsync(bugReport, CancellationToken.None);
    public Task SubmitAsync(BugReport bugReport, CancellationToken cancellationToken) => Post("api/BugReport/Submit", bugReport, cancellationToken);
}
