using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IGlassProductsService
    {
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<GlassProduct>> GetAllAsync();

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<GlassProduct>> GetAllAsync(System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GlassProduct> CreateAsync(GlassProduct glassProductIn);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GlassProduct> CreateAsync(GlassProduct glassProductIn, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task UpdateAsync(GlassProduct glassProductIn);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task UpdateAsync(GlassProduct glassProductIn, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task RemoveAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task RemoveAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GlassProduct> GetByIdAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GlassProduct> GetByIdAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<int> CopyPredefinedAsync();

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<int> CopyPredefinedAsync(System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task BulkDeleteAsync(System.Collections.Generic.List<string> ids);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task BulkDeleteAsync(System.Collections.Generic.List<string> ids, System.Threading.CancellationToken cancellationToken);

    }
}
