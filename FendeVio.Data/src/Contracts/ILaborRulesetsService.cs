using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial interface ILaborRulesetsService
    {
        /// <returns>OK</returns>
        System.Threading.Tasks.Task PublishLaborRulesetsAsync();

        /// <returns>OK</returns>
        System.Threading.Tasks.Task PublishLaborRulesetsAsync(System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<LaborRuleset>> GetAllAsync();

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<LaborRuleset>> GetAllAsync(System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<LaborRuleset> CreateAsync(LaborRuleset config);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<LaborRuleset> CreateAsync(LaborRuleset config, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<LaborRuleset> UpdateAsync(LaborRuleset config);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<LaborRuleset> UpdateAsync(LaborRuleset config, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task RemoveAsync(string id);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task RemoveAsync(string id, System.Threading.CancellationToken cancellationToken);

    }
}
