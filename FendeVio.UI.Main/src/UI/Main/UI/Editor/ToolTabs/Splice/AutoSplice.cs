using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Util;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice;
using ToastNotifications;
using ToastNotifications.Messages;
namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Splice
{
    public class AutoSplice
    {
        #region Position Calculation Helpers

        // ========== Position Calculation Helpers ==========

        /// <summary>
        /// Calculates the offset from an edge for a splice cut.
        /// The larger of the pressure plate and face cover offsets is used.
        /// For splicing, we need to find where the actual edge of the splice is (for part length calculation),
        /// not the projection centerline position.
        /// </summary>
        /// <param name="spliceConfig">SpliceConfigurationModel containing pressure plate/face cover offsets and gaps</param>
        /// <returns>The offset in inches from the edge to the actual splice edge</returns>
        public static double GetSpliceConfigurationOffset(SpliceConfigurationModel spliceConfig)
        {
            // A missing configuration means no offset, so a vertical splice lands at a whole
            // usable length.
            if (spliceConfig == null) return 0;

            // Calculate potential splice edges from both pressure plate and face cover
            double pressurePlateEdge = spliceConfig.PressurePlateOffset - (spliceConfig.PressurePlateGap / 2.0);
            // Each edge is the offset minus half its gap. For example, an offset of 3 with a gap
            // of 0.5 gives 2.75.
            double faceCoverEdge = spliceConfig.FaceCoverOffset - (spliceConfig.FaceCoverGap / 2.0);

            // Use the larger of the two offsets
            double offset = Math.Max(pressurePlateEdge, faceCoverEdge);

            // The result is clamped at zero, so a negative edge never pushes splices further up a
            // vertical.
            return offset > 0 ? offset : 0;
        }

        #endregion

        public static void DeleteElevationCommandsBySpliceType(ElevationWrapper elevation, SpliceType type)
        {
            // The matches are snapshotted into a list first. Removing items from ElevationCommands
            // while enumerating it directly would throw.
            var commands = elevation.ElevationCommands.OfType<SpliceCommand>()
                .Where(c => c.Type == type).ToList();

            {
                foreach (var command in commands)
                {
                    // Each command is looked up again by Id before it is removed.
                    var spliceCommand = elevation.ElevationCommands
                        .OfType<SpliceCommand>()
                        .FirstOrDefault(c => c.Id == command.Id);

                    elevation.ElevationCommands.Remove(spliceCommand);
                }
            }
        }

        public static void AutoApplyReceptorSplices(ElevationMetadata metadata, ElevationWrapper elevation, IAppService _appService, IApiClient _apiClient, Notifier Toaster, IErrorLogger errorLogger)
        {
            if (metadata?.FramingSystem == null) return;

            // Get the elevation model
            if (elevation == null) return;

            // Clear existing receptor splices for this elevation
            int removedSplices = elevation.ElevationCommands.OfType<SpliceCommand>().Count(c => c.Type == SpliceType.Receptor);
            DeleteElevationCommandsBySpliceType(elevation, SpliceType.Receptor);

            // Calculate splice positions
            var spliceDictionary = new Dictionary<double, HashSet<int>>(); // position -> selection index

            // Extrusions by part number for quick lookup
            var extrusionsByPartNumber = _appService.Job.Parts
                .Where(p => p.Handling == PartHandling.Optimize && !p.AllowBreaksAnywhere)
                .ToDictionary(p => p.PartNumber);

            // Process sill receptor if it exists and has continuous sill
            if (metadata.FramingSystem.HasContinuousSill && metadata.SillReceptor?.Assembly != null)
            {
                // Get the max fragment length for this assembly
                double maxFragment = GetMaxFragmentLengthForAssembly(_appService.Job, extrusionsByPartNumber, metadata.SillReceptor.Assembly, elevation.Model);

                double endDam = (double)(metadata.SillReceptor.Assembly.AddLengthForEndDams ?? 0);

                foreach (var run in metadata.SillReceptor.ReceptorRuns)
                {
                    // Run coordinates are taken as given. End dams add material length but never
                    // shift the run's X.
                    double runLength = run.RightX - run.X; // Use the run position as is - it's already correct

                    // Add end dam length if needed (still add the extra material, but don't move position)
                    double leftEndDam = run.NeedsEndDamLeft ? endDam : 0;
                    double rightEndDam = run.NeedsEndDamRight ? endDam : 0;
                    runLength += leftEndDam + rightEndDam;

                    // A maxFragment of 0 means no qualifying extrusion was found, so the run is
                    // left unspliced.
                    if (maxFragment > 0 && runLength > maxFragment)
                    {
                        // Calculate number of splices needed based on material length
                        double numSplicesOver = Math.Floor(runLength / maxFragment);

                        // Track the original run position for consistent cumulative calculation
                        double baseRunPosition = run.X;

                        // Position splices based on how much material is before them:
                        // Splice 1 should have maxFragment material before it (if no start end dam)
                        // Splice 2 should have 2*maxFragment material before it, etc.
                        for (int j = 0; j < numSplicesOver; j++)
                        {
                            int spliceNum = j + 1;
                            double materialBeforeSplice = maxFragment * spliceNum;

                            // Use consistent base position to avoid cumulative errors
                            double splicePos = baseRunPosition + (materialBeforeSplice - leftEndDam);

                            // Skip adding splices at position 0 or negative (perfect 5'0" case)
                            if (splicePos <= 0)
                            {
                                continue;
                            }

                            // Validate splice position against elevation width
                            if (splicePos > elevation.Model.OriginalWidth)
                            {
                                errorLogger.LogSync(
                                    new Exception($"Sill receptor splice position {splicePos:F2} exceeds elevation width {elevation.Model.OriginalWidth:F2}"),
                                    new Dictionary<string, object>
                                    {
                                        ["Elevation"] = elevation.Model.Name ?? "Unnamed",
                                        ["ElevationWidth"] = elevation.Model.OriginalWidth,
                                        ["SplicePosition"] = splicePos,
                                        ["ReceptorType"] = "Sill",
                                        ["TotalMaterialLength"] = runLength,
                                        ["LeftEndDam"] = leftEndDam,
                                        ["RightEndDam"] = rightEndDam,
                                        ["Job"] = _appService.Job?.Name ?? "Unknown",
                                        ["Company"] = _appService.Job?.CompanyName ?? ""
                                    });
                                break; // Stop processing this run
                            }

                            // Positions are exact double keys. A sill and a head splice at an
                            // identical position share one command, with selection indices {0,1}.
                            if (!spliceDictionary.ContainsKey(splicePos))
                            {
                                spliceDictionary[splicePos] = new HashSet<int>();
                            }
                            spliceDictionary[splicePos].Add(0); // Sill is index 0
                        }
                    }
                }
            }

            // Process head receptor if it exists and has continuous head
            if (metadata.FramingSystem.HasContinuousHead && metadata.HeadReceptor?.Assembly != null)
            {
                // Get the max fragment length for this assembly
                var maxLength = GetMaxFragmentLengthForAssembly(_appService.Job, extrusionsByPartNumber, metadata.HeadReceptor.Assembly, elevation.Model);

                var endDam = (double)(metadata.HeadReceptor.Assembly.AddLengthForEndDams ?? 0);

                foreach (var run in metadata.HeadReceptor.ReceptorRuns)
                {
                    double runLength = run.RightX - run.X; // Use the run position as is - it's already correct

                    // Add end dam length if needed (still add the extra material, but don't move position)
                    double leftEndDam = run.NeedsEndDamLeft ? endDam : 0;
                    double rightEndDam = run.NeedsEndDamRight ? endDam : 0;
                    runLength += leftEndDam + rightEndDam;

                    // This follows the same rules as the sill loop above, with head index 1 in
                    // place of 0.
                    if (maxLength > 0 && runLength > maxLength)
                    {
                        // Calculate number of splices needed based on material length
                        double numSplicesOver = Math.Floor(runLength / maxLength);

                        // Track the original run position for consistent cumulative calculation
                        double baseRunPosition = run.X;

                        // Position splices based on how much material is before them:
                        // Splice 1 should have maxLength material before it (if no start end dam)
                        // Splice 2 should have 2*maxLength material before it, etc.
                        for (int j = 0; j < numSplicesOver; j++)
                        {
                            int spliceNum = j + 1;
                            double materialBeforeSplice = maxLength * spliceNum;

                            // Use consistent base position to avoid cumulative errors
                            double splicePos = baseRunPosition + (materialBeforeSplice - leftEndDam);

                            // Skip adding splices at position 0 or negative (perfect 5'0" case)
                            if (splicePos <= 0)
                            {
                                continue;
                            }

                            // Validate splice position against elevation width
                            if (splicePos > elevation.Model.OriginalWidth)
                            {
                                errorLogger.LogSync(
                                    new Exception($"Head receptor splice position {splicePos:F2} exceeds elevation width {elevation.Model.OriginalWidth:F2}"),
                                    new Dictionary<string, object>
                                    {
                                        ["Elevation"] = elevation.Model.Name ?? "Unnamed",
                                        ["ElevationWidth"] = elevation.Model.OriginalWidth,
                                        ["SplicePosition"] = splicePos,
                                        ["ReceptorType"] = "Head",
                                        ["TotalMaterialLength"] = runLength,
                                        ["LeftEndDam"] = leftEndDam,
                                        ["RightEndDam"] = rightEndDam,
                                        ["Job"] = _appService.Job?.Name ?? "Unknown",
                                        ["Company"] = _appService.Job?.CompanyName ?? ""
                                    });
                                break; // Stop processing this run
                            }

                            if (!spliceDictionary.ContainsKey(splicePos))
                            {
                                spliceDictionary[splicePos] = new HashSet<int>();
                            }
                            spliceDictionary[splicePos].Add(1); // Head is index 1
                        }
                    }
                }
            }

            // Create splice commands for each position
            int totalSplices = 0;
            string result = "";

            // Commands are added in ascending position order, so the summary text reads left to
            // right.
            foreach (var kvp in spliceDictionary.OrderBy(x => x.Key))
            {
                double position = kvp.Key;
                var selectionIndices = kvp.Value.ToList();
                selectionIndices.Sort(); // Ensure consistent order


                // Create the splice command
                var newSpliceCommand = new SpliceCommand
                {
                    SplicePosition = position,
                    Selection = selectionIndices,
                    Type = SpliceType.Receptor,
                    UsePosition = true,
                    IsAutomaticallyGenerated = true
                };

                elevation.ElevationCommands.Add(newSpliceCommand);
                totalSplices++;

                // Determine which receptors this splice is for
                var receptorNames = new List<string>();
                if (selectionIndices.Contains(0))
                    receptorNames.Add("Sill");
                if (selectionIndices.Contains(1))
                    receptorNames.Add("Head");

                var receptorText = string.Join(" & ", receptorNames);
                result += $"{receptorText} Receptor splice added at: {newSpliceCommand.SplicePosition:F2}\r\n";
            }

            // Mark elevation as dirty if we made changes
            if (totalSplices > 0 || removedSplices > 0)
            {
                // The model is only refreshed and flagged dirty when commands were actually added or removed.
                elevation.UpdateModel();
                elevation.Model.IsDirty = true;
            }

            // Show results
            if (totalSplices == 0)
            {
                Toaster.ShowInformation("No commands added by Auto Apply Receptors");
            }
            else
            {
                string name = elevation.Model.Name ?? "Unnamed";
                Toaster.ShowSuccess("Receptor Splices Auto Applied in " + name + ":\r\n" + result);
            }
        }

        public static List<SpliceToolTabViewModel.AssemblyMaxFragmentLength> GetAssemblyMaxFragmentLengths(ElevationMetadata metadata, Job job, Elevation elevation)
        {
            var result = new List<SpliceToolTabViewModel.AssemblyMaxFragmentLength>();
            var extrusionsByPartNumber = job.Parts.Where(p => p.Handling == PartHandling.Optimize && !p.AllowBreaksAnywhere).ToDictionary(p => p.PartNumber);
            // One entry per distinct vertical assembly. Verticals with a null Assembly throw here.
            var distinctAssemblys = metadata.Verticals.GroupBy(v => v.Assembly.Id);

            foreach (var pair in distinctAssemblys)
            {
                // Usable length depends only on the assembly, elevation and job, so the first
                // vertical in each group stands for all of them.
                var firstMetaColumn = pair.First(); // if we did any from the list then widths might not *perfectly* match but this is all estimates anyway we will accept the minimum average
                double min = GetMaxFragmentLengthForAssembly(job, extrusionsByPartNumber, firstMetaColumn.Assembly, elevation);

                // Assemblies with no usable limit are left out, so their verticals get no splices.
                if (min > 0)
                {
                    result.Add(new SpliceToolTabViewModel.AssemblyMaxFragmentLength(firstMetaColumn.Assembly, min));
                }
            }

            return result;
        }

        public static void AutoApplyVerticalSplices(ElevationMetadata metadata, ElevationWrapper elevation, IAppService _appService, IApiClient _apiClient, Notifier Toaster, IErrorLogger errorLogger)
        {
            if (metadata == null) return;

            var job = _appService.Job ?? throw new InvalidOperationException("Cannot call AutoApplyVerticalSplices while the Job is null");
            var vendor = job.Vendor ?? throw new NullReferenceException("Vendor must not be null on the job when calling AutoApplyVerticalSplices");

            // Existing vertical splices are cleared before new ones are generated.
            int removedSplices = elevation.ElevationCommands.OfType<SpliceCommand>().Count(c => c.Type == SpliceType.Vertical);
            DeleteElevationCommandsBySpliceType(elevation, SpliceType.Vertical);

            var assemblyAndMaxFragments = GetAssemblyMaxFragmentLengths(metadata, job, elevation.Model);
            var verticalSpliceLocations = new List<VerticalSpliceLocation>();

            foreach (var v in metadata.Verticals)
            {
                // A vertical whose assembly has no entry gets a null length here and is skipped.
                double? maxLength = assemblyAndMaxFragments.FirstOrDefault(l => l.Assembly.Id == v.Assembly?.Id)?.ShortestPartLength;

                if (maxLength != null)
                {
                    var offset = GetSpliceConfigurationOffset(v.Assembly?.SpliceConfigurationModel);

                    foreach (var b in v.BackMemberRuns)
                    {
                        if (b.Length > maxLength)
                        {
                            double minY = b.Region.GetMinY();
                            // There is one splice per whole step (usable length less the
                            // splice-edge offset) past the offset, so no piece of the run is left
                            // longer than the usable length. For example, a run of 300 with a
                            // maxLength of 144 gives 2 splices, and so does a run of 286 with an
                            // offset of 2.75.
                            double numSplicesOver = Math.Floor((b.Length - offset) / (maxLength.Value - offset));
                            double currentY = minY;

                            for (int i = 1; i <= numSplicesOver; i++)
                            {
                                // Each step advances by the usable length minus the splice-edge
                                // offset, measured from the run's lowest Y. For example, with a
                                // minY of 0, a maxLength of 144 and an offset of 2.75, splices
                                // land at 141.25 and 282.5.
                                currentY += (maxLength.Value - offset);
                                // Positions are rounded before grouping, so near-equal splices on
                                // different verticals collapse into one command.
                                var rounded = MathEx.RoundTo64th(currentY, vendor.IsMetric);

                                // Skip adding splices at position 0 or negative (perfect 5'0" case)
                                if (rounded <= 0)
                                {
                                    continue;
                                }

                                // Validate splice position against elevation height
                                if (rounded > elevation.Model.OriginalHeight)
                                {
                                    errorLogger.LogSync(
                                        new Exception($"Vertical splice position {rounded:F2} exceeds elevation height {elevation.Model.OriginalHeight:F2}"),
                                        new Dictionary<string, object>
                                        {
                                            ["Elevation"] = elevation.Model.Name ?? "Unnamed",
                                            ["ElevationHeight"] = elevation.Model.OriginalHeight,
                                            ["SplicePosition"] = rounded,
                                            ["VerticalNumber"] = v.VerticalNumber,
                                            ["Job"] = _appService.Job?.Name ?? "Unknown",
                                            ["Company"] = _appService.Job?.CompanyName ?? ""
                                        });
                                    break; // Stop processing this vertical
                                }

                                verticalSpliceLocations.Add(new VerticalSpliceLocation(v.VerticalNumber, rounded));
                            }
                        }
                    }
                }
            }

            // Every vertical that splices at the same rounded Y shares a single command.
            var spliceAlgorithmResults = verticalSpliceLocations.GroupBy(v => v.SpliceY).ToList();
            int totalSplices = 0;
            string result = "";

            // Apply splice commands
            foreach (var group in spliceAlgorithmResults)
            {
                var verticalNumbers = group.Select(v => v.VerticalNumber).ToList();
                var splicePosition = group.First().SpliceY; // Gets the SpliceY from the first element

                var newSpliceCommand = new SpliceCommand
                {
                    SplicePosition = splicePosition,
                    Selection = verticalNumbers,
                    Type = SpliceType.Vertical,
                    IsAutomaticallyGenerated = true
                };

                elevation.ElevationCommands.Add(newSpliceCommand);
                totalSplices++;
                // The model is refreshed after each added command rather than once at the end.
                elevation.UpdateModel();
                elevation.Model.IsDirty = true;
                result += $"Vertical splice added at: {newSpliceCommand.SplicePosition:F2}\r\nIn Vertical(s): {string.Join(", ", verticalNumbers.Select(n => n.ToString()))}\r\n";
            }

            if (totalSplices == 0 && removedSplices > 0)
            {
                elevation.UpdateModel();
                elevation.Model.IsDirty = true;
            }

            if (totalSplices == 0)
            {
                Toaster.ShowInformation("No commands added by Auto Apply Verticals");
            }
            else
            {
                string name = elevation.Model.Name ?? "Unnamed";
                Toaster.ShowSuccess("Vertical Splices Auto Applied in " + name + ":\r\n" + result);
            }
        }

        public class VerticalSpliceLocation
        {
            public VerticalSpliceLocation(int metaColumnNumber, double spliceY)
            {
                VerticalNumber = metaColumnNumber;
                SpliceY = spliceY;
            }

            public int VerticalNumber { get; set; }
            public double SpliceY { get; set; }
        }

        public static double GetMaxFragmentLengthForAssembly(Job job, Dictionary<string, Part> extrusionsByPartNumber, AssemblyBase assembly, Elevation elevation)
        {
            // Running minimum of usable stock length across the assembly's breakable extrusions.
            // Zero means "not yet set", so 0 is also returned when no part qualifies, and callers
            // treat 0 as "no limit, don't splice". A part whose fragment works out to exactly 0 or
            // less leaves a 0 that the next part overwrites.
            double min = 0;
            string finishId = elevation.FinishId ?? job.FinishId;
            var finishDictionary = job.Finishes.ToDictionary(f => f.Id);
            var parts = job.Parts;

            foreach (var asmPart in assembly.AssemblyParts)
            {
                // Only parts cut to length from stock count. Parts with an exact length and parts
                // that are not in the extrusion lookup (non-extrusions, or parts that allow breaks
                // anywhere) are skipped.
                if (!asmPart.ExactLength.HasValue &&
                    extrusionsByPartNumber.TryGetValue(asmPart.PartNumber, out Part? part))
                {
                    // The finish is resolved from the job's own part list because clean-up cuts
                    // depend on the finish. First throws if the part number is missing from
                    // job.Parts.
                    var (_, finish) = PartSelectionHelpers.DetermineFinishToUse(parts.First(p => p.PartNumber == part.PartNumber), finishDictionary, finishId);

                    var (cutStart, cutEnd) = PartSelectionHelpers.GetCleanUpCuts(part, job, finish);
                    // Usable length is stock minus both clean-up cuts and the assembly's length
                    // adjustment. For example, 288 stock with cuts of 1 and 1 and an adjustment of
                    // 2 gives 284.
                    double fragmentLength = part.Length - (cutStart + cutEnd + (asmPart.LengthAdjustment ?? 0));
                    if (min == 0)
                    {
                        min = fragmentLength;
                    }
                    else
                    {
                        min = Math.Min(min, fragmentLength);
                    }
                }
            }

            return min;
        }
    }
}
