using System.CodeDom.Compiler;
using System.Text.Json;
using System.Web;
using FendeVio.Data.Contracts;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
#pragma warning disable 108
#pragma warning disable 114
#pragma warning disable 472
#pragma warning disable 612
#pragma warning disable 1573
#pragma warning disable 1591
#pragma warning disable 8073
#pragma warning disable 3016
#pragma warning disable 8603
#pragma warning disable 8604
#pragma warning disable 8625
    [GeneratedCode("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IAdminDoorFramesService
    {
        /// <returns>Created</returns>
        Task<DoorFrame> CreateAsync(DoorFrame doorFrame);

        /// <returns>Created</returns>
        Task<DoorFrame> CreateAsync(DoorFrame doorFrame, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        Task<DoorFrame> UpdatePredefinedAsync(DoorFrame doc);

        /// <returns>OK</returns>
        Task<DoorFrame> UpdatePredefinedAsync(DoorFrame doc, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        Task<List<DoorFrame>> CreatePredefinedBulkAsync(List<DoorFrame> doorFrames);

        /// <returns>OK</returns>
        Task<List<DoorFrame>> CreatePredefinedBulkAsync(List<DoorFrame> doorFrames, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        Task UpdatePredefinedBulkAsync(List<DoorFrame> docs);

        /// <returns>OK</returns>
        Task UpdatePredefinedBulkAsync(List<DoorFrame> docs, System.Threading.CancellationToken cancellationToken);

        /// <returns>Created</returns>
        Task<List<DoorFrame>> CreateBulkAsync(List<DoorFrame> doorFrames);

        /// <returns>Created</returns>
        Task<List<DoorFrame>> CreateBulkAsync(List<DoorFrame> doorFrames, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        Task<List<DoorFrame>> UpdateBulkAsync(List<DoorFrame> doorFrames);

        /// <returns>OK</returns>
        Task<List<DoorFrame>> UpdateBulkAsync(List<DoorFrame> doorFrames, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        Task<List<DoorFrame>> GetAllPredefinedByVendorIdAsync(string vendorId);

        /// <returns>OK</returns>
        Task<List<DoorFrame>> GetAllPredefinedByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        Task<DoorFrame> GetPredefinedAsync(string id);

        /// <returns>OK</returns>
        Task<DoorFrame> GetPredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        Task DeletePredefinedAsync(string id);

        /// <returns>OK</returns>
        Task DeletePredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);
    }

}

#pragma warning restore 1591
#pragma warning restore 1573
#pragma warning restore 472
#pragma warning restore 114
#pragma warning restore 108
#pragma warning restore 3016
#pragma warning restore 8603
#pragma warning restore 8604
#pragma warning restore 8625
