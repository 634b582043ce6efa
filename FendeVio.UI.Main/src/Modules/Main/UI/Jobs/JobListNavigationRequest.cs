/*
 * Wraps one User for navigation; the constructor stores it without a null check.
 */
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Jobs
{
    public class JobListNavigationRequest
    {
        public JobListNavigationRequest(User user)
        {
            User = user;
        }

        public User User { get; set; }
    }
}
