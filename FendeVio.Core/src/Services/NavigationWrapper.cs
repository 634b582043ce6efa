/*
 * Opens the application's dialogs by view name for COM callers and turns each dialog's untyped
 * result into a typed return value. Most methods build DialogParameters, call
 * formNavigationService.ShowDialog with a callback that stores the result in a local variable, and
 * then return that variable. What comes back is whatever the callback had set by the time
 * ShowDialog returned. In most methods a result of the wrong type becomes null, 0 or false.
 * Methods wrapped in try/catch show failures through messageDialog and return that same default,
 * so their callers see a failure and a cancel alike. The other methods let exceptions reach the
 * caller.
 */
using System;
using System.Runtime.InteropServices;
using FendeVio.Controls.Jobs;
using FendeVio.Controls;
using FendeVio.Entities;
using FendeVio.UIFramework.Dialogs;
using FendeVio.Controls.Elevations;
using log4net;
using FendeVio.Controls.Hardware;
using FendeVio.UIFramework;
using FendeVio.Core.Services;

namespace FendeVio.Core.Services
{
    [ComVisible(true)]
    [Guid("637C1150-20D0-4C6C-9304-9D7CBC94A316")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class NavigationWrapper
    {

        /// <summary>
        /// Named "NavigationWrapper". Only OpenLicenseManager and OpenOptimizationSettings write to
        /// it.
        /// </summary>
        private readonly ILog logger;
        private readonly IFormNavigationService formNavigationService;
        /// <summary>
        /// Shows caught exceptions and the messages passed to ShowError.
        /// </summary>
        private readonly IMessageDialog messageDialog;

        public NavigationWrapper(IFormNavigationService formNavigationService, IMessageDialog messageDialog)
        {
            logger = LogManager.GetLogger("NavigationWrapper");

            this.formNavigationService = formNavigationService;
            this.messageDialog = messageDialog;
        }

        /// <summary>
        /// Opens the part form in add mode with job id 0, prefilled with the given part number and
        /// a multiplier of 1. Returns null unless the dialog hands back a Part. There is no try
        /// block, so failures propagate to the caller.
        /// </summary>
        public Part OpenAddPartView(string partNumber)
        {
            DialogParameters parameters = new DialogParameters();
            parameters.Add("jobId", 0);
            // The add form reads its prefill from "initialState", as the configurators send it.
            parameters.Add("initialState", new Part { PartNumber = partNumber, Multiplier = 1 });
            parameters.Add("mode", "add");

            Part newPart = null;

            // The callback assigns to the captured local. If ShowDialog returns before invoking
            // it, null is returned.
            formNavigationService.ShowDialog("PartDetailsView", parameters, result =>
            {
                newPart = result as Part;
            });

            return newPart;
        }

        public Part OpenPartListView(int jobId, bool inSelectingMode)
        {
            DialogParameters parameters = new DialogParameters();
            parameters.Add("jobId", jobId);
            parameters.Add("inSelectingMode", inSelectingMode);

            Part selectedPart = null;

            formNavigationService.ShowDialog("PartsListView", parameters, result =>
            {
                selectedPart = result as Part;
            });

            return selectedPart;
        }

        /// <summary>
        /// The catalog must be non-null, because FullPath is read while the parameters are built.
        /// There is no try block here to catch the resulting exception.
        /// </summary>
        public bool OpenUpdaterView(Catalog catalog)
        {
            // The Add calls are chained, sending both the catalog object and its path as separate
            // keys.
            var parameters = new DialogParameters()
                .Add("catalog", catalog)
                .Add("vendorPath", catalog.FullPath);

            var didUpdate = false;

            formNavigationService.ShowDialog("UpdaterView", parameters, result =>
            {
                // A window closed without a choice gives null: no update.
                didUpdate = (result as bool?) ?? false;
            });

            return didUpdate;
        }

        /// <summary>
        /// Uses the ShowDialog overload without parameters. Both JobsViewResult shapes come from
        /// this method: one built from a job id, and one from a target catalog plus a target job
        /// id.
        /// </summary>
        public JobsViewResult OpenJobsView()
        {
            JobsViewResult resultObj = null;

            formNavigationService.ShowDialog("JobsView", result =>
            {
                // JobsView returns either int (selected jobId) or CopyToCatalogResult (copy operation)
                if (result is int jobId)
                {
                    // Normal job open
                    resultObj = new JobsViewResult(jobId);
                }
                else if (result is Controls.CopyToCatalogService.CopyToCatalogResult copyResult)
                {
                    // Job was copied to catalog
                    resultObj = new JobsViewResult(copyResult.TargetCatalog, copyResult.TargetJobId);
                }
                else
                {
                    // Cancelled or unknown result
                    resultObj = null;
                }
            });

            return resultObj;
        }

        /// <summary>
        /// Null means either no selection or a caught failure, which has already been shown to the
        /// user.
        /// </summary>
        public Catalog OpenVendorListView(bool inSelectMode = false)
        {
            try
            {
                Catalog selectedCatalog = null;

                DialogParameters parameters = new DialogParameters();
                parameters.Add("selectMode", inSelectMode);

                formNavigationService.ShowDialog("VendorListView", parameters, result =>
                {
                    selectedCatalog = result as Catalog;
                });

                return selectedCatalog;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Vendor List View Error", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the edited Door, or null on cancel, on a non-Door result, or after an error has
        /// been shown.
        /// </summary>
        public Door OpenDoorConfigurator(int doorId)
        {
            try
            {
                DialogParameters parameters = new DialogParameters();
                parameters.Add("doorId", doorId);

                Door editedDoor = null;

                formNavigationService.ShowDialog("DoorConfiguratorView", parameters, result =>
                {
                    editedDoor = result as Door;
                });

                return editedDoor;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Opening Door Configurator", ex);
                return null;
            }
        }

        /// <summary>
        /// Same pattern as the door configurator, keyed by "doorFrameId".
        /// </summary>
        public DoorFrame OpenDoorFrameConfigurator(int doorFrameId)
        {
            try
            {
                DialogParameters parameters = new DialogParameters();
                parameters.Add("doorFrameId", doorFrameId);

                DoorFrame editedDoorFrame = null;

                formNavigationService.ShowDialog("DoorFrameConfiguratorView", parameters, result =>
                {
                    editedDoorFrame = result as DoorFrame;
                });

                return editedDoorFrame;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Opening DoorFrame Configurator", ex);
                return null;
            }
        }

        /// <summary>
        /// No parameters and no callback, so any dialog result is discarded. Exceptions are not
        /// caught here.
        /// </summary>
        public void OpenPrintOptions()
        {
            formNavigationService.ShowDialog("PrintOptionsView");
        }

        /// <summary>
        /// A missing path is thrown inside the try block, so the caller gets an error dialog
        /// instead of an exception. Because the viewer is shown rather than shown as a dialog, this
        /// method returns without waiting for it to close.
        /// </summary>
        public void OpenCadViewer(string filePath, string title)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    throw new ArgumentException("filePath is required.");
                }

                var parameters = new DialogParameters();
                parameters.Add("filePath", filePath);
                parameters.Add("title", title);

                // CadViewer: non-modal
                formNavigationService.Show("CadViewer", parameters);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Opening CAD Viewer", ex);
            }
        }        

        public int OpenFramingSystemConfigurator(
            int framingSystemId, // can be 0 only for new framing systems
            string mode)         // shouldn't be "New" and have an ID other than 0
        {           

            // Rejected: (0, "Edit") and (5, "New"). Accepted: (0, "New") and (5, "Edit"). Any
            // other mode string passes both checks.
            try
            {
                if (framingSystemId == 0 && mode == "Edit")
                {
                    throw new ArgumentException($"Ambiguous parameters given to OpenFramingSystemConfigurator. framingSystemId={framingSystemId}, mode='{mode}'");
                }

                if (framingSystemId > 0 && mode == "New")
                {
                    throw new ArgumentException($"Ambiguous parameters given to OpenFramingSystemConfigurator. framingSystemId={framingSystemId}, mode='{mode}'");
                }

                DialogParameters parameters = new DialogParameters();
                // Only the id reaches the view; mode is used just for the checks above.
                parameters.Add("id", framingSystemId);

                int resultId = 0;

                formNavigationService.ShowDialog("FramingSystemView", parameters, fsId =>
                {
                    // A non-int result gives 0, which is also what a caught failure returns.
                    resultId = (fsId as int?) ?? 0;
                });

                return resultId;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Opening Framing System Configurator", ex);
                return 0;
            }
        }

        public bool OpenLicenseManager(string errorMessage = null)
        {
            try
            {
                logger.Debug("OpenLicenseManager");
                DialogParameters parameters = new DialogParameters();
                // A null errorMessage is still added under the key.
                parameters.Add("errorMessage", errorMessage);

                bool hasValidLicense = false;

                formNavigationService.ShowDialog("LicenseManagerView", parameters, result =>
                {
                    // The caller gets true only if the dialog hands back true; a closed window or
                    // an error gives false.
                    hasValidLicense = (result as bool?) ?? false;
                });

                return hasValidLicense;
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                messageDialog.ShowError("Error Opening License Manager", ex);
                return false;
            }
        }

        /// <summary>
        /// No try block. A null result becomes a result with Cancelled set. Any other result is
        /// cast to int, so a non-int result throws InvalidCastException to the caller. If the
        /// callback never runs, null is returned instead of a cancelled result.
        /// </summary>
        public NewElevationResult OpenNewElevationView(string mode = "new", int elevationId = 0)
        {
            NewElevationResult newElevationResult = null;

            DialogParameters parameters = new DialogParameters();
            parameters.Add("mode", mode);
            parameters.Add("elevationId", elevationId);

            formNavigationService.ShowDialog("NewElevationView", parameters, result =>
            {
                if (result == null)
                {
                    newElevationResult = new NewElevationResult
                    {
                        Cancelled = true
                    };
                }
                else
                {
                    newElevationResult = new NewElevationResult
                    {
                        ElevationId = (int)result
                    };
                }
            });

            return newElevationResult;
        }

        /// <summary>
        /// The method name is kept as it stands. A null title is still passed under "title".
        /// </summary>
        public IntList OpenSelectElvationsView(string instructions, string title = null)
        {
            try
            {
                DialogParameters parameters = new DialogParameters();
                parameters.Add("instructions", instructions);
                parameters.Add("title", title);

                IntList elevationIds = null;

                formNavigationService.ShowDialog("SelectElevationsView", parameters, result =>
                {
                    elevationIds = result as IntList;
                });

                return elevationIds;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Opening Elevation Selection View", ex);
                return null;
            }
        }

        public int OpenFramingSystemListView(string mode = "select")
        {
            try
            {
                DialogParameters parameters = new DialogParameters();
                parameters.Add("mode", mode);

                int selectedId = 0;

                // 0 stands for no selection or a caught failure.
                formNavigationService.ShowDialog("FramingSystemsView", parameters, result =>
                {
                    selectedId = (result as int?) ?? 0;
                });

                return selectedId;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Opening Framing System List", ex);
                return 0;
            }
        }

        public int OpenDoorFramesListView(string mode = "select")
        {
            try
            {
                DialogParameters parameters = new DialogParameters();
                parameters.Add("mode", mode);

                int selectedId = 0;

                formNavigationService.ShowDialog("DoorFramesView", parameters, result =>
                {
                    selectedId = (result as int?) ?? 0;
                });

                return selectedId;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Opening Door Frames List", ex);
                return 0;
            }
        }

        /// <summary>
        /// Without a context no "filter" key is sent. With one, a Door is built whose width,
        /// height, hinge and pivot type come from the frame, and whose ClosureType comes from the
        /// frame's Closure.
        /// </summary>
        public int OpenDoorsListView(string mode = "select", DoorFrame context = null)
        {
            try
            {
                DialogParameters parameters = new DialogParameters();
                parameters.Add("mode", mode);

                if (context != null)
                {
                    parameters.Add("filter", new Door
                    {
                        Width = context.Width,
                        Height = context.Height,
                        Hinge = context.Hinge,
                        PivotType = context.PivotType,
                        ClosureType = context.Closure
                    });
                }

                int selectedId = 0;

                formNavigationService.ShowDialog("DoorsView", parameters, result =>
                {
                    selectedId = (result as int?) ?? 0;
                });

                return selectedId;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Opening Doors List", ex);
                return 0;
            }
        }

        /// <summary>
        /// Opens "VendorSettingsView" and returns true only when the dialog hands back true.
        /// </summary>
        public bool OpenOptimizationSettings()
        {
            try
            {
                var savedChanges = false;

                formNavigationService.ShowDialog("VendorSettingsView", result =>
                {
                    savedChanges = (result as bool?) ?? false;
                });

                return savedChanges;
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                messageDialog.ShowError("Error Opening Optimization Settings", ex);

                return false;
            }
        }

        /// <summary>
        /// The empty callback ignores any result, matching "view" mode.
        /// </summary>
        public void OpenHardwareListView()
        {
            try
            {
                DialogParameters parameters = new DialogParameters();
                parameters.Add("mode", "view");

                formNavigationService.ShowDialog("HardwareListView", parameters, result =>
                {
                    // do nothing - view only mode
                });
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error Hardware List", ex);
            }
        }

        /// <summary>
        /// A string overload of ShowError, for callers that have a message rather than an
        /// exception.
        /// </summary>
        public void ShowError(string title, string errorMessage)
        {
            messageDialog.ShowError(title, errorMessage);
        }

        /// <summary>
        /// Returns the new job's id, or 0 on cancel, a non-int result or a caught failure.
        /// </summary>
        public int OpenNewJobView()
        {
            try
            {
                var jobId = 0;

                formNavigationService.ShowDialog("NewJobView", result =>
                {
                    jobId = (result as int?) ?? 0;
                });

                return jobId;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error in New Job View", ex);
                return 0;
            }
        }

        /// <summary>
        /// Opens "ElevationsView" and returns the chosen elevation id, or 0.
        /// </summary>
        public int OpenElevationView()
        {
            try
            {
                int elevationId = 0;

                formNavigationService.ShowDialog("ElevationsView", result =>
                {
                    elevationId = (result as int?) ?? 0;
                });

                return elevationId;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error in Elevations View", ex);
                return 0;
            }
        }
    }
}
