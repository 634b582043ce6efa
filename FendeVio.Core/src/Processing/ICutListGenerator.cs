using System.Collections.Generic;
using FendeVio.Core.Metadata;
using FendeVio.Models;

namespace FendeVio.Core.Processing
{
    public interface ICutListGenerator
    {
        (List<CutListItem> cutList, List<MiscPartListItem> miscParts) CreateElevationPartListsFromMetadata(Job job, Dictionary<string, Part> jobParts, ElevationMetadata elevationMetadata, Elevation elevation);
        List<CutListItem> MergeGeneratedCutsWithUserChangesSync(List<CutListItem> generatedCutList, List<CutListModification> cutListModifications, Elevation elevation, Job job);
    }
}
