namespace FendeVio.Core.Extensions;

/// <summary>A UI element one extension declares it provides, so the host can gather
/// every extension's contributions and apply them uniformly.</summary>
public sealed record DeclaredContract(
    string ExtensionId,
    string Id,
    string DisplayName);
