using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using FendeVio.Core.Metadata;
using FendeVio.Models;

namespace FendeVio.UI.Main.Services;

/// <summary>
/// The result is keyed by UniqueKey, so there can be fewer images than inputs.
/// </summary>
public interface IElevationImageService
{
    /// <summary>
    /// Renders one full-framing-system image per supplied ElevationMetadata, keyed by
    /// ElevationMetadata.UniqueKey. Callers that want unique-elevation-type images (e.g.
    /// final-summary) compute metadata via ElevationMetadata.GetUniqueByFramingSystemAndLayout;
    /// callers that want every elevation supply the full list. Identical FS+layout pairs across
    /// the supplied list share a single rendered image since they share the same UniqueKey.
    /// </summary>
    Task<Dictionary<string, Image>> GenerateElevationImages(
        IEnumerable<ElevationMetadata> elevationMetadatas, bool isMetric, Job job, RoamingDrawingSettings drawingSettings, Dictionary<string, Color> glassTypeColors);
}
