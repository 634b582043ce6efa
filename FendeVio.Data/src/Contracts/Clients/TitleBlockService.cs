/*
 * Reads title block records from three routes: all of them, only cover pages, or only title
 * blocks. It also uploads a DWG file given as a TitleBlock, and each overload without a token
 * passes CancellationToken.None.
 */
using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class TitleBlockService : ApiServiceBase, ITitleBlockService
{
    public TitleBlockService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

    public Task<List<TitleBlock>> GetAllAsync() => GetAllAsync(CancellationToken.None);
    public Task<List<TitleBlock>> GetAllAsync(CancellationToken cancellationToken) => Get<List<TitleBlock>>("api/TitleBlock/GetAll", cancellationToken);
    public Task<List<TitleBlock>> GetAllCoverPagesAsync() => GetAllCoverPagesAsync(CancellationToken.None);
    public Task<List<TitleBlock>> GetAllCoverPagesAsync(CancellationToken cancellationToken) => Get<List<TitleBlock>>("api/TitleBlock/GetAllCoverPages", cancellationToken);
    public Task<List<TitleBlock>> GetAllTitleBlocksAsync() => GetAllTitleBlocksAsync(CancellationToken.None);
    public Task<List<TitleBlock>> GetAllTitleBlocksAsync(CancellationToken cancellationToken) => Get<List<TitleBlock>>("api/TitleBlock/GetAllTitleBlocks", cancellationToken);
    public Task<FileResponse> UploadDWGFileAsync(TitleBlock file) => UploadDWGFileAsync(file, CancellationToken.None);
    /// <summary>
    /// The TitleBlock object itself is the Post body, and the result is a FileResponse rather than
    /// the stored record.
    /// </summary>
    public Task<FileResponse> UploadDWGFileAsync(TitleBlock file, CancellationToken cancellationToken) => Post<FileResponse>("api/TitleBlock/UploadDWGFile", file, cancellationToken);
}
