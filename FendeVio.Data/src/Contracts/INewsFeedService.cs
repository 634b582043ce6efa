using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Data.Contracts
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface INewsFeedService
    {
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FeedPost>> GetAllAsync();

        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.List<FeedPost>> GetAllAsync(System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task CreateAsync(FeedPost _updateFeedMessage);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task CreateAsync(FeedPost _updateFeedMessage, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task UpdateAsync(FeedPost _updateFeedMessage);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task UpdateAsync(FeedPost _updateFeedMessage, System.Threading.CancellationToken cancellationToken);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteAsync(FeedPost fp);

        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteAsync(FeedPost fp, System.Threading.CancellationToken cancellationToken);

    }
}
