using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IEntrancesService
    {
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Entrance> CreateAsync(CreateEntranceRequest createEntranceRequest);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Entrance> CreateAsync(CreateEntranceRequest createEntranceRequest, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Entrance> UpdateAsync(Entrance doc);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Entrance> UpdateAsync(Entrance doc, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Entrance>> GetAllByVendorIdAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Entrance>> GetAllByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Entrance>> GetAllAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Entrance>> GetAllAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Entrance>> GetAllPredefinedByVendorIdAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Entrance>> GetAllPredefinedByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Entrance> GetAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Entrance> GetAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Entrance> GetPredefinedAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Entrance> GetPredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);

    }
}
