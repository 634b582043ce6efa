using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;
using FendeVio.UI.Common.Utils;

namespace FendeVio.UI.Main.Services
{
    /// <summary>
    /// Enumerates the <c>.shx</c> vector fonts in the folder under the application data directory
    /// (see <see cref="IFontService.FontsDirectory"/>).
    /// <para>
    /// The scan runs once, lazily, on the first request and then lives for the process lifetime - the font files only change
    /// between runs, and a restart is an accepted escape hatch.
    /// </para>
    /// </summary>
    public class FontService : IFontService
    {
        /// <summary>Relative folder name under the application data directory; expanded by
        /// <see cref="SystemUtilities.GetExpandedApplicationDataFolder"/>.</summary>
        private const string FontsFolderName = "Fonts";

        private readonly ILogger<FontService> _logger;
        private readonly Lazy<IReadOnlyList<ShxFont>> _fonts;

        /// <summary>Sets up the lazy scan but does not scan until a consumer asks.</summary>
        /// <param name="logger">Destination for the scan summary, per-folder warnings, and per-file warnings.</param>
        public FontService(ILogger<FontService> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // ExecutionAndPublication ensures concurrent first callers trigger only one scan.
            // Because Scan never throws, Lazy never caches an exception, so the result is always a
            // list, possibly empty.
            _fonts = new Lazy<IReadOnlyList<ShxFont>>(Scan, LazyThreadSafetyMode.ExecutionAndPublication);
        }

        /// <inheritdoc />
        public string FontsDirectory
            => Path.Combine(SystemUtilities.GetExpandedApplicationDataFolder(), FontsFolderName);

        /// <inheritdoc />
        public IReadOnlyList<ShxFont> AvailableFonts => _fonts.Value;

        /// <inheritdoc />
        public bool TryGetFontPath(string fontName, out string fontPath)
        {
            // The out value is set to empty rather than null on every failure path, so callers
            // never receive null.
            fontPath = string.Empty;
            if (string.IsNullOrWhiteSpace(fontName))
            {
                return false;
            }

            // Names match case-insensitively, which mirrors the de-duplication in Scan, so at most
            // one font answers any spelling.
            var match = _fonts.Value.FirstOrDefault(f => string.Equals(f.Name, fontName, StringComparison.OrdinalIgnoreCase));
            if (match == null)
            {
                // Drawing falls back to the Eyeshot default; warn, since a renamed or missing .shx is worth a breadcrumb.
                _logger.LogWarning(
                    "Configured drawing font '{FontName}' was not found in {FontsDirectory}; using the Eyeshot default.",
                    fontName, FontsDirectory);
                return false;
            }

            fontPath = match.Path;
            return true;
        }

        /// <summary>
        /// Builds the list of fonts from the current disk contents.
        /// </summary>
        /// <returns>The valid fonts sorted by name for display. Alphabetical - no
        /// curated priority ordering is baked in.</returns>
        private IReadOnlyList<ShxFont> Scan()
        {
            string folder = FontsDirectory;

            // Defensive: this is called via Lazy; never let an unexpected exception escape.
            try
            {
                // Creating the folder up front means a fresh install gets a place to drop fonts,
                // and the enumeration does not fail on a missing directory.
                Directory.CreateDirectory(folder);

                // Zero-length files are dropped. When names differ only by case, the first file
                // enumerated wins, and enumeration order depends on the file system. Only the top
                // folder is searched.
                var fonts = Directory.EnumerateFiles(folder, "*.shx", SearchOption.TopDirectoryOnly)
                    .Where(HasContent)
                    .Select(f => new ShxFont(Path.GetFileNameWithoutExtension(f), f))
                    .GroupBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(g => g.First())
                    .OrderBy(f => f.Name,
                    StringComparer.OrdinalIgnoreCase)
                    .ToList();

                // The log lists every font name so that the font picker's contents can be
                // reconciled against the log.
                _logger.LogInformation(
                    "Found {Count} .shx font(s) in {FontsDirectory}: {Fonts}",
                    fonts.Count, folder, fonts.Count == 0 ? "(none)" : string.Join(", ", fonts.Select(f => f.Name)));

                return fonts;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "Failed to scan {FontsDirectory} for .shx fonts; the drawing font picker will be empty.", folder);
                // An empty result is cached for the rest of the process, so a later fix to the
                // folder only takes effect after a restart.
                return Array.Empty<ShxFont>();
            }
        }

        /// <summary>
        /// This filter runs inside a LINQ pipeline, so catching here skips one unreadable file
        /// instead of failing the whole scan. A file deleted between enumeration and this check is
        /// also skipped.
        /// </summary>
        private bool HasContent(string path)
        {
            try
            {
                return new FileInfo(path).Length > 0;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not read .shx font candidate {ShxFontPath}; skipping it.", path);
                return false;
            }
        }
    }
}
