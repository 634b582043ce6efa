using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DryIoc;
using Prism.Regions;
using FendeVio.Api.Models;
using FendeVio.Api.Models.Socket;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.CutList;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;

namespace FendeVio.Modules.Main.UI.Editor
{
    public partial class EditorViewModel
    {
        /// <summary>
        /// Opens a job end to end: saves and closes any open job, takes the socket lock, loads the
        /// job and its vendor, repairs known data faults, sets unit resources and opens the first
        /// elevation. Returns an error result rather than throwing when the lock is refused or the
        /// job is missing.
        /// </summary>
        private async Task<OpenJobResult> OpenJob(string jobId)
        {
            // The busy state is cleared in the finally block, so every early return and every
            // exception leaves the UI unblocked.
            IsBusy = true;
            BusyMessage = "Loading...";
            try
            {
                // The current job is saved and closed before the new lock is taken, so two jobs
                // are never open in this view model at once.
                if (_appService.Job != null)
                {
                    await _appService.SaveAndCloseJob();
                }

                var socketClient = _container.Resolve<ISocketClientService>();
                
                // Use socket event for lock status notification
                var jobLockResult = await socketClient.LockJob(jobId, false);
                // A failed lock with no error info is treated as an exception, since the caller
                // cannot be shown a reason.
                if (!jobLockResult.DidSucceed)
                {
                    if (jobLockResult.Error == null)
                    {
                        throw new Exception("An error occurred locking the job, but no error info was sent back");
                    }
                    else
                    {
                        // Only JOB_IN_USE offers a forced takeover. Any other lock error ends the
                        // open at once.
                        if (jobLockResult.Error.Name == "JOB_IN_USE")
                        {
                            if (MessageDialog.Prompt("Would you like to take control of the job? This will kick out anyone else currently accessing the job.", "Job appears to be in use"))
                            {
                                // Passing true forces the lock, which removes other users from the
                                // job.
                                var jobLockResult2 = await socketClient.LockJob(jobId, true);
                                if (!jobLockResult2.DidSucceed)
                                {
                                    // The forced attempt is not retried. Its error, not the first
                                    // one, goes back to the caller.
                                    return new OpenJobResult(jobLockResult2.Error.Name, jobLockResult2.Error.Message);
                                }
                            }
                            else
                            {
                                return new OpenJobResult(jobLockResult.Error.Name, jobLockResult.Error.Message);
                            }
                        }
                        else
                        {
                            return new OpenJobResult(jobLockResult.Error.Name, jobLockResult.Error.Message);
                        }
                    }
                }

                JobModel jobResult;
                try
                {
                    // A 204 response from the jobs API means no job exists with this id. Any other
                    // API error propagates to the caller.
                    jobResult = await _apiClient.Jobs.GetByJobIdAsync(jobId);
                }
                catch (ApiException ex) when (ex.StatusCode == 204)
                {
                    return new OpenJobResult("JOB_NOT_FOUND", "The job could not be found.");
                }

                // Records the loaded state as the saved baseline, so later patches are computed
                // against what came from the server.
                _apiClient.JobPatchClient.SetSavedJobState(jobResult);
                var selectedJob = jobResult.Job;

                // Vendor is read by the window title below. It is loaded separately from
                // selectedJob.Vendor, which may be null until PopulateMissingJobData fills it.
                Vendor = await _apiClient.Vendors.GetByIdAsync(selectedJob.VendorId);
                
                // Set the job first so that deduplication code can access it
                _appService.Job = selectedJob;

                // Populate missing job data
                await PopulateMissingJobData(selectedJob);

                // Sanitize duplicate parts that should have been removed during save but weren't due to bug in versions before v3.1134.1
                await SanitizeDuplicateParts(selectedJob);

                // Sanitize splices with invalid positions
                await SanitizeExcessiveSplices(selectedJob);
                
                // Sanitize parts and accessory parts with null PartNumbers
                await SanitizeNullPartNumbers(selectedJob);

                // This must happen after SanitizeDuplicateParts, otherwise UI doesn't update prices
                Job = selectedJob;

                // Vendor comes from the fetch above, not from the job, so the title shows the
                // vendor as currently read.
                Application.Current.MainWindow.Title = _windowTitleBase + " - " + Vendor.Name;
                HasOpenJob = true;

                VendorCatalogName = selectedJob.Vendor.Name + " Catalog";
                Application.Current.Resources["JobVendor"] = selectedJob.Vendor;
                // Metric vendors always use decimal units. The fraction setting only applies to
                // imperial vendors.
                Application.Current.Resources["UsingMetricSystem"] = selectedJob.Vendor.IsMetric ? true : false;
                if (selectedJob.Vendor.IsMetric)
                {
                    Application.Current.Resources["UnitFormat"] = "Decimal";
                }
                else
                {
                    var unitFormat = GetUnitFormatSettingValue();
                    // The stored value "Fraction" becomes the resource value "Fractional". Every
                    // other stored value falls back to "Decimal".
                    Application.Current.Resources["UnitFormat"] = unitFormat == "Fraction" ? "Fractional" : "Decimal";
                }

                // Remembers this job as the last one opened. A save failure is shown as a toast
                // and does not stop the load.
                _localUserSettingsService.SaveLocalSetting(LocalSettingConstants.LastJobSettingName, jobId, CreateShowErrorAction(Toaster));

                EventAggregator.GetEvent<JobOpenedEvent>().Publish(Job);

                // With no elevations the active elevation is cleared, so nothing stays bound to
                // the previous job's drawing.
                if (Job.Elevations.Any())
                {
                    var wrapper = new ElevationWrapper(Job.Elevations.First());
                    EventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(wrapper);
                }
                else
                {
                    _appService.ActiveElevation = null;
                }

                // Open the first elevation instead of the cutlist view
                await _appService.ProcessElevations(Job.Elevations);

                // ProcessElevations must finish before the drawing opens, so the first elevation
                // is shown already processed.
                if (Job.Elevations.Count > 0)
                {
                    OpenElevation(Job.Elevations[0]);
                }

                // Check for pre-v3.1158 double door unit issues
                await CheckForDoorLeavesNeedingReview();

                // Check for new vendor work orders after job has fully loaded
                if (User != null)
                {
                    // Work orders are checked only when user settings and the vendor exist.
                    // Otherwise the check is skipped silently.
                    if (_userSettingsService?.RoamingUserSettings != null && Job.Vendor != null)
                    {
                        var request = new UserFlagsVendorAccessRequest
                        {
                            UserId = _userSettingsService.RoamingUserSettings.UserId,
                            VendorId = Job.Vendor.ParentId
                        };

                        var vendorWorkOrderResults = await _apiClient.UserFlags.SetUserHasAccessedJobAsync(request);
                        // A null API result leaves NewVendorWorkOrders null, and then no popup is
                        // shown.
                        NewVendorWorkOrders = vendorWorkOrderResults != null ? new System.Collections.ObjectModel.ObservableCollection<CatalogChangeSetData>(vendorWorkOrderResults) : null;

                        // This is where the vendor update popup actually happens since we need to wait until the job has fully loaded to allow the user to refresh their vendor data in case the job was built off of an outdated version of the vendor.
                        if (_newVendorWorkOrders != null)
                        {
                            // The popup appears only if at least one work order is not marked
                            // silent. A null IsSilentUpdate counts as not silent.
                            if (_newVendorWorkOrders.Any(w => w.IsSilentUpdate != true))
                            {
                                if (_userSettingsService.RoamingUserSettings?.EditorSettings.ShowAutomaticVendorUpdatePopups ?? false)
                                {
                                    // Ignore the return result here, since we're merely showing the pop-up to inform the current user of changes they can optionally accept, not blocking them if they deny.
                                    ShowVendorUpdatePopup(_newVendorWorkOrders.ToList(), "openJobPrompt");
                                }
                            }
                        }
                    }
                }

                return new OpenJobResult(selectedJob);
            }
            finally
            {
                IsBusy = false;
                BusyMessage = null;
            }
        }

        /// <summary>
        /// Relies on flags that the app service sets while deduplicating, which is why the Job is
        /// assigned first. Saves once if either flag is set, then logs each kind of removal
        /// separately.
        /// </summary>
        private async Task SanitizeDuplicateParts(Job job)
        {
            if (_appService.JobNeedsUpdateAfterRemovingDuplicateParts || _appService.JobNeedsUpdateAfterRemovingDuplicateGlassProduct)
            {
                await _apiClient.JobPatchClient.UpdateJob(job);

                if (_appService.JobNeedsUpdateAfterRemovingDuplicateParts)
                {
                    _errorLogger.Log(new Exception("Added To See Extent Of: Duplicate parts were removed from a job"), new Dictionary<string, object>
                    {
                        { "Job", job.Name },
                        { "Company", job.CompanyName ?? "" },
                        { "#FS", job.FramingSystems.Count() }
                    });
                }
                
                if (_appService.JobNeedsUpdateAfterRemovingDuplicateGlassProduct)
                {
                    _errorLogger.Log(new Exception("Added To See Extent Of: Duplicate glass products were removed from a job"), new Dictionary<string, object>
                    {
                        { "Job", job.Name },
                        { "Company", job.CompanyName ?? "" },
                        { "#FS", job.FramingSystems.Count() }
                    });
                }
            }
        }

        /// <summary>
        /// Only elevations with more than 200 automatically generated splices are checked. For
        /// example, one with 250 splices, 30 of them out of range, logs "Name (30/250)". Manual
        /// splices are never removed.
        /// </summary>
        private async Task SanitizeExcessiveSplices(Job job)
        {
            const int MAX_SPLICES_PER_ELEVATION = 200;
            
            bool shouldUpdate = false;
            int totalSplicesRemoved = 0;
            var elevationsWithIssues = new List<(string ElevationName, int TotalSplices, int RemovedSplices)>();
            
            foreach (var elevation in job.Elevations)
            {
                // Get both splice types in a single pass through commands
                var automaticSplices = elevation.Commands
                    .OfType<SpliceCommand>()
                    .Where(c => c.IsAutomaticallyGenerated)
                    .ToList();
                
                if (automaticSplices.Count <= MAX_SPLICES_PER_ELEVATION)
                    continue;  // Skip elevation if within limit
                
                var invalidSplices = new List<SpliceCommand>();
                
                // Check for invalid positions
                foreach (var splice in automaticSplices)
                {
                    bool shouldRemove = false;
                    
                    if (splice.Type == SpliceType.Vertical)
                    {
                        // Positions equal to 0 or to the full width are kept. Only values outside
                        // that range are removed.
                        if (splice.SplicePosition < 0 || splice.SplicePosition > elevation.OriginalWidth)
                        {
                            shouldRemove = true;
                        }
                    }
                    else if (splice.Type == SpliceType.Horizontal)
                    {
                        if (splice.SplicePosition < 0 || splice.SplicePosition > elevation.OriginalHeight)
                        {
                            shouldRemove = true;
                        }
                    }
                    
                    if (shouldRemove)
                    {
                        invalidSplices.Add(splice);
                    }
                }
                
                // Remove invalid splices from this elevation
                if (invalidSplices.Count > 0)
                {
                    // Removal runs over a separate list, so the command collection is not changed
                    // while it is being enumerated.
                    foreach (var splice in invalidSplices)
                    {
                        elevation.Commands.Remove(splice);
                    }
                    
                    // Mark elevation as dirty so it gets saved
                    elevation.IsDirty = true;
                    shouldUpdate = true;
                    totalSplicesRemoved += invalidSplices.Count;
                    elevationsWithIssues.Add((
                        elevation.Name ?? "Unnamed",
                        automaticSplices.Count,
                        invalidSplices.Count
                    ));
                }
            }
            
            if (shouldUpdate)
            {
                await _apiClient.JobPatchClient.UpdateJob(job);
                
                var detailsMessage = string.Join(", ", elevationsWithIssues.Select(e => $"{e.ElevationName} ({e.RemovedSplices}/{e.TotalSplices})"));
                _errorLogger.Log(
                    new Exception($"Excessive automatically generated splices removed from job during load. Total removed: {totalSplicesRemoved}"),
                    new Dictionary<string, object>
                    {
                        { "Job", job.Name },
                        { "Company", job.CompanyName ?? "" },
                        { "TotalSplicesRemoved", totalSplicesRemoved },
                        { "ElevationsAffected", elevationsWithIssues.Count },
                        { "Details", detailsMessage }
                    });
            }
        }

        /// <summary>
        /// Removes lineal and accessory parts whose PartNumber is null or empty, then saves and
        /// logs once per job with a count for each framing system.
        /// </summary>
        private async Task SanitizeNullPartNumbers(Job job)
        {
            bool shouldUpdate = false;
            int totalPartsRemoved = 0;
            var framingSystemsWithIssues = new List<(string FramingSystemName, int PartsRemoved)>();
            
            foreach (var framingSystem in job.FramingSystems)
            {
                int partsRemoved = 0;
                
                // Process linear components
                foreach (var linealComponent in framingSystem.LinealComponents)
                {
                    // Lineal parts are filtered on a copy that is then assigned back. Accessory
                    // parts are removed in place instead.
                    var originalParts = linealComponent.Parts.ToList();
                    var partsToRemove = originalParts.Where(p => string.IsNullOrEmpty(p.PartNumber)).ToList();
                    
                    if (partsToRemove.Count > 0)
                    {
                        foreach (var part in partsToRemove)
                        {
                            originalParts.Remove(part);
                        }
                        
                        // Update the collection with the cleaned list
                        linealComponent.Parts = originalParts;
                        
                        partsRemoved += partsToRemove.Count;
                    }
                }
                
                // Process accessory lists
                foreach (var accessoryList in framingSystem.AccessoryLists)
                {
                    var partsToRemove = accessoryList.AccessoryParts.Where(p => string.IsNullOrEmpty(p.PartNumber)).ToList();
                    
                    if (partsToRemove.Count > 0)
                    {
                        foreach (var part in partsToRemove)
                        {
                            accessoryList.AccessoryParts.Remove(part);
                        }
                        
                        partsRemoved += partsToRemove.Count;
                    }
                }
                
                if (partsRemoved > 0)
                {
                    shouldUpdate = true;
                    totalPartsRemoved += partsRemoved;
                    framingSystemsWithIssues.Add((
                        framingSystem.Description ?? "Unnamed",
                        partsRemoved
                    ));
                }
            }
            
            if (shouldUpdate)
            {
                await _apiClient.JobPatchClient.UpdateJob(job);
                
                var detailsMessage = string.Join(", ", framingSystemsWithIssues.Select(fs => $"{fs.FramingSystemName} ({fs.PartsRemoved})"));
                _errorLogger.Log(
                    new Exception($"Parts with null/empty PartNumbers removed from framing systems during job load. Total removed: {totalPartsRemoved}"),
                    new Dictionary<string, object>
                    {
                        { "Job", job.Name },
                        { "Company", job.CompanyName ?? "" },
                        { "TotalPartsRemoved", totalPartsRemoved },
                        { "FramingSystemsAffected", framingSystemsWithIssues.Count },
                        { "Details", detailsMessage }
                    });
            }
        }

        /// <summary>
        /// Fills in data that jobs saved by older releases may lack. It adds glass types only and
        /// never changes products.
        /// </summary>
        private async Task PopulateMissingJobData(Job selectedJob)
        {
            if (selectedJob.Vendor == null)
            {
                // This is a workaround since the v3.1209 release didn't store vendor data in the job, so the job itself is missing the specific vendor stored on the job. This workaround reads the current vendor at the time the job is opened. Vendors are intentionally never supposed to change, they instead use versions than are tied to glass seal versions, so the vendor is safe and should always be the same.
                selectedJob.Vendor = await _apiClient.Vendors.GetByIdAsync(selectedJob.VendorId);
            }

            // This is another bug in the v3.1209 release. It's actually intentional that we don't store finishes on the job, but we need to fix it for now, so we'll add here and next time the job is saved, it'll be saved with the finishes.
            if (selectedJob.Finishes.Count == 0)
            {
                selectedJob.Finishes = await _apiClient.Finishes.GetAllByVendorIdAsync(selectedJob.VendorId);
            }

            // This is where we happen to sanitize any missing glass types. In the v3.1227 release, vendor glass types were excluded from the job by accident, but product still referenced them. In the fix that followed, we added code to include any vendor glass types that are referenced by job products, which fixes the issue for most jobs, except for jobs built before that happened. In that case, we find any unknown glass types and add them here, just like we did in the prior release. This is essentially a no-op if there are no missing glass types. We don't clean up the job by removing the unknown glass type from the product, we just add it in case the vendor at a later date adds one with the same ID.
            await _apiClient.GlassTypes.GetAllAsync();
       

            // CustomGlassTypes may come back null, and the additions below need a list to add to.
            if (selectedJob.CustomGlassTypes == null)
            {
                selectedJob.CustomGlassTypes = new List<GlassType>();
            }
            // ToDictionary throws if GetGlassTypes returns the same Id twice.
            var jobGlassTypesById = selectedJob.GetGlassTypes().ToDictionary(gt => gt.Id);
            var productsReferencingMissingGlassTypes = selectedJob.GlassProducts.Where(g => !jobGlassTypesById.ContainsKey(g.GlassTypeId));
            if (productsReferencingMissingGlassTypes.Any())
            {
                // Start with predefined glass types
                var allGlassTypes = GlassTypes.GetPredefinedTypes();

                // Add vendor glass types from API
                var vendorGlassTypes = await _apiClient.GlassTypes.GetAllAsync();
                // Predefined types come first in the union, so a vendor type with an Id already in
                // use is dropped, as decided by GlassTypeEqualityComparer.
                var alljobGlassTypes = allGlassTypes.Union(vendorGlassTypes, new GlassTypeEqualityComparer());

                // Each missing Id is added only once. Ids found in neither source stay missing.
                foreach (var glassProduct in productsReferencingMissingGlassTypes.DistinctBy(p => p.GlassTypeId))
                {

                    var glassTypeById = alljobGlassTypes.FirstOrDefault(gt => gt.Id == glassProduct.GlassTypeId);
                    if (glassTypeById != null)
                    {
                        selectedJob.CustomGlassTypes.Add(glassTypeById);
                    }
                }
            }
        }

        private string GetUnitFormatSettingValue()
        {
            // If no value is stored, this defaults to "Fraction", so imperial jobs show fractions
            // unless set otherwise.
            return _localUserSettingsService.LoadLocalSetting("fractionSetting", "Fraction", CreateShowErrorAction(Toaster));
        }

        /// <summary>
        /// Runs once per pending initialization. The flag is cleared before the null check, so a
        /// null job also uses up the pending refresh.
        /// </summary>
        private void OnMetadataGeneratedRefreshJobAwarePanes(ElevationsMetadataGeneratedEventArgs args)
        {
            if (!_pendingJobDataCacheInitialization)
                return;

            _pendingJobDataCacheInitialization = false;

            var job = Job;
            if (job == null)
                return;

            RefreshJobAwareDocumentPanes(p => p.OnActiveJobChangedAndLoaded(job));
        }

        private void RefreshJobAwareDocumentPanes(Action<IJobAwareDocumentPaneModel> action)
        {
            if (!RegionManager.Regions.ContainsRegionWithName("DocumentsRegion"))
                return;

            // Snapshot so Prism/controls can't invalidate enumeration while we navigate.
            var panes = RegionManager.Regions["DocumentsRegion"].Views
                .OfType<FrameworkElement>()
                .Select(v => v.DataContext)
                .OfType<IJobAwareDocumentPaneModel>()
                .ToList();

            foreach (var pane in panes)
            {
                action(pane);
            }
        }

        private void CloseTabsFromPreviousJob()
        {
            // The indexer is used without a ContainsKey check, so this expects DocumentsRegion to
            // be registered already.
            var region = RegionManager.Regions["DocumentsRegion"];

            var drawingViews = region.Views.OfType<ElevationDrawingView>().ToList();
            var cutListViews = region.Views.OfType<JobCutListView>().ToList();
            foreach (var view in drawingViews)
            {
                region.Remove(view);
            }

            foreach (var view in cutListViews)
            {
                region.Remove(view);
            }
        }

        private void OpenElevation(Elevation elevation)
        {
            // Throws if called before _appService.Job is set. OpenJob sets it before reaching this
            // point.
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");

            var selectedFramingSystemId = elevation.FrameId;
            var wrapper = new ElevationWrapper(elevation)
            {
                FramingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == selectedFramingSystemId)
            };

            var elevationParams = new NavigationParameters { { "elevation", wrapper } };

            RegionManager.RequestNavigate("DocumentsRegion", "ElevationDrawingView", elevationParams);

            EventAggregator.GetEvent<ElevationOpenedEvent>().Publish(wrapper);

            // Open PUNCH DOORS opening and not already with door
            if (_appService.ActiveElevation != null && _appService.ActiveElevation.IsPunchOpening == true && _appService.ActiveElevation.ElevationCommands.OfType<EntranceCommand>().FirstOrDefault() == null)
            {
                RegionManager.RequestNavigate("DocumentsRegion", "DoorsToolTabContainer");
                RegionManager.RequestNavigate("EntranceToolTabRegion", "DoorsToolTabAddView");
            }
        }

        /// <summary>
        /// After a remote sync, rebinds open drawing tabs to the new Elevation instances by Id and
        /// closes tabs whose elevation no longer exists. The previous active elevation is kept if
        /// it still exists, otherwise the first one is used.
        /// </summary>
        private void RebindElevationsAfterRemoteSync(string previousActiveElevationId)
        {
            var job = _appService.Job;
            if (job == null)
                return;

            if (RegionManager.Regions.ContainsRegionWithName("DocumentsRegion"))
            {
                var region = RegionManager.Regions["DocumentsRegion"];
                var drawingViews = region.Views.OfType<ElevationDrawingView>().ToList();

                foreach (var drawingView in drawingViews)
                {
                    var id = drawingView.ElevationWrapper?.Id;
                    var replacement = string.IsNullOrEmpty(id) ? null : job.Elevations.FirstOrDefault(e => e.Id == id);

                    if (replacement == null)
                    {
                        region.Remove(drawingView);
                        continue;
                    }

                    var wrapper = new ElevationWrapper(replacement)
                    {
                        FramingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == replacement.FrameId)
                    };

                    var elevationParams = new NavigationParameters
                    {
                        { "elevation", wrapper },
                        { "target", drawingView.DataContext }
                    };

                    // Force Prism to rebind this view to the new Elevation instance
                    RegionManager.RequestNavigate("DocumentsRegion", "ElevationDrawingView", elevationParams);
                }
            }

            var activeElevation = job.Elevations.FirstOrDefault(e => e.Id == previousActiveElevationId)
                                   ?? job.Elevations.FirstOrDefault();

            if (activeElevation == null)
            {
                EventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(null);
                return;
            }

            // Re-publish active elevation so menus/toolbars rebind to the new instance
            var newWrapper = new ElevationWrapper(activeElevation)
            {
                FramingSystem = job.FramingSystems.FirstOrDefault(fs => fs.Id == activeElevation.FrameId)
            };

            // Opens a drawing only when the previously active elevation is gone or was never set.
            // An existing tab has already been rebound above.
            if (string.IsNullOrEmpty(previousActiveElevationId) || !job.Elevations.Any(e => e.Id == previousActiveElevationId))
            {
                OpenElevation(activeElevation);
            }   

            EventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(newWrapper);
        }
    }
}
