using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial interface IFinishesService
    {
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Finish> CreateAsync(Finish finish);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Finish> CreateAsync(Finish finish, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Finish>> GetAllByVendorIdAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Finish>> GetAllByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Finish> UpdateAsync(Finish doc);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Finish> UpdateAsync(Finish doc, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Finish> CreateFromCalvobexAsync(CreateFinishFromCalvobexRequest request);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Finish> CreateFromCalvobexAsync(CreateFinishFromCalvobexRequest request, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Finish>> GetAllAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Finish>> GetAllAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Finish>> GetAllPredefinedByVendorIdAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Finish>> GetAllPredefinedByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Finish> GetAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Finish> GetAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Finish> GetPredefinedAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Finish> GetPredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);

    }
}
