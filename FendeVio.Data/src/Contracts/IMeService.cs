using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IMeService
    {
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<MePermissionsResponse> GetPermissionsAsync();

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<MePermissionsResponse> GetPermissionsAsync(System.Threading.CancellationToken cancellationToken);

    }
}
