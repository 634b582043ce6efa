using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IGlassTypesService
    {
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<GlassType>> GetPredefinedAsync();

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<GlassType>> GetPredefinedAsync(System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<GlassType>> GetAllAsync();

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<GlassType>> GetAllAsync(System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GlassType> CreateAsync(GlassType glassType);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GlassType> CreateAsync(GlassType glassType, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task UpdateAsync(GlassType glassTypeIn);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task UpdateAsync(GlassType glassTypeIn, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GlassType> GetByNameAsync(string name);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GlassType> GetByNameAsync(string name, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FileResponse> DeleteAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FileResponse> DeleteAsync(string id, System.Threading.CancellationToken cancellationToken);

    }
}
