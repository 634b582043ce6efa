namespace FendeVio.Data.Contracts
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial interface IMeService
    {
        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.MePermissionsResponse> GetPermissionsAsync();

        /// <returns>Success</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.MePermissionsResponse> GetPermissionsAsync(System.Threading.CancellationToken cancellationToken);
    }
}
