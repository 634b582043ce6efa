using FendeVio.Models;
using FendeVio.Modules.Main.UI.ShopDrawings;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Both members must resolve the same file keys for the same elevations, because the first is used
/// as a skip filter for what the second stitches in.
/// </summary>
public interface IAssemblyDetailCompiler {
    /// <summary>
    /// Returns the set of <c>FendeVioResourceName.FileKey</c> values that would be primed by
    /// <see cref="CompileAssemblyDetailFilesIntoElevationDetails"/> for the given elevations.
    /// Used as the skip-filter when deciding whether to evict the cached
    /// AssemblyDetails.json—a non-empty intersection means the processed drawing already
    /// has assembly detail cuts stitched into the elevation tree and a shop DWG would
    /// double-draw them.
    /// </summary>
    System.Collections.Generic.HashSet<string> GetAssemblyDetailFileKeysForElevations(
        Job job,
        IEnumerable<Elevation> elevations);
    /// <summary>
    /// Returns details only for the given elevations, and draws on the supplied cadFiles for the
    /// detail drawings.
    /// </summary>
    List<ElevationDetail> CompileAssemblyDetailFilesIntoElevationDetails(
        Job job,
        IEnumerable<Elevation> elevations,
        List<CadFile> cadFiles);
}
