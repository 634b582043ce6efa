/*
 * Replaces the framing system of chosen elevations with per-elevation copies of one framing system
 * picked by the user. StartSwapAction asks for elevations, then
 * PromptForFramingSystemAndApplyToElevations asks for the framing system and whether to overwrite
 * caulk joints, applies it, reloads the elevations and confirms. ApplyFramingSystemToElevations
 * first adds any part the system references but the job lacks. Then, inside a transaction on the
 * catalog connection, it deletes each non-CAD elevation's framing system, inserts a clone and the
 * clone's component parts, and points the elevation at the clone. After commit the elevations are
 * marked dirty; any exception rolls back and is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Entities.Cloning;
using FendeVio.UIFramework.Dialogs;

namespace FendeVio.Services
{
    [Guid("D36EE6D6-60FF-4C03-A4D8-938C6F9E7127")]
    [ComVisible(true)]
    public class ElevationFramingSystemSwapAction : IElevationFramingSystemSwapAction
    {
        private readonly IFramingSystemService framingSystemService;
        private readonly IJobPartService jobPartService;
        private readonly IAppService appService;
        private readonly IFramingComponentPartService componentPartService;
        private readonly IElevationService elevationService;
        private readonly IFormNavigationService navigationService;
        private readonly IMessageDialog messageDialog;
        private readonly IJobManagerService jobManager;

        public ElevationFramingSystemSwapAction(IFramingSystemService framingSystemService,
            IJobPartService jobPartService,
            IAppService appService,
            IFramingComponentPartService componentPartService,
            IElevationService elevationService,
            IFormNavigationService navigationService,
            IMessageDialog messageDialog,
            IJobManagerService jobManagerService)
        {
            this.framingSystemService = framingSystemService;
            this.jobPartService = jobPartService;
            this.appService = appService;
            this.componentPartService = componentPartService;
            this.elevationService = elevationService;
            this.navigationService = navigationService;
            this.messageDialog = messageDialog;
            jobManager = jobManagerService;
        }

        public void StartSwapAction()
        {
            var parameters = new DialogParameters();
            parameters.Add("instructions",
                "Select 1 or more elevations that should have a framing system in common. Once selected, you will be asked what framing system to apply to them.");
            parameters.Add("title", "Change Framing Systems - Select Elevations to Change");

            IntList elevationIds = null;
            // The result is read right after ShowDialog returns; a result that is not an IntList
            // leaves elevationIds null and ends the action without prompting further.
            navigationService.ShowDialog("SelectElevationsView", parameters, result => { elevationIds = result as IntList; });
            if (elevationIds == null)
            {
                return;
            }

            PromptForFramingSystemAndApplyToElevations(elevationIds);
        }

        public void PromptForFramingSystemAndApplyToElevations(IntList elevationIds)
        {
            var parameters = new DialogParameters();
            parameters.Add("mode", "select");
            var fsId = 0;

            navigationService.ShowDialog("FramingSystemsView", parameters,
                result => { fsId = (result as int?).GetValueOrDefault(); });
            if (fsId == 0)
            {
                return;
            }

            var messageBoxResult = messageDialog.Show(
                "Do you want to overwrite the caulk joints of the selected elevation(s) with the defaults from the selected framing system?",
                "Overwrite Caulk Joints?", MessageBoxButton.YesNo);

            // Answering Yes keeps the selected system's default caulk joints; any other answer
            // keeps each elevation's existing joints.
            ApplyFramingSystemToElevations(fsId, elevationIds, messageBoxResult == MessageBoxResult.Yes);
            jobManager.ReloadElevations(elevationIds);
            messageDialog.Show("Framing System applied successfully", "Operation Complete");
        }

        public void ApplyFramingSystemToElevations(int framingSystemId, List<int> elevationIds, bool overwriteCaulkJoints)
        {
            var jobId = appService.CurrentJob.Id;
            var framingSystem = framingSystemService.FindOne(framingSystemId);
            var jobParts = jobPartService.GetJobPartsDictionary(jobId);

            // Missing parts are saved to the job and added to the local dictionary before
            // BeginTrans is called, so the dictionary also stops duplicates within the referenced
            // list.
            foreach (var partID in framingSystem.GetReferencedPartIdsAsList())
            {
                if (!jobParts.ContainsKey(partID))
                {
                    jobPartService.SavePartToJobParts(jobId, partID);
                    jobParts.Add(partID, jobPartService.FindOne(partID, jobId));
                }
            }

            var framingSystemCloner = new FramingSystemCloner();

            appService.CatalogConnection.BeginTrans();
            try
            {
                foreach (var id in elevationIds)
                {
                    // An invalid id throws inside the try, so the catch rolls back the changes
                    // already made for earlier elevations and rethrows.
                    if (id <= 0)
                    {
                        throw new ArgumentException("One or more of the elevation ids to apply the framing system to has an invalid value");
                    }

                    ElevationModel elevation = elevationService.FindOne(id);
                    // CAD elevations keep their framing system untouched, but they are still
                    // marked dirty after the commit.
                    if (elevation.Type == ElevationType.Cad)
                    {
                        continue;
                    }

                    // The chosen system object is reused for every elevation: each iteration
                    // overwrites its four joints with that elevation's current values just before
                    // cloning, so each clone carries its own elevation's joints.
                    if (!overwriteCaulkJoints)
                    {
                        var originalFs = framingSystemService.FindOneByElevationId(id);
                        framingSystem.TopCaulkJoint = originalFs.TopCaulkJoint;
                        framingSystem.BottomCaulkJoint = originalFs.BottomCaulkJoint;
                        framingSystem.LeftCaulkJoint = originalFs.LeftCaulkJoint;
                        framingSystem.RightCaulkJoint = originalFs.RightCaulkJoint;
                    }

                    // Each elevation gets its own database copy, linked back to the chosen system
                    // through OriginalFrameId.
                    var cloneFs = framingSystemCloner.CloneForDB(framingSystem);
                    cloneFs.ElevationId = id;
                    cloneFs.JobId = jobId;
                    cloneFs.OriginalFrameId = framingSystem.Id;
                    // The old framing system is deleted before the clone is inserted, so the
                    // elevation is left with only the new one.
                    framingSystemService.DeleteByElevationId(id);
                    framingSystemService.Insert(cloneFs);

                    foreach (var components in cloneFs.Components.Values)
                    {
                        foreach (var compPart in components)
                        {
                            // Component parts and the elevation use cloneFs.Id, so these steps
                            // come after framingSystemService.Insert.
                            compPart.SystemId = cloneFs.Id;
                            componentPartService.Insert(compPart);
                        }
                    }

                    elevation.FrameId = cloneFs.Id;
                    elevationService.Update(elevation);
                }

                appService.CatalogConnection.CommitTrans();
                // In-memory dirty flags are set only after a successful commit, so a rolled-back
                // apply leaves them unchanged.
                var elevations = appService.CurrentJob.Elevations;
                foreach (var elevId in elevationIds)
                {
                    elevations.First(e => e.Id == elevId).IsDirty = true;
                }
            }
            catch (Exception e)
            {
                appService.CatalogConnection.RollbackTrans();
                // ExceptionDispatchInfo rethrows the original exception with its original stack
                // trace after the rollback.
                ExceptionDispatchInfo.Capture(e).Throw();
            }
        }
    }
}
