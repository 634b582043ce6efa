using MongoDB.Bson;
using Newtonsoft.Json;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Elevations
{
    /// <summary>
    /// Turns shape-exchange import items into elevations for a job and adds them to it. Any framing
    /// system an item refers to must already be in job.FramingSystems before an elevation is built
    /// from a grid or subdivision shape.
    /// </summary>
    public class ShapeExchangeImporter
    {
        private readonly IJobOperationsService _jobOperationsService;
        private readonly IErrorLogger _errorLogger;

        public ShapeExchangeImporter(IJobOperationsService jobOperationsService, IErrorLogger errorLogger)
        {
            _jobOperationsService = jobOperationsService;
            _errorLogger = errorLogger;
        }

        public static ShapeOpeningsData Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<ShapeOpeningsData>(json);
        }

        public List<Models.Elevation> CreateElevationsFromImportItems(Job job, List<ElevationImportItem> items)
        {
            var elevations = new List<Models.Elevation>();
            foreach (var item in items)
            {
                // The framing systems are not copied into the job here. The grid and subdivision
                // helpers call First on job.FramingSystems, so they throw if an item's
                // FramingSystemId is not already in the job.
                var elevation = CreateElevationFromImportItem(job, item, null);
                elevations.Add(elevation);
            }

            return elevations;
        }

        /// <summary>
        /// Builds an elevation from a shape-exchange import item. When <paramref name="preserveElevationId"/> is null,
        /// a new elevation id is generated. For overwrite imports pass <paramref name="preserveElevationId"/> to keep
        /// the existing elevation id.
        /// </summary>
        internal static Models.Elevation CreateElevationFromImportItem(
            Job job,
            ElevationImportItem selectedItem,
            string? preserveElevationId)
        {
            // Create elevation from selected item
            var elevationModel = new Models.Elevation
            {
                Id = preserveElevationId ?? ObjectId.GenerateNewId().ToString(),
                Code = selectedItem.Mark,
                ElevationType = selectedItem.ElevationType,
                OriginalWidth = selectedItem.Width ?? 0,
                OriginalHeight = selectedItem.Height ?? 0,
                Quantity = selectedItem.Quantity,
                NumberOfPanels = selectedItem.NumberOfPanels,
                FrameId = selectedItem.FramingSystemId
            };

            var shapeOpening = selectedItem.ShapeExchangeObject;
            // A non-empty grid list takes priority, and YSubdivisions is then ignored.
            // Subdivisions add horizontals only when their count is above 1, because a count of 1
            // means a single lite.
            if (shapeOpening.Grids is { Length: > 0 })
            {
                AddHorizontalCommandsFromGrids(job, selectedItem, elevationModel);
                AddFixedWidthCommandsFromGrids(job, selectedItem, elevationModel);
            }
            else if (shapeOpening.YSubdivisions > 1)
            {
                AddHorizontalCommandsForSubdivisions(job, selectedItem, elevationModel);
            }

            if (string.Equals(shapeOpening.ShapeType, "polygon", StringComparison.OrdinalIgnoreCase))
            {
                ShapeOpeningPolygonGeometry.ApplyPolygonDerivedCommands(shapeOpening, elevationModel);
            }

            // Apply labor ruleset if selected
            if (!string.IsNullOrEmpty(selectedItem.LaborRulesetId))
            {
                elevationModel.Labor = new ElevationLaborRules { RulesetId = selectedItem.LaborRulesetId };
            }

            // Apply finish if selected
            if (!string.IsNullOrEmpty(selectedItem.FinishId))
            {
                elevationModel.FinishId = selectedItem.FinishId;
            }

            if (!string.IsNullOrEmpty(shapeOpening.Url))
            {
                elevationModel.ReferenceUri = shapeOpening.Url;
            }

            // The elevation is marked dirty so it counts as unsaved, whether it is new or
            // overwrites an existing one.
            elevationModel.IsDirty = true;

            return elevationModel;
        }

        private static void AddHorizontalCommandsFromGrids(
            Job job,
            ElevationImportItem selectedItem,
            Models.Elevation elevationModel)
        {
            // First throws if the frame is missing from the job. ImportElevationsAsync relies on
            // the framing-system copy step running before this and rewriting item ids.
            var framingSystem = job.FramingSystems.First(fs => fs.Id == elevationModel.FrameId);

            // Find the base horizontal assembly (type 7 in the framing system characteristics)
            var baseHorizontalAssembly = framingSystem.Assemblies
                .FirstOrDefault(h => h.Type == AssemblyType.ExtentionMember && h.Order == 0) as HorizontalAssembly;
            if (baseHorizontalAssembly == null) return;

            // For Shape Exchange approach, we need to create horizontal commands from the grids
            // The "horizontals" grid contains Y values where horizontal commands should be applied
            var horizontalGrid = selectedItem.ShapeExchangeObject.Grids?.FirstOrDefault(g => g.Name == "horizontals");
            // Three offsets (bottom, one interior, top) are the fewest that can yield a
            // horizontal.
            if (horizontalGrid == null || horizontalGrid.Offsets.Length < 3) return; // Need at least: bottom + 1 subdivision + top

            // This is half the system profile, so each horizontal is centred on its grid line.
            var profile = framingSystem.Profile / 2;

            // Convert grid offsets to horizontal commands
            // Skip the first (bottom) and last (top) offsets as they are the opening boundaries
            for (int i = 0; i < horizontalGrid.Offsets.Length - 1; i++)
            {
                var yPosition = horizontalGrid.Offsets[i];

                // Skip boundary positions (bottom and top)
                if (yPosition <= 0 || yPosition >= elevationModel.OriginalHeight) continue;

                // For example, a grid line at 48 with a system profile of 2 gives a command at Y =
                // 47.
                var yPositionWithProfile = yPosition - profile; // Apply profile shift

                var command = new HorizontalCommand
                {
                    AssemblyId = baseHorizontalAssembly.Id,
                    Y = yPositionWithProfile,
                    Panels = null, // Apply to all panels
                    HorizontalGroupId = ObjectId.GenerateNewId().ToString(),
                    IsContinuous = false
                };

                elevationModel.Commands.Add(command);
            }
        }

        private static void AddFixedWidthCommandsFromGrids(
            Job job,
            ElevationImportItem selectedItem,
            Models.Elevation elevationModel)
        {
            var framingSystem = job.FramingSystems.First(fs => fs.Id == elevationModel.FrameId);
            var profile = framingSystem.Profile;
            var halfProfile = profile / 2;

            // The "verticals" grid records the absolute opening-edge x coordinates including profile overlap.
            // Panel width under each mullion = gridOffset[i+1] - gridOffset[i] - (profile/2 at interior edges, full profile at exterior edges)
            var verticalGrid = selectedItem.ShapeExchangeObject.Grids?.FirstOrDefault(g => g.Name == "verticals");
            if (verticalGrid == null || verticalGrid.Offsets.Length < 2) return;

            var gridOffsets = verticalGrid.Offsets;
            var panelCount = gridOffsets.Length - 1;
            // Normalize NumberOfPanels in case it was authored from the opening width before the grid was loaded
            elevationModel.NumberOfPanels = panelCount;

            var panelWidths = new List<(int panel, double width)>();
            for (int i = 0; i < panelCount; i++)
            {
                var isFirst = i == 0;
                var isLast = i == panelCount - 1;
                var leftShift = isFirst ? profile : halfProfile;
                var rightShift = isLast ? profile : halfProfile;
                // Exterior edges lose a full profile and interior edges lose half. For offsets [0,
                // 40, 80] with a profile of 2, panel 1 is 40 - 2 - 1 = 37 and panel 2 is 40 - 1 -
                // 2 = 37. A negative result is clamped to 0.
                var measuredWidth = gridOffsets[i + 1] - gridOffsets[i] - (leftShift + rightShift);
                if (measuredWidth < 0) measuredWidth = 0;
                panelWidths.Add((i + 1, measuredWidth));
            }

            var groups = panelWidths
                .GroupBy(pw => Math.Round(pw.width, 6))
                .Select(g => new
                {
                    Width = g.Key,
                    Panels = g.Select(p => p.panel).OrderBy(n => n).ToList()
                })
                .ToList();
            // The group with the most panels is left without a fixed width and takes up the
            // remaining space. On a tie, the group seen first wins. When every panel has the same
            // width there is only one group, so no commands are added.
            var flexibleGroup = groups.OrderByDescending(g => g.Panels.Count).First();

            foreach (var group in groups.Where(g => g != flexibleGroup))
            {
                elevationModel.Commands.Add(new FixedWidthCommand
                {
                    Width = group.Width,
                    Panels = group.Panels
                });
            }
        }

        /// <summary>
        /// Spreads YSubdivisions - 1 equal-height lites between the receptors and caulk joints.
        /// Horizontals are added only when the system has a base horizontal mullion.
        /// </summary>
        private static void AddHorizontalCommandsForSubdivisions(
            Job job,
            ElevationImportItem selectedItem,
            Models.Elevation elevationModel)
        {
            // Load the framing system
            var framingSystem = job.FramingSystems.First(fs => fs.Id == elevationModel.FrameId);

            // Find the top and bottom horizontal assemblies
            var topHorizontalAssembly = framingSystem.Assemblies
                .FirstOrDefault(h => h.Type == AssemblyType.Head && h.Order == 0) as HorizontalAssembly;
            var bottomHorizontalAssembly = framingSystem.Assemblies
                .FirstOrDefault(h => h.Type == AssemblyType.Sill && h.Order == 0) as HorizontalAssembly;

            // Find the base horizontal assembly used between the lites
            var baseHorizontalAssembly = framingSystem.Assemblies
                .FirstOrDefault(h => h.Type == AssemblyType.ExtentionMember && h.Order == 0) as HorizontalAssembly;

            // Find the top receptor
            var topReceptor = framingSystem.Assemblies
                .FirstOrDefault(h => h.Type == AssemblyType.ContinuousHead && h.Order == 0) as ReceptorAssembly;

            // A missing top, bottom or base assembly falls back to the system profile.
            var topHorizontalProfile = topHorizontalAssembly?.Profile ?? framingSystem.Profile;
            var bottomHorizontalProfile = bottomHorizontalAssembly?.Profile ?? framingSystem.Profile;
            var baseHorizontalProfile = baseHorizontalAssembly?.Profile ?? framingSystem.Profile;

            var topReceptorHeight = topHorizontalProfile;
            if (topReceptor != null)
            {
                // A receptor's height is its profile minus the top or bottom horizontal's profile.
                // If no horizontal exists, 0 is subtracted.
                topReceptorHeight = topReceptor.Profile - (topHorizontalAssembly?.Profile ?? 0);
            }
            var bottomReceptor = framingSystem.Assemblies
                .FirstOrDefault(h => h.Type == AssemblyType.ContinuousSill && h.Order == 0) as ReceptorAssembly;
            var bottomReceptorHeight = bottomHorizontalProfile;

            if (bottomReceptor != null)
            {
                bottomReceptorHeight = bottomReceptor.Profile - (bottomHorizontalAssembly?.Profile ?? 0);
            }

            var topCaulkJointHeight = framingSystem.TopCaulkJoint;
            var bottomCaulkJointHeight = framingSystem.BottomCaulkJoint;

            var horizontalShift = topCaulkJointHeight + topReceptorHeight + bottomReceptorHeight + bottomCaulkJointHeight;
            var subdivisionShift = baseHorizontalProfile * (selectedItem.ShapeExchangeObject.YSubdivisions - 1);
            // For example, take Height 100 with caulk joints of 0.5 each, receptor heights of 1
            // each, a base profile of 2 and 3 subdivisions. The shift is 3, the mullions take 4,
            // and each lite is (100 - 3 - 4) / 3 = 31.
            var subdivisionHeight = ((selectedItem.Height ?? 0) - horizontalShift - subdivisionShift) / selectedItem.ShapeExchangeObject.YSubdivisions;

            // With those numbers, y starts at 1.5, the first horizontal lands at 32.5, and the
            // second lands at 32.5 + 2 + 31 = 65.5.
            var y = bottomCaulkJointHeight + bottomReceptorHeight;
            // Use base horizontal for the "lite" calculation
            if (baseHorizontalAssembly != null)
            {
                for (int yIndex = 1; yIndex < selectedItem.ShapeExchangeObject.YSubdivisions; yIndex++)
                {
                    // Add subdivision height
                    y = y + subdivisionHeight;
                    var command = new HorizontalCommand
                    {
                        AssemblyId = baseHorizontalAssembly.Id,
                        Y = y,
                        Panels = null, // Apply to all panels
                        HorizontalGroupId = ObjectId.GenerateNewId().ToString(),
                        IsContinuous = false
                    };
                    elevationModel.Commands.Add(command);
                    // Stepping past the mullion's own profile keeps the next lite the same height.
                    y = y + baseHorizontalProfile;
                }
            }
        }

        /// <summary>
        /// Checks the items, copies any missing framing systems into the job, then adds or replaces
        /// each elevation. The items and selections passed in may have their framing-system ids
        /// rewritten.
        /// </summary>
        public async Task<ShapeExchangeImportResult> ImportElevationsAsync(Job job,
            JobDataCache jobDataCache,
            IEventAggregator eventAggregator,
            List<ElevationImportItem> elevationsToImport,
            List<FramingSystemSelection> framingSystemSelections,
            bool overwriteExisting = false)
        {
            // First, validate that all elevations have framing systems assigned
            var elevationsWithoutFrameworks = elevationsToImport.Where(e => string.IsNullOrEmpty(e.FramingSystemId)).ToList();
            // This check runs before anything changes, so a failure here leaves the job untouched.
            if (elevationsWithoutFrameworks.Any())
            {
                return ShapeExchangeImportResult.Failure(
                    $"The following elevations must have a framing system assigned before importing: {string.Join(", ", elevationsWithoutFrameworks.Select(e => e.Mark))}");
            }

            // Check for existing elevations with the same mark (unless functioning as an overwrite import)
            if (!overwriteExisting)
            {
                // This compares import marks with job codes only. Duplicate marks within the
                // import list itself are not checked.
                var existingMarks = elevationsToImport
                    .Where(e => job.Elevations.Any(ev => ev.Code == e.Mark))
                    .Select(e => e.Mark)
                    .Distinct()
                    .ToList();

                if (existingMarks.Count > 0)
                {
                    return ShapeExchangeImportResult.Failure(
                        $"The following elevation marks already exist in the job and cannot be imported: {string.Join(", ", existingMarks)}");
                }
            }

            try
            {
                // Now that the user has confirmed they want to import,
                // We need to make sure all framing systems used are in the local folder and the cloud.
                // In conditions where the user was not online, they might not be
                await EnsureFramingSystemsAreSavedToJob(job, elevationsToImport, framingSystemSelections);

                List<string> importedElevationIds = new List<string>();

                // Import elevations
                foreach (var item in elevationsToImport)
                {
                    // In overwrite mode, a mark with no matching elevation is still added as a new
                    // one.
                    var existingElevation = overwriteExisting
                        ? job.Elevations.FirstOrDefault(e => e.Code == item.Mark)
                        : null;
                    var preserveId = overwriteExisting && existingElevation != null
                        ? existingElevation.Id
                        : null;

                    var elevation = CreateElevationFromImportItem(job, item, preserveId);

                    // A preserved id means replace, so listeners receive a details-changed event
                    // rather than an added event.
                    if (preserveId != null)
                    {
                        jobDataCache.ReplaceElevation(elevation);
                        eventAggregator.GetEvent<ElevationDetailsChangedEvent>().Publish(elevation);
                    }
                    else
                    {
                        jobDataCache.AddElevation(elevation);
                        eventAggregator.GetEvent<ElevationAddedEvent>().Publish(elevation.Id);
                    }
                    importedElevationIds.Add(elevation.Id);
                }

                return ShapeExchangeImportResult.Success(importedElevationIds);
            }
            catch (Exception ex)
            {
                // Elevations and framing systems added before the exception stay in the job and
                // cache, so a failure result can follow a partial import.
                _errorLogger.Catch2(ex, true, null);
                return ShapeExchangeImportResult.Failure($"Error importing elevations: {ex.Message}");
            }
        }
        #region Helper Methods
        /// <summary>
        /// Copies each referenced framing system that is not already the job's own into the job. It
        /// then points every import item that used the old id at the new copy.
        /// </summary>
        private async Task EnsureFramingSystemsAreSavedToJob(Job job, List<ElevationImportItem> elevationsToImport, List<FramingSystemSelection> framingSystemSelections)
        {
            // The importElevation model already contains the framing system id - each item in it has a framing system id, but maybe not all. 
            var uniqueFramingSystemIds = elevationsToImport.Select(e => e.FramingSystemId).Distinct().ToList();

            // Loop through the frames it needs
            var frameSelectionsToSave = framingSystemSelections.Where(fs => uniqueFramingSystemIds.Contains(fs.FrameId) && fs.Source != VendorObjectCopySource.Job);
            foreach (var fs in frameSelectionsToSave)
            {
                // Copy it to the cloud (if necessary)
                var oldId = fs.FrameId;
                var newId = await EnsureFramingSystemIsSavedToJob(job, fs);

                // The id changes whenever a copy was made, so items must be repointed or the frame
                // lookup fails.
                if(oldId != newId)
                {
                    // We've had to save a new ID, so we need to loop through the elevations and update it there
                    foreach (var elev in elevationsToImport.Where(e => e.FramingSystemId == oldId))
                    {
                        elev.FramingSystemId = newId;
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether framing system is already saved to the job, and copies it if it's not
        /// </summary>
        /// <returns>the ID of the framing system used. Could be its original or a copy of it</returns>
        private async Task<string> EnsureFramingSystemIsSavedToJob(Job job, FramingSystemSelection framingSystemSelection)
        {
            // Is it already saved to the job?
            if (framingSystemSelection.Source == VendorObjectCopySource.Job)
            {
                return framingSystemSelection.Model.Id;
            }

            // Okay, we need to save it
            var frame = framingSystemSelection.Model;
            // The selection and its model are changed in place. After this the selection reads as
            // Job, so a repeated call returns the existing id instead of copying again.
            frame.OriginalId = frame.Id;
            frame.Id = ObjectId.GenerateNewId().ToString();
            framingSystemSelection.FrameId = frame.Id;
            framingSystemSelection.OriginalFrameId = frame.OriginalId;
            framingSystemSelection.Source = VendorObjectCopySource.Job;
            // The new id is assigned before saving, so the job always gets a separate copy with
            // OriginalId linking it back to the source.
            await _jobOperationsService.AddFramingSystemAndParts(job, frame);

            return frame.Id;
        }
        #endregion
    }

    /// <summary>
    /// Exactly one of ErrorMessage or ImportedElevationIds is meaningful, depending on IsSuccess. A
    /// failure keeps the empty id list.
    /// </summary>
    public class ShapeExchangeImportResult
    {
        public bool IsSuccess { get; private set; }
        public string ErrorMessage { get; private set; }
        public IReadOnlyList<string> ImportedElevationIds { get; private set; } = Array.Empty<string>();

        public static ShapeExchangeImportResult Success(List<string> importedElevationIds)
        {
            return new ShapeExchangeImportResult
            {
                IsSuccess = true,
                ImportedElevationIds = importedElevationIds
            };
        }

        public static ShapeExchangeImportResult Failure(string errorMessage)
        {
            return new ShapeExchangeImportResult
            {
                IsSuccess = false,
                ErrorMessage = errorMessage
            };
        }
    }
}
