using System.Net.Http;
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Services;

/// <summary>
/// Reads the server's admin flags.
/// </summary>
public interface IAdminFlagsClient
{
    /// <summary>
    /// Whether job reports may be saved (<see cref="AdminFlag.JobReportsPath"/>).
    /// </summary>
    Task<bool> IsJobReportSavingEnabledAsync(CancellationToken cancellationToken);
}

public class AdminFlagsClient : ApiServiceBase, IAdminFlagsClient
{
    public AdminFlagsClient(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public async Task<bool> IsJobReportSavingEnabledAsync(CancellationToken cancellationToken)
        => (await Get<AdminFlagResponse>(AdminFlag.JobReportsPath, cancellationToken).ConfigureAwait(false)).Enabled;
}
