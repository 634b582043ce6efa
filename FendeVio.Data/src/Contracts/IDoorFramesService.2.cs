using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading;
    using System.Threading.Tasks;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public  interface IDoorFramesService
    {

        /// <summary>
        /// Obtains a door frame for the given vendor id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.DoorFrame> GetByIdAsync(string id, string vendorId);
        
        /// <summary>
        /// Obtains a door frame for the given vendor id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.DoorFrame> GetByIdAsync(string id, string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Obtains a predefined door frame for the given vendor id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.DoorFrame> GetPredefinedAsync(string id, string vendorId);
        
        /// <summary>
        /// Obtains a predefined door frame for the given vendor id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.DoorFrame> GetPredefinedAsync(string id, string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Creates a new door frame.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.DoorFrame> CreateAsync(FendeVio.Api.Models.CreateDoorFrameRequest doorFrameRequest);
        
        /// <summary>
        /// Creates a new door frame.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.DoorFrame> CreateAsync(FendeVio.Api.Models.CreateDoorFrameRequest doorFrameRequest, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Delete a single door frame by id and vendor id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeleteByIdAsync(string id, string vendorId);
        
        /// <summary>
        /// Delete a single door frame by id and vendor id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeleteByIdAsync(string id, string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get all door frames for the given vendor id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.DoorFrame>> GetAllByVendorIdAsync(string vendorId);
        
        /// <summary>
        /// Get all door frames for the given vendor id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.DoorFrame>> GetAllByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates an existing door frame.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.DoorFrame> UpdateAsync(FendeVio.Models.DoorFrame doorFrame);
        
        /// <summary>
        /// Updates an existing door frame.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.DoorFrame> UpdateAsync(FendeVio.Models.DoorFrame doorFrame, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get all door frames for the given vendor id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.DoorFrame>> GetAllAsync(string vendorId);
        
        /// <summary>
        /// Get all door frames for the given vendor id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.DoorFrame>> GetAllAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Returns all predefined door frames for the given vendor.
        /// </summary>
        /// <returns>List of predefined door frames.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.DoorFrame>> GetAllPredefinedByVendorIdAsync(string vendorId);
        
        /// <summary>
        /// Returns all predefined door frames for the given vendor.
        /// </summary>
        /// <returns>List of predefined door frames.</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.DoorFrame>> GetAllPredefinedByVendorIdAsync(string vendorId, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Obtains a door frame by id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.DoorFrame> GetAsync(string id);
        
        /// <summary>
        /// Obtains a door frame by id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.DoorFrame> GetAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Deletes a door frame by id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeleteAsync(string id);
        
        /// <summary>
        /// Deletes a door frame by id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeleteAsync(string id, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Obtains a predefined door frame by id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.DoorFrame> GetPredefined2Async(string id);
        
        /// <summary>
        /// Obtains a predefined door frame by id.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.DoorFrame> GetPredefined2Async(string id, System.Threading.CancellationToken cancellationToken);
    }


}
