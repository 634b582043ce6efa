/*
 * Posts a SendJobRequest, lists Transfer records, and cancels or accepts a transfer by id through
 * the base class helpers. Each overload without a token passes CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class TransfersService : ApiServiceBase, ITransfersService
{
    public TransfersService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<bool> SendJobAsync(SendJobRequest sendJobRequest) => SendJobAsync(sendJobRequest, CancellationToken.None);
    /// <summary>
    /// The result is a bool from the Post helper, not a Transfer.
    /// </summary>
    public Task<bool> SendJobAsync(SendJobRequest sendJobRequest, CancellationToken cancellationToken) => Post<bool>("api/Transfers/SendJob", sendJobRequest, cancellationToken);
    public Task<List<Transfer>> GetJobsAsync() => GetJobsAsync(CancellationToken.None);
    public Task<List<Transfer>> GetJobsAsync(CancellationToken cancellationToken) => Get<List<Transfer>>("api/Transfers/GetJobs", cancellationToken);
    public Task<FileResponse> CancelTransferAsync(string transferId) => CancelTransferAsync(transferId, CancellationToken.None);
    /// <summary>
    /// Cancel and accept are Posts with a null body, and the ids travel only as pairs. Accept adds
    /// a vendorId pair alongside transferId.
    /// </summary>
    public Task<FileResponse> CancelTransferAsync(string transferId, CancellationToken cancellationToken) => Post<FileResponse>("api/Transfers/CancelTransfer", null, cancellationToken, ("transferId", transferId));
    public Task<FileResponse> AcceptTransferAsync(string transferId, string vendorId) => AcceptTransferAsync(transferId, vendorId, CancellationToken.None);
    public Task<FileResponse> AcceptTransferAsync(string transferId, string vendorId, CancellationToken cancellationToken) => Post<FileResponse>("api/Transfers/AcceptTransfer", null, cancellationToken, ("transferId", transferId), ("vendorId", vendorId));
}
