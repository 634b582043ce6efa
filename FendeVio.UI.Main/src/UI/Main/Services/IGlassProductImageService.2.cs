/*
 * Declares asynchronous image generation for glass products, metric or not, with the images
 * returned keyed by string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Drawing;
using FendeVio.Models;

namespace FendeVio.UI.Main.Services;

public interface IGlassProductImageService
{
    Task<System.Collections.Generic.Dictionary<string, Image>> GenerateGlassProductImages(
        IEnumerable<GlassProduct> glassProducts,
        bool isMetric);
}
