using System.Net.Http;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts;

public class ClientEventLogService : ApiServiceBase, IClientEventLogService
{
    public ClientEventLogService(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
    {
    }

}
