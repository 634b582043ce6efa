/*
 * Binds the client event log contract to the shared API base, adding no requests.
 */
using System.Net.Http;

namespace FendeVio.Data.Contracts;

public class ClientEventLogService : ApiServiceBase, IClientEventLogService
{
    public ClientEventLogService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }
}
