using System;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Main-module view of effective editor-facing permissions. Views can bind to
/// this through <c>UserPermissionsProvider</c>, but the permission check must
/// stay here.
/// </summary>
public interface IEditorPermissionContext
{
    /// <summary>
    /// Reflects the active job only; listen to ActiveJobChanged to re-read these values when
    /// another job opens.
    /// </summary>
    bool CanEditActiveJob { get; }

    bool CanEditCatalog { get; }

    bool CanDeleteCatalog { get; }

    bool CanManageTeamSettings { get; }

    bool IsActiveJobReadOnly { get; }

    bool CanToggleActiveJobReadOnly { get; }

    event EventHandler ActiveJobChanged;
}
