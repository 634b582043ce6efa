/*
 * Loads one job's elevations and holds them for a COM-visible client, both as a list and as a
 * lookup built from that list. Both properties are null until Activate runs, and each later call
 * replaces both.
 */
using System.Linq;
using System.Runtime.InteropServices;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using FendeVio.Services.Mappers;

namespace FendeVio.ViewModels
{
    [ComVisible(true), Guid("D3BCDDE6-5635-4143-80F9-E6A6EEA16905")]
    [ClassInterface(ClassInterfaceType.None)]
    public class AddCutListItemsViewModel : IAddCutListItemsViewModel 
    {
        private readonly IElevationService elevationService;
        private readonly IElevationMapper elevationMapper;

        public ElevationDictionary ElevationsById { get; set; }
        public ElevationList Elevations { get; set; }

        public AddCutListItemsViewModel(IElevationService elevationService, IElevationMapper elevationMapper)
        {
            this.elevationService = elevationService;
            this.elevationMapper = elevationMapper;
        }

        public void Activate(int jobId)
        {
            var modelElevations = elevationService.FindByJobId(jobId);
            var elevations = modelElevations.Select((e) => elevationMapper.MapModelToViewModel(e, false));

            // ElevationsById is built from the new list, so it must be assigned after Elevations;
            // reversing the order would index the previous job's elevations.
            Elevations = new ElevationList(elevations);
            ElevationsById = Elevations.ToDictionary();
        }
    }
}
