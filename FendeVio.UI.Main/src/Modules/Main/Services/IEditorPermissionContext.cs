namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Mediator that projects the active editor job's "is ready" contract and the
/// current user's <c>Permissions_Entities</c> rules into a handful of yes/no booleans the editor UI binds
/// directly. Editor controls reference this and only this — they don't see plan state or rule triplets.
/// </summary>
public interface IEditorPermissionContext
{
	/// <summary>
	/// True when SOCKET has granted ownership of the active job, plan has loaded at least once, and the current user's job rules permit edit. False everywhere else.
	/// </summary>
	bool CanEditActiveJob { get; }

	/// <summary>
	/// Catalog write attempt, catalog delete attempt, and team-settings manage attempt permitted.
	/// Each entity key (<c>catalog</c>, <c>team_settings</c>) is rule-row gated. Each of the cataloging permissions require the socket session to be ready and not readOnly.
	/// </summary>
	bool CanEditCatalog { get; }

	/// <summary>
	/// Like CanEditCatalog, this needs the socket session to be ready and not read-only, and is
	/// also gated by the matching rule row.
	/// </summary>
	bool CanDeleteCatalog { get; }
	/// <summary>
	/// Gated by the team_settings entity key rather than catalog.
	/// </summary>
	bool CanManageTeamSettings { get; }

	/// <summary>
	/// True when the active tab's job is read-only: socket session has not yet granted control. Editor toolstrip binds this to switch its "read-only" button to a prompt.
	/// </summary>
	bool IsActiveJobReadOnly { get; }

	/// <summary>
	/// True when the button that toggles read-only state should be enabled. True when information about the active job has been fetched (inline or by fetch), and the current user is still active.
	/// </summary>
	bool CanToggleActiveJobReadOnly { get; }

	/// <summary>
	/// Raised after a permission or socket-control transition that could change any of the booleans above.
	/// </summary>
	event EventHandler? ActiveJobChanged;
}
