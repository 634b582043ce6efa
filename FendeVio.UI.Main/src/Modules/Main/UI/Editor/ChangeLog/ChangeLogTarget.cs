namespace FendeVio.Modules.Main.UI.Editor.ChangeLog;

/// <summary>
/// Pure target for a standalone change log — collection + entity id (+ optional alternate id).
/// </summary>
public sealed class ChangeLogTarget
{
    /// <summary>
    /// Created by the factory below or by object initialisers, and sent to the open window through
    /// ChangeLogTargetChangedEvent.
    /// </summary>
    public string? CollectionName { get; init; }
    public string? EntityId { get; init; }
    public string? DisplayName { get; init; }

    /// <summary>Original id when it differs from <see cref="EntityId"/>.</summary>
    public string? AlternateEntityId { get; init; }

    /// <summary>Whether the target is job-scoped.</summary>
    public bool IsJobScoped { get; init; }

    public bool HasEntityId => !string.IsNullOrWhiteSpace(EntityId);

    public static ChangeLogTarget ForVendorObject(
        string collectionName,
        string entityId,
        string displayName,
        string originalId,
        bool isJobScoped)
    {
        // A whitespace-only id counts as no id, and EntityId is then stored as null.
        bool hasId = !string.IsNullOrWhiteSpace(entityId);
        // The alternate id is kept only when there is an entity id and the original id is
        // non-blank and different.
        string? alternate = hasId
            && !string.IsNullOrWhiteSpace(originalId)
            && originalId != entityId
                ? originalId
                : null;

        return new ChangeLogTarget
        {
            CollectionName = collectionName,
            EntityId = hasId ? entityId : null,
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? (hasId ? entityId : "New") : displayName,
            AlternateEntityId = alternate,
            IsJobScoped = isJobScoped
        };
    }
}
