/*
 * Drives a dialog that loads elevation rows from a JSON file, lets the user assign a framing
 * system, finish and labor ruleset to the selected rows (or to every row when none are selected),
 * and passes the chosen rows to ShapeExchangeImporter. Each assignment of SelectedFilePath rereads
 * the file, trying the Shape Exchange openings format first and then a plain array of
 * ElevationImportItem. Navigating to the view fills the dropdowns from the current job and builds
 * the labor options asynchronously. Importing asks before overwriting marks already on the job,
 * makes sure every referenced labor ruleset exists on the job, runs the importer, then processes
 * elevations, patches the job through the API and navigates back. Two suppress flags let code
 * reset combo selections without writing those values into the rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using CalvaVex.MVVM.IO;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Modules.Main.UI.Labor;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Elevations
{
    /// <summary>
    /// ViewModel for BulkElevationImportView
    /// </summary>
    public class BulkElevationImportViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
    {
        private readonly IFileService _fileService;
        private readonly IErrorLogger _errorLogger;
        private readonly IAppService _appService;
        private readonly IApiClient _apiClient;
        private readonly IJobOperationsService _jobOperationsService;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Performs the actual import; this view model only prepares the row list, the framing
        /// choices and the overwrite flag for it.
        /// </summary>
        private readonly ShapeExchangeImporter _shapeExchangeImporter;
        private readonly ILaborRulesetOptionService _laborRulesetOptionService;

        private string _title = "Bulk Elevation Import - Shape Exchange";
        private string _selectedFilePath;
        private string _importStatus = "No file selected";
        private ObservableCollection<ElevationImportItem> _elevationsToImport;
        private bool _isBusy;
        private ObservableCollection<FramingSystemSelection> _framingSystemSelections;
        private FramingSystemSelection _framingSystemSelection;
        /// <summary>
        /// Starts as an empty list so lookups in EnsureLaborRulesetsOnJobForImport and the labor
        /// combo have something to read before LoadLaborConfigurationsAsync finishes.
        /// </summary>
        private List<LaborRulesetOption> _laborConfigOptions = new List<LaborRulesetOption>();
        private LaborRulesetOption _selectedLaborConfigOption;
        /// <summary>
        /// While true, assigning SelectedLaborConfigOption stores the value for the combo but does
        /// not write the ruleset into any row.
        /// </summary>
        private bool _suppressLaborComboReaction;
        private ObservableCollection<Finish> _finishSelections;
        private Finish _selectedFinish;
        /// <summary>
        /// Same role as the labor flag, for SelectedFinish and ApplyFinishToSelected.
        /// </summary>
        private bool _suppressFinishComboReaction;
        private ObservableCollection<ElevationImportItem> _selectedElevations;
        private string _selectedCountText = "Import Selected (0)";

        public BulkElevationImportViewModel(
            IFileService fileService,
            IErrorLogger errorLogger,
            IAppService appService,
            IApiClient apiClient,
            IJobOperationsService jobOperationsService,
            IEventAggregator eventAggregator,
            ShapeExchangeImporter shapeExchangeImporter,
            ILaborRulesetOptionService laborRulesetOptionService)
        {
            _fileService = fileService;
            _errorLogger = errorLogger;
            _appService = appService;
            _apiClient = apiClient;
            _jobOperationsService = jobOperationsService;
            _eventAggregator = eventAggregator;
            _shapeExchangeImporter = shapeExchangeImporter;
            _laborRulesetOptionService = laborRulesetOptionService;

            _elevationsToImport = new ObservableCollection<ElevationImportItem>();
            _framingSystemSelections = new ObservableCollection<FramingSystemSelection>();
            _finishSelections = new ObservableCollection<Finish>();
            // Assigned through the property rather than the field so that the setter attaches
            // SelectedElevations_CollectionChanged to the new collection.
            SelectedElevations = new ObservableCollection<ElevationImportItem>();
        }

        public IWindowManager WindowManager { get; set; }
        /// <summary>
        /// Every toast call uses a null-conditional, so when no notifier has been injected the
        /// message is dropped without an error.
        /// </summary>
        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string SelectedFilePath
        {
            get => _selectedFilePath;
            set
            {
                // The reload below runs on every assignment, including one with the same path, so
                // choosing the same file again rereads it and replaces any edits made to the rows.
                SetProperty(ref _selectedFilePath, value);
                LoadElevationsFromFile();
                ImportSelectedCommand.RaiseCanExecuteChanged();
                ImportAllCommand.RaiseCanExecuteChanged();
            }
        }

        public string ImportStatus
        {
            get => _importStatus;
            set => SetProperty(ref _importStatus, value);
        }

        public ObservableCollection<ElevationImportItem> ElevationsToImport
        {
            get => _elevationsToImport;
            set => SetProperty(ref _elevationsToImport, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Both import commands check IsBusy, so raising CanExecuteChanged here disables
                // them while an import is running.
                SetProperty(ref _isBusy, value);
                ImportSelectedCommand.RaiseCanExecuteChanged();
                ImportAllCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<FramingSystemSelection> FramingSystemSelections
        {
            get => _framingSystemSelections;
            set => SetProperty(ref _framingSystemSelections, value);
        }

        public FramingSystemSelection FramingSystemSelection
        {
            get => _framingSystemSelection;
            set
            {
                SetProperty(ref _framingSystemSelection, value);
                ImportSelectedCommand.RaiseCanExecuteChanged();
                ImportAllCommand.RaiseCanExecuteChanged();
                // A null value, such as the reset done when the selection changes, leaves the rows
                // untouched.
                if (value != null)
                    ApplyFramingSystemToSelected();
            }
        }

        public List<LaborRulesetOption> LaborConfigOptions
        {
            get => _laborConfigOptions;
            set => SetProperty(ref _laborConfigOptions, value);
        }

        public LaborRulesetOption SelectedLaborConfigOption
        {
            get => _selectedLaborConfigOption;
            set
            {
                // Divider entries are rejected before they are stored, so the view model keeps its
                // previous selection.
                if (value?.IsDivider == true)
                    return;

                SetProperty(ref _selectedLaborConfigOption, value);
                // While suppressed, the value is stored but not applied to the rows.
                if (_suppressLaborComboReaction)
                    return;

                if (value != null)
                    ApplyLaborToSelected();
            }
        }

        public ObservableCollection<Finish> FinishSelections
        {
            get => _finishSelections;
            set => SetProperty(ref _finishSelections, value);
        }

        public Finish SelectedFinish
        {
            get => _selectedFinish;
            set
            {
                SetProperty(ref _selectedFinish, value);
                if (_suppressFinishComboReaction)
                    return;

                if (value != null)
                    ApplyFinishToSelected();
            }
        }

        public ObservableCollection<ElevationImportItem> SelectedElevations
        {
            get => _selectedElevations;
            set
            {
                // Detaches from the old collection before it is replaced, so changes to a
                // discarded collection no longer reset the dropdowns or the count text.
                if (_selectedElevations != null)
                {
                    _selectedElevations.CollectionChanged -= SelectedElevations_CollectionChanged;
                }

                SetProperty(ref _selectedElevations, value);

                if (_selectedElevations != null)
                {
                    _selectedElevations.CollectionChanged += SelectedElevations_CollectionChanged;
                }

                ImportSelectedCommand.RaiseCanExecuteChanged();
                ImportAllCommand.RaiseCanExecuteChanged();
            }
        }

        public string SelectedCountText
        {
            get => _selectedCountText;
            set => SetProperty(ref _selectedCountText, value);
        }

        private DelegateCommand _browseFileCommand;
        public DelegateCommand BrowseFileCommand =>
            _browseFileCommand ?? (_browseFileCommand = new DelegateCommand(BrowseFile));

        private DelegateCommand _importSelectedCommand;
        /// <summary>
        /// The async lambda becomes an async void action, so ImportElevationsAsync catches and
        /// reports errors from its own try block.
        /// </summary>
        public DelegateCommand ImportSelectedCommand =>
            _importSelectedCommand ?? (_importSelectedCommand = new DelegateCommand(
                async () => await ImportElevationsAsync(false),
                CanImportSelected));

        private DelegateCommand _importAllCommand;
        public DelegateCommand ImportAllCommand =>
            _importAllCommand ?? (_importAllCommand = new DelegateCommand(
                async () => await ImportElevationsAsync(true),
                CanImportAll));

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

        private DelegateCommand<object> _findFramingSystemCommand;
        /// <summary>
        /// The command parameter is accepted but never read by FindFramingSystem.
        /// </summary>
        public DelegateCommand<object> FindFramingSystemCommand =>
            _findFramingSystemCommand ?? (_findFramingSystemCommand = new DelegateCommand<object>(FindFramingSystem));

        #region Command Implementations

        private void BrowseFile()
        {
            try
            {
                // A null or empty result means the dialog was cancelled; in that case the current
                // path and rows stay as they are.
                var filePath = _fileService.OpenFileDialog("JSON Files (*.json)|*.json|All Files (*.*)|*.*");
                if (!string.IsNullOrEmpty(filePath))
                {
                    SelectedFilePath = filePath;
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
                Toaster?.ShowError("Error browsing for JSON file: " + ex.Message);
            }
        }

        private void LoadElevationsFromFile()
        {
            // A missing or deleted file clears the rows instead of keeping data from an earlier
            // file.
            if (string.IsNullOrEmpty(SelectedFilePath) || !File.Exists(SelectedFilePath))
            {
                ImportStatus = "No file selected";
                ElevationsToImport.Clear();
                return;
            }

            try
            {
                var jsonContent = File.ReadAllText(SelectedFilePath);
                
                // First, try to deserialize as Shape Exchange format (ShapeOpeningsData)
                var shapeExchangeData = ShapeExchangeImporter.Deserialize(jsonContent);
                
                // The Shape Exchange branch is taken only when it yields at least one opening;
                // otherwise the same text is parsed again as an array.
                if (shapeExchangeData?.Openings != null && shapeExchangeData.Openings.Any())
                {
                    ElevationsToImport.Clear();
                    foreach (var opening in shapeExchangeData.Openings)
                    {
                        var width = opening.Width;
                        var height = opening.Height;
                        
                        // Check if metric conversion is needed
                        if (_appService.Job?.Vendor?.IsMetric == true)
                        {
                            width = opening.Width * 25.4; // Convert inches to mm
                            height = opening.Height * 25.4; // Convert inches to mm
                        }
                        
                        var elevation = new ElevationImportItem
                        {
                            Mark = opening.Mark,
                            ElevationType = ElevationTypesEnum.Standard, // Default type
                            Width = width,
                            Height = height,
                            Quantity = opening.Quantity,
                            NumberOfPanels = opening.XSubdivisions > 0 ? opening.XSubdivisions : 1,
                            ShapeExchangeObject = opening
                        };
                        
                        ElevationsToImport.Add(elevation);
                    }
                    
                    ImportStatus = $"Loaded {shapeExchangeData.Openings.Count()} opening(s) from Shape file";
                    return;
                }
                
                // If not a valid ShapeOpenings format, try as array of ElevationImportItem
                var elevations = JsonConvert.DeserializeObject<ElevationImportItem[]>(jsonContent);
                if (elevations != null && elevations.Any())
                {
                    ElevationsToImport.Clear();
                    foreach (var elevation in elevations)
                    {
                        ElevationsToImport.Add(elevation);
                    }

                    // Rows built from Shape Exchange openings get no finish id, so finish names
                    // only need filling in on this path.
                    NormalizeFinishDisplayForImportedItems();

                    ImportStatus = $"Loaded {elevations.Length} elevation(s) from file";
                }
                else
                {
                    ImportStatus = "No valid openings or elevations found in file";
                    ElevationsToImport.Clear();
                }
            }
            catch (JsonException jsonEx)
            {
                ImportStatus = "Error parsing JSON file: " + jsonEx.Message;
                ElevationsToImport.Clear();
                _errorLogger.Catch2(jsonEx);
            }
            catch (Exception ex)
            {
                ImportStatus = "Error reading file: " + ex.Message;
                ElevationsToImport.Clear();
                _errorLogger.Catch2(ex);
            }
        }

        private bool CanImportSelected()
        {
            // Only checks that a path string is set, not that the file exists; an unreadable file
            // already leaves ElevationsToImport empty.
            return !IsBusy && 
                   !string.IsNullOrEmpty(SelectedFilePath) && 
                   SelectedElevations.Any();
        }

        private bool CanImportAll()
        {
            return !IsBusy && 
                   !string.IsNullOrEmpty(SelectedFilePath) && 
                   ElevationsToImport.Any();
        }

        private async Task ImportElevationsAsync(bool importAll)
        {
            // Re-checks the guards because the command action can run even if the view did not
            // query CanExecute again.
            if (importAll && !CanImportAll())
                return;
            if (!importAll && !CanImportSelected())
                return;

            var job = _appService.Job;
            // These checks come before IsBusy is set and outside the try block, so their
            // exceptions are not turned into a toast here.
            if (_appService.JobDataCache == null)
                throw new InvalidOperationException("JobDataCache cannot be null.");
            if (job == null)
                throw new InvalidOperationException("Job cannot be null.");

            // Copies the list so later changes to the bound collections do not change which rows
            // are imported; the rows themselves are still the same objects the grid shows.
            var elevationsToImport = importAll
                ? ElevationsToImport.ToList()
                : SelectedElevations.ToList();

            var frameSelections = FramingSystemSelections.ToList();
            bool overwriteExisting;

            // Set before any confirmation dialog; the finally block clears it on every path,
            // including a declined confirmation.
            IsBusy = true;

            try
            {
                // The overwrite question comes first; declining either this or the labor prompt
                // returns without importing and leaves the window open.
                if (!TryConfirmOverwriteExistingElevations(job, elevationsToImport, out overwriteExisting))
                    return;

                // Runs before the importer because it may add or replace rulesets on the job and
                // change the ruleset ids on the rows being imported.
                if (!EnsureLaborRulesetsOnJobForImport(job, elevationsToImport))
                    return;

                var result = await _shapeExchangeImporter.ImportElevationsAsync(
                    job,
                    _appService.JobDataCache,
                    _eventAggregator,
                    elevationsToImport,
                    frameSelections,
                    overwriteExisting);

                // On failure the error is shown and the window stays open, so the user can adjust
                // the rows and try again.
                if (!result.IsSuccess)
                {
                    Toaster?.ShowError(result.ErrorMessage);
                    return;
                }

                // Publish event when imported elevations carry labor rulesets
                if (elevationsToImport.Any(e => !string.IsNullOrEmpty(e.LaborRulesetId)))
                {
                    _eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>().Publish();
                }

                // These run in order only after a successful import; an exception from either is
                // logged, shown as a toast, and leaves the window open.
                await _appService.ProcessElevations();
                await _apiClient.JobPatchClient.UpdateJob(job);

                // Reached only after both calls succeed; Cancel goes back without the true
                // argument.
                WindowManager?.GoBack(true);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
                Toaster?.ShowError("Error importing elevations: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void Cancel()
        {
            WindowManager?.GoBack();
        }

        private void FindFramingSystem(object parameter)
        {
            // Throws instead of showing a toast, so nothing in this method catches the error.
            if (_appService.Job == null)
                throw new InvalidOperationException("Job cannot be null.");

            // The picker request is limited to the current job's vendor.
            var request = new FramingSystemsPickerRequest(_appService.Job.VendorId);
            var navParams = new NavigationParameters { { "request", request } };
            // A null result means the picker closed without a choice, and nothing is added.
            var selectedFrame = (FramingSystem)WindowManager.ShowDialog("FramingSystemsPickerView", navParams);
            if (selectedFrame == null)
                return;

            AddSystemToDropDown(selectedFrame);
        }

        #endregion

        #region Framing system selections

        public void AddSystemToDropDown(FramingSystem selectedFrame)
        {
            if (selectedFrame == null)
                return;

            // A new entry is added each time a system is picked, even one already in the list. It
            // is marked as a user-catalog copy when the system has no DatasetId, and as a
            // predefined-catalog copy otherwise.
            FramingSystemSelections.Add(new FramingSystemSelection(
                selectedFrame.Id,
                selectedFrame.Description,
                "*Create Copy From Catalog*",
                selectedFrame.DatasetId is null ? VendorObjectCopySource.UserCatalog : VendorObjectCopySource.PredefinedCatalog,
                selectedFrame));

            // Selects the first entry with that id, which can be an earlier entry for the same
            // system. Through the setter, this assignment also applies the system to the target
            // rows.
            FramingSystemSelection = FramingSystemSelections.FirstOrDefault(s => s.FrameId == selectedFrame.Id);
        }

        private void ApplyFramingSystemToSelected()
        {
            if (FramingSystemSelection == null || ElevationsToImport == null)
                return;

            // Get selected elevations if any, otherwise apply to all
            var targetElevations = SelectedElevations?.ToList();
            // With no rows selected, the choice applies to every loaded row; for example, five
            // loaded rows and an empty selection means all five receive the framing system.
            if (targetElevations == null || !targetElevations.Any())
            {
                targetElevations = ElevationsToImport.ToList();
            }

            try
            {
                // Apply framing system to target elevations
                foreach (var elevation in targetElevations)
                {
                    elevation.FramingSystemId = FramingSystemSelection.FrameId;
                    elevation.FramingSystemDescription = FramingSystemSelection.Description;
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
                Toaster?.ShowError("Error applying framing system: " + ex.Message);
            }
        }

        private void ApplyFinishToSelected()
        {
            if (SelectedFinish == null || ElevationsToImport == null)
                return;

            var targetElevations = SelectedElevations?.ToList();
            if (targetElevations == null || !targetElevations.Any())
            {
                targetElevations = ElevationsToImport.ToList();
            }

            try
            {
                foreach (var elevation in targetElevations)
                {
                    // The "Job Default" entry has a null id, so picking it clears the finish on
                    // the target rows instead of setting one.
                    if (string.IsNullOrEmpty(SelectedFinish.Id))
                    {
                        elevation.FinishId = null;
                        elevation.FinishName = null;
                    }
                    else
                    {
                        elevation.FinishId = SelectedFinish.Id;
                        elevation.FinishName = SelectedFinish.Name;
                    }
                }
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
                Toaster?.ShowError("Error applying finish: " + ex.Message);
            }
        }

        private void ApplyLaborToSelected()
        {
            if (SelectedLaborConfigOption?.Configuration == null || ElevationsToImport == null)
                return;

            var lc = SelectedLaborConfigOption.Configuration;

            var targetElevations = SelectedElevations?.ToList();
            if (targetElevations == null || !targetElevations.Any())
            {
                targetElevations = ElevationsToImport.ToList();
            }

            try
            {
                foreach (var elevation in targetElevations)
                {
                    elevation.LaborRulesetId = lc.Id;
                    elevation.LaborConfigurationName = lc.Name;
                }

                // Called once per application, after all target rows have been updated.
                _laborRulesetOptionService.RecordApplied(lc.Id);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
                Toaster?.ShowError("Error applying labor ruleset: " + ex.Message);
            }
        }

        /// <summary>
        /// If any import row matches an existing elevation <see cref="Elevation.Code"/> on the job, ask whether to overwrite.
        /// </summary>
        private bool TryConfirmOverwriteExistingElevations(Job job, List<ElevationImportItem> items, out bool overwriteExisting)
        {
            overwriteExisting = false;
            // Collects each distinct mark that equals, case-sensitively, an existing elevation
            // code on the job, sorted for the message. For example, marks A, B, A against a job
            // that has A give just "A".
            var matching = items
                .Select(e => e.Mark)
                .Distinct(StringComparer.Ordinal)
                .Where(m => job.Elevations.Any(ev => ev.Code == m))
                .OrderBy(m => m, StringComparer.Ordinal)
                .ToList();

            if (matching.Count == 0)
                return true;

            var msg =
                "The following elevation marks already exist on this job:\n\n"
                + string.Join(", ", matching)
                + "\n\nOverwrite the existing elevations with the imported data?";

            // No cancels the whole import; Yes lets the importer overwrite the existing elevations
            // that have those marks.
            var choice = MessageBox.Show(msg, "Elevations Already Exist", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (choice == MessageBoxResult.No)
                return false;

            overwriteExisting = true;
            return true;
        }

        /// <summary>
        /// For any labor ruleset ids referenced by import rows that do not yet exist on the job,
        /// resolve copies from <see cref="LaborConfigOptions"/> (cached catalog) and add them to the job.
        /// </summary>
        /// <remarks>
        /// The <paramref name="items"/> list is a snapshot used by the importer; bind uses <see cref="ElevationsToImport"/> / <see cref="SelectedElevations"/>.
        /// When a user replaces a job ruleset copy with a fetched catalog config, we update those row bindings so the Labor Config column shows the new id/name.
        /// We then normalize ids before the importer clone step: multiple rows may still carry the pre-replace catalog id after we patch one row; remapping is required
        /// so every elevation clone uses <see cref="Job.LaborRulesets"/> that exist on the job (otherwise elevations appear empty and a second per-elevation ruleset is added).
        /// </remarks>
        private bool EnsureLaborRulesetsOnJobForImport(Job job, List<ElevationImportItem> items)
        {
            // The distinct ids are copied into a list before the loop so that
            // RemapLaborOnImportItems, which changes row ids, cannot affect which ids get
            // processed.
            foreach (var laborRulesetId in items.Where(i => !string.IsNullOrEmpty(i.LaborRulesetId)).Select(i => i.LaborRulesetId).Distinct().ToList())
            {
                if (!job.LaborRulesets.Any(c => c.Id == laborRulesetId))
                {
                    var option = LaborConfigOptions.FirstOrDefault(o =>
                        !o.IsDivider && o.Configuration?.Id == laborRulesetId);
                    // An id that matches no labor option is left as it is, and the import
                    // continues.
                    if (option?.Configuration == null)
                        continue;

                    var ruleset = option.Configuration;

                    // Asks only when a catalog option has the same name as a ruleset already on
                    // the job. Cancel stops the import, Yes forces the catalog version to replace
                    // the job copy, and No leaves the job copy in place.
                    if (option.IsCatalogOption && job.LaborRulesets.Any(c => c.Name == ruleset.Name))
                    {
                        var choice = MessageBox.Show(
                            $"The labor ruleset \"{ruleset.Name}\" already exists on this job.\n\n" +
                            "Would you like to overwrite the job copy with the latest catalog version? Note: this will wipe any modified rules of the ruleset in your elevations.\n\n" +
                            "Yes = Overwrite job copy with catalog version\n" +
                            "No = Use the existing job copy",
                            "Labor Ruleset Already On Job",
                            MessageBoxButton.YesNoCancel,
                            MessageBoxImage.Question);
                        if (choice == MessageBoxResult.Cancel)
                            return false;

                        if (choice == MessageBoxResult.Yes)
                            JobOperationsService.TryAddOrReplaceLaborRuleset(job, ruleset, force: true);
                    }
                    else
                    {
                        // Non-catalog options, or catalog options with no name clash on the job,
                        // are added without forcing a replace.
                        JobOperationsService.TryAddOrReplaceLaborRuleset(job, ruleset, force: false);
                    }

                    // Looks up by id first, then by name. For example, if rows carry catalog id X
                    // but the job keeps a same-named copy with id Y, those rows are remapped to Y.
                    var onJob = job.LaborRulesets.FirstOrDefault(c => c.Id == ruleset.Id)
                        ?? job.LaborRulesets.FirstOrDefault(c => c.Name == ruleset.Name);
                    if (onJob != null && onJob.Id != laborRulesetId)
                        RemapLaborOnImportItems(items, laborRulesetId, onJob);
                }
            }

            return true;
        }

        /// <summary>
        /// Keeps import rows and bound collections pointing at the labor ruleset id that exists on the job after replace.
        /// </summary>
        private static void RemapLaborOnImportItems(List<ElevationImportItem> items, string fromRulesetId, LaborRuleset onJob)
        {
            // Only rows holding the old id change; rows that point at other rulesets keep theirs.
            foreach (var row in items.Where(i => i.LaborRulesetId == fromRulesetId))
            {
                row.LaborRulesetId = onJob.Id;
                row.LaborConfigurationName = onJob.Name;
            }
        }

        private void SelectedElevations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Clear all dropdown selections when selection changes
            FramingSystemSelection = null;
            _suppressLaborComboReaction = true;
            SelectedLaborConfigOption = null;
            _suppressLaborComboReaction = false;
            _suppressFinishComboReaction = true;
            // Moves the finish combo back to the "Job Default" entry (the one with a null id)
            // while suppressed, so rows keep the finishes they already have. The result is null if
            // the list is empty.
            SelectedFinish = FinishSelections.FirstOrDefault(f => string.IsNullOrEmpty(f.Id));
            _suppressFinishComboReaction = false;
            
            ImportSelectedCommand.RaiseCanExecuteChanged();
            ImportAllCommand.RaiseCanExecuteChanged();
            UpdateSelectedCountText();
        }

        private void UpdateSelectedCountText()
        {
            SelectedCountText = $"Import Selected ({SelectedElevations.Count})";
        }

        #endregion

        #region INavigationAware

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance on later navigations instead of
            // creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Framing systems and finishes load synchronously. Labor options arrive later, and until
        /// then the labor combo shows whatever the list held before.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            LoadFramingSystemsFromJob();
            LoadFinishesFromJob();
            await LoadLaborConfigurationsAsync();
        }

        /// <summary>
        /// Populates the Finish dropdown with a "Job Default" entry followed by the job's finishes.
        /// </summary>
        private void LoadFinishesFromJob()
        {
            FinishSelections.Clear();

            var job = _appService.Job;
            // With no job or vendor, the list stays empty and there is no "Job Default" entry.
            if (job?.VendorId == null)
                return;

            FinishSelections.Add(new Finish(null, job.VendorId, "Job Default"));

            foreach (var finish in job.Finishes)
            {
                FinishSelections.Add(finish);
            }

            // Suppressed so that the first selection does not clear the finishes on rows that are
            // already loaded.
            _suppressFinishComboReaction = true;
            SelectedFinish = FinishSelections.FirstOrDefault();
            _suppressFinishComboReaction = false;
        }

        /// <summary>
        /// Hydrate FinishName from the job's finish list when legacy JSON only contained FinishId.
        /// </summary>
        private void NormalizeFinishDisplayForImportedItems()
        {
            var job = _appService.Job;
            if (job == null)
                return;

            foreach (var item in ElevationsToImport)
            {
                // Skips rows without a finish id and rows that already have a name; ids that are
                // not on the job keep an empty name.
                if (string.IsNullOrEmpty(item.FinishId) || !string.IsNullOrEmpty(item.FinishName))
                    continue;

                var job_finish = job.Finishes.FirstOrDefault(f => f.Id ==  item.FinishId);
                if (job_finish != null)
                    item.FinishName = job_finish.Name;
            }
        }

        private async Task LoadLaborConfigurationsAsync()
        {
            try
            {
                // A missing job, or an exception while building the options, leaves an empty
                // option list; the exception is logged, not shown.
                LaborConfigOptions = _appService.Job != null
                    ? await _laborRulesetOptionService.BuildOptionsAsync(_appService.Job)
                    : new List<LaborRulesetOption>();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
                LaborConfigOptions = new List<LaborRulesetOption>();
            }
        }

        private void LoadFramingSystemsFromJob()
        {
            // Without a job, the existing entries are kept rather than cleared.
            if (_appService.Job == null)
                return;

            FramingSystemSelections.Clear();
            // The first pass adds the systems used by existing elevations, labelled with their
            // codes. The second pass adds the unused ones, so used systems always appear first in
            // the dropdown.
            foreach (var framingSystem in _appService.Job.FramingSystems)
            {
                var elevations = _appService.Job.Elevations
                    .Where(elevation => elevation.FrameId == framingSystem.Id)
                    .ToList();

                if (elevations.Any())
                {
                    var sb = new StringBuilder();
                    foreach (var elevation in elevations)
                    {
                        sb.Append(elevation.Code);
                        sb.Append(", ");
                    }
                    // Removes the final ", " separator; this is safe because this branch only runs
                    // when at least one elevation was appended. For example, codes E1 and E2 give
                    // "E1, E2".
                    sb.Remove(sb.Length - 2, 2);
                    if(framingSystem != null)
                        FramingSystemSelections.Add(new FramingSystemSelection(framingSystem.Id, framingSystem.Description, sb.ToString(), VendorObjectCopySource.Job, framingSystem));
                }
            }
            foreach (var framingSystem in _appService.Job.FramingSystems)
            {
                var elevations = _appService.Job.Elevations
                    .Where(elevation => elevation.FrameId == framingSystem.Id)
                    .ToList();

                if (!elevations.Any())
                {
                    // Systems with no elevation on the job are labelled "Unused".
                    FramingSystemSelections.Add(new FramingSystemSelection(framingSystem.Id, framingSystem.Description, "Unused", VendorObjectCopySource.Job, framingSystem));
                }
            }
        }


        #endregion
    }
}
