using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;

namespace FendeVio.UI.Main.Services;

/// <summary>
/// Draws the proposal image of each elevation that has none (with the proposal layer settings and
/// the team's glass type colours) and keeps it on the elevation as PNG bytes, which the proposal
/// report reads.
/// </summary>
public class ElevationImageCacheService : IElevationImageCacheService
{
    private readonly IElevationImageService _elevationImageService;
    private readonly IUserSettingsService _userSettingsService;

    public ElevationImageCacheService(IElevationImageService elevationImageService, IUserSettingsService userSettingsService)
    {
        _elevationImageService = elevationImageService;
        _userSettingsService = userSettingsService;
    }

    public async Task EnsureProposalImagesAsync(Job job, JobDataCache jobCache)
    {
        // Elevations that already carry an image, or have no metadata yet, are left as they are.
        var missing = job.Elevations
            .Where(e => e.ProposalImageBytes == null || e.ProposalImageBytes.Length == 0)
            .Select(e => jobCache.Elevations.TryGetValue(e.Id, out var cache) ? cache.Metadata : null)
            .Where(m => m != null)
            .ToList();
        if (missing.Count == 0)
            return;

        var roaming = await _userSettingsService.GetRoamingUserSettings();
        var teamSettings = await _userSettingsService.GetTeamWbpSettingsAsync();
        var drawingSettings = roaming.GetProposalLayerSettings(teamSettings?.DrawingSettingsConfigurations);
        var glassTypeColors = new Dictionary<string, System.Drawing.Color>(
            teamSettings?.PredefinedGlassTypeColors ?? new Dictionary<string, System.Drawing.Color>());

        var images = await _elevationImageService.GenerateElevationImages(missing, job.Vendor.IsMetric, job, drawingSettings, glassTypeColors);
        foreach (var elevation in job.Elevations)
        {
            if (!images.TryGetValue(elevation.Id, out var image))
                continue;
            using var stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            elevation.ProposalImageBytes = stream.ToArray();
        }
        // The report reloads its image cache from the bytes just written.
        JobRenderImageCache.For(jobCache).ElevationImages.Clear();
    }
}
