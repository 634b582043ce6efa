using System;
using System.Collections.Generic;
using FendeVio.Models;

namespace FendeVio.Core.Processing
{
    public class PartListGenerationResult
    {
        /// <summary>
        /// Success constructor. The lists are stored as given, not copied, so later changes by the
        /// caller show through this result. Exception stays null.
        /// </summary>
        public PartListGenerationResult(
            string elevationId,
            List<CutListItem> generatedCuts, 
            List<MiscPartListItem> miscParts,
            List<CutListItem> mergedCutList)
        {
            ElevationId = elevationId;
            GeneratedCutListItems = generatedCuts;
            GeneratedMiscPartListItems = miscParts;
            MergedCutList = mergedCutList;
        }

        /// <summary>
        /// A constructor for failure cases. It initializes the collections to empty collections for convenience.
        /// </summary>
        public PartListGenerationResult(string elevationId, Exception exception)
        {
            // Failure constructor. The three lists start empty, so callers can loop over them
            // without null checks even when generation failed.
            ElevationId = elevationId;
            GeneratedCutListItems = new List<CutListItem>();
            GeneratedMiscPartListItems = new List<MiscPartListItem>();
            MergedCutList = new List<CutListItem>();

            Exception = exception;
        }

        /// <summary>
        /// Will hold the Misc Memberss generated during part list processing
        /// </summary>
        public List<MiscPartListItem> GeneratedMiscPartListItems { get; private set; }
        public string ElevationId { get; }
        public List<CutListItem> GeneratedCutListItems { get; private set; }
        public List<CutListItem> MergedCutList { get; internal set; }
        /// <summary>
        /// Will be set to a non-null object if the process for this elevation failed when calculating the fab list.
        /// In this case, the cut list and misc items lists are guaranteed to be empty. Otherwise, it is guaranteed to be null.
        /// </summary>
        public Exception Exception { get; } 
    }
}
