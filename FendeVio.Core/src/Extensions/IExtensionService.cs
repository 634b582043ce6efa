/*
 * Declares how extensions are found, loaded and queried: discovery and refresh return lists of
 * ExtensionInfo, the discovered extensions are exposed as a dictionary keyed by string, and single
 * extensions are loaded and checked by id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FendeVio.Core.Extensions;

public interface IExtensionService
{
    IReadOnlyDictionary<string, ExtensionInfo> GetDiscoveredExtensions();

    Task<List<ExtensionInfo>> DiscoverExtensionsAsync();

    Task<List<ExtensionInfo>> RefreshExtensionsAsync();

    Task<ExtensionManifest> LoadManifestAsync(string manifestPath);

    string GetExtensionsFolderPath();

    Task<bool> LoadExtensionAsync(ExtensionInfo extensionInfo);

    bool IsExtensionLoaded(string extensionId);

    bool IsExtensionAvailable(string extensionId);

    /// <summary>Ids of all currently-loaded extensions.</summary>
    IEnumerable<string> GetLoadedExtensionIds();
}
