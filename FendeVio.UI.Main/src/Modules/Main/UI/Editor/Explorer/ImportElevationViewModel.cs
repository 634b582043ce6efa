/*
 * Lets the user copy elevations from another job of the same vendor into the active job, pulling
 * along everything the copies depend on. LoadJobsData fills AllJobsCollection with the vendor's
 * other jobs and their elevations; choosing a job clears the selection, and the selected items
 * feed ImportCommand and the preview text. On import, the chosen job is reloaded from the API, and
 * each elevation is deep-copied under a new id and a code unique in the active job. The entrances,
 * glass products, operable window templates, framing systems and parts it needs are added to the
 * active job before the elevations are processed, the job is saved and events are published. The
 * active job is read from IAppService throughout, while SelectedJob.JobModel is the source of
 * every copied object.
 */
#region

using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using MongoDB.Bson;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using ToastNotifications.Position;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.Reports;
using FendeVio.UI.Main.UI.Jobs;
using Entrance = FendeVio.Models.Entrance;
using JobListItem = FendeVio.Modules.Main.UI.Jobs.JobListItem;
using ElevationAddedEvent = FendeVio.Modules.Main.UI.Elevations.ElevationAddedEvent;
using JsonSettings = FendeVio.Models.Json.JsonSettings;

#pragma warning disable 618

#endregion



namespace FendeVio.Modules.Main.UI.Editor.Explorer;

public class ImportElevationViewModel
    : BindableBase, IWindowManagerAware, INavigationAware, IRegionManagerAware, IToasterAware, IJobAwareDocumentPaneModel
{
    private readonly IAppService           _appService;
    private readonly IApiClient            _apiClient;
    public readonly  IEventAggregator      _eventAggregator;
    private readonly IErrorLogger          _errorLogger;
    private readonly IUserSettingsService  _userSettingsService;
    private readonly IReportService        _reportService;
    private readonly IJobOperationsService _jobOperationsService;

    private bool                    _isBusy;
    private JobListItem             _selectedJob;
    private ImportElevationListItem _selectedItem;
    /// <summary>
    /// Re-entry guard for LoadJobsData, so navigation and job-change callbacks that arrive while a
    /// load is awaiting the API do not start a second fill of the same collection.
    /// </summary>
    private bool                    _isLoadingJobs;

    public ImportElevationViewModel(
        IAppService appService,
        IApiClient apiClient,
        IEventAggregator eventAggregator,
        IErrorLogger errorLogger,
        IUserSettingsService userSettingsService,
        IReportService reportService,
        IJobOperationsService jobOperationsService)
    {
        _appService           = appService;
        _apiClient            = apiClient;
        _eventAggregator      = eventAggregator;
        _errorLogger          = errorLogger;
        _userSettingsService  = userSettingsService;
        _reportService        = reportService;
        _jobOperationsService = jobOperationsService;

        // ObservesProperty only reacts when SelectedJob or the SelectedItems reference is
        // replaced, not when items are added or removed, so the CollectionChanged handler below
        // covers those changes.
        ImportCommand = new DelegateCommand(OnImport, CanImport)
            .ObservesProperty(() => SelectedJob)
            .ObservesProperty(() => SelectedItems);

        // The handler is attached to the collection created with the field; a collection later
        // assigned through the SelectedItems setter does not get it, so adds and removes there
        // would not refresh the command or the preview.
        _selectedItems.CollectionChanged += (_, _) =>
        {
            ImportCommand.RaiseCanExecuteChanged();
            UpdateImportPreviewMessage();
        };

        CancelCommand = new DelegateCommand(OnCancel);
    }

    public IWindowManager        WindowManager { get; set; }
    public Notifier              Toaster       { get; set; }
    public Notifier              QuickToaster  { get; set; }
    public Notifier              ToasterQuickTip  { get; set; }
    
    public                                IRegionManager RegionManager { get; set; }
    
    public                                string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }
    
    private                               string _title = "Elevation Import";

    public                                bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }
    
    public                                ObservableCollection<JobListItem> AllJobsCollection
    {
        get => _allJobsCollection;
        set
        {
            if (SetProperty(ref _allJobsCollection, value))
            {
                UpdateHasJobs();
            }
        }
    }

    public                                JobListItem SelectedJob
    {
        get => _selectedJob;
        set
        {
            // A selection belongs to one job, so changing the job empties it; the Clear also fires
            // the CollectionChanged handler, which refreshes the command state and the preview.
            if (SetProperty(ref _selectedJob, value))
            {
                SelectedItems.Clear();
                RaisePropertyChanged(nameof(CanImport));
                RaisePropertyChanged(nameof(HasSelectedJob));
                RaisePropertyChanged(nameof(SelectedJobHasElevations));
                RaisePropertyChanged(nameof(ShouldShowNoElevationsMessage));
                UpdateImportPreviewMessage();
            }
        }
    }
    
    public string ImportPreviewMessage
    {
        get => _importPreviewMessage;
        set => SetProperty(ref _importPreviewMessage, value);
    }

    public bool HasJobs => AllJobsCollection?.Any() ?? false;
    public bool HasSelectedJob => SelectedJob != null;
    public bool SelectedJobHasElevations => SelectedJob?.ElevationItems?.Count == 0;
    /// <summary>
    /// True when a job is chosen and its ElevationItems list is null or empty.
    /// </summary>
    public bool ShouldShowNoElevationsMessage => SelectedJob != null && SelectedJob.ElevationItems?.Any() != true;



    public DelegateCommand        ImportCommand   { get; } 
    public DelegateCommand        CancelCommand   { get; }
    
    private                       ObservableCollection<JobListItem> _allJobsCollection = [];
    
    public                        ImportElevationListItem SelectedItem
    {
        get => _selectedItem;
        set => SetProperty(ref _selectedItem, value);
    }
    
    public                        ObservableCollection<ImportElevationListItem> SelectedItems
    {
        get => _selectedItems;
        set => SetProperty(ref _selectedItems, value);
    }
    
    
    public                        bool IsJobSelected => SelectedJob != null;
    public                        bool HasElevations => SelectedJob?.ElevationItems?.Any() == true;
    
    private                       string _importPreviewMessage= "";
    
    private                       ObservableCollection<ImportElevationListItem> _selectedItems = [];

    /// <summary>
    /// async void, so callers such as OnNavigatedTo continue before the list is filled; failures
    /// inside the try go to the error logger instead of the caller.
    /// </summary>
    public async void LoadJobsData()
     {
         if (_isLoadingJobs)
         {
             return;
         }
         _isLoadingJobs = true;
         IsBusy = true;
         
         // Without an active job and vendor there is nothing to filter by, so both busy flags are
         // reset here because the finally block below is not reached.
         if (_appService.Job == null || _appService.Job.Vendor == null)
         {
             Toaster.ShowError("Unable to load current job data.");
             _isLoadingJobs = false;
             IsBusy = false;
             return;
         }
         
         try
         {
             
             AllJobsCollection.Clear();
             
             var jobs = await _apiClient.Jobs.GetByDatasetIdAsync();
             var vendorId   = _appService.Job.Vendor.Id;
             var jobId      = _appService.Job.Id;

                 foreach (var job in jobs)
                 {
                     // Keeps only jobs of the active job's vendor and leaves out the active job
                     // itself, since an elevation cannot be imported into the job it came from.
                     if (job.Vendor is not null && job.Id != jobId && job.Vendor.Id == vendorId)
                     {
                         var newJobItem = new JobListItem(job.Id, job.Name)
                         {
                             VendorName = job.Vendor?.Name ?? "",
                             Vendor     = job.Vendor         ?? new Vendor("", ""),
                             FinishName = job.FinishName ?? "",
                             ElevationsCount = job.ElevationsCount,
                             Estimator       = job.Estimator ?? "",
                             LastModified    = job.LastModified,
                             ElevationItems  = [],
                             JobModel        = job,
                         };

                         // Each elevation's Code becomes the list item's Name;
                         // UpdateDetailedJobData later matches refreshed elevations back to items
                         // by that value.
                         foreach (var elevation in job.Elevations)
                         {
                             var addElevationItem = new ImportElevationListItem
                             {
                                 Id    = elevation.Id,
                                 Name  = elevation.Code,
                                 Description = elevation.Name ?? "",
                                 Model = elevation,
                             };
                             newJobItem.ElevationItems.Add(addElevationItem);
                         }

                         AllJobsCollection.Add(newJobItem);
                     }
                 }
                 
             UpdateHasJobs();
             
         }
         catch (Exception ex)
         {
             await _errorLogger.Catch(ex);
         }
         finally
         {
             IsBusy = false;
             _isLoadingJobs = false;
         }
     }
    
    public bool CanImport()
    {
        // Requires a selected job and at least one selected elevation; OnImport repeats both
        // checks because it can also run without the command.
        return SelectedJob != null && SelectedItems.Any();
    }
    
    private async void OnImport()
    {
        if (SelectedJob is null)
           return;
        
        if (!SelectedItems.Any())
        {
            Toaster.ShowError("No elevations selected.");
            return;
        }

        if (_appService.Job is null || _appService.JobDataCache is null)
        {
            Toaster.ShowError("Error when loading current job data.");
            return;
        }

        try
        {
            // Reloads the source job from the API and replaces the item models and JobModel, so
            // the copies below are taken from current server data instead of what was loaded when
            // the list was filled.
            await UpdateDetailedJobData(SelectedJob);

            if (SelectedJob.JobModel == null)
                throw new NullReferenceException("SelectedJob.JobModel cannot be null");

            var importedElevations = new List<Elevation>();
            // Maps a source framing system id to the id of its copy in the active job, so
            // elevations sharing a frame share one copy. Example: elevations A and B both have
            // FrameId f1; A creates a copy with new id X and stores f1 to X, then B finds X here
            // and reuses it.
            var frameIdMap = new Dictionary<string, string>();
            foreach (var listItem in SelectedItems)
            {
                if (listItem.Model is not null)
                {
                    var newElevation = CopyElevation(listItem.Model, listItem.Name);
                    // Referenced entrances, glass products and templates are added before the
                    // elevation itself, so the active job already holds everything its commands
                    // point to.
                    await AddCommandReferencesToCurrentJob(newElevation);

                    if (!newElevation.IsPunchOpening)
                    {
                        var sourceFrameId = listItem.Model.FrameId;
                        if (sourceFrameId is null)
                        {
                           // An elevation without a frame id is skipped here before it is added to
                           // the job or to importedElevations, though the cut list changes and
                           // command references already added for it stay in the active job.
                           continue;
                        }
                    
                        if (frameIdMap.TryGetValue(sourceFrameId, out var existingNewId))
                        {
                            newElevation.FrameId = existingNewId;
                        }
                        else
                        {
                            var importedFramingSystem = await EnsureFramingSystemExistsInTargetJob(SelectedJob.JobModel, sourceFrameId, frameIdMap);
                            newElevation.FrameId = importedFramingSystem.Id;
                        }
                    }

                    newElevation.IsDirty = true;
                
                    _jobOperationsService.AddNewElevation(_appService.JobDataCache,newElevation);
                    importedElevations.Add(newElevation);
                }
            }
        
       
           // Processing runs once for the whole batch, after all elevations are added, and before
           // the job is sent to the API so the saved job includes the processed results.
           await _appService.ProcessElevations(0,false);
           await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
       
            foreach (var elevation in importedElevations)
            {
                _eventAggregator.GetEvent<ElevationAddedEvent>().Publish(elevation.Id);
            }
        
            // Setting SelectedJob to null clears the selection again and empties the preview
            // message, leaving the pane ready for another import.
            SelectedItems.Clear();
            SelectedJob = null;
            _eventAggregator.GetEvent<ElevationsImportedEvent>().Publish(importedElevations);
        }
        catch (Exception ex)
        {
            // A repeated elevation code, or an item or part the import can't bring over, stops it, shown as an error.
            await _errorLogger.Catch(ex);
        }
    }

    private async Task AddCommandReferencesToCurrentJob(Elevation elevation)
    {
        if (_appService.Job is null || _appService.JobDataCache is null)
        {
            throw new Exception("Unable to retrieve current job data when adding command references.");
        }
        
        // Unlike the first check, this one only shows a toast and returns, so the elevation is
        // still imported without its referenced entrances, glass or templates.
        if (SelectedJob is null || SelectedJob.JobModel is null)
        {
            Toaster.ShowError("No valid job selected.");
            return;
        }
        
        var job = _appService.Job;
        
        // For each command type the referenced object is looked up by id in the active job first;
        // only when absent is it taken from the source job, and a reference the source job lacks
        // as well throws and ends the whole import.
        foreach (var command in elevation.Commands)
        {
            if (command is EntranceCommand entranceCommand)
            {
                var entranceId = entranceCommand.EntranceId;
                var alreadyExists = job.Entrances.Where(x => x.Id == entranceId).Any();
                if (!alreadyExists)
                {
                    var entranceToAdd = SelectedJob.JobModel.Entrances.FirstOrDefault(x => x.Id == entranceId);
                    if (entranceToAdd is null)
                    {
                        throw new Exception(
                            "Cannot complete elevation import due to missing entrance command data.");
                    }
                    
                    job.Entrances.Add(entranceToAdd);
                    // The entrance's door frame and each present door leaf may use parts the
                    // active job does not have yet, so those parts are brought in with the
                    // entrance.
                    await _jobOperationsService.EnsureDoorFramePartsAreInJob(_appService.JobDataCache,
                        entranceToAdd.DoorFrame);
                    
                    if (entranceToAdd.DoorLeaf1 != null)
                    {
                        await _jobOperationsService.EnsureDoorLeafPartsAreInJob(_appService.JobDataCache,
                            entranceToAdd.DoorLeaf1);
                    }
                    
                    if (entranceToAdd.DoorLeaf2 != null)
                    {
                        await _jobOperationsService.EnsureDoorLeafPartsAreInJob(_appService.JobDataCache,
                            entranceToAdd.DoorLeaf2);
                    }
                }
            }

            if (command is GlassCommand glassCommand)
            {
                var glassId = glassCommand.GlassId;
                if (job.GlassProducts.Where(x => x.Id == glassId).Count() == 0)
                {
                    var glassProductToAdd = SelectedJob.JobModel.GlassProducts.FirstOrDefault(x => x.Id == glassId);
                    if (glassProductToAdd is null)
                    {
                        throw new Exception(
                            "Cannot complete elevation import due to missing glass command data.");
                    }
                    
                    // The source job's glass types are passed along so the added glass product can
                    // be resolved against them in the active job.
                    _jobOperationsService.AddGlassProducts(job,[glassProductToAdd],SelectedJob.JobModel.GetGlassTypes());
                }
            }
            
            if (command is OperableWindowCommand operableWindowCommand)
            {
                var operableWindowTemplateId = operableWindowCommand.OperableWindowTemplateId;
                if (job.OperableWindowTemplates.Where(x => x.Id == operableWindowTemplateId).Count() == 0)
                {
                    var operableWindowTemplateToAdd = SelectedJob.JobModel.OperableWindowTemplates.FirstOrDefault(x => x.Id == operableWindowTemplateId);
                    if (operableWindowTemplateToAdd is null)
                    {
                        throw new Exception(
                            "Cannot complete elevation import due to missing operable window command data.");
                    }
                    
                    job.OperableWindowTemplates.Add(operableWindowTemplateToAdd);
                }
            }
        }
    
        
    }

    private Elevation CopyElevation(Elevation elevation, string originalName)
    {
        if (elevation == null)
        {
            throw new Exception("Invalid or missing selected elevation data.");
        }
        
        if (SelectedJob is null || SelectedJob.JobModel is null)
        {
            throw new Exception("Unable to retrieve selected job data.");
        }

        var newElevation = new Elevation();
        var settings     = JsonSettings.CreateJsonSettings();
        // Serialising to JSON and back with the project's settings yields a deep copy, so later
        // changes to the copy's id, code or frame leave the source model untouched.
        newElevation = JsonConvert.DeserializeObject<Elevation>(
            JsonConvert.SerializeObject(elevation, settings), settings);
        
        if (newElevation is null || _appService.Job is null)
        {
            throw new Exception("Error when copying elevation data.");
        }
        
        // A fresh ObjectId keeps the copy from clashing with the source elevation or with
        // elevations already in the active job.
        newElevation.Id = ObjectId.GenerateNewId()
            .ToString();
            
        var uniqueCode = false;
        var incrementNumber = 1;
        newElevation.Code = originalName;

        // Restarts the scan after each rename until no existing code matches. Example: with E1 and
        // E1 (Copy) already in the job, pass one turns E1 into E1 (Copy), pass two turns it into
        // E1 (Copy 2), and pass three finds no match.
        while (!uniqueCode)
        {
            uniqueCode = true;
            foreach (var elev in _appService.Job.Elevations)
            {
                if (newElevation.Code == elev.Code)
                {
                    if (incrementNumber == 1)
                    {
                        newElevation.Code = $"{originalName} (Copy)";
                    }
                    else
                    {
                        newElevation.Code = $"{originalName} (Copy {incrementNumber.ToString()})";
                    }

                    incrementNumber++;
                    uniqueCode = false;
                    break;
                }
            }
        }
            
        //Copy Cut Lists Modification Details
        foreach (var cutListModification in SelectedJob.JobModel.CutListModifications)
        {
            // Cut list changes are keyed by elevation id, so those made to the source elevation
            // are copied and pointed at the new id to keep the copy's cut list the same as the
            // original's.
            if (cutListModification.ElevationId == elevation.Id)
            {
                var newCutListModification = cutListModification.DeepCopy();
                newCutListModification.ElevationId = newElevation.Id;
                _appService.Job.CutListModifications.Add(newCutListModification);
            }
        }
        
        return newElevation;
    }
    
    private void UpdateImportPreviewMessage()
    {
        // Examples: one item named E1 from job North gives Importing Elevation "E1" from Job
        // "North"; three items give Importing 3 Elevations from Job "North"; no job or no items
        // gives an empty message.
        if (SelectedJob != null && SelectedItems?.Any() == true)
        {
            if (SelectedItems.Count == 1)
            {
                var elevation = SelectedItems.FirstOrDefault();
                string elevationName = elevation?.Name ?? "Unknown";
                ImportPreviewMessage = $"Importing Elevation \"{elevationName}\" from Job \"{SelectedJob.Name}\"";
            }
            else
            {
                ImportPreviewMessage = $"Importing {SelectedItems.Count} Elevations from Job \"{SelectedJob.Name}\"";
            }
        }
        else
        {
            ImportPreviewMessage = string.Empty;
        }
    }

    private async Task<FramingSystem> EnsureFramingSystemExistsInTargetJob(Job sourceJob, string? sourceFrameId, Dictionary<string, string> frameIdMap)
    {
        var targetJob = _appService.Job;
        if (targetJob == null)
        {
            throw new Exception("Unable to retrieve current job data when importing framing system.");
        }
        
        if (sourceJob == null)
        {
            throw new Exception("Unable to retrieve selected job model data when importing framing system.");
        }
        
        if (sourceFrameId == null)
        {
            throw new Exception("Unable to retrieve framing system data of external elevation.");
        }
        
        // A frame already copied during this import is returned from the active job rather than
        // copied again; First throws if the mapped id is not found there.
        if (frameIdMap.TryGetValue(sourceFrameId, out var existingNewId))
        {
            return targetJob.FramingSystems.First(fs => fs.Id == existingNewId);
        }
        
        var sourceFramingSystem = sourceJob.FramingSystems.FirstOrDefault(x => x.Id == sourceFrameId);
        if (sourceFramingSystem == null)
        {
            throw new Exception("Unable to retrieve framing system from selected job.");
        }
        
        var newFramingSystem = sourceFramingSystem.DeepCopy();
        var newFramingSystemId = ObjectId.GenerateNewId().ToString();
        newFramingSystem.Id = newFramingSystemId;
        // The new id is recorded in the map as soon as it is made, before the framing system is
        // added to the active job.
        frameIdMap[sourceFrameId] = newFramingSystemId;
        
        var uniqueDescription = false;
        var baseDescription = newFramingSystem.Description;
        var copyIncrement = 1;

        // Unlike elevation codes, the counter starts at 1 with no plain (Copy) step. Example: with
        // Sys and Sys (Copy 1) already in the active job, the description becomes Sys (Copy 1),
        // then Sys (Copy 2), which is unique.
        while (!uniqueDescription)
        {
            uniqueDescription = !targetJob.FramingSystems.Any(fs => fs.Description == newFramingSystem.Description);
            if (!uniqueDescription)
            {
                newFramingSystem.Description = $"{baseDescription} (Copy {copyIncrement++})";
            }
        }
        
        // The assembly set is settled before the framing system and its parts are added to the
        // active job.
        await _jobOperationsService.EnsureJobOwnsAssemblySetAsync(targetJob, newFramingSystem);
        AddFramingSystemAndParts(targetJob, newFramingSystem);

        return newFramingSystem;
    } 
    
    private async Task UpdateDetailedJobData(JobListItem jobItem)
    {
        if (jobItem is null || jobItem.ElevationItems is null || jobItem.JobModel is null)
        {
            throw new Exception(
                "Unable to import elevations due to missing selected job data when attemptingto retrieve updated elevation information.");
        }

        // Refreshed elevations are matched to list items by code, so two items with the same name
        // would be ambiguous; the import stops before calling the API.
        var repeatedNames = jobItem.ElevationItems
            .GroupBy(e => e.Name)          
            .Where(g => g.Count() > 1)
            .Select(g => g.Key)
            .ToList();

        if (repeatedNames.Any())
        {
            throw new Exception($"Duplicate elevation names detected: {string.Join(", ", repeatedNames)}. Import aborted to prevent data conflicts.");
        }
        
        var jobModel = await _apiClient.Jobs.GetByJobIdAsync(jobItem.Id);
        var newElevations = jobModel.Job.Elevations;

        foreach (var item in jobItem.ElevationItems)
        {
            // First throws if the refreshed job no longer has an elevation with this code, which
            // ends the import through OnImport's catch block.
            var currentElevation = newElevations.First(x => x.Code == item.Name);
            if (item.Model != null)
                item.Model = currentElevation;
        }
        
        // Replacing JobModel means every later lookup of entrances, glass, templates, framing
        // systems, parts and cut list changes reads the refreshed job.
        jobItem.JobModel = jobModel.Job;
    }
    
    
    private void OnCancel()
    {
        CloseDocumentPane();
    }

    private void CloseDocumentPane()
    {
        try
        {
            // Every ImportElevationView in the documents region is removed, not only the one bound
            // to this instance; a missing region or other failure is logged rather than raised.
            var region = RegionManager.Regions["DocumentsRegion"];
            var toRemove = region.Views.OfType<ImportElevationView>().ToList();
            foreach (var v in toRemove)
            {
                region.Remove(v);
            }
        }
        catch (Exception ex) { _errorLogger.Catch2(ex); }
    }
    
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        //Always ready to receive a new navigate request
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public                  event Action RequestShowButtons;
    
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Queued on the UI dispatcher, so listeners of RequestShowButtons run after this call
        // returns instead of during navigation.
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            RequestShowButtons?.Invoke();
        });
        
        LoadJobsData();
    }

    public void Opening()
    {
    }

    public void Closed()
    {
    }

    /// <summary>
    /// The job list depends on the active job's id and vendor, so it is rebuilt each time another
    /// job becomes active.
    /// </summary>
    public void OnActiveJobChangedAndLoaded(Job job)
    {
        LoadJobsData();
    }

    /// <summary>
    /// Clears the selection and the list so no data from the closed job stays available for import.
    /// </summary>
    public void OnActiveJobClosed()
    {
        SelectedItems.Clear();
        AllJobsCollection.Clear();
        SelectedJob = null;
    }
    

    private void UpdateHasJobs()
    {
        // Update the HasJobs property to notify the view that it might have changed
        RaisePropertyChanged(nameof(HasJobs));
    }
    
    public void EnsureDoorFramePartsAreInJob(JobDataCache jobCache, DoorFrame doorFrame)
    {
        var job = jobCache.Model;
        var partNumbersReferencedInJobCurrentSystem = doorFrame.GetReferencedPartNumbers();
        // ToDictionary throws if two parts in the job share a part number.
        AddPartsToJob(jobCache,
            job.Parts.ToDictionary(p => p.PartNumber), //this could be optimized but it's probably not an issue.
            new HashSet<string>(partNumbersReferencedInJobCurrentSystem));
    }
    
    public void EnsureDoorLeafPartsAreInJob(JobDataCache jobCache, DoorLeaf doorLeaf)
    {
        var job = jobCache.Model;
        var partNumbersReferencedInJobCurrentSystem = doorLeaf.GetReferencedPartNumbers();
            AddPartsToJob(jobCache,
                job.Parts.ToDictionary(p => p.PartNumber), //this could be optimized but it's probably not an issue.
                new HashSet<string>(partNumbersReferencedInJobCurrentSystem));
    }
    
    /// <summary>
    /// A part number counts as present when the job holds the part or has a cut list change with
    /// state Added for it. When at least one number is missing, EnsurePartIsInJob is called for
    /// every part of the selected job's model, not just for the missing ones.
    /// </summary>
    private void AddPartsToJob(JobDataCache jobCache,
        IReadOnlyDictionary<string, Part> partsReferencedByJob, HashSet<string> partNumbersReferencedInSystem)
    {
        if (SelectedJob is null || SelectedJob.JobModel is null)
        {
            throw new Exception("Unable to retrieve generic parts data from selected job.");
        }
        
        var job = jobCache.Model;
        List<string> partNumbersToAdd = [];
        foreach (var partNumberReferencedInSystem in partNumbersReferencedInSystem)
        {
            if (!partsReferencedByJob.TryGetValue(partNumberReferencedInSystem, out _))
            {
                // The part that we're looking for is not in the job already.

                var orModification
                    = job.CutListModifications.Any(cli =>
                        cli.PartNumber == partNumberReferencedInSystem &&
                        cli.State == CutListItemState.Added);
                if (!orModification)
                {
                    partNumbersToAdd.Add(partNumberReferencedInSystem);
                }
            }
        }

        var partsToAdd = SelectedJob.JobModel.Parts;
        
        if (partNumbersToAdd.Count > 0)
        {
            foreach (var part in partsToAdd)
            {
                jobCache.EnsurePartIsInJob(part);
            }
        }
    }
    
    /// <summary>
    /// Missing parts are added before the framing system, so the system's part numbers resolve once
    /// it joins the job.
    /// </summary>
    public void AddFramingSystemAndParts(Job job, FramingSystem framingSystem)
    {
        var genericParts = GetSystemPartsFromSourceJobThatAreNotInCurrentJob(job, framingSystem);
        
        if (genericParts.Any())
        {
            _jobOperationsService.AddParts(job, genericParts);
        }

        _jobOperationsService.AddFramingSystems(job, [framingSystem]);
    }
    
    private IEnumerable<Part>
        GetSystemPartsFromSourceJobThatAreNotInCurrentJob(Job job, ISystemOfParts systemOfParts)
    {
        if (SelectedJob is null || SelectedJob.JobModel is null)
        {
            throw new Exception("Unable to retrieve system parts data from selected job.");
        }
        
        // Indexes the active job's parts by part number for the lookup below; a duplicate part
        // number in the job throws here.
        Dictionary<string,Part> partsReferencedByJob = job.Parts.ToDictionary(p => p.PartNumber);
        var partNumbersReferencedInSystem = systemOfParts.GetReferencedPartNumbers();
        
        List<string> partNumbersToAdd = [];
        foreach (var partNumberReferencedInSystem in partNumbersReferencedInSystem)
        {
            if (!partsReferencedByJob.TryGetValue(partNumberReferencedInSystem, out _))
            {
                // The part that we're looking for is not in the job already.
                partNumbersToAdd.Add(partNumberReferencedInSystem);
            }
        }

        if (partNumbersToAdd.Count > 0)
        {
            var partsToAdd = new List<Part>();
            var importingJobParts = SelectedJob.JobModel.Parts;
            // Each missing part number is looked up in the source job; a number the source job
            // also lacks is left out without an error.
            foreach (var partToAdd in partNumbersToAdd)
            {
                var part = importingJobParts.FirstOrDefault(p => p.PartNumber == partToAdd);
                if (part is not null)
                {
                    partsToAdd.Add(part);
                }
            }

            return partsToAdd;
        }
        else
        {
            return [];
        }
    }
}
