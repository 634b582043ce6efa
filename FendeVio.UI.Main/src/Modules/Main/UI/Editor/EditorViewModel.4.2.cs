/*
 * Builds the editor's extension menu and handles its job, framing-system, sample-job and
 * title-block import and upload commands, plus commands that raise sample errors. Extension
 * discovery fills ExtensionMenuItems from the manifests of enabled extensions, hiding admin-only
 * entries from non-admins. For admins it then appends install or update entries on the UI
 * dispatcher in the background. Each menu entry gets a view model that can bind, by name, to a
 * command this view model owns. The import commands share one flow: pick a source, match or ask
 * for a vendor, attach the current dataset, give the record a new identity, create it through the
 * API client, and report the result with toasts or dialogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CalvaVex.MVVM.IO;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Ioc;
using ToastNotifications.Messages;
using FendeVio.Core.Extensions;
using FendeVio.Models;
using FendeVio.Models.Json;
using FendeVio.Modules.Main.UI.Editor.Menu;

namespace FendeVio.Modules.Main.UI.Editor;

public partial class EditorViewModel
{
    /// <summary>
    /// Discover extensions and build the extension menu items from them
    /// </summary>
    private async Task RefreshExtensionsList()
    {
        try
        {
            // Setting the variable to "0" at either user or machine scope turns discovery off. The
            // early return leaves ExtensionMenuItems and HasExtensions exactly as they were.
            if (System.Environment.GetEnvironmentVariable("WBP_EXTENSIONS_ENABLED", EnvironmentVariableTarget.User) == "0" ||
                System.Environment.GetEnvironmentVariable("WBP_EXTENSIONS_ENABLED", EnvironmentVariableTarget.Machine) == "0")
            {
                return;
            }

            // Discovery runs before the list is reset, so a failure here goes to the catch block,
            // which clears the menu.
            var discoveredExtensions = await _extensionService.DiscoverExtensionsAsync();

            // Build the extension menu items from manifest declarations
            ExtensionMenuItems = [];
            // Only a ClaimsPrincipal in the "admin" role counts as admin. A null principal, or one
            // of another type, yields false.
            var isAdmin = (System.Threading.Thread.CurrentPrincipal as System.Security.Claims.ClaimsPrincipal)?.IsInRole("admin") ?? false;
            // An extension contributes items only if its manifest loaded, the manifest says it is
            // enabled, and its build matches the host version. Mismatched builds can still appear
            // later as update entries.
            foreach (var extension in discoveredExtensions.Where(e => e.IsManifestLoaded && e.Manifest.Enabled && !e.IsVersionMismatch))
            {
                // Hidden items are dropped first. The admin check then applies when either the
                // whole extension or the single item requires admin.
                foreach (var menuItem in extension.Manifest.MenuItems.Where(m => m.Visible))
                {
                    // Skip menu items the current user isn't allowed to see
                    if (!isAdmin && (extension.Manifest.RequiresAdmin || menuItem.RequiresAdmin))
                    {
                        // For a non-admin, an extension with RequiresAdmin set hides every one of
                        // its visible items, even items that do not require admin themselves.
                        continue;
                    }

                    // Create ViewModel for this menu item
                    var viewModel = CreateExtensionMenuItem(extension.Manifest, menuItem);
                    ExtensionMenuItems.Add(viewModel);
                }
            }

            // HasExtensions is based on the items kept, not on the extensions found. If three
            // extensions are found but every item is filtered out, it is false.
            HasExtensions = ExtensionMenuItems.Any();
            _logger.LogInformation("Discovered {Count} extension menu items from {ExtensionCount} extensions", 
                ExtensionMenuItems.Count, discoveredExtensions.Count);

            // Installable extensions show up as install actions (admins only).
            if (isAdmin)
            {
                // The returned task is discarded, so the install entries arrive after this method
                // returns. Their errors are handled inside that method and do not reach this
                // catch.
                _ = AppendExtensionInstallItemsAsync();
            }

        }
        catch (Exception ex)
        {
            // Any failure empties the menu rather than leaving a list that was only partly built.
            _logger.LogError(ex, "Error discovering extensions");
            ExtensionMenuItems = [];
            HasExtensions = false;
        }
    }

    private async Task AppendExtensionInstallItemsAsync()
    {
        // Declared outside the try so the dispatcher lambda can capture the awaited result.
        IReadOnlyList<ExtensionInstallCandidate> candidates;
        try
        {
            candidates = await _extensionInstaller.GetAvailableInstallsAsync();
            // No candidates means no dispatcher call, and HasExtensions keeps the value set by
            // discovery.
            if (candidates.Count == 0)
            {
                return;
            }

            // The list changes run on the UI dispatcher, because the awaited installer call may
            // resume off the UI thread.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                foreach (var candidate in candidates)
                {
                    // Any reason other than Update is shown as a fresh install. This choice drives
                    // both the menu text and the tooltip.
                    var isUpdate = candidate.Reason == ExtensionInstallReason.Update;
                    // The install entry's Id is the catalog Id with ".install" added. For example,
                    // "foo" becomes "foo.install", so it does not clash with a menu item the
                    // extension itself declares.
                    var menuItem = new ExtensionMenuItem
                    {
                        Id = candidate.Entry.Id + ".install",
                        Text = isUpdate ? $"Update {candidate.DisplayName}…" : $"Install {candidate.DisplayName}…",
                        Tooltip = isUpdate
                            ? $"A build of {candidate.DisplayName} matching this version of FendeVio16 is available. The copy you have was built for a different version."
                            : $"Download {candidate.DisplayName} and make it available the next time you start FendeVio16.",
                    };
                    // Install entries have no loaded manifest, so a minimal manifest carrying only
                    // Id and Name is built. The candidate is passed along so the view model can
                    // act on it.
                    ExtensionMenuItems.Add(CreateExtensionMenuItem(
                        new ExtensionManifest { Id = candidate.Entry.Id, Name = candidate.DisplayName },
                        menuItem,
                        candidate));
                }

                // Recomputed here because discovery may have found no menu items while install
                // entries now exist.
                HasExtensions = ExtensionMenuItems.Any();
            });
        }
        catch (Exception ex)
        {
            // Installable-extension discovery is best-effort; the menu just won't offer these.
            _logger.LogWarning(ex, "Could not check for installable extensions");
        }
    }

    /// <summary>
    /// Create a menu item ViewModel from extension declaration
    /// </summary>
    private ExtensionMenuItemViewModel CreateExtensionMenuItem(ExtensionManifest manifest, ExtensionMenuItem menuItem, ExtensionInstallCandidate? installCandidate = null)
    {
        // A fresh logger is resolved from the container for every menu item view model. Install
        // candidates are only set for entries made by the install path, and stay null for entries
        // declared in a manifest.
        var viewModel = new ExtensionMenuItemViewModel(_extensionService, _extensionInstaller, MessageDialog, RegionManager, _containerProvider.Resolve<ILogger<ExtensionMenuItemViewModel>>())
        {
            Manifest = manifest,
            MenuItem = menuItem,
            InstallCandidate = installCandidate
        };

        // Resolve the extension's named host command (if it declares one) to a FendeVio16-owned command.
        if (!string.IsNullOrWhiteSpace(menuItem.HostCommand))
        {
            // The lookup is case-insensitive. An unknown name only logs a warning and leaves the
            // view model's Command unset.
            if (HostCommands.TryGetValue(menuItem.HostCommand, out var hostCommand))
            {
                // The view model gets the host's own command instance, so its enabled state
                // follows that command's CanExecute.
                viewModel.Command = hostCommand;
            }
            else
            {
                // Logged rather than thrown, so one bad manifest entry does not stop the rest of
                // the menu from being built.
                _logger.LogWarning("Extension menu item {MenuItemId} names unknown host command {HostCommand}", menuItem.Id, menuItem.HostCommand);
            }
        }

        return viewModel;
    }

    /// <summary>
    /// Host-owned commands an extension menu item can bind to by name. Built once, from commands on this
    /// ViewModel.
    /// </summary>
    private IReadOnlyDictionary<string, ICommand> HostCommands =>
        _hostCommands ??= new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase)
        {
            ["OpenElevationFabrication3D"] = OpenElevationFabrication3DCommand,
        };

    /// <summary>
    /// Returns true when the extension was already loaded or loads now. Returns false after telling
    /// the user when it was never discovered or fails to load.
    /// </summary>
    private async Task<bool> EnsureExtensionLoadedAsync(string extensionId, string displayName)
    {
        // Checking first avoids loading an extension twice.
        if (_extensionService.IsExtensionLoaded(extensionId))
        {
            return true;
        }

        // Only extensions present in the discovery result can be loaded. The displayName is used
        // only in the user-facing messages.
        if (!_extensionService.GetDiscoveredExtensions().TryGetValue(extensionId, out var extension))
        {
            MessageDialog.ShowMessage($"The {displayName} extension isn't installed.", $"{displayName} unavailable");
            return false;
        }

        // A false result from the load call is shown to the user, and no exception is raised.
        if (!await _extensionService.LoadExtensionAsync(extension))
        {
            MessageDialog.ShowMessage($"The {displayName} extension failed to load.", $"{displayName} unavailable");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Shows the message that the job was opened by another user, then publishes CloseJobEvent so
    /// that subscribers close the current job.
    /// </summary>
    private void RunTestEvent()
    {
        MessageDialog.ShowMessage("This job has been opened by another user.");
        EventAggregator.GetEvent<FendeVio.Modules.Main.UI.Editor.Explorer.CloseJobEvent>().Publish();
    }

    /// <summary>
    /// Created lazily and cached. Whether it can run is decided by CanOpenElevation.
    /// </summary>
    public DelegateCommand ExportJobToFileCommand => _exportJobToFileCommand ??= new(ExportJobAction, CanOpenElevation);
    private void ExportJobAction()
    {
        // A missing job throws here and is reported through the error logger, as export errors
        // are.
        try
        {
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");
            // The export is passed a default-constructed System.Version, which is 0.0.
            _exportService.ExportJob(job, new System.Version());
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true, null);
        }
    }

    /// <summary>
    /// The command is an async void handler, so every exception must be caught inside it, or it
    /// would surface on the dispatcher.
    /// </summary>
    public DelegateCommand ImportJobCommand => _importJobCommand ??= new(ImportJobAction);
    private async void ImportJobAction()
    {
        try
        {
            var fileDialog = "FendeVio Job File .wbpj|*.wbpj";
            // The folder under local app data is created if absent, so the dialog can open there.
            // CreateDirectory does nothing if the folder already exists.
            var initialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"FendeVio\Job Files");
            Directory.CreateDirectory(initialDirectory);
            var filename = _fileService.OpenFileDialog(fileDialog, initialDirectory);
            // A null filename means the user cancelled the dialog.
            if (filename == null)
            {
                return;
            }

            // The import service signals an unreadable file by returning null, which is shown as
            // an error toast.
            var importedJob = _importService.ImportJob(filename);
            if (importedJob == null)
            {
                Toaster.ShowError("Failed to import job from file.");
                return;
            }

            // Vendors are fetched before matching, because an imported job must end up linked to a
            // vendor that exists on the server.
            var allVendors = await _apiClient.Vendors.GetAllAsync();
            if (!allVendors.Any())
            {
                Toaster.ShowError("No vendors available. Please create a vendor first.");
                return;
            }

            // Matching tries an exact name first, then a case-insensitive prefix match on the
            // first word. For example, "North Glass Supply" falls back to "North", which would
            // match "NORTH Metals".
            Vendor? vendor = null;
            if (importedJob.Vendor != null)
            {
                vendor = allVendors.FirstOrDefault(v => v.Name == importedJob.Vendor.Name);
                if (vendor == null)
                {
                    // The name is split on spaces only, so a one-word name just retries as a
                    // case-insensitive prefix match.
                    string firstTerm = importedJob.Vendor.Name.Split(' ')[0];
                    vendor = allVendors.FirstOrDefault(v => v.Name.StartsWith(firstTerm, StringComparison.InvariantCultureIgnoreCase));
                }
            }

            // This branch covers a job with no vendor and a vendor name that matched nothing.
            if (vendor == null)
            {
                // Ask user to select a vendor
                var vendorNames = allVendors.Select(v => v.Name).ToArray();
                // The list is numbered from 1 so the typed number maps to index number minus one.
                var vendorListText = "The imported job requires a vendor. Please select one:\n\n" + 
                                    string.Join("\n", vendorNames.Select((name, index) => $"{index + 1}. {name}"));
                
                // The dialog returns a dictionary keyed by field label, or null on cancel. The
                // same label is used to read the answer.
                var vendorInput = MessageDialog.InputModal("Select Vendor", new Dictionary<string, string> 
                { 
                    { "Vendor Number", "" } 
                }, "Import Job", vendorListText);

                if (vendorInput == null)
                {
                    return; // User cancelled
                }

                // Only whole numbers from 1 to the vendor count are accepted. With 3 vendors, "2"
                // selects allVendors[1], while "0", "4" or "two" fall through to the error toast.
                if (int.TryParse(vendorInput["Vendor Number"], out var vendorNumber) && 
                    vendorNumber > 0 && 
                    vendorNumber <= vendorNames.Length)
                {
                    // The vendor list is indexed directly, relying on vendorNames keeping the same
                    // order as allVendors.
                    vendor = allVendors[vendorNumber - 1];
                }
                else
                {
                    Toaster.ShowError("Invalid vendor number. Please try again.");
                    return;
                }
            }

            // Reset IDs
            importedJob.Id = null;
            
            // Set the new vendor
            importedJob.DatasetId = _appService.Dataset?.Id ?? throw new InvalidOperationException("Dataset is null");
            // Both the Id and the object are set, so the job is consistent whichever field the
            // server reads.
            importedJob.VendorId = vendor.Id;
            importedJob.Vendor = vendor;

            // After the Id was cleared above, a newly generated ObjectId string is assigned before
            // the create call.
            UpdateJobIds(importedJob);

            // Save the job to the server
            var createdJob = await _apiClient.Jobs.CreateAsync(importedJob);

            // The job is opened using the Id the server returned, not the one set locally.
            if (MessageDialog.Prompt($"Job '{importedJob.Name}' imported successfully.\n\nWould you like to open the job now?", "Import Successful"))
            {
                await OpenJob(createdJob.Id);
            }

        }
        catch (Exception ex)
        {
            // Errors are logged and also shown as a toast with the exception message.
            _errorLogger.Catch2(ex, true, null);
            Toaster.ShowError($"Error importing job: {ex.Message}");
        }
    }

    private void UpdateJobIds(Job job)
    {
        // ObjectId.GenerateNewId gives a fresh 24-character hex id, so the job is created as a new
        // record instead of overwriting its source.
        job.Id = ObjectId.GenerateNewId().ToString();
    }

    public DelegateCommand ImportFramingSystemCommand => _importFramingSystemCommand ??= new(ImportFramingSystemAction);
    private async void ImportFramingSystemAction()
    {
        try
        {
            // The filter offers JSON first, with an all-files option as the alternative.
            var fileDialog = "JSON files (*.json)|*.json|All files (*.*)|*.*";
            var initialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"FendeVio\Framing Systems");
            Directory.CreateDirectory(initialDirectory);
            
            var filename = _fileService.OpenFileDialog(fileDialog, initialDirectory);
            if (filename == null)
            {
                return;
            }

            // Read file content
            var jsonContent = File.ReadAllText(filename);

            // Parse framing system to see if it's valid JSON
            var settings = new JsonSerializerSettings();
            // These converters are registered so the assembly types inside the framing system
            // deserialize through the project's custom converters.
            settings.Converters.Add(new AssemblyPartConverter());
            settings.Converters.Add(new AssemblyBaseConverter());
            
            // Parsing has its own try block so malformed JSON gets a specific toast instead of the
            // generic import error.
            FramingSystem? importedFramingSystem;
            try
            {
                importedFramingSystem = JsonConvert.DeserializeObject<FramingSystem>(jsonContent, settings);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, true, null);
                Toaster.ShowError("Failed to parse framing system file. The JSON may be malformed.");
                return;
            }

            // DeserializeObject returns null for content such as the JSON literal null.
            if (importedFramingSystem == null)
            {
                Toaster.ShowError("Failed to import framing system from file.");
                return;
            }

            // Get all vendors
            var allVendors = Vendors?.ToList() ?? (await _apiClient.Vendors.GetAllAsync()).ToList();
            if (!allVendors.Any())
            {
                Toaster.ShowError("No vendors available. Please create a vendor first.");
                return;
            }

            // Always prompt user to select vendor (unlike initial import)
            var vendorNames = allVendors.Select(v => v.Name).ToArray();
            // No name matching is done here, so the user always picks the target vendor.
            var vendorListText = "The imported framing system requires a vendor. Please select one:\n\n" + 
                                string.Join("\n", vendorNames.Select((name, index) => $"{index + 1}. {name}"));
            
            var vendorInput = MessageDialog.InputModal("Select Vendor", new Dictionary<string, string> 
            { 
                { "Vendor Number", "" } 
            }, "Import Framing System", vendorListText);

            if (vendorInput == null)
            {
                return; // User cancelled
            }

            // Same 1-based range check as the job import, written as a rejection. Non-numbers,
            // zero, and numbers above the count all stop the import.
            if (!int.TryParse(vendorInput["Vendor Number"], out var vendorNumber) || 
                vendorNumber <= 0 || 
                vendorNumber > vendorNames.Length)
            {
                Toaster.ShowError("Invalid vendor number. Please try again.");
                return;
            }

            var selectedVendor = allVendors[vendorNumber - 1];

            // Reset IDs to create a new framing system
            importedFramingSystem.Id = null;
            // Both Id and OriginalId are cleared, so the server treats the import as a new system
            // with no link to the one it came from.
            importedFramingSystem.OriginalId = null;
            
            // Set the new vendor
            importedFramingSystem.VendorId = selectedVendor.Id;
            importedFramingSystem.DatasetId = _appService.Dataset?.Id ?? throw new InvalidOperationException("Dataset is null");
            // The modification time is stamped in UTC at import time.
            importedFramingSystem.LastModified = DateTime.UtcNow;

            // Save the framing system to the server via API
            var createdFramingSystem = await _apiClient.FramingSystems.CreateAsync(importedFramingSystem);

            // The toast uses the Description returned by the server, not the one read from the
            // file.
            Toaster.ShowSuccess($"Framing system '{createdFramingSystem.Description}' imported into vendor '{selectedVendor.Name}'.");
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true, null);
            Toaster.ShowError($"Error importing framing system: {ex.Message}");
        }
    }

    public DelegateCommand ImportSampleJobCommand => _importSampleJobCommand ??= new(ImportSampleJobAction);
    /// <summary>
    /// Sample jobs come from a server catalog; the chosen entry's embedded job is copied into the
    /// current dataset.
    /// </summary>
    private async void ImportSampleJobAction()
    {
        try
        {
            // Get all sample jobs
            var allSampleJobs = await _apiClient.SampleJobs.GetAllAsync();
            if (!allSampleJobs.Any())
            {
                Toaster.ShowError("No sample jobs are available.");
                return;
            }

            // Ask user to select a sample job
            var sampleJobLabels = allSampleJobs.Select(s => string.IsNullOrWhiteSpace(s.Description)
                ? $"{s.VendorName} - {s.Job?.Name}"
                : $"{s.VendorName} - {s.Description}").ToArray();

            var sampleJobListText = "Select the sample job to import:\n\n" +
                                string.Join("\n", sampleJobLabels.Select((label, index) => $"{index + 1}. {label}"));

            var jobInput = MessageDialog.InputModal("Select Sample Job", new Dictionary<string, string>
            {
                { "Sample Job Number", "" }
            }, "Import Sample Job", sampleJobListText);

            if (jobInput == null)
            {
                return; // User cancelled
            }

            // Checked against allSampleJobs.Count, which has the same length as the label list.
            if (!int.TryParse(jobInput["Sample Job Number"], out var jobNumber) ||
                jobNumber <= 0 ||
                jobNumber > allSampleJobs.Count)
            {
                Toaster.ShowError("Invalid sample job number. Please try again.");
                return;
            }

            var selectedSampleJob = allSampleJobs[jobNumber - 1];

            // The job is the payload of the selected catalog entry
            var importedJob = selectedSampleJob.Job;
            // An entry without an embedded job cannot be imported, so the command stops before any
            // vendor lookup.
            if (importedJob == null)
            {
                Toaster.ShowError("The selected sample job has no job data.");
                return;
            }

            // Get all vendors
            var allVendors = await _apiClient.Vendors.GetAllAsync();
            if (!allVendors.Any())
            {
                Toaster.ShowError("No vendors available. Please create a vendor first.");
                return;
            }

            Vendor? vendor = null;
            // Prefer the job's own vendor, falling back to the sample job's vendor name
            var vendorNameToMatch = importedJob.Vendor?.Name ?? selectedSampleJob.VendorName;
            if (!string.IsNullOrWhiteSpace(vendorNameToMatch))
            {
                vendor = allVendors.FirstOrDefault(v => v.Name == vendorNameToMatch);
                if (vendor == null)
                {
                    // Same first-word prefix fallback as the file import.
                    string firstTerm = vendorNameToMatch.Split(' ')[0];
                    vendor = allVendors.FirstOrDefault(v => v.Name.StartsWith(firstTerm, StringComparison.InvariantCultureIgnoreCase));
                }
            }

            if (vendor == null)
            {
                // Ask user to select a vendor
                var vendorNames = allVendors.Select(v => v.Name).ToArray();
                var vendorListText = "The sample job requires a vendor. Please select one:\n\n" +
                                    string.Join("\n", vendorNames.Select((name, index) => $"{index + 1}. {name}"));

                var vendorInput = MessageDialog.InputModal("Select Vendor", new Dictionary<string, string>
                {
                    { "Vendor Number", "" }
                }, "Import Sample Job", vendorListText);

                if (vendorInput == null)
                {
                    return; // User cancelled
                }

                // Same 1-to-count rule as the other vendor prompts.
                if (int.TryParse(vendorInput["Vendor Number"], out var vendorNumber) &&
                    vendorNumber > 0 &&
                    vendorNumber <= vendorNames.Length)
                {
                    vendor = allVendors[vendorNumber - 1];
                }
                else
                {
                    Toaster.ShowError("Invalid vendor number. Please try again.");
                    return;
                }
            }

            // Reset IDs
            importedJob.Id = null;

            // Set the new vendor
            importedJob.DatasetId = _appService.Dataset?.Id ?? throw new InvalidOperationException("Dataset is null");
            // Vendor Id and object are set together, as in the file import.
            importedJob.VendorId = vendor.Id;
            importedJob.Vendor = vendor;

            // The copy gets a new Id, so the catalog entry's job is never overwritten.
            UpdateJobIds(importedJob);

            // Save the job to the server
            var createdJob = await _apiClient.Jobs.CreateAsync(importedJob);

            // The dialog shows the job's name, but the job is opened with the Id the server
            // created.
            if (MessageDialog.Prompt($"Sample job '{importedJob.Name}' imported successfully.\n\nWould you like to open the job now?", "Import Successful"))
            {
                await OpenJob(createdJob.Id);
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true, null);
            Toaster.ShowError($"Error importing sample job: {ex.Message}");
        }
    }

    /// <summary>
    /// ObservesProperty makes the command re-check HasOpenJob each time that property changes, so
    /// the menu item is enabled only while a job is open.
    /// </summary>
    public DelegateCommand AddToSampleJobsCommand => _addToSampleJobsCommand ??= new DelegateCommand(AddToSampleJobs, () => HasOpenJob).ObservesProperty(() => HasOpenJob);
    private async void AddToSampleJobs()
    {
        try
        {
            // Throws into the catch when no job is loaded, for example if the command runs before
            // HasOpenJob updates.
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");

            // Confirm with the user
            var message = $"This will add the job '{job.Name}' to the Sample Jobs collection.\r\n\r\n" +
                          $"New users who download this vendor's catalog will automatically receive " +
                          $"a copy of this sample job.\r\n\r\n" +
                          $"If a sample job already exists for this vendor, it will be replaced.\r\n\r\n" +
                          $"Continue?";

            // Nothing is sent unless the user confirms the replace warning.
            if (!MessageDialog.Prompt(message, "Add to Sample Jobs"))
            {
                return;
            }

            // Only the job's Id is sent; the server copies the job itself. The description is
            // "Sample: " followed by the job name.
            var request = new CopyToSampleJobsRequest
            {
                JobId = job.Id,
                Description = $"Sample: {job.Name}"
            };

            var created = await _apiClient.SampleJobs.CopyFromJobAsync(request);

            // The vendor name shown comes from the created entry that the server returned.
            Toaster.ShowSuccess($"Job '{job.Name}' has been added to Sample Jobs for vendor '{created.VendorName}'.");
        }
        catch (Exception ex)
        {
            // This handler awaits the error logger's async Catch rather than the variant used by
            // the other commands.
            await _errorLogger.Catch(ex, true);
            Toaster.ShowError($"Failed to add job to Sample Jobs: {ex.Message}");
        }
    }

    public DelegateCommand UploadTitleBlockCommand => _uploadTitleBlockCommand ??= new(TitleBlockUploader);
    /// <summary>
    /// A failed read of the dialog or a failed upload is caught here, logged and shown as an
    /// error toast.
    /// </summary>
    private async void TitleBlockUploader()
    {
        try
        {
            string filter = "CAD File (.dxf,.dwg)|*.dwg;*.dxf";

            // Multiselect lets one invocation upload several DWG or DXF files.
            var openOptions = new OpenFileDialogOptions()
            {
                Filter = filter,
                Multiselect = true
            };

            var filenames = _fileService.OpenFileDialog(openOptions);
            // Null or empty results both mean nothing was chosen.
            if (filenames == null ||filenames.Length == 0)
            {
                return;
            }

            // Files are uploaded one at a time, in order. An exception stops the loop, and files
            // already sent stay uploaded.
            foreach (var filePath in filenames)
            {
                var buffer = _fileService.ReadAllBytes(filePath);
                var filename = System.IO.Path.GetFileName(filePath);
                // An unreadable file is skipped with a toast instead of aborting the whole batch.
                if (buffer == null || filename == null)
                {
                    QuickToaster.ShowError($"File {filePath} could not be read. Skipping.");
                    continue;
                }

                var tb = new TitleBlock
                {
                    FileName = filename,
                    Bytes = buffer
                };

                // Each title block carries only the file name and the raw bytes.
                await _apiClient.TitleBlocks.UploadDWGFileAsync(tb);
            }
            // The success toast appears once the loop finishes, even if some files were skipped.
            QuickToaster.ShowSuccess("DWG file(s) uploaded successfully.");
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, true, null);
            QuickToaster.ShowError($"Error uploading DWG file(s): {ex.Message}");
        }
    }

    /// <summary>
    /// This and the following commands raise sample errors so the error dialogs can be checked.
    /// </summary>
    public DelegateCommand ThrowSimpleErrorCommand => _throwSimpleError ??= new(ThrowSimpleError);
    private void ThrowSimpleError()
    {
        // A single exception with no inner exception.
        ShowTestException(new Exception("This is a simple test exception with a single message."));
    }

    public DelegateCommand ThrowNestedErrorCommand => _throwNestedError ??= new(ThrowNestedError);
    private void ThrowNestedError()
    {
        // Builds a three-level chain: outer InvalidOperationException, then ApplicationException,
        // then ArgumentException, so a dialog that shows inner exceptions has two levels to
        // display.
        var innermostException = new ArgumentException("Panel width must be greater than zero.", "width");
        var middleException = new ApplicationException("The drawing service rejected the request.", innermostException);
        var outerException = new InvalidOperationException("Failed to save the elevation.", middleException);

        ShowTestException(outerException);
    }

    public DelegateCommand ThrowRuntimeErrorCommand => _throwRuntimeError ??= new(ThrowRuntimeError);
    private void ThrowRuntimeError()
    {
        try
        {
            // Unlike the other sample errors, this one is really thrown and caught, so the
            // exception has a live stack trace.
            ThrowRealRuntimeError();
        }
        catch (Exception ex)
        {
            // Shown through ShowException directly rather than through ShowTestException.
            MessageDialog.ShowException(ex);
        }
    }

    public DelegateCommand ThrowApiValidationErrorCommand => _throwApiValidationError ??= new(ThrowApiValidationError);
    private void ThrowApiValidationError()
    {
        // Simulates an API 400 response whose JSON body includes a detail message and a list of
        // exception details, so the way API error bodies are displayed can be tried.
        ShowTestException(BuildApiException(400, "{\"type\":\"https://httpstatuses.io/400\",\"title\":\"Bad Request\",\"status\":400,\"detail\":\"The Width field is required: value must be greater than zero.\",\"exceptionDetails\":[{\"message\":\"value must be greater than zero.\",\"type\":\"System.ArgumentOutOfRangeException\"}]}"));
    }

    /// <summary>
    /// Created lazily and cached, like the other sample-error commands, and bound to
    /// ThrowApiServerError.
    /// </summary>
    public DelegateCommand ThrowApiServerErrorCommand => _throwApiServerError ??= new(ThrowApiServerError);
}
