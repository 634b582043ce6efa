/*
 * Finds extension folders beside the app's base directory, reads each folder's extension.json, and
 * registers every valid, version-matching extension as an on-demand Prism module. Discovery
 * results are cached by manifest Id under _discoveryLock. DiscoverExtensionsAsync serves that
 * cache after the first scan, and RefreshExtensionsAsync always rescans. LoadExtensionAsync then
 * asks Prism's module manager to load a module that the scan must already have added to the
 * catalog, and records it in _loadedExtensions. IsExtensionAvailable combines both dictionaries
 * with a check of the assembly file on disk.
 */
using Microsoft.Extensions.Logging;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace FendeVio.Core.Extensions
{
    /// <summary>
    /// Discovers extension folders, registers them as Prism modules and loads them on demand
    /// </summary>
    public class ExtensionService : IExtensionService
    {
        private readonly ILogger<ExtensionService> _logger;
        private readonly IModuleManager _moduleManager;
        private readonly IModuleCatalog _moduleCatalog;
        /// <summary>
        /// Keyed by manifest Id and written only by LoadExtensionAsync. A rescan does not clear it,
        /// so loaded state outlives a refresh.
        /// </summary>
        private readonly Dictionary<string, ExtensionInfo> _loadedExtensions = new();
        /// <summary>
        /// Rebuilt from scratch by each rescan. It holds only entries whose manifest loaded,
        /// including version-mismatched ones, and never folders whose manifest failed.
        /// </summary>
        private readonly Dictionary<string, ExtensionInfo> _discoveredExtensions = new();
        private readonly object _discoveryLock = new();
        /// <summary>
        /// Set after any completed scan, including one that found no Extensions folder, so
        /// DiscoverExtensionsAsync stops rescanning.
        /// </summary>
        private bool _extensionsDiscovered = false;

        private const string ExtensionsFolderName = "Extensions";
        private const string ManifestFileName = "extension.json";

        public ExtensionService(ILogger<ExtensionService> logger, IModuleManager moduleManager, IModuleCatalog moduleCatalog)
        {
            _logger = logger;
            _moduleManager = moduleManager;
            _moduleCatalog = moduleCatalog;
        }

        /// <summary>
        /// The cached path returns a new list built from the dictionary. Unlike the list from a
        /// fresh scan, it leaves out folders whose manifest failed to load.
        /// </summary>
        public async Task<List<ExtensionInfo>> DiscoverExtensionsAsync()
        {
            // Check if we already have cached extensions
            lock (_discoveryLock)
            {
                if (_extensionsDiscovered)
                {
                    _logger.LogDebug("Returning cached extensions");
                    return _discoveredExtensions.Values.ToList();
                }
            }

            // Discover extensions if not already cached
            return await RefreshExtensionsAsync();
        }

        /// <summary>
        /// Returns one entry for each folder that has an extension.json, including failed and
        /// mismatched ones carrying an ErrorMessage. Folders without a manifest are left out. If
        /// listing the folder throws, the outer catch logs it and returns what was gathered, and
        /// the cache is left as it was.
        /// </summary>
        public async Task<List<ExtensionInfo>> RefreshExtensionsAsync()
        {
            var extensions = new List<ExtensionInfo>();
            var extensionsPath = GetExtensionsFolderPath();

            try
            {
                // A missing folder counts as a finished scan with nothing found, which clears any
                // earlier cache.
                if (!Directory.Exists(extensionsPath))
                {
                    _logger.LogInformation("Extensions folder does not exist: {ExtensionsPath}", extensionsPath);
                    lock (_discoveryLock)
                    {
                        _discoveredExtensions.Clear();
                        _extensionsDiscovered = true;
                    }

                    return extensions;
                }

                // Get all subdirectories in the Extensions folder
                var extensionFolders = Directory.GetDirectories(extensionsPath);
                _logger.LogInformation("Found {Count} extension folders in {ExtensionsPath}", extensionFolders.Length, extensionsPath);

                foreach (var extensionFolder in extensionFolders)
                {
                    var manifestPath = Path.Combine(extensionFolder, ManifestFileName);

                    if (!File.Exists(manifestPath))
                    {
                        _logger.LogWarning("No manifest file found in extension folder: {ExtensionFolder}", extensionFolder);
                        continue;
                    }

                    // The path is set before parsing, so even a failed entry reports which folder
                    // it came from.
                    var extensionInfo = new ExtensionInfo
                    {
                        ExtensionPath = extensionFolder
                    };

                    try
                    {
                        var manifest = await LoadManifestAsync(manifestPath);
                        if (manifest != null)
                        {
                            extensionInfo.Manifest = manifest;
                            extensionInfo.IsManifestLoaded = true;

                            // Extensions are compiled against a specific app version: a mismatched copy may be
                            // compiled against an older Infrastructure and fail at runtime, so it is listed as
                            // mismatched but not registered.
                            if (!string.IsNullOrWhiteSpace(manifest.HostVersion) &&
                                !string.Equals(manifest.HostVersion, AppVersion.Current, StringComparison.OrdinalIgnoreCase))
                            {
                                // A blank HostVersion skips the check. Otherwise the match is an
                                // exact, case-insensitive string compare, so "1.2" and "1.2.0"
                                // count as a mismatch.
                                extensionInfo.IsVersionMismatch = true;
                                extensionInfo.ErrorMessage =
                                    $"Built for app version {manifest.HostVersion} but this app is {AppVersion.Current}.";

                                _logger.LogWarning(
                                    "Skipping extension {ExtensionName}: built for app version {HostVersion}, " +
                                    "running {AppVersion}",
                                    manifest.Name, manifest.HostVersion, AppVersion.Current);

                                // The continue skips the add at the end of the loop, so a
                                // mismatched entry is listed once.
                                extensions.Add(extensionInfo);
                                continue;
                            }

                            // Register the extension as a Prism module
                            var fullAssemblyPath = Path.GetFullPath(Path.Combine(extensionFolder, manifest.AssemblyFileName));

                            // Repeated scans see modules already added by earlier ones. Checking
                            // by name keeps a single catalog entry per Id.
                            var existing = _moduleCatalog.Modules.Any(m => m.ModuleName == manifest.Id);
                            if (!existing)
                            {
                                _moduleCatalog.AddModule(new ModuleInfo
                                {
                                    ModuleName = manifest.Id,
                                    ModuleType = manifest.QualifiedAssemblyName,
                                    Ref = "file://" + fullAssemblyPath.Replace("\\", "/"),
                                    InitializationMode = InitializationMode.OnDemand
                                });
                            }

                            _logger.LogInformation("Successfully loaded extension manifest: {ExtensionName} v{Version}",
                                manifest.Name, manifest.Version);
                        }
                        else
                        {
                            // LoadManifestAsync has already logged the specific reason; this entry
                            // only records that loading failed.
                            extensionInfo.ErrorMessage = "Failed to load manifest";
                            _logger.LogError("Failed to load manifest for extension in folder: {ExtensionFolder}", extensionFolder);
                        }
                    }
                    catch (Exception ex)
                    {
                        // One bad folder is recorded and logged, and the scan goes on with the
                        // rest.
                        extensionInfo.ErrorMessage = ex.Message;
                        _logger.LogError(ex, "Error loading extension from folder: {ExtensionFolder}", extensionFolder);
                    }

                    extensions.Add(extensionInfo);
                }

                // Update cached extensions
                lock (_discoveryLock)
                {
                    // Only entries with a manifest Id are cached. If two folders share an Id, the
                    // later one replaces the earlier here, while the returned list keeps both.
                    _discoveredExtensions.Clear();
                    foreach (var extension in extensions)
                    {
                        if (extension.Manifest != null && !string.IsNullOrWhiteSpace(extension.Manifest.Id))
                        {
                            _discoveredExtensions[extension.Manifest.Id] = extension;
                        }
                    }
                    _extensionsDiscovered = true;
                }

                _logger.LogInformation("Cached {Count} discovered extensions", _discoveredExtensions.Count);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error discovering extensions in folder: {ExtensionsPath}", extensionsPath);
            }

            return extensions;
        }

        /// <summary>
        /// The caller gets a copy of the dictionary, so later rescans don't change it. The
        /// ExtensionInfo objects inside are still shared.
        /// </summary>
        public IReadOnlyDictionary<string, ExtensionInfo> GetDiscoveredExtensions()
        {
            lock (_discoveryLock)
            {
                return new Dictionary<string, ExtensionInfo>(_discoveredExtensions);
            }
        }

        /// <summary>
        /// Returns null for a missing file, JSON that deserializes to null, invalid JSON, any I/O
        /// error, or a blank Id, Name, QualifiedAssemblyName or AssemblyFileName. Property names
        /// match case-insensitively, and other manifest fields are not required.
        /// </summary>
        public async Task<ExtensionManifest?> LoadManifestAsync(string manifestPath)
        {
            try
            {
                if (!File.Exists(manifestPath))
                {
                    _logger.LogWarning("Manifest file does not exist: {ManifestPath}", manifestPath);
                    return null;
                }

                var jsonContent = await File.ReadAllTextAsync(manifestPath);
                var manifest = JsonSerializer.Deserialize<ExtensionManifest>(jsonContent, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                if (manifest == null)
                {
                    _logger.LogError("Failed to deserialize manifest file: {ManifestPath}", manifestPath);
                    return null;
                }

                // Validate required fields
                if (string.IsNullOrWhiteSpace(manifest.Id))
                {
                    _logger.LogError("Extension manifest missing required field 'Id': {ManifestPath}", manifestPath);
                    return null;
                }

                if (string.IsNullOrWhiteSpace(manifest.Name))
                {
                    _logger.LogError("Extension manifest missing required field 'Name': {ManifestPath}", manifestPath);
                    return null;
                }

                if (string.IsNullOrWhiteSpace(manifest.QualifiedAssemblyName))
                {
                    _logger.LogError("Extension manifest missing required field 'QualifiedAssemblyName': {ManifestPath}", manifestPath);
                    return null;
                }

                if (string.IsNullOrWhiteSpace(manifest.AssemblyFileName))
                {
                    _logger.LogError("Extension manifest missing required field 'AssemblyFileName': {ManifestPath}", manifestPath);
                    return null;
                }

                return manifest;
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Invalid JSON in manifest file: {ManifestPath}", manifestPath);
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading manifest file: {ManifestPath}", manifestPath);
                return null;
            }
        }

        public string GetExtensionsFolderPath()
        {
            var appDirectory = AppDomain.CurrentDomain.BaseDirectory;

            var assemblyDirectory = "..";

            // GetFullPath resolves the "..", so a base directory of C:\App\bin\ gives
            // C:\App\Extensions.
            var extensionsPath = Path.GetFullPath(Path.Combine(appDirectory, assemblyDirectory, ExtensionsFolderName));

            return extensionsPath;
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. Manifest must be set, and the module
        /// must already be in the catalog from a scan. The already-loaded test reads the passed
        /// object's own flag, not _loadedExtensions.
        /// </summary>
        public Task<bool> LoadExtensionAsync(ExtensionInfo extensionInfo)
        {
            try
            {
                if (extensionInfo.IsAssemblyLoaded)
                {
                    _logger.LogInformation("Extension {ExtensionId} is already loaded", extensionInfo.Manifest.Id);
                    return Task.FromResult(true);
                }

                // Load the Prism module - this handles loading the assembly
                _moduleManager.LoadModule(extensionInfo.Manifest.Id);
                // Runs after LoadModule has returned, and its result is stored on the same info
                // object.
                extensionInfo.LoadedAssembly = ExtensionAssemblyLocator.Find(extensionInfo);

                extensionInfo.IsAssemblyLoaded = true;

                // Track as loaded
                _loadedExtensions[extensionInfo.Manifest.Id] = extensionInfo;

                // Update the cached discovered extensions
                lock (_discoveryLock)
                {
                    // Only an existing cache entry is replaced; an info the last scan didn't find
                    // is not added.
                    if (_discoveredExtensions.ContainsKey(extensionInfo.Manifest.Id))
                    {
                        _discoveredExtensions[extensionInfo.Manifest.Id] = extensionInfo;
                    }
                }

                _logger.LogInformation("Successfully loaded extension assembly: {ExtensionId}", extensionInfo.Manifest.Id);
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading extension assembly: {ExtensionId}", extensionInfo.Manifest.Id);
                extensionInfo.ErrorMessage = ex.Message;
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Reads only the loaded-extensions dictionary, so an extension stays loaded across
        /// rescans.
        /// </summary>
        public bool IsExtensionLoaded(string extensionId)
        {
            return _loadedExtensions.ContainsKey(extensionId) && _loadedExtensions[extensionId].IsAssemblyLoaded;
        }

        /// <summary>
        /// Anything not loaded needs a cached entry, so before the first scan every such Id reports
        /// unavailable. The assembly file is checked on disk at call time.
        /// </summary>
        public bool IsExtensionAvailable(string extensionId)
        {
            if (IsExtensionLoaded(extensionId)) return true;

            ExtensionInfo? discovered;
            lock (_discoveryLock)
            {
                if (!_discoveredExtensions.TryGetValue(extensionId, out discovered)) return false;
            }

            if (!discovered.IsManifestLoaded || !discovered.Manifest.Enabled
                || discovered.IsVersionMismatch || string.IsNullOrWhiteSpace(discovered.Manifest.AssemblyFileName))
                return false;

            return File.Exists(Path.Combine(discovered.ExtensionPath, discovered.Manifest.AssemblyFileName));
        }

        /// <summary>
        /// A copy of the keys, so it doesn't change if more extensions load later.
        /// </summary>
        public IEnumerable<string> GetLoadedExtensionIds()
        {
            return _loadedExtensions.Keys.ToList();
        }
    }
}
