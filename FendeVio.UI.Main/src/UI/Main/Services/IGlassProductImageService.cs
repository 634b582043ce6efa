/*
 * Renders glass product images into a string-keyed dictionary, given a metric flag.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.UI.Main.Services;

public interface IGlassProductImageService
{
    Task<Dictionary<string, Image>> GenerateGlassProductImages(IEnumerable<GlassProduct> glassProducts, bool isMetric);
}
