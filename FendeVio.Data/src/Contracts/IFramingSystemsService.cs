using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IFramingSystemsService
    {
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FramingSystem> CreateAsync(FramingSystem createFramingSystemRequest);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FramingSystem> CreateAsync(FramingSystem createFramingSystemRequest, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FramingSystem> UpdateAsync(FramingSystem doc);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FramingSystem> UpdateAsync(FramingSystem doc, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FramingSystem>> GetAllByVendorIdAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FramingSystem>> GetAllByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FramingSystem>> GetAllAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FramingSystem>> GetAllAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FramingSystem>> GetAllPredefinedByVendorIdAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FramingSystem>> GetAllPredefinedByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FramingSystem> GetAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FramingSystem> GetAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FramingSystem> GetPredefinedAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FramingSystem> GetPredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);

    }
}
