/*
 * Declares asynchronous generation of elevation images from elevation metadata, the unit flag, the
 * job, drawing settings and glass type colors. The images come back keyed by string.
 */
using System.Threading.Tasks;
using FendeVio.Core.Metadata;
using System.Collections.Generic;
using FendeVio.Models;

namespace FendeVio.UI.Main.Services
{
    public interface IElevationImageService
    {
        Task<Dictionary<string, System.Drawing.Image>> GenerateElevationImages(IEnumerable<ElevationMetadata> elevationMetadatas, bool isMetric, Job job, RoamingDrawingSettings drawingSettings, Dictionary<string, System.Drawing.Color> glassTypeColors);
    }
}
