/*
 * Assembles an ElevationModel with the content needed to work on it. Load fetches the elevation
 * row, and only when its type is Standard does it fill in the commands, framing system, door
 * frames, doors, labor and lites. It then copies the user's default settings onto that elevation.
 * Any other type is returned exactly as fetched. Each door frame and door gets a fresh components
 * map, built by grouping its flat list of component parts by component id, and is stored in the
 * elevation keyed by its panel.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess {
    /// <summary>
    /// COM-visible under a fixed Guid, reached through IElevationLoaderService.
    /// </summary>
    [ComVisible(true), Guid("34259173-4024-40FD-A402-9F6D38A4B307"), ClassInterface(ClassInterfaceType.None)]
    public class ElevationLoaderService : IElevationLoaderService {
        private readonly IElevationService elevationService;
        private readonly IElevationCommandService elevationCommandService;
        private readonly IFramingSystemService framingSystemService;
        private readonly IDoorFrameService doorFrameService;
        private readonly IDoorService doorService;
        private readonly IDoorComponentPartService doorComponentPartService;
        private readonly IDoorFrameComponentPartService doorFrameComponentPartService;
        private readonly IFrameLaborService frameLaborService;
        private readonly ILiteService liteService;

        public ElevationLoaderService(IElevationService elevationService, IElevationCommandService elevationCommandService, IFramingSystemService framingSystemService, IDoorFrameService doorFrameService, IDoorService doorService, IDoorComponentPartService doorComponentPartService, IDoorFrameComponentPartService doorFrameComponentPartService, IFrameLaborService frameLaborService, ILiteService liteService) {
            this.elevationService = elevationService;
            this.elevationCommandService = elevationCommandService;
            this.framingSystemService = framingSystemService;
            this.doorFrameService = doorFrameService;
            this.doorService = doorService;
            this.doorComponentPartService = doorComponentPartService;
            this.doorFrameComponentPartService = doorFrameComponentPartService;
            this.frameLaborService = frameLaborService;
            this.liteService = liteService;
        }

        /// <summary>
        /// Settings from userDefaults and horizontalStopsRunFullLength are applied only to Standard
        /// elevations, and only after their contents are loaded.
        /// </summary>
        public ElevationModel Load(int elevationId, UserDefaults userDefaults, bool horizontalStopsRunFullLength) {
            var elevation = elevationService.FindOne(elevationId);
            if (elevation.Type == ElevationType.Standard) {
                LoadStandardElevation(elevation);
                ApplyDefaultSettings(userDefaults, horizontalStopsRunFullLength, elevation);
            }
            return elevation;
        }

        private void LoadStandardElevation(ElevationModel elevation) {
            var elevationId = elevation.Id;
            elevation.Commands = elevationCommandService.FindByElevationId(elevationId);
            elevation.Frame = framingSystemService.FindOne(elevation.FrameId, true);
            LoadDoorFrames(elevation);
            LoadDoors(elevation);
            elevation.Labor = frameLaborService.FindOneByElevationId(elevationId);
            // Cleared first so the list ends up holding only the lites fetched for this elevation.
            elevation.Lites.Clear();
            elevation.Lites.AddRange(liteService.FindByElevationId(elevationId));
        }

        /// <summary>
        /// RoundLastPanel is held as a number, so any nonzero value (1, -1) turns rounding on and 0
        /// turns it off. The other defaults are copied over unchanged.
        /// </summary>
        private static void ApplyDefaultSettings(UserDefaults userDefaults, bool horizontalStopsRunFullLength, ElevationModel elevation) {
            var settings = elevation.Settings;
            settings.HorizontalStopsRunFullLength = horizontalStopsRunFullLength;
            settings.Precision = userDefaults.ImperialAccuracy;
            settings.RoundLastPanel = userDefaults.RoundLastPanel != 0;
            settings.AddToArchLength = userDefaults.AddToArch;
            settings.AddToStockLength = userDefaults.AddToStock;
        }

        /// <summary>
        /// Replaces any existing DoorFrames with a new dictionary, and each frame is placed under
        /// its Panel number.
        /// </summary>
        private void LoadDoorFrames(ElevationModel elevation) {
            elevation.DoorFrames = new DoorFrameDictionary();
            var doorFrames = doorFrameService.FindByElevationId(elevation.Id);
            foreach (var df in doorFrames) {
                // Each frame's components map is created here and filled from the parts fetched by
                // the frame's Id.
                var dfComponents = df.Components = new ComponentDictionary();
                var doorFrameParts = doorFrameComponentPartService.FindBySystemId(df.Id);
                AdaptComponentPartsListToComponentDictionary(dfComponents, doorFrameParts);
                elevation.DoorFrames.Add(df.Panel, df);
            }
        }

        /// <summary>
        /// Mirrors LoadDoorFrames for doors, using the door part service and a DoorDictionary keyed
        /// by panel.
        /// </summary>
        private void LoadDoors(ElevationModel elevation) {
            elevation.Doors = new DoorDictionary();
            var doors = doorService.FindByElevationId(elevation.Id);
            foreach (var df in doors) {
                var dComponents = df.Components = new ComponentDictionary();
                var doorParts = doorComponentPartService.FindBySystemId(df.Id);
                AdaptComponentPartsListToComponentDictionary(dComponents, doorParts);
                elevation.Doors.Add(df.Panel, df);
            }
        }

        /// <summary>
        /// Groups a flat part list by ComponentId, creating a list the first time an id is seen.
        /// Parts with component ids 3, 3 and 7 give {3: [first, second], 7: [third]}, and each list
        /// keeps the input order. An empty input leaves the map unchanged.
        /// </summary>
        private static void AdaptComponentPartsListToComponentDictionary(ComponentDictionary systemComponentsById, ComponentPartList systemParts) {
            foreach (var part in systemParts) {
                ComponentPartList existingCPL = null;
                if (systemComponentsById.ContainsKey(part.ComponentId) == false) {
                    existingCPL = new ComponentPartList();
                    systemComponentsById.Add(part.ComponentId, existingCPL);
                }
                else {
                    existingCPL = systemComponentsById[part.ComponentId];
                }
                existingCPL.Add(part);
            }
        }
    }
}
