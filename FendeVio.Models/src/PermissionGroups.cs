namespace FendeVio.Models;

/// <summary>
/// The resources and actions a company manager may grant to a team member.
/// Each group's Resource is the resource its actions control, and includes a trailing
/// wildcard segment (e.g. "catalog/*").
/// </summary>
public static class PermissionGroups
{
	// --- Catalogs ---
	// catalog/* matches catalog/<id>.

	public static readonly PermissionGroupDefinition Catalogs = new(
		label: "Catalogs",
		resource: "catalog/*",
		description: "Controls catalog creation and management.",
		actions: new[]
		{
			new ActionDefinition("CreateCatalog",     "Create",        "Create new catalogs"),
			new ActionDefinition("UpdateCatalog",     "Update",     "Edit any catalog"),
			new ActionDefinition("DeleteCatalog",     "Delete",     "Delete any catalog"),
			new ActionDefinition("ManageTeamSettings", "Team Settings", "Edit team-level settings such as new job defaults")
		});

	// --- Jobs ---
	// job/*.

	public static readonly PermissionGroupDefinition Jobs = new(
		label: "Jobs",
		resource: "job/*",
		description: "Controls access to jobs created by other team members.",
		actions: new[]
		{
			new ActionDefinition("UpdateJob",         "Update",     "Edit any job, not just their own"),
			new ActionDefinition("DeleteJob",         "Delete",     "Delete any job, not just their own")
		});

	// --- Account admin ---
	// Owner-only.

	public static readonly PermissionGroupDefinition AccountAdmin = new(
		label: "Account Admin",
		resource: "team-seats/*",
		description: "Only the company manager can grant these permissions.",
		actions: new[]
		{
			new ActionDefinition("ManageTeamSeats", "Manage Seats", "Add or remove company members and assign seats"),
			new ActionDefinition("AssignRoles",     "Assign Permissions",     "Change permissions for other team members"),
			new ActionDefinition("ViewChangeLog",   "View Change Log",   "View the company's change log")
		},
		ownerOnly: true);

	/// <summary>
	/// This order sets the order of AllPermissions. A group added here also joins WildcardResources
	/// and AllPermissions, but not DefaultsOnEnable, which lists its groups explicitly.
	/// </summary>
	public static readonly IReadOnlyList<PermissionGroupDefinition> All = new[]
	{
		Catalogs, Jobs, AccountAdmin
	};

	/// <summary>
	/// Every resource used in any group, with its wildcard segment (e.g. "catalog/*").
	/// </summary>
	public static readonly IReadOnlySet<string> WildcardResources =
		new HashSet<string>(All.Select(g => g.Resource));

	/// <summary>
	/// Default permissions granted when company membership is enabled.
	/// These defaults are limited to Catalogs and Jobs; Account Admin permissions are
	/// owner-only and never count as defaults.
	/// </summary>
	public static List<ResourcePermission> DefaultsOnEnable =>
		new()
		{
			new(Catalogs.Resource, new(Catalogs.AllActionKeys())),
			new(Jobs.Resource,     new(Jobs.AllActionKeys()))
		};

	/// <summary>
	/// All permissions of every group.
	/// Includes all of Catalogs, Jobs, and Account Admin.
	/// </summary>
	public static List<ResourcePermission> AllPermissions()
	{
		// Unlike DefaultsOnEnable, this includes the owner-only Account Admin group. A fresh list
		// is built on each call.
		var allPerms = new List<ResourcePermission>();
		foreach (var group in All)
		{
			allPerms.Add(new(group.Resource, new(group.AllActionKeys())));
		}
		return allPerms;
	}

	/// <summary>
	/// Whether a grant on this resource may only come from the account owner (e.g. "team-seats/*").
	/// </summary>
	public static bool IsOwnerOnlyResource(string resource) => resource == AccountAdmin.Resource;
}

/// <summary>
/// A small group of related actions displayed together in manager UI.
/// </summary>
public sealed class PermissionGroupDefinition
{
	/// <summary>
	/// Only AccountAdmin passes ownerOnly: true. IsOwnerOnlyResource compares against
	/// AccountAdmin's resource string and does not read this flag.
	/// </summary>
	public PermissionGroupDefinition(string label, string resource, string description, ActionDefinition[] actions, bool ownerOnly = false)
	{
		Label = label;
		Resource = resource;
		Description = description;
		Actions = actions;
		OwnerOnly = ownerOnly;
	}

	public string Label { get; }
	public string Resource { get; }
	public string Description { get; }
	public ActionDefinition[] Actions { get; }
	public bool OwnerOnly { get; }

	/// <summary>
	/// The keys are returned in declaration order in a new array, so callers cannot alter Actions
	/// through it.
	/// </summary>
	public string[] AllActionKeys()
	{
		var keys = new string[Actions.Length];
		for (var i = 0; i < Actions.Length; i++)
		{
			keys[i] = Actions[i].Key;
		}
		return keys;
	}
}

public sealed class ActionDefinition
{
	/// <summary>
	/// Key, not Label, is what AllActionKeys places into ResourcePermission grants.
	/// </summary>
	public ActionDefinition(string key, string label, string description = null)
	{
		Key = key;
		Label = label;
		Description = description;
	}

	public string Key { get; }
	public string Label { get; }
	public string Description { get; }
}
