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
    public interface IAdminDoorLeavesService
    {
        /// <returns>Created</returns>
        Task<List<DoorLeaf>> CreateBulkAsync(List<DoorLeaf> doorLeaves);

        /// <returns>Created</returns>
        Task<List<DoorLeaf>> CreateBulkAsync(List<DoorLeaf> doorLeaves, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        Task<List<DoorLeaf>> UpdateBulkAsync(List<DoorLeaf> doorLeaves);

        /// <returns>OK</returns>
        Task<List<DoorLeaf>> UpdateBulkAsync(List<DoorLeaf> doorLeaves, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        Task<List<DoorLeaf>> GetAllPredefinedByVendorIdAsync(string vendorId);

        /// <returns>OK</returns>
        Task<List<DoorLeaf>> GetAllPredefinedByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        Task<DoorLeaf> GetPredefinedAsync(string id);

        /// <returns>OK</returns>
        Task<DoorLeaf> GetPredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        Task DeletePredefinedAsync(string id);

        /// <returns>OK</returns>
        Task DeletePredefinedAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        Task<DoorLeaf> UpdatePredefinedAsync(DoorLeaf doc);

        /// <returns>OK</returns>
        Task<DoorLeaf> UpdatePredefinedAsync(DoorLeaf doc, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        Task UpdatePredefinedBulkAsync(List<DoorLeaf> docs);

        /// <returns>OK</returns>
        Task UpdatePredefinedBulkAsync(List<DoorLeaf> docs, System.Threading.CancellationToken cancellationToken);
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
