/*
 * Builds a User from the standard OpenID Connect claims of a ClaimsPrincipal.
 */
using System.Security.Claims;
using System.Security.Principal;
using System.Linq;
using FendeVio.Models;

namespace FendeVio.Core
{
    public static class PrincipalExtensions
    {
        public static User GetUserFromPrincipal(this IPrincipal principal)
        {
            if (principal is ClaimsPrincipal user)
            {
                // An "email" claim is required, because First throws InvalidOperationException
                // without one; the name and phone claims become null when absent.
                return new User
                {
                    Email = user.Claims.First(c => c.Type == "email").Value,
                    FirstName = user.Claims.FirstOrDefault(c => c.Type == "given_name")?.Value,
                    LastName = user.Claims.FirstOrDefault(c => c.Type == "family_name")?.Value,
                    PhoneNumber = user.Claims.FirstOrDefault(c => c.Type == "phone")?.Value
                };
            }

            // Any principal that is not a ClaimsPrincipal is rejected.
            throw new System.NotSupportedException("Principal must be a claims principal");
        }
    }
}
