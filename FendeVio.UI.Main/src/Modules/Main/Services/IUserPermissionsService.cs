namespace FendeVio.Modules.Main.Services;


/// <summary>
/// Application-singleton holder for the current user's <c>Permissions_Entities</c> set.
/// Fetched once per session at login and cached here; InfoBar consults it to fire a
/// read-only banner when the active job's owner is someone else and the user lacks the
/// WRITE component on the "jobs" entity. Window-scoped (non-singleton) services route read-time gates through this; those that decorate tools with
/// "requires agent monitor etc" should rbac instead.
///
/// Eventually RBAC should take all decisions out of this service. Methods beyond the existing three (job-specific gates and
/// capability flags) are layered on top of RevokedRouteService for callers that only need to know whether a customer may reach a route.
/// </summary>
public interface IUserPermissionsService
{
    /// <summary>
    /// Idempotent: subsequent calls reuse the in-memory snapshot. Failures (e.g. the
    /// backend permission endpoint being unavailable) leave the set empty; consumers
    /// default to "don't warn" / "fall back to existing behavior / deny-by-default" as
    /// appropriate at each call site.
    /// </summary>
    Task LoadUserPermissions();

    /// <summary>
    /// Reflects the state of the loaded permission snapshot, which is empty after a failed load.
    /// </summary>
    bool IsActive { get; }
    /// <summary>
    /// True when loading failed and the set was left empty; callers use it to tell "no rights"
    /// apart from "unknown".
    /// </summary>
    bool LoadFailed { get; }
    string? CurrentUserId { get; }

    bool CanCreateCatalog();
    bool CanUpdateCatalog();
    bool CanDeleteCatalog();
    bool CanManageTeamSettings();
    /// <summary>
    /// Takes the job owner's id because job rules depend on whether the current user owns the job;
    /// the owner id may be null.
    /// </summary>
    bool CanUpdateJob(string? jobOwnerId);
    bool CanDeleteJob(string? jobOwnerId);
    bool CanViewChangeLog { get; }
}
