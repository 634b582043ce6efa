/*
 * Holds the current user's permissions fetched from the API and answers capability checks from
 * them. LoadUserPermissions reads the user id from the thread principal, then fills the feature
 * flag, owner flag and permission list. Any failure resets the service to unrestricted mode and
 * sets LoadFailed. HasAction allows every action while roles and permissions are off, but
 * HasGrantedAction requires the feature on plus an explicit grant. Job checks also pass for the
 * job's owner.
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
    /// <summary>
    /// Evaluates permission hints loaded from the API for the current user. Server remains authoritative.
    /// </summary>
    public class UserPermissionsService : IUserPermissionsService
    {
        private readonly IApiClient _apiClient;

        private bool _rolesAndPermissionsEnabled;
        private bool _isCompanyOwner;
        private List<ResourcePermission> _permissions = new List<ResourcePermission>();

        public bool IsActive => _rolesAndPermissionsEnabled;
        public bool LoadFailed { get; private set; }

        private string _currentUserId;
        /// <summary>
        /// Read lazily from the principal. A null result is not cached, so the next access reads it
        /// again.
        /// </summary>
        public string CurrentUserId => _currentUserId ?? (_currentUserId = ReadUserIdFromPrincipal());

        public UserPermissionsService(IApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public async Task LoadUserPermissions()
        {
            // Read before the API call, so owner checks still work when loading fails.
            _currentUserId = ReadUserIdFromPrincipal();

            try
            {
                MePermissionsResponse response = await _apiClient.Me.GetPermissionsAsync();

                _rolesAndPermissionsEnabled = response.RolesAndPermissionsEnabled;
                _isCompanyOwner = response.IsCompanyOwner;
                // A null list becomes empty, so the Any check below never sees a null list.
                _permissions = response.Permissions ?? new List<ResourcePermission>();
                LoadFailed = false;
            }
            catch (ApiException)
            {
                // Both catch branches do the same thing, so every exception leads to the reset.
                ResetToUnrestricted();
            }
            catch
            {
                ResetToUnrestricted();
            }
        }

        /// <summary>
        /// With the feature off, HasAction returns true for every check. CanViewChangeLog still
        /// returns false unless the user is company owner, and after a reset that flag is false
        /// too.
        /// </summary>
        private void ResetToUnrestricted()
        {
            _rolesAndPermissionsEnabled = false;
            _isCompanyOwner = false;
            _permissions = new List<ResourcePermission>();
            LoadFailed = true;
        }

        /// <summary>
        /// The grant counts only when roles and permissions are enabled, so with the feature off
        /// only a company owner can view.
        /// </summary>
        public bool CanViewChangeLog => _isCompanyOwner
            || HasGrantedAction(PermissionGroups.AccountAdmin.Resource, "ViewChangeLog");

        public bool CanCreateCatalog() => HasAction("catalog/*", "CreateCatalog");
        public bool CanUpdateCatalog() => HasAction("catalog/*", "UpdateCatalog");
        public bool CanDeleteCatalog() => HasAction("catalog/*", "DeleteCatalog");
        public bool CanManageTeamSettings() => HasAction("catalog/*", "ManageTeamSettings");

        /// <summary>
        /// The owner shortcut works even without any grant. IsOwner is false when no user id is
        /// known, so a null jobOwnerId never matches.
        /// </summary>
        public bool CanUpdateJob(string jobOwnerId) => IsOwner(jobOwnerId)
            || HasAction("job/*", "UpdateJob");

        public bool CanDeleteJob(string jobOwnerId) => IsOwner(jobOwnerId)
            || HasAction("job/*", "DeleteJob");

        /// <summary>
        /// Reads the user id from the <c>sub</c> claim of the current principal.
        /// </summary>
        private static string ReadUserIdFromPrincipal()
            => (Thread.CurrentPrincipal as ClaimsPrincipal)?.FindFirst("sub")?.Value;

        private bool IsOwner(string ownerId)
        {
            return CurrentUserId != null && CurrentUserId == ownerId;
        }

        private bool HasAction(string resource, string action)
        {
            if (!_rolesAndPermissionsEnabled)
            {
                return true;
            }

            return HasGrantedAction(resource, action);
        }

        private bool HasGrantedAction(string resource, string action)
        {
            return _rolesAndPermissionsEnabled
                && _permissions.Any(p => p.Resource == resource && p.Actions.Contains(action));
        }
    }
}
