using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Models;

/// <summary>
/// Metadata for the permission groups: each a resource pattern plus the actions a team member can
/// be granted on it. This is the source of truth the permissions UI renders from, so adding a
/// new group or action is a single edit here rather than a change across the view.
/// </summary>
public static class PermissionGroups
{
    /// <summary>
    /// Permission records granted by default.
    /// </summary>
    public static List<ResourcePermission> DefaultsOnEnable =>
    [
        new ResourcePermission(Catalogs.Resource, [.. Catalogs.AllActionKeys()]),
        new ResourcePermission(Jobs.Resource, [.. Jobs.AllActionKeys()])
    ];

    /// <summary>
    /// One permission record per group, granting every action of that group.
    /// </summary>
    public static List<ResourcePermission> AllPermissions()
    {
        // Follows the order of All and includes the owner-only AccountAdmin group.
        List<ResourcePermission> permissions = new();
        foreach (PermissionGroupDefinition group in All)
        {
            permissions.Add(new ResourcePermission(group.Resource, [.. group.AllActionKeys()]));
        }

        return permissions;
    }

    /// <summary>
    /// Checks only the AccountAdmin resource string, not the OwnerOnly flag, so a new owner-only
    /// group must also be added here.
    /// </summary>
    public static bool IsOwnerOnlyResource(string resource)
    {
        return resource == AccountAdmin.Resource;
    }

    /// <summary>
    /// Static fields initialise in textual order, so the group fields must stay above All and
    /// WildcardResources or those would capture nulls. Action keys are stored on
    /// ResourcePermission, so renaming a key changes what stored records mean.
    /// </summary>
    public static readonly PermissionGroupDefinition Catalogs = new(
        "Catalogs", "catalog/*", "Controls catalog creation and management.",
        [
            new("CreateCatalog", "Create", "Create new catalogs"),
            new("UpdateCatalog", "Update", "Edit any catalog"),
            new("DeleteCatalog", "Delete", "Delete any catalog"),
            new("ManageTeamSettings", "Team Settings", "Edit team-level settings such as new job defaults"),
        ]);

    public static readonly PermissionGroupDefinition Jobs = new(
        "Jobs", "job/*", "Controls access to jobs created by other team members.",
        [
            new("UpdateJob", "Update", "Edit any job, not just their own"),
            new("DeleteJob", "Delete", "Delete any job, not just their own"),
        ]);

    public static readonly PermissionGroupDefinition AccountAdmin = new(
        "Account Admin", "team-seats/*", "Only the company manager can grant these permissions.",
        [
            new("ManageTeamSeats", "Manage Seats", "Add or remove company members and assign seats"),
            new("AssignRoles", "Assign Permissions", "Change permissions for other team members"),
            new("ViewChangeLog", "View Change Log", "View the company's change log"),
        ],
        ownerOnly: true);

    /// <summary>
    /// Every group, in the order the UI renders them.
    /// </summary>
    public static readonly IReadOnlyList<PermissionGroupDefinition> All =
    [
        Catalogs,
        Jobs,
        AccountAdmin
    ];

    /// <summary>
    /// Resources that use the "<c>/*</c>" wildcard against a prefix (e.g. <c>"job/*"</c>).
    /// </summary>
    public static readonly IReadOnlySet<string> WildcardResources =
        new HashSet<string>
        {
            Catalogs.Resource,
            Jobs.Resource,
            AccountAdmin.Resource,
        };
}

/// <summary>
/// One permission group: the resource pattern plus the individual actions the UI exposes.
/// </summary>
public sealed class PermissionGroupDefinition
{
    /// <summary>
    /// The actions array is kept as passed, not copied, so its elements can still be replaced
    /// through Actions.
    /// </summary>
    public PermissionGroupDefinition(string label, string resource, string description,
        ActionDefinition[] actions, bool ownerOnly = false)
    {
        Label = label;
        Resource = resource;
        Description = description;
        Actions = actions;
        OwnerOnly = ownerOnly;
    }

    /// <summary>
    /// The human-readable group name (e.g. "Catalogs").
    /// </summary>
    public string Label { get; }

    /// <summary>
    /// The resource pattern, kept in the wildcard form used for persistence and access checks
    /// (e.g. <c>"catalog/*"</c>).
    /// </summary>
    public string Resource { get; }

    /// <summary>
    /// Explains what the permission controls.
    /// </summary>
    public string Description { get; }

    /// <summary>
    /// The individual checkbox actions this group exposes, in display order.
    /// </summary>
    public ActionDefinition[] Actions { get; }

    /// <summary>
    /// Whether only the company manager can receive this permission.
    /// </summary>
    public bool OwnerOnly { get; }

    /// <summary>
    /// Returns a new array in display order on each call, so callers may change it freely.
    /// </summary>
    public string[] AllActionKeys()
    {
        string[] keys = new string[Actions.Length];
        for (int index = 0; index < Actions.Length; index++)
        {
            keys[index] = Actions[index].Key;
        }

        return keys;
    }
}

/// <summary>
/// One checkbox within a permission group.
/// </summary>
public sealed class ActionDefinition
{
    public ActionDefinition(string key, string label, string description = null)
    {
        Key = key;
        Label = label;
        Description = description;
    }

    /// <summary>
    /// The action key stored on the <see cref="ResourcePermission"/> (e.g. "CreateCatalog").
    /// </summary>
    public string Key { get; }

    /// <summary>
    /// The text shown next to the checkbox.
    /// </summary>
    public string Label { get; }

    /// <summary>
    /// Help text shown under the label; optional.
    /// </summary>
    public string Description { get; }
}
