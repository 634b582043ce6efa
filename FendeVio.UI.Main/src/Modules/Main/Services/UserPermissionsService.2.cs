/*
 * Decides which catalog and job actions the signed-in user may take, using a permission set
 * fetched once from the API. LoadUserPermissions must run first. Until then, and after any failed
 * fetch, the roles flag stays off and every HasAction check passes, while the change-log check
 * still needs company ownership. Once the flag is on, an exact grant is required, though job
 * owners may always update or delete their own jobs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services
{
    public class UserPermissionsService : IUserPermissionsService
    {
        private readonly IApiClient _apiClient;
        private bool _rolesAndPermissionsEnabled = false;
        private bool _isCompanyOwner = false;
        private string _currentUserId;
        public bool IsActive => _rolesAndPermissionsEnabled;
        /// <summary>
        /// The principal is read lazily on first access, but a null result is not cached, so it is
        /// read again on each access until a user id appears.
        /// </summary>
        public string CurrentUserId => _currentUserId ?? (_currentUserId = ReadUserIdFromPrincipal());
        private List<ResourcePermission> _permissions = new();

        public UserPermissionsService(IApiClient apiClient) => _apiClient = apiClient;

        public async Task LoadUserPermissions()
        {
            // Always overwritten before the API call, so owner checks use the principal present at
            // load time.
            _currentUserId = ReadUserIdFromPrincipal();

            try
            {
                var response = await _apiClient.Me.GetPermissionsAsync();
                _rolesAndPermissionsEnabled = response.RolesAndPermissionsEnabled;
                _isCompanyOwner = response.IsCompanyOwner;
                // A missing list becomes empty so the query in HasGrantedAction never runs over
                // null.
                _permissions = response.Permissions ?? new List<ResourcePermission>();
            }
            catch (ApiException)
            {
                // API failure: fail open
                _rolesAndPermissionsEnabled = false;
                _isCompanyOwner = false;
                _permissions = new List<ResourcePermission>();
            }
            catch
            {
                // never let a permissions failure kill login
                _rolesAndPermissionsEnabled = false;
                _isCompanyOwner = false;
                _permissions = new List<ResourcePermission>();
            }
        }

        // CompanyOwner bypasses the matrix entirely; otherwise the ACCOUNT-ADMIN row.
        public bool CanViewChangeLog =>
            _isCompanyOwner || HasGrantedAction(PermissionGroups.AccountAdmin.Resource, "ViewChangeLog");

        // TEAM SETTINGS group.
        public bool CanCreateCatalog() => HasAction("catalog/*", "CreateCatalog");
        public bool CanUpdateCatalog() => HasAction("catalog/*", "UpdateCatalog");
        public bool CanDeleteCatalog() => HasAction("catalog/*", "DeleteCatalog");
        public bool CanManageTeamSettings() => HasAction("catalog/*", "ManageTeamSettings");

        // JOBS group. Owner-or-grant: a job's owner can always update/delete it; a team member needs the grant.
        public bool CanUpdateJob(string jobOwnerId) => IsOwner(jobOwnerId) || HasAction("job/*", "UpdateJob");
        public bool CanDeleteJob(string jobOwnerId) => IsOwner(jobOwnerId) || HasAction("job/*", "DeleteJob");

        // Reads the `sub` claim of the current principal. Falls back to null when unauthenticated.
        private static string ReadUserIdFromPrincipal() =>
            (Thread.CurrentPrincipal as ClaimsPrincipal)?.FindFirst("sub")?.Value;

        /// <summary>
        /// Requires a known user id, so a null owner id never matches an unauthenticated user.
        /// </summary>
        private bool IsOwner(string ownerId) => CurrentUserId != null && CurrentUserId == ownerId;

        // Fail-open while the flag is off, a grant is required once it is on.
        private bool HasAction(string resource, string action)
        {
            if (!_rolesAndPermissionsEnabled) return true;
            return HasGrantedAction(resource, action);
        }

        private bool HasGrantedAction(string resource, string action) =>
            _rolesAndPermissionsEnabled && _permissions.Where(p => p.Resource == resource).Any(p => p.Actions.Contains(action));
    }
}
