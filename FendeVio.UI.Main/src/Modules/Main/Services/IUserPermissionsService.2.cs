using System.Threading.Tasks;

namespace FendeVio.Modules.Main.Services;

public interface IUserPermissionsService
{
    /// <summary>
    /// Loads the current user's identity, team dataset roles, and resolves
    /// the effective permissions.
    /// </summary>
    Task LoadUserPermissions();

    /// <summary>
    /// Whether user identity/team context has been resolved via
    /// <see cref="LoadUserPermissions"/>.
    /// </summary>
    bool IsActive { get; }

    /// <summary>
    /// The active team user id, or <see langword="null"/> when not resolved.
    /// </summary>
    string CurrentUserId { get; }

    /// <summary>
    /// Each check returns false until LoadUserPermissions has made IsActive true.
    /// </summary>
    bool CanCreateCatalog();

    bool CanUpdateCatalog();

    bool CanDeleteCatalog();

    bool CanManageTeamSettings();

    /// <summary>
    /// jobOwnerId lets owners keep rights over their own jobs that other roles may lack.
    /// </summary>
    bool CanUpdateJob(string jobOwnerId);

    bool CanDeleteJob(string jobOwnerId);

    bool CanViewChangeLog { get; }
}
