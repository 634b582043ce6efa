/*
 * Loads one elevation by id for COM clients. Any omitted user defaults or glass-stop setting are
 * first fetched for the current user. The data-layer model is then loaded with those values and
 * mapped into the Elevation view model that callers receive.
 */
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services.Mappers;

namespace FendeVio.Services
{
    [Guid("79E33075-ACC4-4DD8-9B97-08FE12DD4E32")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ElevationLoader : IElevationLoader
    {
        /// <summary>
        /// Injected collaborators; the loader does no data access of its own and only coordinates
        /// these services in a fixed order.
        /// </summary>
        private readonly IElevationLoaderService elevationLoaderService;
        private readonly IElevationMapper elevationMapper;
        private readonly IAppService appService;
        private readonly IUserDefaultsService userDefaultsService;
        private readonly IUserSettingsService userSettingsService;

        public ElevationLoader(IElevationLoaderService elevationLoaderService,
            IElevationMapper elevationMapper,
            IAppService appService,
            IUserDefaultsService userDefaultsService,
            IUserSettingsService userSettingsService)
        {
            this.elevationLoaderService = elevationLoaderService;
            this.elevationMapper = elevationMapper;
            this.appService = appService;
            this.userDefaultsService = userDefaultsService;
            this.userSettingsService = userSettingsService;
        }

        /// <summary>
        /// Missing defaults and drawing settings are looked up for the current user, so
        /// appService.User must be set when either is omitted.
        /// </summary>
        public Elevation Load(int elevationId, UserDefaults userDefaults = null, bool? horizontalStopsRunFullLength = null)
        {
            userDefaults = userDefaults ?? userDefaultsService.FindOne(appService.User.Id);

            // Only null triggers the lookup of the user's stored drawing setting, so an explicit
            // true or false from the caller overrides the stored preference.
            horizontalStopsRunFullLength = horizontalStopsRunFullLength
                                           ?? userSettingsService.FindUserDrawingSettings(appService.User.Id).HorizontalGlassStopsRunFullLength;

            var elevationModel = elevationLoaderService.Load(elevationId, userDefaults, horizontalStopsRunFullLength.Value);
            // Loading and mapping are separate steps: the data-layer model becomes the Elevation
            // view model before the dirty flag is set on it.
            var elevation = elevationMapper.MapModelToViewModel(elevationModel);
            // A freshly loaded elevation is marked dirty so it is treated as needing recalculation
            // or save.
            elevation.IsDirty = true;
            return elevation;
        }
    }
}
