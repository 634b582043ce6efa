using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IDefaultLaborSettingsService
    {
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<LaborSettings>> GetAllAsync();

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<LaborSettings>> GetAllAsync(System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<LaborSettings> CreateAsync(LaborSettings config);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<LaborSettings> CreateAsync(LaborSettings config, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<LaborSettings> UpdateAsync(LaborSettings config);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<LaborSettings> UpdateAsync(LaborSettings config, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task RemoveAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task RemoveAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<LaborSettings> GetByLocaleAsync(string currency, bool? isMetric);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<LaborSettings> GetByLocaleAsync(string currency, bool? isMetric, System.Threading.CancellationToken cancellationToken);

    }
}
