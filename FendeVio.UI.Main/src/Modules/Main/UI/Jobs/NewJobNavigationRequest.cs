/*
 * Immutable navigation parameter for the new-job view. Both constructors reject a null user and
 * set Mode to Create; the second also requires a source job id and may carry a suggested name, and
 * NewJobViewModel treats a present job id as a request to copy that job to another vendor.
 */
using System;
using FendeVio.Models;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Jobs
{
    public class NewJobNavigationRequest
    {
        public NewJobNavigationRequest(User user)
        {
            User = user ?? throw new ArgumentNullException();
            Mode = ModificationMode.Create;

        }
        
        public NewJobNavigationRequest(User user, string jobId, string suggestedName = null)
        {
            User = user ?? throw new ArgumentNullException();
            JobId = jobId ?? throw new ArgumentNullException(nameof(jobId));
            SuggestedName = suggestedName;
            Mode = ModificationMode.Create;
        }
        
        public User User { get; }
        public string JobId { get; }
        public string SuggestedName { get; }
        public ModificationMode Mode { get; }
    }
}
