using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial interface IDoorLeavesService
    {
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorLeaf> GetByIdAsync(string id, string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorLeaf> GetByIdAsync(string id, string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorLeaf> GetPredefinedAsync(string id, string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorLeaf> GetPredefinedAsync(string id, string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorLeaf> CreateAsync(CreateDoorLeafRequest createDoorLeafRequest);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorLeaf> CreateAsync(CreateDoorLeafRequest createDoorLeafRequest, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteByIdAsync(string id, string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteByIdAsync(string id, string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<DoorLeaf>> GetAllByVendorIdAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<DoorLeaf>> GetAllByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorLeaf> UpdateAsync(DoorLeaf doorLeaf);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorLeaf> UpdateAsync(DoorLeaf doorLeaf, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<DoorLeaf>> GetAllAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<DoorLeaf>> GetAllAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<DoorLeaf>> GetAllPredefinedByVendorIdAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<DoorLeaf>> GetAllPredefinedByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorLeaf> GetAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorLeaf> GetAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorLeaf> GetPredefined2Async(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorLeaf> GetPredefined2Async(string id, System.Threading.CancellationToken cancellationToken);

    }
}
