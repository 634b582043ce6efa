/*
 * Turns the assembly detail files of the framing systems used by a job's elevations into
 * ElevationDetail entries, and lists the CAD file keys those entries need.
 * GetAssemblyDetailFileKeysForElevations yields the keys to fetch.
 * CompileAssemblyDetailFilesIntoElevationDetails then matches the fetched CadFile list against
 * each assembly's detail path through GetFramingSystemAssemblyDetailsAsElevationDetails. Both
 * methods apply the same vendor substitution to a detail path, which keeps a collected key equal
 * to the path matched later, so a change to that rule must be made in both places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.ShopDrawings;

namespace FendeVio.Modules.Main.Services
{
    public class AssemblyDetailCompiler : IAssemblyDetailCompiler
    {
        public AssemblyDetailCompiler()
        {
        }
        public List<ElevationDetail> CompileAssemblyDetailFilesIntoElevationDetails(Job job, IEnumerable<Elevation> elevations, List<CadFile> cadFiles)
        {
            var allNeededDetails = new List<ElevationDetail>();
            // Holds frame ids already expanded, so each framing system yields its details once,
            // tagged with the first elevation that uses it; later elevations on the same frame add
            // nothing.
            var handledFrames = new HashSet<string>();
            foreach (var elevation in elevations)
            {
                if (elevation.FrameId != null && !handledFrames.Contains(elevation.FrameId))
                {
                    var frame = job.FramingSystems.FirstOrDefault(fs => fs.Id == elevation.FrameId);
                    // An elevation naming a frame the job lacks stops the whole compile rather
                    // than being skipped.
                    if (frame is null)
                        throw new Exception($"Frame for elevation '{elevation.Id}' not found.");
                    var detailsForThisFrame = GetFramingSystemAssemblyDetailsAsElevationDetails(cadFiles, elevation, frame, job.Vendor);
                    allNeededDetails.AddRange(detailsForThisFrame);
                    handledFrames.Add(elevation.FrameId);
                }
            }

            return allNeededDetails;
        }

        public HashSet<string> GetAssemblyDetailFileKeysForElevations(Job job, IEnumerable<Elevation> elevations)
        {
            // May hold the same frame id many times; the HashSet below drops the duplicate keys
            // this produces.
            var frameIds = new List<string>();

            foreach (var elevation in elevations)
            {
                if (elevation.FrameId != null)
                {  
                    frameIds.Add(elevation.FrameId);                  
                }
            }

            //get unique cad file keys from the framing systems on the elevations
            var uniqueFileKeys = new HashSet<string>();
            foreach (var frameId in frameIds)
            {
                // First throws InvalidOperationException when the job has no framing system with
                // this id.
                var frame = job.FramingSystems.First(f => f.Id == frameId);
                {
                    var assemblies = frame.Assemblies;
                    foreach (var item in assemblies)
                    {
                        if (item.DetailFilePath != null)
                        {
                            var detailWrn = item.DetailFilePath;
                            // With a parent vendor on the job, a detail path whose VendorId is
                            // empty or not exactly 24 characters is pointed at the parent vendor;
                            // `with` builds a changed copy and leaves the assembly's own path
                            // untouched.
                            if (job.Vendor.ParentId != null && (string.IsNullOrEmpty(detailWrn.VendorId) || detailWrn.VendorId.Length != 24))
                                detailWrn = detailWrn with { VendorId = job.Vendor.ParentId };
                            uniqueFileKeys.Add(detailWrn.ToString());
                        }
                    }
                }
            }

            return uniqueFileKeys;
        }


        private static IEnumerable<ElevationDetail> GetFramingSystemAssemblyDetailsAsElevationDetails(List<CadFile> cadFiles, Elevation elevation, FramingSystem framingSystem, Vendor vendor)
        {
            // Guards the frame id that is stored on every detail built below.
            if (elevation.FrameId is null)
            {
                throw new InvalidOperationException($"This should only be called for standard elevations with a valid framing system reference.");
            }

            var details = new List<ElevationDetail>();
            // Null assemblies and assemblies without a detail path are passed over.
            foreach (var assemblyBase in framingSystem.Assemblies.Where(a => a is not null && a.DetailFilePath != null))
            {
                var detailWrn = assemblyBase.DetailFilePath;
                if (vendor.ParentId != null)
                {
                    if (string.IsNullOrEmpty(detailWrn.VendorId) || detailWrn.VendorId.Length != 24)
                        detailWrn = detailWrn with { VendorId = vendor.ParentId };
                }

                // Each CadFile key is parsed and compared with == to the adjusted path; an
                // assembly with no matching file is left out without any error.
                var itsCadFile = cadFiles.FirstOrDefault(c => FendeVioResourceName.Parse(c.Key) == detailWrn);
                if (itsCadFile is not null)
                {
                    details.Add(new ElevationDetail(elevation.Id, elevation.FrameId, detailWrn, assemblyBase.DetailLabel, itsCadFile));
                }
            }
            return details;
        }
    }
}
