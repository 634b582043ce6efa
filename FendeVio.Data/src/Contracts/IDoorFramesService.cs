using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IDoorFramesService
    {
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorFrame> GetByIdAsync(string id, string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorFrame> GetByIdAsync(string id, string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorFrame> GetPredefinedAsync(string id, string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorFrame> GetPredefinedAsync(string id, string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorFrame> CreateAsync(CreateDoorFrameRequest doorFrameRequest);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorFrame> CreateAsync(CreateDoorFrameRequest doorFrameRequest, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteByIdAsync(string id, string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteByIdAsync(string id, string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<DoorFrame>> GetAllByVendorIdAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<DoorFrame>> GetAllByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorFrame> UpdateAsync(DoorFrame doorFrame);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorFrame> UpdateAsync(DoorFrame doorFrame, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<DoorFrame>> GetAllAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<DoorFrame>> GetAllAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<DoorFrame>> GetAllPredefinedByVendorIdAsync(string vendorId);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<DoorFrame>> GetAllPredefinedByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorFrame> GetAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorFrame> GetAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorFrame> GetPredefined2Async(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DoorFrame> GetPredefined2Async(string id, System.Threading.CancellationToken cancellationToken);

    }
}
