using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface ILatestUpdatesService
    {
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Update> CreateAsync(string vendorId, string collection);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Update> CreateAsync(string vendorId, string collection, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Update> GetLatestUpdateAsync(string collection, string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Update> GetLatestUpdateAsync(string collection, string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Update> UpdateLatestUpdateAsync(Update update);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Update> UpdateLatestUpdateAsync(Update update, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Update> GetLatestPredefinedUpdateAsync(string collection, string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Update> GetLatestPredefinedUpdateAsync(string collection, string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Update> UpdateLatestPredefinedUpdateAsync(Update update);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Update> UpdateLatestPredefinedUpdateAsync(Update update, System.Threading.CancellationToken cancellationToken);

    }
}
