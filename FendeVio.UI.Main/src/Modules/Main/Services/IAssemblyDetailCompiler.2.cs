using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.ShopDrawings;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Builds elevation details from assembly CAD for a selected elevation set.
/// </summary>
public interface IAssemblyDetailCompiler
{
    /// <summary>
    /// Returns the detail file keys for distinct
    /// <see cref="AssemblyBase.DetailFilePath"/> entries on assemblies that elevations reference.
    /// </summary>
    /// <param name="job">Job containing the elevations.</param>
    /// <param name="elevations">Elevations whose frames, doors, etc. are traversed.</param>
    HashSet<string> GetAssemblyDetailFileKeysForElevations(
        Job job,
        IEnumerable<Elevation> elevations);

    /// <summary>
    /// Compiles assembly detail layer geometry into <see cref="ElevationDetail"/> shapes.
    /// </summary>
    /// <param name="job">Job containing the elevations.</param>
    /// <param name="elevations">Elevations to include.</param>
    /// <param name="cadFiles">CAD files holding the assembly detail geometry.</param>
    List<ElevationDetail> CompileAssemblyDetailFilesIntoElevationDetails(
        Job job,
        IEnumerable<Elevation> elevations,
        List<CadFile> cadFiles);
}
