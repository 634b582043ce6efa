/*
 * Answers two questions about extension contracts. GetDeclared lists the implementations that
 * manifests declare for a contract name, using manifest data alone. GetInstances returns live
 * objects of a CLR contract type, built by scanning each loaded extension's assembly for concrete
 * types with a public parameterless constructor. Scan results are cached per assembly and
 * contract, so later calls return the same instances instead of constructing new ones.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Extensions.Logging;

namespace FendeVio.Core.Extensions;

/// <summary>
/// Contract discovery by scanning. Instances are created on demand — always from the assembly the
/// extension actually loaded — and scans are cached by assembly and contract.
/// <see cref="ExtensionManifest.QualifiedAssemblyName"/> is never used to resolve a type.
/// </summary>
public class ExtensionContractCatalog : IExtensionContractCatalog
{
    private readonly IExtensionService _extensionService;
    private readonly ILogger<ExtensionContractCatalog> _logger;
    /// <summary>
    /// Entries are never removed, so each instance Scan creates is shared by all callers for as
    /// long as this catalog lives.
    /// </summary>
    private readonly ConcurrentDictionary<(Assembly Assembly, Type Contract), IReadOnlyList<object>> _scanCache = new();

    public ExtensionContractCatalog(IExtensionService extensionService, ILogger<ExtensionContractCatalog> logger)
    {
        _extensionService = extensionService;
        _logger = logger;
    }

    /// <inheritdoc />
    public IReadOnlyList<DeclaredContract> GetDeclared(string contractTypeName)
    {
        var declared = new List<DeclaredContract>();
        foreach (var info in _extensionService.GetDiscoveredExtensions().Values)
        {
            // Manifests that failed to load, are disabled, target another host version or lack an
            // id contribute no declarations.
            if (!info.IsManifestLoaded || !info.Manifest.Enabled || info.IsVersionMismatch
                || info.Manifest.Provides == null || string.IsNullOrWhiteSpace(info.Manifest.Id))
            {
                continue;
            }

            foreach (var provided in info.Manifest.Provides)
            {
                // Contract names match exactly and case-sensitively; provisions without an id are
                // skipped, and a blank display name falls back to the id.
                if (!string.IsNullOrWhiteSpace(provided.Id)
                    && string.Equals(provided.Contract, contractTypeName, StringComparison.Ordinal))
                {
                    declared.Add(new DeclaredContract(
                        info.Manifest.Id,
                        provided.Id,
                        string.IsNullOrWhiteSpace(provided.DisplayName) ? provided.Id : provided.DisplayName));
                }
            }
        }

        return declared;
    }

    /// <inheritdoc />
    public IReadOnlyList<T> GetInstances<T>() where T : class
    {
        var instances = new List<T>();
        var discovered = _extensionService.GetDiscoveredExtensions();
        // Walks loaded ids rather than all discovered ones, so unloaded extensions never yield
        // instances; a loaded id missing from the discovered map is skipped without a log entry.
        foreach (var extensionId in _extensionService.GetLoadedExtensionIds())
        {
            if (!discovered.TryGetValue(extensionId, out var info))
            {
                continue;
            }

            var assembly = ExtensionAssemblyLocator.Find(info);
            if (assembly == null)
            {
                _logger.LogWarning("Extension {ExtensionId} is loaded but its assembly was not found", extensionId);
                continue;
            }

            // Scan that assembly — never a guessed copy — so results are stable across folders.
            var scanned = _scanCache.GetOrAdd((assembly, typeof(T)), key => Scan(key.Assembly, key.Contract));
            // Cast<T> cannot fail here because Scan kept only types for which
            // typeof(T).IsAssignableFrom held.
            instances.AddRange(scanned.Cast<T>());
        }

        return instances;
    }

    private IReadOnlyList<object> Scan(Assembly assembly, Type contract)
    {
        Type[] types;
        try
        {
            types = assembly.GetExportedTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            _logger.LogWarning(ex, "Partial type load scanning {Assembly}", assembly.GetName().Name);
            // On a partial load, null slots for types that failed are dropped and only top-level
            // public types are kept.
            types = ex.Types.Where(t => t != null && t.IsPublic).ToArray()!;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Could not scan {Assembly} for {Contract}", assembly.GetName().Name, contract.FullName);
            return Array.Empty<object>();
        }

        var found = new List<object>();
        foreach (var type in types)
        {
            // Candidates must be concrete, assignable to the contract, and have a public
            // parameterless constructor.
            if (type.IsAbstract || type.IsInterface || !contract.IsAssignableFrom(type)
                || type.GetConstructor(Type.EmptyTypes) == null)
            {
                continue;
            }
            try
            {
                // A constructor that throws is logged and that type skipped; the remaining types
                // still produce instances.
                found.Add(Activator.CreateInstance(type)!);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Could not create {Type} for {Contract}", type.FullName, contract.FullName);
            }
        }

        return found;
    }
}
