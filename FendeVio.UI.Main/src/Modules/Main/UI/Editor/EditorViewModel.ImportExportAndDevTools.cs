/*
 * Holds the editor's file, sample-job, settings, diagnostic and developer-test commands. Each
 * command is created on first access and kept in a backing field through ??=. The import flows
 * share one path: pick a file or a numbered list entry, fetch vendors from the API, match a vendor
 * by name or ask for it by a 1-based number, drop the source id, attach the current dataset id,
 * then create the record through the API. The flows depend on shared state in _appService (current
 * Job and Dataset) and on SuspendLayoutSaving. Handlers are async void, so each wraps its body in
 * try/catch and reports failures through the error logger or toasts instead of letting them
 * escape.
 */
using System.Windows;
using Prism.Regions;
using Prism.Commands;
using DelegateCommand = Prism.Commands.DelegateCommand;
using Prism.Mvvm;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Models.Json;
using FendeVio.Data.Services;
using Prism.Events;
using AutoMapper;
using FendeVio.UI.Common.UI;
using DryIoc;
using ToastNotifications.Messages;
using Newtonsoft.Json;
using FendeVio.Api.Models;
using FendeVio.Processing;
using System.IO;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using System.Diagnostics;
using FendeVio.Data.Contracts;
using CalvaVex.MVVM.IO;
using Telerik.Windows;
using FendeVio.UI.Common.Prism;
using FendeVio.LocalCache;
using Newtonsoft.Json.Linq;

namespace FendeVio.Modules.Main.UI.Editor;

public partial class EditorViewModel : BindableBase, INavigationAware, IWindowManagerAware, IRegionManagerAware, IToasterAware
{
    // Export job to file
    public DelegateCommand ExportJobToFileCommand => _exportJobToFileCommand ??= new DelegateCommand(ExportJobAction, CanOpenElevation);
    /// <summary>
    /// Exports the job currently held by _appService. The command is enabled only while
    /// CanOpenElevation allows it. A missing job becomes an InvalidOperationException that goes to
    /// the error logger; this handler shows no toast of its own.
    /// </summary>
    private void ExportJobAction()
    {
        try
        {
            Job? job = _appService.Job ?? throw new InvalidOperationException("Job is null");
            _exportService.ExportJob(job, new Version());
        }
        catch (global::System.Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    // Import job from file
    public DelegateCommand ImportJobCommand => _importJobCommand ??= new DelegateCommand(ImportJobAction);
    /// <summary>
    /// Imports a job file, binds it to a vendor and to the current dataset, creates it on the
    /// server, and then offers to open it. No server call happens until the file has been parsed
    /// and a vendor chosen.
    /// </summary>
    private async void ImportJobAction()
    {
        try
        {
            string filter = "FendeVio Job File .wbpj|*.wbpj";
            // The default start folder sits under local application data. CreateDirectory does
            // nothing if the folder already exists, so the dialog always opens on a folder that
            // exists.
            string initialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FendeVio", "Job Files");

            // Ensure directory exists
            Directory.CreateDirectory(initialDirectory);

            string path = _fileService.OpenFileDialog(filter, initialDirectory);
            // A null path means the dialog was dismissed, and nothing is changed.
            if (path == null) return; // user cancelled

            // Import job from file
            var importedJob = _importService.ImportJob(path);
            // The import service returns null when it cannot build a job from the file. The flow
            // stops before vendors are fetched.
            if (importedJob == null)
            {
                Toaster.ShowError("Failed to import job from file.");
                return;
            }

            // Fetch all vendors and find matching vendor
            var vendors = await _apiClient.Vendors.GetAllAsync();
            // The vendor list feeds both the automatic match and the manual prompt. With no
            // vendors, the job cannot be bound.
            if (!vendors.Any())
            {
                Toaster.ShowError("No vendors available. Please create a vendor first.");
                return;
            }

            // Try to find matching vendor (prefer exact match, then first term match)
            Vendor? matchingVendor = null;
            if (importedJob.Vendor != null)
            {
                // The first attempt is an exact, case-sensitive comparison of names.
                matchingVendor = vendors.FirstOrDefault(v => v.Name == importedJob.Vendor.Name);
                if (matchingVendor == null)
                {
                    // The fallback compares the first space-separated word as a case-insensitive
                    // prefix. For example, "North Glass Co" gives "North", which matches a vendor
                    // named "NORTHLINE". An empty name gives an empty first term, which every name
                    // starts with, so the first vendor would be picked.
                    var firstTerm = importedJob.Vendor.Name.Split(' ')[0];
                    matchingVendor = vendors.FirstOrDefault(v => v.Name.StartsWith(firstTerm, StringComparison.InvariantCultureIgnoreCase));
                }
            }

            // If no match found, prompt user to select vendor
            if (matchingVendor == null)
            {
                var vendorNames = vendors.Select(v => v.Name).ToArray();
                // Numbers start at 1 so the user types the number shown. With vendors A and B, the
                // text reads "1. A" and "2. B".
                string vendorListMessage = "The imported job requires a vendor. Please select one:\n\n" + string.Join("\n", vendorNames.Select((name, index) => $"{index + 1}. {name}"));

                var vendorDialog = new Dictionary<string, string>
                {
                    { "Vendor Number", "" }
                };
                // The result dictionary is keyed by the field label given above, and the code
                // treats a null result as cancellation.
                var result = MessageDialog.InputModal("Select Vendor", vendorDialog, "Import Job",
                    vendorListMessage + "\n\nPlease enter the number of the vendor you want to use.");

                if (result == null) return; // user cancelled

                // Only 1 to vendorNames.Length is accepted. With three vendors, "2" selects
                // vendors[1], while "0", "4" or "abc" show the error and stop the import.
                if (int.TryParse(result["Vendor Number"], out int selectedIndex) && selectedIndex > 0 && selectedIndex <= vendorNames.Length)
                {
                    matchingVendor = vendors[selectedIndex - 1];
                }
                else
                {
                    Toaster.ShowError("Invalid vendor number. Please try again.");
                    return;
                }
            }

            // Clear the original ID
            importedJob.Id = null!;
            // The job is always re-homed into the dataset that is open now. With no dataset, the
            // throw lands in the outer catch before anything is sent to the server.
            importedJob.DatasetId = _appService.Dataset?.Id
                ?? throw new InvalidOperationException("Dataset is null");
            // Set the matching vendor
            importedJob.VendorId = matchingVendor.Id;
            // The id and the navigation object are both set, so the two vendor references on the
            // job agree.
            importedJob.Vendor = matchingVendor;

            // Update IDs in the imported job model
            UpdateJobIds(importedJob);

            // Save to database
            Job job = await _apiClient.Jobs.CreateAsync(importedJob);

            // Optionally open in Job Editor
            if (MessageDialog.Prompt($"Job '{importedJob.Name}' imported successfully.\n\nWould you like to open the job now?", "Import Successful"))
                await OpenJob(job.Id);
        }
        catch (Exception ex)
        {
            // Failures from the file, the API or the dataset check all arrive here. Each is logged
            // and its message shown.
            _errorLogger.Catch2(ex);
            Toaster.ShowError("Error importing job: " + ex.Message);
        }
    }

    private void UpdateJobIds(Job job)
    {
        // Replaces the id that was just cleared with a newly generated ObjectId string, so the job
        // is created with a client-side id. Only the top-level Id changes; nested objects keep
        // whatever ids they carried.
        job.Id = MongoDB.Bson.ObjectId.GenerateNewId().ToString();
    }

    // Import Framing System from File
    public DelegateCommand ImportFramingSystemCommand => _importFramingSystemCommand ??= new DelegateCommand(ImportFramingSystemAction);
    /// <summary>
    /// Reads a framing system from a JSON file and always asks for the vendor; there is no name
    /// matching here. It then stores the framing system under that vendor and the current dataset.
    /// </summary>
    private async void ImportFramingSystemAction()
    {
        try
        {
            // Request json file from user
            string filter = "JSON files (*.json)|*.json|All files (*.*)|*.*";
            string initialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FendeVio", "Framing Systems");

            // Ensure directory exists
            Directory.CreateDirectory(initialDirectory);

            string path = _fileService.OpenFileDialog(filter, initialDirectory);
            if (path == null) return; // user cancelled

            // Read framing system file
            string json = File.ReadAllText(path);

            // Build settings including custom converters to handle polymorphic AssemblyPart deserialization
            var settings = new JsonSerializerSettings();
            // Json.NET checks these registered converters before its default handling when it
            // meets the matching types while reading the file.
            settings.Converters.Add(new AssemblyPartConverter());
            settings.Converters.Add(new AssemblyBaseConverter());

            FramingSystem? framingSystem;
            // This inner try keeps parse errors apart from later API errors. A malformed file
            // gives a specific message and returns before any vendor lookup.
            try
            {
                framingSystem = JsonConvert.DeserializeObject<FramingSystem>(json, settings);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
                Toaster.ShowError("Failed to parse framing system file. The JSON may be malformed.");
                return;
            }

            // DeserializeObject can return null without throwing, for example for a file holding
            // the JSON literal null.
            if (framingSystem == null)
            {
                Toaster.ShowError("Failed to import framing system from file.");
                return;
            }

            // The loaded Vendors collection is used when it is non-null, and the API is called
            // only otherwise. An empty but non-null collection is not fetched again and leads to
            // the error below.
            var vendors = Vendors?.ToList() ?? (await _apiClient.Vendors.GetAllAsync()).ToList();
            if (!vendors.Any())
            {
                Toaster.ShowError("No vendors available. Please create a vendor first.");
                return;
            }

            var vendorNames = vendors.Select(v => v.Name).ToArray();
            var vendorDialog = new Dictionary<string, string>
            {
                { "Vendor Number", "" }
            };
            var vendorResult = MessageDialog.InputModal("Select Vendor", vendorDialog, "Import Framing System",
                "The imported framing system requires a vendor. Please select one:\n\n" +
                string.Join("\n", vendorNames.Select((name, index) => $"{index + 1}. {name}")));

            if (vendorResult == null) return; // user cancelled

            // This uses the same 1-based range rule as the job import, with the condition inverted
            // to reject first.
            if (!int.TryParse(vendorResult["Vendor Number"], out int selectedIndex) || selectedIndex <= 0 || selectedIndex > vendorNames.Length)
            {
                Toaster.ShowError("Invalid vendor number. Please try again.");
                return;
            }

            var selectedVendor = vendors[selectedIndex - 1];
            // Both identifiers are cleared, so no id from the file is sent to the server when
            // creating.
            framingSystem.Id = null;
            framingSystem.OriginalId = null;
            framingSystem.VendorId = selectedVendor.Id;
            framingSystem.DatasetId = _appService.Dataset?.Id
                ?? throw new InvalidOperationException("Dataset is null");
            // LastModified is stamped with the import time in UTC, not the value from the file.
            framingSystem.LastModified = DateTime.UtcNow;

            // Save to database
            FramingSystem createdFramingSystem = await _apiClient.FramingSystems.CreateAsync(framingSystem);

            // The message uses the Description returned by the server for the created record.
            Toaster.ShowSuccess($"Framing system '{createdFramingSystem.Description}' imported into vendor '{selectedVendor.Name}'.");
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
            Toaster.ShowError("Error importing framing system: " + ex.Message);
        }
    }

    // Import Sample Job from Database
    public DelegateCommand ImportSampleJobCommand => _importSampleJobCommand ??= new DelegateCommand(ImportSampleJobAction);
    /// <summary>
    /// Lists the sample jobs stored on the server and lets the user pick one by number. The
    /// embedded job is then rebound to a vendor and the current dataset, the same way as a file
    /// import.
    /// </summary>
    private async void ImportSampleJobAction()
    {
        try
        {
            // Fetch sample jobs from the API
            var sampleJobs = await _apiClient.SampleJobs.GetAllAsync();
            if (!sampleJobs.Any())
            {
                Toaster.ShowError("No sample jobs are available.");
                return;
            }

            // Build display strings for each sample job (vendor name + description/job name)
            var displayNames = sampleJobs.Select(s =>
            {
                // The label prefers a non-blank description, then the job name, then an empty
                // string. For example, a vendor "V" with no description and job "Lobby" gives "V -
                // Lobby".
                string suffix = !string.IsNullOrWhiteSpace(s.Description) ? s.Description : s.Job?.Name ?? "";
                return $"{s.VendorName} - {suffix}";
            }).ToArray();

            var dialogInput = new Dictionary<string, string>
            {
                { "Sample Job Number", "" }
            };
            string listMessage = "Select the sample job to import:\n\n" +
                string.Join("\n", displayNames.Select((name, index) => $"{index + 1}. {name}"));

            var result = MessageDialog.InputModal("Select Sample Job", dialogInput, "Import Sample Job", listMessage);
            if (result == null) return; // user cancelled

            // sampleJobs.Count equals the number of displayed labels, so the accepted range
            // matches the list shown.
            if (!int.TryParse(result["Sample Job Number"], out int selectedIndex) || selectedIndex <= 0 || selectedIndex > sampleJobs.Count)
            {
                Toaster.ShowError("Invalid sample job number. Please try again.");
                return;
            }

            var selectedSampleJob = sampleJobs[selectedIndex - 1];
            var importedJob = selectedSampleJob.Job;
            // A sample entry can exist without job data; such an entry cannot be imported.
            if (importedJob == null)
            {
                Toaster.ShowError("The selected sample job has no job data.");
                return;
            }

            // Fetch all vendors and find the matching vendor by vendor name
            var vendors = await _apiClient.Vendors.GetAllAsync();
            if (!vendors.Any())
            {
                Toaster.ShowError("No vendors available. Please create a vendor first.");
                return;
            }

            Vendor? matchingVendor = null;
            // The vendor embedded in the job takes priority, and the sample's VendorName is the
            // fallback. A blank name skips matching and goes straight to the prompt.
            string vendorNameToMatch = importedJob.Vendor?.Name ?? selectedSampleJob.VendorName;
            if (!string.IsNullOrWhiteSpace(vendorNameToMatch))
            {
                matchingVendor = vendors.FirstOrDefault(v => v.Name == vendorNameToMatch);
                if (matchingVendor == null)
                {
                    var firstTerm = vendorNameToMatch.Split(' ')[0];
                    matchingVendor = vendors.FirstOrDefault(v => v.Name.StartsWith(firstTerm, StringComparison.InvariantCultureIgnoreCase));
                }
            }

            // If no vendor match, prompt the user to select one
            if (matchingVendor == null)
            {
                var vendorNames = vendors.Select(v => v.Name).ToArray();
                var vendorDialog = new Dictionary<string, string>
                {
                    { "Vendor Number", "" }
                };
                var vendorResult = MessageDialog.InputModal("Select Vendor", vendorDialog, "Import Sample Job",
                    "The sample job requires a vendor. Please select one:\n\n" +
                    string.Join("\n", vendorNames.Select((name, index) => $"{index + 1}. {name}")));

                if (vendorResult == null) return; // user cancelled

                if (int.TryParse(vendorResult["Vendor Number"], out int vendorIndex) && vendorIndex > 0 && vendorIndex <= vendorNames.Length)
                {
                    matchingVendor = vendors[vendorIndex - 1];
                }
                else
                {
                    Toaster.ShowError("Invalid vendor number. Please try again.");
                    return;
                }
            }

            // Prepare the job for import: remove ID, update dataset and vendor references
            importedJob.Id = null!;
            // This applies the same dataset rule as the file import: no open dataset aborts before
            // the create call.
            importedJob.DatasetId = _appService.Dataset?.Id
                ?? throw new InvalidOperationException("Dataset is null");
            importedJob.VendorId = matchingVendor.Id;
            importedJob.Vendor = matchingVendor;

            // Update internal IDs so nothing collides with existing records
            UpdateJobIds(importedJob);

            // Save the job to the database
            Job createdJob = await _apiClient.Jobs.CreateAsync(importedJob);

            // Optionally open the newly imported job in the editor
            if (MessageDialog.Prompt($"Sample job '{importedJob.Name}' imported successfully.\n\nWould you like to open the job now?", "Import Successful"))
                await OpenJob(createdJob.Id);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
            Toaster.ShowError("Error importing sample job: " + ex.Message);
        }
    }

    // Add Job to Sample Jobs
    public DelegateCommand AddToSampleJobsCommand => _addToSampleJobsCommand ??= new DelegateCommand(AddToSampleJobs,
        () => HasOpenJob).ObservesProperty(() => HasOpenJob);

    /// <summary>
    /// The command is enabled only while HasOpenJob is true, and ObservesProperty re-evaluates it
    /// whenever that property changes. Only the job id and a description go to the server, which
    /// performs the copy.
    /// </summary>
    private async void AddToSampleJobs()
    {
        try
        {
            var job = _appService.Job ?? throw new InvalidOperationException("Job is null");

            // Confirm with user
            bool confirmed = MessageDialog.Prompt($"This will add the job '{job.Name}' to the Sample Jobs collection.\r\n\r\nNew users who download this vendor's catalog will automatically receive a copy of this sample job.\r\n\r\nIf a sample job already exists for this vendor, it will be replaced.\r\n\r\nContinue?",
                "Add to Sample Jobs");

            if (!confirmed)
                return;

            // Create SampleJob from the current job
            var request = new CopyToSampleJobsRequest
            {
                JobId = job.Id,
                Description = $"Sample: {job.Name}"
            };

            var result = await _apiClient.SampleJobs.CopyFromJobAsync(request);

            // The vendor name shown comes from the server's result, not from the local job.
            Toaster.ShowSuccess($"Job '{job.Name}' has been added to Sample Jobs for vendor '{result.VendorName}'.");
        }
        catch (Exception ex)
        {
            await _errorLogger.Catch(ex);
            Toaster.ShowError("Failed to add job to Sample Jobs: " + ex.Message);
        }
    }

    // Title block upload
    public DelegateCommand UploadTitleBlockCommand => _uploadTitleBlockCommand ??= new DelegateCommand(TitleBlockUploader);
    /// <summary>
    /// Uploads one or more DWG/DXF files as title blocks, one after another. A file that cannot be
    /// read is skipped with an error toast.
    /// </summary>
    async void TitleBlockUploader()
    {
        try
        {
        string filter = "CAD File (.dxf,.dwg)|*.dwg;*.dxf";
        var details = new OpenFileDialogOptions()
        {
            Filter = filter,
            Multiselect = true,
        };

        // With Multiselect set, the dialog returns an array of paths rather than a single path.
        string[] path = _fileService.OpenFileDialog(details);
        //Assert Open File Dialog
        if (path is null || path.Length == 0)
            return;

        foreach (var filePath in path)
        {
            var bytes = _fileService.ReadAllBytes(filePath);
            var fileName = Path.GetFileName(filePath);
            //Validation
            if (bytes is null || fileName is null)
            {
                QuickToaster.ShowError($"File {filePath} could not be read. Skipping.");
                continue;
            }

            var titleBlock = new TitleBlock
            {
                FileName = fileName,
                Bytes = bytes,
            };

            // Each upload is awaited before the next begins. An exception from one upload jumps to
            // the catch, and the files after it are not uploaded.
            await _apiClient.TitleBlocks.UploadDWGFileAsync(titleBlock);
        }


        // This toast appears whenever the loop finishes without an exception, even if every file
        // was skipped as unreadable.
        QuickToaster.ShowSuccess("DWG file(s) uploaded successfully.");
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
            QuickToaster.ShowError("Error uploading title block files: " + ex.Message);
        }
    }

    // Simple Error Testing
    public DelegateCommand ThrowSimpleErrorCommand => _throwSimpleError ??= new DelegateCommand(ThrowSimpleError);
    /// <summary>
    /// Sends a one-level exception through the shared display path so the error dialog can be
    /// checked by hand.
    /// </summary>
    void ThrowSimpleError()
    {
        // Throw basic exception with single message
        ShowTestException(new Exception("This is a simple test exception with a single message."));
    }

    // Nested Error Testing
    public DelegateCommand ThrowNestedErrorCommand => _throwNestedError ??= new DelegateCommand(ThrowNestedError);
    /// <summary>
    /// Builds a three-level inner-exception chain so the dialog's handling of nested messages can
    /// be checked. The innermost ArgumentException also carries the parameter name "width".
    /// </summary>
    void ThrowNestedError()
    {
        // Throw exception with inner/nested exceptions
        ShowTestException(new InvalidOperationException(
            "Failed to save the elevation.",
            new ApplicationException(
                "The drawing service rejected the request.",
                new ArgumentException(
                    "Panel width must be greater than zero.",
                    "width"))));
    }

    // Real Runtime Error Testing
    public DelegateCommand ThrowRuntimeErrorCommand => _throwRuntimeError ??= new DelegateCommand(ThrowRuntimeError);
    /// <summary>
    /// Unlike ShowTestException, this catches an exception thrown from deeper code, so the dialog
    /// receives a stack trace that spans two methods.
    /// </summary>
    void ThrowRuntimeError()
    {
        try
        {
            // Produce a genuine runtime exception without fabricating a new stack trace.
            ThrowRealRuntimeError();
        }
        catch (Exception ex)
        {
            MessageDialog.ShowException(ex);
        }
    }

    // Modeled API 400 Validation Error Testing
    public DelegateCommand ThrowApiValidationErrorCommand => _throwApiValidationError ??= new DelegateCommand(ThrowApiValidationError);
    /// <summary>
    /// Simulates an HTTP 400 whose body is a JSON error document with detail and exceptionDetails
    /// fields, to test how the dialog shows validation errors.
    /// </summary>
    void ThrowApiValidationError()
    {
        ShowTestException(BuildApiException(
            400,
            """{"type":"https://httpstatuses.io/400","title":"Bad Request","status":400,"detail":"The Width field is required: value must be greater than zero.","exceptionDetails":[{"message":"value must be greater than zero.","type":"System.ArgumentOutOfRangeException"}]}"""));
    }

    // Modeled API 500 Server Error Testing
    public DelegateCommand ThrowApiServerErrorCommand => _throwApiServerError ??= new DelegateCommand(ThrowApiServerError);
    /// <summary>
    /// Simulates an HTTP 500 whose exceptionDetails entry includes a raw server stack text, to test
    /// how long nested messages are shown.
    /// </summary>
    void ThrowApiServerError()
    {
        ShowTestException(BuildApiException(
            500,
            """{"type":"https://httpstatuses.io/500","title":"Internal Server Error","status":500,"detail":"An error occurred while deserializing the Job property of class FendeVio.Models.JobModel: An error occurred while deserializing the ReportHeaderMapping property of class FendeVio.Models.Job: Expected a nested document representing the serialized form of a FendeVio.Models.ReportHeaderMapping value, but found a value of type Array instead.","exceptionDetails":[{"message":"Expected a nested document representing the serialized form of a FendeVio.Models.ReportHeaderMapping value, but found a value of type Array instead.","type":"MongoDB.Bson.Serialization.BsonSerializationException","raw":"MongoDB.Bson.Serialization.BsonSerializationException: Expected a nested document... at FendeVio.Server.Controllers.JobsController.Get()"}]}"""));
    }

    /// <summary>
    /// The exception is thrown and caught here, rather than passed straight to the dialog, so that
    /// its StackTrace is filled in. An exception that has only been constructed has a null
    /// StackTrace.
    /// </summary>
    void ShowTestException(Exception exception)
    {
        try
        {
            throw exception;
        }
        catch (Exception ex)
        {
            MessageDialog.ShowException(ex);
        }
    }

    /// <summary>
    /// The null-forgiving operator only silences the compiler's nullable warning. At runtime the
    /// Add call throws a NullReferenceException.
    /// </summary>
    static void ThrowRealRuntimeError()
    {
        List<string>? messages = null;
        messages!.Add("This line triggers a real null reference runtime exception.");
    }

    /// <summary>
    /// Wraps a status code and a raw response body in an ApiException, with empty headers and no
    /// inner exception. The message embeds the code; for example, 400 yields "...not expected
    /// (400).".
    /// </summary>
    static ApiException BuildApiException(int statusCode, string response)
    {
        return new ApiException(
            $"The HTTP status code of the response was not expected ({statusCode}).",
            statusCode,
            response,
            new Dictionary<string, IEnumerable<string>>(), null);
    }

    // New window Test
    public DelegateCommand TestWindowCommand => _testWindowCommand ??= new DelegateCommand(TestWindow);
    /// <summary>
    /// Only calls MessageDialog.SocketException; what that window shows is decided by
    /// MessageDialog.
    /// </summary>
    void TestWindow()
    {
        MessageDialog.SocketException();
    }

    // Export user settings for team lead assistance
    public DelegateCommand ExportUserSettingsCommand => _exportUserSettingsCommand ??= new DelegateCommand(ExportUserSettings);
    /// <summary>
    /// Exports the roaming settings for a given user id to an indented JSON file. Any
    /// UnauthorizedAccessException in the block reaches the admin-access message, whether it comes
    /// from the API call or from writing the file.
    /// </summary>
    private async void ExportUserSettings()
    {
        try
        {
            // Prompt for user ID (current user or another user for support)
            var dialogInput = new Dictionary<string, string>
            {
                { "User ID", "" }
            };

            var result = MessageDialog.InputModal(
                "Export User Settings",
                dialogInput,
                "Export",
                "Enter the User ID (MongoDB ObjectId) to export settings for.\nLeave blank to export your own settings:");

            if (result == null)
                return; // User cancelled

            // Trimming drops stray spaces around a pasted id. Blank input is passed on as an empty
            // string, and the API call decides which user that means.
            var userId = result["User ID"]?.Trim();
            var settings = await _apiClient.RoamingUserSettings.GetByUserIdAsync(userId);

            if (settings == null)
            {
                QuickToaster.ShowError($"No settings found for user ID: {userId}");
                return;
            }

            // Save to file
            string filePath = _fileService.SaveFileDialog(
                "json files (*.json)|*.json|All files (*.*)|*.*",
                $"UserSettings-{userId}.json");

            // A null path from the save dialog means the user cancelled, and no file is written.
            if (filePath == null)
                return; // User cancelled

            // Serialization uses default settings with no custom converters, unlike the framing
            // system import.
            string json = JsonConvert.SerializeObject(settings, Formatting.Indented);
            File.WriteAllText(filePath, json);

            // The success toast is given the file path and the file service, so it can offer to
            // open the saved file's location.
            Toaster.ShowSuccessfulExportWithOpenFileLocationAction(filePath, _fileService);
        }
        catch (UnauthorizedAccessException)
        {
            QuickToaster.ShowError("Admin access required to export user settings.");
        }
        catch (Exception ex)
        {
            QuickToaster.ShowError("Error exporting settings: " + ex.Message);
            await _errorLogger.Catch(ex);
        }
    }

    // Import user settings (replace current settings)
    public DelegateCommand ImportUserSettingsCommand => _importUserSettingsCommand ??= new DelegateCommand(ImportUserSettings);
    /// <summary>
    /// Replaces the current user's roaming settings with a JSON file. The user must first type
    /// CONFIRM, and then layout saving is suspended so the imported layout is not overwritten
    /// during this session.
    /// </summary>
    private async void ImportUserSettings()
    {
        try
        {
            var confirmInput = new Dictionary<string, string>
            {
                { "Type 'CONFIRM' to proceed", "" }
            };

            var result = MessageDialog.InputModal(
                "⚠️ Import User Settings - WARNING",
                confirmInput,
                "Continue",
                "This will REPLACE your current settings with the imported settings.\nYour current configuration will be lost.\n\nType 'CONFIRM' to proceed:");

            if (result == null)
                return; // User cancelled

            var confirmText = result["Type 'CONFIRM' to proceed"]?.Trim();
            // The check is case-insensitive after trimming, so " confirm " passes. A null value
            // compares unequal and is rejected.
            if (confirmText?.ToUpper() != "CONFIRM")
            {
                QuickToaster.ShowError("You must type 'CONFIRM' to proceed with import.");
                return;
            }

            string filePath = _fileService.OpenFileDialog("json files (*.json)|*.json|All files (*.*)|*.*");
            if (filePath == null)
                return; // User cancelled

            string json = File.ReadAllText(filePath);
            // Deserialization uses default settings. Properties missing from the file keep the
            // defaults of RoamingUserSettings.
            var settings = JsonConvert.DeserializeObject<RoamingUserSettings>(json);

            if (settings == null)
            {
                QuickToaster.ShowError("Failed to parse settings file. File may be corrupted.");
                return;
            }

            // Preserve current user ID (imported settings are for current user only)
            var currentSettings = _userSettingsService.RoamingUserSettings;
            // Id and UserId come from the in-memory current settings. A file exported for another
            // user is therefore saved onto the current user's record.
            settings.Id = currentSettings.Id;
            settings.UserId = currentSettings.UserId;

            // Save imported settings to server (this will throw if save fails)
            await _userSettingsService.SaveRoamingUserSettings(settings);

            // Suspend layout saving for this session to preserve the imported layout
            SuspendLayoutSaving = true;

            // Show success message after save completes
            Toaster.ShowSuccess("User settings imported successfully.\n\nLayout saving is suspended for this session to preserve the imported layout.\nRestart the application to see the imported layout.");
        }
        catch (Exception ex)
        {
            // SuspendLayoutSaving is set only after the awaited save, so a failed save ends here
            // with layout saving still active.
            QuickToaster.ShowError("Error importing settings: " + ex.Message);
            await _errorLogger.Catch(ex);
        }
    }

    // Open local user panel settings folder
    public DelegateCommand OpenFormPositionsFolderCommand => _openFormPositionsFolderCommand ??= new DelegateCommand(OpenFormPositionsFolder);
    /// <summary>
    /// Opens the folder of the configured form-positions file in the system shell. Environment
    /// variables such as %LOCALAPPDATA% are expanded before the directory part is taken. If
    /// GetDirectoryName returns null, Directory.Exists returns false and the error toast is shown.
    /// </summary>
    private void OpenFormPositionsFolder()
    {
        try
        {
            string filePathConfigured = _formSettingsService.FormPositionsFilePath;
            string folderPath = Path.GetDirectoryName(Environment.ExpandEnvironmentVariables(filePathConfigured));

            if (Directory.Exists(folderPath))
            {
                // UseShellExecute must be true for a folder path to be opened by the shell instead
                // of being started as an executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = folderPath,
                    UseShellExecute = true
                });
            }
            else
            {
                QuickToaster.ShowError($"Form positions folder does not exist: {folderPath}");
            }
        }
        catch (Exception ex)
        {
            // Errors here are only shown as a toast and are not sent to the error logger.
            QuickToaster.ShowError($"Error opening form positions folder: {ex.Message}");
        }
    }

    // Open local log file
    public DelegateCommand OpenLogFolderCommand => _openLogFolderCommand ??= new DelegateCommand(OpenLogFolder);
    private void OpenLogFolder()
    {
        try
        {
            // The log folder is a fixed subpath of the current user's temp directory.
            string logPath = Path.Combine(Path.GetTempPath(), "FendeVio", "v16");

            if (Directory.Exists(logPath))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = logPath,
                    UseShellExecute = true
                });
            }
            else
            {
                QuickToaster.ShowError($"Log folder does not exist: {logPath}");
            }
        }
        catch (Exception ex)
        {
            QuickToaster.ShowError($"Error opening log folder: {ex.Message}");
        }
    }

    // Copy to clipboard job/dataset ids
    public DelegateCommand CopyDatasetIdAndJobIdCommand => _copyDatasetIdAndJobIdCommand ??= new DelegateCommand(CopyToClipboard,
        () => HasOpenJob && _appService.JobDataCache is not null).ObservesProperty(() => HasOpenJob);
    /// <summary>
    /// Copies a small document with datasetId and _id wrapped in ObjectId(...) text. The doubled
    /// braces in the interpolated string produce literal braces. The command's CanExecute also
    /// requires JobDataCache, but only HasOpenJob is observed for re-evaluation.
    /// </summary>
    private void CopyToClipboard()
    {
        try
        {
            if (Job != null)
            {
                Clipboard.SetText($"{{\r\n    \"datasetId\": ObjectId(\"{Job.DatasetId}\"),\r\n    \"_id\": ObjectId(\"{Job.Id}\")\r\n}}");

                // The null-conditional call skips the toast when QuickToaster is null, after the
                // clipboard has already been set.
                QuickToaster?.ShowSuccess("Copied " + Job.Name + " Id and related dataset Id");
            }

        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex);
        }
    }


}
