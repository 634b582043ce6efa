/*
 * Maintains a job's elevation collection and its totals, and reloads elevations from storage into
 * the current job. Collaborating services are resolved from the Ninject kernel at call time, and
 * the current job and user come from IAppService. ReloadElevations loads each elevation, maps it
 * to a view model marked dirty, and puts it into the job through AddOrReplaceElevation, which uses
 * DeleteElevationById to drop an existing entry with the same Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services.Data;
using FendeVio.Services.Mappers;
using System.Runtime.InteropServices;

namespace FendeVio.Services
{
    [Guid("ef7949fc-fb9a-4ff5-ac84-e15c48d71931")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IJobManagerService))]
    public class JobManagerService : IJobManagerService
    {
        readonly IKernel kernel;
        readonly IAppService appService;

        public JobManagerService(IKernel kernel, IAppService appService)
        {
            this.kernel = kernel;
            this.appService = appService;
        }

        public void DeleteElevation(Job job, Elevation elevation)
        {
            DeleteElevationById(job, elevation.Id);
        }

        /// <summary>
        /// An unknown id does nothing. Only the first elevation with the id is removed, and its
        /// back reference to the job is cleared first.
        /// </summary>
        public void DeleteElevationById(Job job, int elevationId)
        {
            Elevation elev = job.Elevations
                .FirstOrDefault(e => e.Id == elevationId);
            
            if(elev == null) { return; }

            elev.Job = null;
            job.Elevations.Remove(elev);
        }

        public void AddOrReplaceElevation(Job job, Elevation elevation)
        {
            // A replaced elevation is removed and the new one appended, so it moves to the end of
            // the list.
            if (job.Elevations.Any(e => e.Id == elevation.Id))
            {
                // replace existing elevation with the same ID
                DeleteElevationById(job, elevation.Id);
            }
            elevation.Job = job;
            job.Elevations.Add(elevation);
        }

        public void CalculateJobTotals(Job job)
        {
            // Totals are reset and then summed with each elevation's values multiplied by its
            // Quantity. For example, joint counts 8×3 and 4×1 give TotalJoints 28.
            job.TotalJoints = 0;
            job.JobArea = 0.0f;
            job.JobPerimeter = 0.0f;
            job.TotalCuts = 0;

            foreach (Elevation elev in job.Elevations)
            {
                job.TotalJoints = job.TotalJoints + (elev.JointCount * elev.Quantity);
                job.JobArea += ((float)elev.FrameArea * elev.Quantity);
                job.JobPerimeter += ((float)elev.FramePerimeter * elev.Quantity);
                job.TotalCuts += (elev.CutCount * elev.Quantity);
            }
        }


        public void ReloadElevations(IntList elevationIds)
        {
            // An empty list returns before the current-job check, so it never throws.
            if (elevationIds.Count == 0)
                return;

            if (appService.CurrentJob == null)
                throw new InvalidOperationException("Cannot reload elevations when there is no current job open.");

            // User defaults and drawing settings are fetched once and shared by every elevation in
            // the list.
            var userDefaults = kernel.Get<IUserDefaultsService>().FindOne(appService.User.Id);
            var drawingSettings = kernel.Get<IDrawingSettingsService>().FindByUserId(appService.User.Id);

            var mapper = kernel.Get<IElevationMapper>();
            var elevationLoader = kernel.Get<IElevationLoaderService>();

            foreach (var elevationId in elevationIds)
            {
                var elevation = elevationLoader.Load(elevationId, userDefaults, drawingSettings.HorizontalGlassStopsRunFullLength);
                // Elevations that belong to a different job than the current one are skipped
                // without error.
                if(elevation.JobId == appService.CurrentJob.Id)
                {
                    var elevationViewModel = mapper.MapModelToViewModel(elevation, false);
                    elevationViewModel.IsDirty = true;
                    AddOrReplaceElevation(appService.CurrentJob, elevationViewModel);
                }
            }
        }

        public void ReloadElevation(int elevationId)
        {
            IntList elevationIds = new IntList();
            elevationIds.Add(elevationId);
            ReloadElevations(elevationIds);
        }
    }
}
