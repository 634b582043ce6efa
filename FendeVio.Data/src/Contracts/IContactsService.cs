using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    using System.Collections.Generic;
    using System.Linq; 
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading;
    using System.Threading.Tasks;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public  interface IContactsService
    {

        /// <summary>
        /// Gets all contacts for a team.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Contact>> GetAllContactsAsync();
        
        /// <summary>
        /// Gets all contacts for a team.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FendeVio.Models.Contact>> GetAllContactsAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Adds a new contact to the team contact list and assigns permissions based on the provided role.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Contact> AddContactAsync(FendeVio.Models.Contact contact);
        
        /// <summary>
        /// Adds a new contact to the team contact list and assigns permissions based on the provided role.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<FendeVio.Models.Contact> AddContactAsync(FendeVio.Models.Contact contact, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Updates an existing contact in the team contact list, including permissions if the role changes.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task UpdateContactAsync(string id, FendeVio.Models.Contact contact);
        
        /// <summary>
        /// Updates an existing contact in the team contact list, including permissions if the role changes.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task UpdateContactAsync(string id, FendeVio.Models.Contact contact, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Delete a contact from the team contact list.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeleteContactAsync(string id);
        
        /// <summary>
        /// Delete a contact from the team contact list.
        /// </summary>
        /// <returns>Success</returns>
        /// <exception cref="FendeVioClientException">A server side error occurred.</exception>
        System.Threading.Tasks.Task DeleteContactAsync(string id, System.Threading.CancellationToken cancellationToken);
    }


}
