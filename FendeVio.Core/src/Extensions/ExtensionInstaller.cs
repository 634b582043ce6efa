/*
 * Finds extension packages in a remote feed, downloads and checks them, and stages them so they
 * can be switched in later. GetAvailableInstallsAsync reads the feed index and keeps entries that
 * target the running app version, whose local copy is missing or stale, and whose required
 * extension is on disk or also offered. StageInstallAsync downloads one such candidate to a temp
 * folder, checks its hash and manifest, and unpacks it under a hidden pending folder inside the
 * extensions directory. ApplyPendingInstalls then moves each staged folder over the live one. The
 * two feed methods do nothing unless a feed URL is set and the install is managed.
 */
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace FendeVio.Core.Extensions;

/// <summary>
/// Installs extensions from the FendeVio release feed. Packages are
/// staged in a pending folder and moved into place on the next app start, so a
/// loaded extension's files are never overwritten.
/// </summary>
public class ExtensionInstaller : IExtensionInstaller
{
    /// <summary>
    /// The leading dot keeps this folder out of the dependency scan, which skips dot-named folders,
    /// so staged but unapplied packages never count as installed.
    /// </summary>
    private const string PendingFolderName = ".pending";
    private const string FeedIndexPath = "extensions/index.json";

    /// <summary>
    /// Case-insensitive matching lets feed JSON use camelCase or PascalCase keys.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    private readonly ILogger<ExtensionInstaller> _logger;
    private readonly IExtensionService _extensionService;
    private readonly IAppInstallInfo _installInfo;
    private readonly string? _feedBaseUrl;
    /// <summary>
    /// The five-minute timeout applies to both the index request and package downloads made through
    /// this shared client.
    /// </summary>
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromMinutes(5) };

    public ExtensionInstaller(
        ILogger<ExtensionInstaller> logger,
        IExtensionService extensionService,
        IAppInstallInfo installInfo)
    {
        _logger = logger;
        _extensionService = extensionService;
        _installInfo = installInfo;
        var feedBaseUrl = "https://files.example/v16/install/stable";
        // A blank value turns the feed off. Trimming a trailing slash keeps the URLs built later
        // from getting a doubled separator.
        _feedBaseUrl = string.IsNullOrWhiteSpace(feedBaseUrl) ? null : feedBaseUrl.TrimEnd('/');
    }

    /// <summary>True when a feed is configured AND this is a managed, properly-installed copy.</summary>
    private bool IsFeedAvailable
    {
        get
        {
            if (_feedBaseUrl == null)
            {
                return false;
            }
            // Local or unmanaged copies are left alone, so staging can never overwrite extensions
            // a developer built in place.
            if (_installInfo.IsManagedInstall)
            {
                return true;
            }
            // This log is written on every read of the property, so each feed call on an unmanaged
            // copy logs it again.
            _logger.LogInformation(
                "Not a managed install; skipping the extension feed so local extension builds are never replaced.");
            return false;
        }
    }

    /// <inheritdoc />
    public void ApplyPendingInstalls()
    {
        try
        {
            var pendingRoot = Path.Combine(_extensionService.GetExtensionsFolderPath(), PendingFolderName);
            if (!Directory.Exists(pendingRoot))
            {
                return;
            }

            // Each staged folder takes the place of the live folder with the same name. For
            // example, .pending/Foo replaces Foo.
            foreach (var pendingFolder in Directory.GetDirectories(pendingRoot))
            {
                var folderName = Path.GetFileName(pendingFolder);
                var targetPath = Path.Combine(_extensionService.GetExtensionsFolderPath(), folderName);
                try
                {
                    // The old copy has to be deleted first, because Directory.Move fails when the
                    // target already exists.
                    if (Directory.Exists(targetPath))
                    {
                        Directory.Delete(targetPath, true);
                    }
                    Directory.Move(pendingFolder, targetPath);
                    _logger.LogInformation("Applied staged extension install: {Folder}", folderName);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to apply staged extension install: {Folder}", folderName);
                }
            }

            // Remove the pending root only once every staged folder was applied.
            if (!Directory.EnumerateFileSystemEntries(pendingRoot).Any())
            {
                // Any folder that failed to apply is still inside, so the pending root is kept
                // until that folder succeeds on a later start.
                Directory.Delete(pendingRoot, true);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error applying staged extension installs");
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ExtensionInstallCandidate>> GetAvailableInstallsAsync(
        CancellationToken cancellationToken = default)
    {
        var candidates = new List<ExtensionInstallCandidate>();
        if (!IsFeedAvailable)
        {
            // Returns an empty list rather than null when the feed is off, so callers can always
            // enumerate the result.
            return candidates;
        }

        try
        {
            var index = await GetFeedIndexAsync(cancellationToken);
            if (index == null)
            {
                return candidates;
            }

            // Only offer extensions built against this app version.
            if (!string.Equals(index.HostVersion, AppVersion.Current, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogInformation(
                    "Extension feed targets app version {FeedVersion}; running {AppVersion}. Skipping.",
                    index.HostVersion, AppVersion.Current);
                return candidates;
            }

            var extensionsRoot = _extensionService.GetExtensionsFolderPath();

            // Evaluate every feed entry first. An entry's RequiresExtensionId may
            // name a later entry in this same index, so the full set has to be
            // known before dependencies can be judged.
            var pending = new List<(ExtensionFeedEntry Entry, ExtensionInstallReason Reason)>();
            foreach (var entry in index.Extensions)
            {
                // Entries without a folder or package name are dropped silently. Staging checks
                // the same fields again for candidates built elsewhere.
                if (string.IsNullOrWhiteSpace(entry.Folder) || string.IsNullOrWhiteSpace(entry.Package))
                {
                    continue;
                }
                // Without this check, a folder name such as ".." or "a/b" could point outside the
                // extensions directory when it is combined into paths.
                if (!IsPlainName(entry.Folder) || !IsPlainName(entry.Package))
                {
                    _logger.LogWarning(
                        "Skipping extension feed entry {Id} because its folder or package is not a plain name", entry.Id);
                    continue;
                }

                var reason = await GetInstallReasonAsync(extensionsRoot, entry);
                if (reason != null)
                {
                    pending.Add((entry, reason.Value));
                }
            }

            // Collects the ids of every pending entry, so that an extension can depend on another
            // one offered in the same batch.
            var installingIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in pending)
            {
                if (!string.IsNullOrWhiteSpace(item.Entry.Id))
                {
                    installingIds.Add(item.Entry.Id!);
                }
            }

            foreach (var item in pending)
            {
                // For example, if B requires A and A is also pending, B is kept even though A is
                // not on disk yet.
                if (!await RequiredExtensionIsPresentAsync(extensionsRoot, item.Entry.RequiresExtensionId, installingIds))
                {
                    _logger.LogInformation(
                        "Skipping extension {Id} because {Required} is not installed.",
                        item.Entry.Id, item.Entry.RequiresExtensionId);
                    continue;
                }

                candidates.Add(new ExtensionInstallCandidate { Entry = item.Entry, Reason = item.Reason });
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not check the extension feed");
        }

        return candidates;
    }

    /// <summary>
    /// True when the extension named by <paramref name="requiredId"/> is on disk or is itself being installed.
    /// A null/blank <paramref name="requiredId"/> means no dependency and is always satisfied.
    /// </summary>
    private async Task<bool> RequiredExtensionIsPresentAsync(string extensionsRoot, string? requiredId, HashSet<string> installingIds)
    {
        if (string.IsNullOrWhiteSpace(requiredId))
        {
            return true;
        }
        if (installingIds.Contains(requiredId))
        {
            return true;
        }
        if (!Directory.Exists(extensionsRoot))
        {
            return false;
        }

        // This is a linear scan that loads each extension's manifest until one matches, so its
        // cost grows with the number of installed extensions.
        foreach (var folder in Directory.GetDirectories(extensionsRoot))
        {
            // Dot-named folders are skipped, including the pending folder, so only applied
            // installs count.
            if (Path.GetFileName(folder).StartsWith('.'))
            {
                continue;
            }
            var manifestPath = Path.Combine(folder, "extension.json");
            if (!File.Exists(manifestPath))
            {
                continue;
            }
            var manifest = await _extensionService.LoadManifestAsync(manifestPath);
            if (manifest != null && string.Equals(manifest.Id, requiredId, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <inheritdoc />
    public async Task<bool> StageInstallAsync(
        ExtensionInstallCandidate candidate,
        Action<int>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (!IsFeedAvailable)
        {
            return false;
        }
        if (string.IsNullOrWhiteSpace(candidate.Entry.Folder) || string.IsNullOrWhiteSpace(candidate.Entry.Package))
        {
            _logger.LogError("Extension feed entry {Id} is missing a folder or package name", candidate.Entry.Id);
            return false;
        }
        if (!IsPlainName(candidate.Entry.Folder) || !IsPlainName(candidate.Entry.Package))
        {
            _logger.LogError("Extension feed entry {Id} has a folder or package that is not a plain name", candidate.Entry.Id);
            return false;
        }

        var url = $"{_feedBaseUrl}/extensions/{candidate.Entry.Package}";
        // A "N"-format GUID gives each call its own temp folder of 32 hex digits, so concurrent or
        // leftover runs cannot collide.
        var workingDir = Path.Combine(Path.GetTempPath(), "FendeVio16-ExtensionInstall-" + Guid.NewGuid().ToString("N"));
        var archivePath = Path.Combine(workingDir, candidate.Entry.Package!);

        try
        {
            Directory.CreateDirectory(workingDir);

            _logger.LogInformation("Downloading extension package {Url}", url);
            await DownloadAsync(url, archivePath, progress, cancellationToken);

            // The check runs on the downloaded archive before anything is unpacked.
            if (!VerifyHash(archivePath, candidate.Entry.Sha256))
            {
                _logger.LogError("Extension package {Package} failed its SHA-256 check", candidate.Entry.Package);
                return false;
            }

            var extractedPath = Path.Combine(workingDir, "extracted");
            // The archive is first unpacked to temp only to confirm it has a top-level manifest.
            // The existing pending copy is not touched until that check passes.
            ZipFile.ExtractToDirectory(archivePath, extractedPath);
            if (!File.Exists(Path.Combine(extractedPath, "extension.json")))
            {
                _logger.LogError("Extension package {Package} contains no extension.json", candidate.Entry.Package);
                return false;
            }

            var pendingFolder = Path.Combine(
                _extensionService.GetExtensionsFolderPath(), PendingFolderName, candidate.Entry.Folder!);
            // ExtractToDirectory throws when it would overwrite a file, so an older staged copy of
            // the same folder is removed first and the newest staging wins.
            if (Directory.Exists(pendingFolder))
            {
                Directory.Delete(pendingFolder, true);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(pendingFolder)!);
            ZipFile.ExtractToDirectory(archivePath, pendingFolder);

            _logger.LogInformation(
                "Staged extension {Name} for install on next startup: {Path}", candidate.DisplayName, pendingFolder);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to install extension {Name}", candidate.DisplayName);
            return false;
        }
        finally
        {
            try
            {
                if (Directory.Exists(workingDir))
                {
                    Directory.Delete(workingDir, true);
                }
            }
            catch (Exception cleanupEx)
            {
                _logger.LogDebug(cleanupEx, "Could not clean up extension install temp folder {Path}", workingDir);
            }
        }
    }

    /// <summary>True when <paramref name="name"/> is a single file or folder name with no path parts.</summary>
    private static bool IsPlainName(string name)
        => name == Path.GetFileName(name)
            && name != "."
            && name != ".."
            && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;

    private async Task<ExtensionFeedIndex?> GetFeedIndexAsync(CancellationToken cancellationToken)
    {
        // The resulting URL is the trimmed base followed by "/extensions/index.json".
        var url = $"{_feedBaseUrl}/{FeedIndexPath}";
        using var response = await _httpClient.GetAsync(url, cancellationToken);
        // A missing or failing feed is treated as "nothing to offer" rather than as an error.
        // Malformed JSON, however, throws and is caught by the caller.
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogInformation("No extension feed at {Url} ({Status})", url, (int)response.StatusCode);
            return null;
        }
        var json = await response.Content.ReadAsStringAsync(cancellationToken);
        return JsonSerializer.Deserialize<ExtensionFeedIndex>(json, _jsonOptions);
    }

    /// <summary>
    /// Why a feed entry would be offered, or null when there is nothing to offer: not installed,
    /// or installed with a missing manifest or a host version other than this app's.
    /// </summary>
    private async Task<ExtensionInstallReason?> GetInstallReasonAsync(string extensionsRoot, ExtensionFeedEntry entry)
    {
        // Looks only in the folder the entry names. An extension installed under a different
        // folder name is reported as not installed.
        var manifestPath = Path.Combine(extensionsRoot, entry.Folder!, "extension.json");
        if (!File.Exists(manifestPath))
        {
            return ExtensionInstallReason.NotInstalled;
        }

        var manifest = await _extensionService.LoadManifestAsync(manifestPath);
        // An unreadable manifest is treated the same as a version mismatch, so reinstalling
        // replaces the broken copy.
        if (manifest == null || !string.Equals(manifest.HostVersion, AppVersion.Current, StringComparison.OrdinalIgnoreCase))
        {
            return ExtensionInstallReason.Stale;
        }

        return null;
    }

    /// <summary>
    /// Downloads <paramref name="url"/>, reporting integer percent complete 0–100 via
    /// <paramref name="progress"/> as bytes arrive (only when the total length is known).
    /// </summary>
    private async Task DownloadAsync(string url, string destination, Action<int>? progress, CancellationToken cancellationToken)
    {
        using var response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();

        // ContentLength is null when the server does not send a length. In that case the download
        // still works but no progress is reported.
        var totalBytes = response.Content.Headers.ContentLength;
        await using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
        await using var target = File.Create(destination);

        var buffer = new byte[81920];
        long readTotal = 0;
        var lastReported = -1;
        int read;

        // Reads in 80 KB chunks and streams them straight to disk, so the whole package is never
        // held in memory.
        while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
            readTotal += read;

            if (progress != null && totalBytes.HasValue && totalBytes.Value > 0)
            {
                // For example, if 250 of 1,000 bytes have arrived, this gives 25. Because of
                // integer division the value rounds down and reaches 100 only on the last byte.
                var percent = (int)(readTotal * 100 / totalBytes.Value);
                // Progress is reported only when the whole-percent value changes, so there are at
                // most about 101 callbacks however many chunks arrive.
                if (percent != lastReported)
                {
                    lastReported = percent;
                    progress(percent);
                }
            }
        }
    }

    /// <summary>
    /// SHA-256 integrity check only — the hashes live in the same feed index,
    /// so this defends against a corrupt or truncated download rather than a
    /// compromised feed.
    /// </summary>
    private bool VerifyHash(string filePath, string? expectedSha256)
    {
        if (string.IsNullOrWhiteSpace(expectedSha256))
        {
            _logger.LogWarning("Extension feed entry has no SHA-256; skipping integrity check for {File}", filePath);
            // A missing hash lets the package through unchecked, with only a warning.
            return true;
        }

        using var stream = File.OpenRead(filePath);
        using var sha256 = SHA256.Create();
        var actual = Convert.ToHexString(sha256.ComputeHash(stream));
        // ToHexString returns uppercase hex with no separators. Removing dashes and ignoring case
        // means values like "ab-cd" or "ABCD" both match.
        return string.Equals(actual, expectedSha256.Replace("-", string.Empty), StringComparison.OrdinalIgnoreCase);
    }
}
