/*
 * Maps elevations to the assembly detail drawings of their framing systems. Both public methods
 * find each elevation's framing system by FrameId and take every assembly that has a
 * DetailFilePath. When the job vendor has a parent and the path's VendorId is empty or not 24
 * characters long, they substitute the parent's Id. One method turns those paths into string keys;
 * the other matches them against parsed CadFile keys and wraps each match as an ElevationDetail.
 */
using FendeVio.Modules.Main.UI.ShopDrawings;
using FendeVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// This type compiles stored assembly detail files and returns the elevation details that can be displayed for them
/// in the shop drawings view.
/// </summary>
public class AssemblyDetailCompiler : IAssemblyDetailCompiler
{
    public AssemblyDetailCompiler() { }

    public List<ElevationDetail> CompileAssemblyDetailFilesIntoElevationDetails(Job job, IEnumerable<Elevation> elevations, List<CadFile> cadFiles)
    {
        var result = new List<ElevationDetail>();

        // Each framing system is expanded only once: its details go to the first elevation that
        // uses it, later elevations on the same frame add nothing, and elevations with no FrameId
        // are skipped.
        var usedFrameIds = new HashSet<string>();

        foreach (var elevation in elevations)
        {
            if (elevation.FrameId is not null && usedFrameIds.Contains(elevation.FrameId) == false)
            {

                var framingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.FrameId);
                if (framingSystem is null)
                {
                    // A FrameId with no matching framing system stops the whole compile rather
                    // than skipping that elevation.
                    throw new Exception($"Frame for elevation '{elevation.Id}' not found.");
                }

                var details = GetFramingSystemAssemblyDetailsAsElevationDetails(cadFiles, elevation, framingSystem, job.Vendor);

                result.AddRange(details);

                usedFrameIds.Add(elevation.FrameId);
            }
        }

        return result;
    }

    public HashSet<string> GetAssemblyDetailFileKeysForElevations(Job job, IEnumerable<Elevation> elevations)
    {
        List<string> usedFrames = [];
        List<string> framesToCheck = [];

        foreach (var elevation in elevations)
        {
            if (elevation.FrameId is not null)
            {
                framesToCheck.Add(elevation.FrameId);
            }
        }

        // A frame shared by several elevations appears here more than once; the repeated keys
        // collapse when the list becomes a HashSet on return. First throws if a FrameId has no
        // framing system in the job.
        foreach (var frameId in framesToCheck)
        {
            var framingSystem = job.FramingSystems.First(f => f.Id == frameId);
            foreach (var assembly in framingSystem.Assemblies)
            {
                if (assembly.DetailFilePath is not null)
                {
                    var detailWrn = assembly.DetailFilePath;
                    if (job.Vendor.ParentId is not null && (string.IsNullOrEmpty(detailWrn.VendorId) || detailWrn.VendorId.Length != 24))
                    {
                        // The with expression builds a copy, so the assembly's own DetailFilePath
                        // keeps its original VendorId.
                        detailWrn = detailWrn with { VendorId = job.Vendor.ParentId };
                    }
                    usedFrames.Add(detailWrn.ToString()!);
                }
            }
        }

        return [.. usedFrames];
    }

    private static IEnumerable<ElevationDetail> GetFramingSystemAssemblyDetailsAsElevationDetails(List<CadFile> cadFiles, Elevation elevation, FramingSystem framingSystem, Vendor vendor)
    {
        if (elevation.FrameId is null)
        {
            throw new InvalidOperationException("This should only be called for standard elevations with a valid framing system reference.");
        }

        var details = new List<ElevationDetail>();

        foreach (var assembly in framingSystem.Assemblies.Where(a => a is not null && a.DetailFilePath is not null))
        {
            var detailWrn = assembly.DetailFilePath;

            // if the job's vendor is a child of a parent company, use the parent's Id in the WRN detail paths
            if (vendor.ParentId is not null)
            {
                if (string.IsNullOrEmpty(detailWrn.VendorId) || detailWrn.VendorId.Length != 24)
                {
                    detailWrn = detailWrn with { VendorId = vendor.ParentId };
                }
            }

            // Each CadFile key is parsed and compared with the adjusted path; an assembly with no
            // matching file adds no detail.
            var file = cadFiles.FirstOrDefault(c => FendeVioResourceName.Parse(c.Key) == detailWrn);

            if (file is not null)
            {
                details.Add(new ElevationDetail(elevation.Id, elevation.FrameId, detailWrn, assembly.DetailLabel, file));
            }
        }

        return details;
    }
}
