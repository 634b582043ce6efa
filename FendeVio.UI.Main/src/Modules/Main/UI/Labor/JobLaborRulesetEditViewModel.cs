/*
 * Lets a user edit the labor rulesets stored on the open job. The job's rulesets are shown as a
 * name-sorted list of copies, and the selected one is edited on a separate instance held in
 * CurrentConfiguration. Unsaved changes are found by comparing a JSON snapshot of
 * CurrentConfiguration with a baseline taken when an item is selected or saved; the selection
 * setter, OpenConfig and Close prompt before such edits are lost. Saving validates the ruleset,
 * writes it into the job, reprocesses elevations, sends the job through the patch client and
 * publishes LaborConfigurationsChangedEvent, while a separate command copies the ruleset into the
 * global catalog, matched by name.
 */
using CsvHelper.Configuration.Attributes;
using FluentValidation;
using FluentValidation.Results;
using MongoDB.Bson;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.Models;
using FendeVio.Models.Validators;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.Labor;

namespace FendeVio.Modules.Main.UI.Labor
{
    public class JobLaborRulesetEditViewModel : BindableBase, IJobAwareDocumentPaneModel, INavigationAware, IRegionManagerAware, IToasterAware
    {
        private readonly IAppService _appService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;

        /// <summary>
        /// The instance the editor binds to. For a saved ruleset it is a copy of the list entry, so
        /// edits do not reach the list until a save rebuilds the list from the job.
        /// </summary>
        private LaborRulesetViewModel _currentConfiguration;
        /// <summary>
        /// The list entry chosen in the grid. Internal code often sets this field directly and
        /// raises PropertyChanged, which skips the setter's prompt and reference check.
        /// </summary>
        private LaborRulesetViewModel _selectedJobConfig;
        private string _validationMessage;
        private string _savedMessage;
        private string _title = "Edit Labor Config";
        private bool _isBusy;
        private List<DropdownItem> _laborApplications;

        private ObservableCollection<LaborRulesetViewModel> _jobLaborConfigurations =
            new ObservableCollection<LaborRulesetViewModel>();

        /// <summary>Baseline for unsaved-changes detection; null when there is no selection.</summary>
        private string _editBaselineJson;

        /// <summary>
        /// While true, the SelectedJobConfig setter stores the value without prompting and without
        /// copying it into CurrentConfiguration. Every block that sets it resets it in a finally,
        /// so an exception cannot leave prompts disabled.
        /// </summary>
        private bool _suppressUnsavedSelectionPrompt;
        /// <summary>
        /// Set only during RevertSelectedJobConfigBinding, so that values pushed back by the
        /// binding while the selection is restored are stored as they are.
        /// </summary>
        private bool _isRevertingSelection;
        public IRegionManager RegionManager { get; set; }

        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        /// <summary>
        /// The four fixed category choices offered to the view. Unlike LaborApplications, this list
        /// does not depend on the job's metric setting.
        /// </summary>
        public List<DropdownItem> LaborCategories { get; set; } = new List<DropdownItem>
        {
            new DropdownItem(LaborCategory.Installation, "Installation"),
            new DropdownItem(LaborCategory.Fabrication, "Fabrication"),
            new DropdownItem(LaborCategory.Glazing, "Glazing"),
            new DropdownItem(LaborCategory.Misc, "Misc")
        };

        public JobLaborRulesetEditViewModel(IAppService appService,
            IEventAggregator eventAggregator,
            IApiClient apiClient,
            IErrorLogger errorLogger)
        {
            _appService = appService;
            _eventAggregator = eventAggregator;
            _apiClient = apiClient;
            _errorLogger = errorLogger;

            // Keeps LaborConfigListIsHidden current when rows are added or removed. The
            // JobLaborConfigurations setter moves this handler whenever the whole collection is
            // replaced.
            _jobLaborConfigurations.CollectionChanged += JobLaborConfigurations_CollectionChanged;
            // Handled on the UI thread because the handler rebuilds bound collections. Closed
            // removes this subscription.
            _eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>()
                .Subscribe(OnElevationLaborConfigsChanged, ThreadOption.UIThread);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public LaborRulesetViewModel CurrentConfiguration
        {
            get => _currentConfiguration;
            set
            {
                SetProperty(ref _currentConfiguration, value);
                // Clearing the selection also drops the baseline, so HasUnsavedChanges reports
                // false. A non-null value does not set a baseline here; callers call
                // RefreshEditBaseline after assigning.
                if (value == null)
                    _editBaselineJson = null;
                // Each of these commands' CanExecute reads CurrentConfiguration, so the buttons
                // must be told to requery whenever it changes.
                CancelNewCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                SaveCommand.RaiseCanExecuteChanged();
                CopyCommand.RaiseCanExecuteChanged();
                SaveToGlobalRulesetsCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<LaborRulesetViewModel> JobLaborConfigurations
        {
            get => _jobLaborConfigurations;
            set
            {
                // Skipping the same instance avoids detaching and reattaching the handler for
                // nothing.
                if (ReferenceEquals(_jobLaborConfigurations, value))
                    return;

                // Unhooking the old collection first means a discarded collection can no longer
                // raise LaborConfigListIsHidden changes for this view model.
                _jobLaborConfigurations.CollectionChanged -= JobLaborConfigurations_CollectionChanged;
                SetProperty(ref _jobLaborConfigurations, value);
                _jobLaborConfigurations.CollectionChanged += JobLaborConfigurations_CollectionChanged;
                // Raised by hand because replacing the collection fires no CollectionChanged
                // event, yet the count can still change.
                RaisePropertyChanged(nameof(LaborConfigListIsHidden));
            }
        }

        private void JobLaborConfigurations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(LaborConfigListIsHidden));
        }

        public bool LaborConfigListIsHidden => JobLaborConfigurations.Count == 0;

        public LaborRulesetViewModel SelectedJobConfig
        {
            get => _selectedJobConfig;
            set
            {
                // A revert replays the previous value through the binding; storing it directly
                // keeps this from opening a second prompt.
                if (_isRevertingSelection)
                {
                    SetProperty(ref _selectedJobConfig, value);
                    return;
                }

                var proposed = value;
                if (ReferenceEquals(_selectedJobConfig, proposed))
                    return;

                // Internal reselection takes this path. It does not call CopySelectedToCurrent, so
                // callers that set the flag call it themselves.
                if (_suppressUnsavedSelectionPrompt)
                {
                    SetProperty(ref _selectedJobConfig, proposed);
                    return;
                }

                // A prompt appears only when an edit is open and its snapshot differs from the
                // baseline. Choosing Cancel keeps the old selection and restores the grid to show
                // it.
                if (CurrentConfiguration != null && HasUnsavedChanges())
                {
                    if (MessageBox.Show(
                            "You have unsaved changes to this labor ruleset. Discard changes and switch selection?",
                            "Unsaved changes",
                            MessageBoxButton.OKCancel,
                            MessageBoxImage.Warning) != MessageBoxResult.OK)
                    {
                        RevertSelectedJobConfigBinding();
                        return;
                    }
                }

                // SetProperty returns true only when the value actually changed, and only then is
                // the new selection copied into the editor.
                if (SetProperty(ref _selectedJobConfig, proposed))
                    CopySelectedToCurrent();
            }
        }

        public string ValidationMessage
        {
            get => _validationMessage;
            set => SetProperty(ref _validationMessage, value);
        }

        public string SavedMessage
        {
            get => _savedMessage;
            set => SetProperty(ref _savedMessage, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                SetProperty(ref _isBusy, value);
                CancelNewCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                SaveCommand.RaiseCanExecuteChanged();
                CopyCommand.RaiseCanExecuteChanged();
                SaveToGlobalRulesetsCommand.RaiseCanExecuteChanged();
            }
        }

        public List<DropdownItem> LaborApplications
        {
            get => _laborApplications;
            set => SetProperty(ref _laborApplications, value);
        }

        public Action ReturnToLaborRules { get; set; }

        /// <summary>
        /// Three cases: the same id with unsaved edits keeps those edits and does nothing; a
        /// different id with unsaved edits asks first and opens only after Discard or a successful
        /// save; otherwise it opens at once. A null or empty id skips both checks, so
        /// OpenConfigCore runs even when edits are unsaved.
        /// </summary>
        public void OpenConfig(string configId)
        {
            if (!string.IsNullOrEmpty(configId) && HasUnsavedChanges() &&
                CurrentConfiguration?.Id == configId)
                return;

            if (!string.IsNullOrEmpty(configId) && HasUnsavedChanges() &&
                CurrentConfiguration?.Id != configId)
            {
                BeginCloseWithUnsavedCheck(() => OpenConfigCore(configId));
                return;
            }

            OpenConfigCore(configId);
        }

        private void OpenConfigCore(string configId)
        {
            ValidationMessage = null;
            SavedMessage = null;
            // The application choices depend on the vendor's metric setting, which falls back to
            // false when there is no job or vendor.
            LaborApplications = global::FendeVio.UI.Main.Labor.LaborApplications.GetDropdownItems(_appService.Job?.Vendor?.IsMetric ?? false);
            RefreshConfigList();
            // With a null id the list is rebuilt but the selection is left as it was.
            SelectConfigById(configId);
        }

        #region NavigationAware
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // TryGetValue leaves configId null when the parameter is missing, which OpenConfig
            // treats as "no selection change".
            navigationContext.Parameters.TryGetValue("configId", out string configId);
            OpenConfig(configId);
        }

        /// <summary>
        /// Always true, so navigation reuses this instance and OnNavigatedTo runs again, rather
        /// than creating a new view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        #endregion

        #region Commands
        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand =>
            _saveCommand ??= new DelegateCommand(async () => { await Save(); },
                () => CurrentConfiguration != null && !IsBusy);

        private DelegateCommand _closeCommand;
        public DelegateCommand CloseCommand =>
            _closeCommand ??= new DelegateCommand(Close);

        private DelegateCommand _addNewConfigurationCommand;
        public DelegateCommand AddNewConfigurationCommand =>
            _addNewConfigurationCommand ??= new DelegateCommand(AddNewConfiguration);

        private DelegateCommand _cancelNewCommand;
        public DelegateCommand CancelNewCommand =>
            _cancelNewCommand ??= new DelegateCommand(ExecuteCancelNew, () => !IsBusy);

        private void ExecuteCancelNew()
        {
            // Runs without awaiting. CancelNewAsync catches and logs its own exceptions, so none
            // escape the discarded task.
            _ = CancelNewAsync();
        }

        private DelegateCommand _copyCommand;
        public DelegateCommand CopyCommand =>
            _copyCommand ??= new DelegateCommand(CopyCurrent, () => CurrentConfiguration != null && !IsBusy);

        private DelegateCommand _deleteCommand;
        /// <summary>
        /// Needs an Id, so a new row that has never been saved cannot be deleted here; it is
        /// dropped with Cancel New instead.
        /// </summary>
        public DelegateCommand DeleteCommand =>
            _deleteCommand ??= new DelegateCommand(Delete, () => CurrentConfiguration?.Id != null && !IsBusy);

        private DelegateCommand<LaborRule> _deleteLineItemCommand;
        public DelegateCommand<LaborRule> DeleteLineItemCommand =>
            _deleteLineItemCommand ??= new DelegateCommand<LaborRule>(DeleteLineItem);

        private DelegateCommand _saveToGlobalRulesetsCommand;
        public DelegateCommand SaveToGlobalRulesetsCommand =>
            _saveToGlobalRulesetsCommand ??= new DelegateCommand(async () => await SaveToGlobalRulesetsAsync(), CanSaveToGlobalRulesets);

        /// <summary>
        /// The Name check is only reevaluated when CurrentConfiguration or IsBusy raise
        /// CanExecuteChanged.
        /// </summary>
        private bool CanSaveToGlobalRulesets() =>
            CurrentConfiguration != null && !string.IsNullOrWhiteSpace(CurrentConfiguration.Name) && !IsBusy;
        #endregion

        private void AddNewConfiguration()
        {
            // The new row takes the vendor's metric setting. Its Id stays null, which makes
            // CopySelectedToCurrent edit this instance in place.
            var vm = new LaborRulesetViewModel
            {
                IsMetric = _appService.Job?.Vendor?.IsMetric ?? false
            };
            JobLaborConfigurations.Add(vm);
            // Goes through the setter, so unsaved edits on the previous selection trigger the
            // discard prompt before the new row is shown.
            SelectedJobConfig = vm;
            SavedMessage = null;
        }

        /// <summary>Cancel a not-yet-saved new row without triggering the unsaved-changes prompt of the selection setter.</summary>
        private async Task CancelNewAsync()
        {
            try
            {
                // With unsaved edits, the list is rebuilt under the suppress flag so the selection
                // setter does not prompt. Reselection is skipped for a new row, because its Id is
                // null.
                if (HasUnsavedChanges())
                {
                    _suppressUnsavedSelectionPrompt = true;
                    try
                    {
                        var stableSelectedId = SelectedJobConfig?.Id;
                        // Rebuilding from the job drops every row that was never saved.
                        RefreshConfigList();
                        if (stableSelectedId != null)
                            SelectConfigById(stableSelectedId);
                    }
                    finally
                    {
                        _suppressUnsavedSelectionPrompt = false;
                    }
                }
                else
                {
                    RefreshConfigList();
                }

                var sel = SelectedJobConfig;
                // Removes the new row only if it is still in the list. After a rebuild it no
                // longer is, so this matters only when no rebuild replaced the list.
                if (sel != null && sel.Id == null && JobLaborConfigurations.Contains(sel))
                    JobLaborConfigurations.Remove(sel);

                _suppressUnsavedSelectionPrompt = true;
                try
                {
                    // Ends with no selection and no editor content, whichever branch ran above.
                    _selectedJobConfig = null;
                    RaisePropertyChanged(nameof(SelectedJobConfig));
                    CopySelectedToCurrent();
                }
                finally
                {
                    _suppressUnsavedSelectionPrompt = false;
                }
            }
            catch (Exception ex)
            {
                _errorLogger.LogSync(ex);
            }
        }

        private void CopyCurrent()
        {
            if (CurrentConfiguration == null)
                return;
            // A round trip through the model builds a separate instance. Clearing Id turns it into
            // a new row, so saving creates a ruleset instead of overwriting the source. A null
            // name gives " - copy".
            var vm = new LaborRulesetViewModel();
            vm.FromModel(CurrentConfiguration.ToModel());
            vm.Id = null;
            vm.Name = vm.Name + " - copy";
            JobLaborConfigurations.Add(vm);
            SelectedJobConfig = vm;
        }

        /// <summary>
        /// Copies the current job ruleset into the global catalog (insert or replace), for future jobs.
        /// </summary>
        private async Task SaveToGlobalRulesetsAsync()
        {
            if (CurrentConfiguration == null)
                return;

            if (string.IsNullOrWhiteSpace(CurrentConfiguration.Name))
            {
                ValidationMessage = "Please give the ruleset a name before saving to global.";
                return;
            }

            if (string.IsNullOrEmpty(_appService.DatasetId))
            {
                ValidationMessage = "Cannot save to global rulesets: dataset is not available.";
                return;
            }

            try
            {
                IsBusy = true;
                ValidationMessage = null;
                SavedMessage = null;

                // Blank line items are removed from the job edit itself, so if any existed it now
                // differs from its baseline and counts as unsaved.
                RemoveBlankLineItems();
                if (CurrentConfiguration == null)
                    return;

                bool vendorMetric = _appService.Job?.Vendor?.IsMetric ?? false;
                string nameTrimmed = CurrentConfiguration.Name.Trim();

                // Looks for an existing global entry by name, ignoring case and surrounding
                // spaces. For example, "Shop Rates " matches a global entry named "shop rates",
                // which is then offered for replacement.
                var existingGlobal = (await _apiClient.LaborRulesets.GetAllAsync())
                    .FirstOrDefault(g => string.Equals((g.Name ?? "").Trim(), nameTrimmed, StringComparison.OrdinalIgnoreCase));

                bool replacingGlobal = existingGlobal != null;
                if (replacingGlobal)
                {
                    if (MessageBox.Show(
                            $"A global labor ruleset named \"{existingGlobal.Name}\" already exists. Replace it with the ruleset you are editing?",
                            "Replace global ruleset?",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Warning) != MessageBoxResult.Yes)
                        return;
                }

                LaborRuleset globalModel;
                if (replacingGlobal)
                {
                    var modelFrom = CurrentConfiguration.ToModel();
                    // The existing global entry keeps its Id and DatasetId; only the name, metric
                    // flag and copied line items come from the job edit.
                    globalModel = new LaborRuleset(existingGlobal.Id, existingGlobal.DatasetId, nameTrimmed)
                    {
                        IsMetric = vendorMetric,
                        // Deep-copy line items; reassigning the same instances across two parents causes master/child SaveChanges issues.
                        LineItems = modelFrom.LineItems.Select(x => x.DeepCopy()).ToList()
                    };
                }
                else
                {
                    // A new global entry is a copy with its Id cleared and its DatasetId set to
                    // the current dataset, so the job ruleset itself is not changed.
                    globalModel = new LaborRulesetViewModel(CurrentConfiguration.ToModel().DeepCopy())
                    {
                        Id = null,
                        DatasetId = _appService.DatasetId,
                        IsMetric = vendorMetric,
                        Name = nameTrimmed
                    }.ToModel();
                }

                // Stops on the first validation error and shows it in ValidationMessage without
                // sending anything.
                if (!ValidateGlobalLaborRulesetModel(globalModel, replacingGlobal))
                    return;

                if (replacingGlobal)
                    await _apiClient.LaborRulesets.UpdateAsync(globalModel);
                else
                    await _apiClient.LaborRulesets.CreateAsync(globalModel);

                SavedMessage = "Saved to global labor rulesets";
                SuccessExtensions.ShowSuccess(Toaster, "Global ruleset saved: " + nameTrimmed);
                // Only the global catalog is written. The job, the list and the edit baseline are
                // left as they were.
                _eventAggregator.GetEvent<LaborConfigurationsChangedEvent>().Publish();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(new Exception("Error saving labor ruleset to global catalog.", ex), true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool ValidateGlobalLaborRulesetModel(LaborRuleset model, bool update)
        {
            var validator = new LaborRulesetValidator();
            // Updates are checked with the "Update" rule set in addition to "default", while
            // inserts use the validator's default rules only.
            ValidationResult validationResults = update
                ? validator.Validate(model, options => options.IncludeRuleSets("Update", "default"))
                : validator.Validate(model);

            if (!validationResults.IsValid)
            {
                // Only the first error is shown, even when several rules fail.
                ValidationMessage = validationResults.Errors.First().ErrorMessage;
                return false;
            }

            return true;
        }

        private async void Delete()
        {
            if (CurrentConfiguration?.Id == null)
                return;

            var job = _appService.Job;
            if (job == null)
                return;

            if (MessageBox.Show(
                    "Deleting removes this ruleset from the job. Continue?",
                    "Confirm Delete",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                IsBusy = true;

                // A false result is reported as the ruleset still being used by elevations, and
                // nothing is sent to the server.
                if (!JobOperationsService.TryRemoveLaborRuleset(job, CurrentConfiguration.Id, false))
                {
                    MessageBox.Show(
                        "This ruleset is still used by one or more elevations. Clear or change those labor assignments first.",
                        "Cannot Delete",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                // The job is sent only after the local removal succeeded. Then listeners are told
                // and elevations are reprocessed against the changed job.
                await _apiClient.JobPatchClient.UpdateJob(job);
                _eventAggregator.GetEvent<LaborConfigurationsChangedEvent>().Publish();
                await _appService.ProcessElevations(0, false);

                // The deleted ruleset is gone from the job, so the rebuilt list no longer contains
                // it and the editor and title are reset.
                RefreshConfigList();
                SelectedJobConfig = null;
                CurrentConfiguration = null;
                Title = "Edit Labor Config";
                SuccessExtensions.ShowSuccess(Toaster, "Ruleset removed from job");
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(new Exception("Error deleting labor ruleset from job.", ex), true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task Save()
        {
            if (CurrentConfiguration == null)
                return;

            // The name is captured before persisting so the toast still has it if
            // CurrentConfiguration is replaced later.
            var savedName = CurrentConfiguration.Name;
            if (!await TryPersistCoreAsync())
                return;

            try
            {
                SuccessExtensions.ShowSuccess(Toaster, "Saved — " + savedName);
                SavedMessage = "Saved";

                // The Id was assigned or read back during persistence. Without one, the list
                // cannot be matched and the rest is skipped.
                var savedId = CurrentConfiguration.Id;
                if (string.IsNullOrEmpty(savedId))
                    return;

                _suppressUnsavedSelectionPrompt = true;
                try
                {
                    // The list is rebuilt from the saved job so it shows the stored state. The
                    // editor gets a fresh copy of the matching entry, and the selection field is
                    // pointed at that entry without prompting.
                    RefreshConfigList();
                    var match = JobLaborConfigurations.FirstOrDefault(c => c.Id == savedId);
                    if (match != null)
                        CurrentConfiguration = new LaborRulesetViewModel(match.ToModel().DeepCopy());

                    // If no entry has the saved Id, the selection becomes null while
                    // CurrentConfiguration keeps the edited instance.
                    _selectedJobConfig = match;
                    RaisePropertyChanged(nameof(SelectedJobConfig));
                }
                finally
                {
                    _suppressUnsavedSelectionPrompt = false;
                }

                Title = "Labor Ruleset (Job): " + (CurrentConfiguration?.Name ?? savedName ?? "New");
                if (CurrentConfiguration != null)
                    RefreshEditBaseline();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Shared by Save and PersistThenCloseAsync. It returns true only when the ruleset passed
        /// validation, was written into the job and the job was sent. A missing job, failed
        /// validation or any exception returns false, and IsBusy is cleared in every case.
        /// </summary>
        private async Task<bool> TryPersistCoreAsync()
        {
            if (CurrentConfiguration == null)
                return false;

            try
            {
                IsBusy = true;
                ValidationMessage = null;
                SavedMessage = null;

                // Blank rows are removed before validation so an empty trailing row does not block
                // saving.
                RemoveBlankLineItems();

                var job = _appService.Job;
                if (job == null)
                    return false;

                if (string.IsNullOrEmpty(CurrentConfiguration.DatasetId))
                    CurrentConfiguration.DatasetId = _appService.DatasetId;

                // The ruleset always takes the vendor's current metric setting when saved, falling
                // back to false.
                CurrentConfiguration.IsMetric = job.Vendor?.IsMetric ?? false;

                // The ruleset is treated as an update only if its Id is already among the job's
                // rulesets; a copied or new row with an Id that is not yet in the job counts as an
                // insert.
                bool update = CurrentConfiguration.Id != null &&
                              job.LaborRulesets.Any(c => c.Id == CurrentConfiguration.Id);

                // New rulesets get a new ObjectId string before validation, so the model is never
                // stored without an Id.
                if (!update && string.IsNullOrEmpty(CurrentConfiguration.Id))
                    CurrentConfiguration.Id = ObjectId.GenerateNewId().ToString();

                var model = CurrentConfiguration.ToModel();
                var validator = new LaborRulesetValidator();
                ValidationResult validationResults = update
                    ? validator.Validate(model, options => options.IncludeRuleSets("Update", "default"))
                    : validator.Validate(model);

                if (!validationResults.IsValid)
                {
                    ValidationMessage = validationResults.Errors.First().ErrorMessage;
                    return false;
                }

                JobOperationsService.TryAddOrReplaceLaborRuleset(job, model, true);

                // The saved Id is read back by name, since a ruleset added under a new name gets a
                // new Id. The saved one is appended last, so a ruleset sharing its name is skipped.
                var saved = job.LaborRulesets.LastOrDefault(c => c.Name == model.Name);
                if (saved != null)
                    CurrentConfiguration.Id = saved.Id;

                // Taken before the elevation and network steps, so the edit counts as clean even
                // if a later step fails.
                RefreshEditBaseline();

                var job2 = _appService.Job;
                if (job2 != null)
                    job2.Elevations.Where(p => p.Labor?.RulesetId == model.Id).ToList()
                        .ForEach(p => p.IsDirty = true);
                await _appService.ProcessElevations(0, false);

                if (_appService.Job != null)
                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job);

                _eventAggregator.GetEvent<LaborConfigurationsChangedEvent>().Publish();
                return true;
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(new Exception("Error saving labor configuration.", ex), true);
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void Close()
        {
            // ReturnToLaborRules is optional; if nothing is assigned, the check still runs and
            // closing does nothing more.
            BeginCloseWithUnsavedCheck(() => ReturnToLaborRules?.Invoke());
        }

        /// <summary>
        /// Yes persists the edit and runs whenClosed only if persistence succeeded; No discards the
        /// edit and runs it; Cancel leaves everything as it was. With no unsaved changes, it runs
        /// whenClosed at once.
        /// </summary>
        public void BeginCloseWithUnsavedCheck(Action whenClosed)
        {
            if (!HasUnsavedChanges())
            {
                whenClosed();
                return;
            }

            var result = MessageBox.Show(
                "You have unsaved changes to this labor ruleset. Do you want to save your changes?",
                "Unsaved changes",
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Warning);

            if (result == MessageBoxResult.Cancel)
                return;

            if (result == MessageBoxResult.No)
            {
                whenClosed();
                return;
            }

            // Not awaited, so the caller returns before the save ends; PersistThenCloseAsync logs
            // its own errors.
            _ = PersistThenCloseAsync(whenClosed);
        }

        private async Task PersistThenCloseAsync(Action whenClosed)
        {
            try
            {
                var ok = await TryPersistCoreAsync();
                if (ok)
                    whenClosed();
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        public bool HasUnsavedChanges()
        {
            if (CurrentConfiguration == null)
                return false;

            // Ordinal JSON comparison. A null baseline never equals a snapshot, so an editor shown
            // without a baseline reports unsaved changes until RefreshEditBaseline runs.
            return !string.Equals(SnapshotRuleset(CurrentConfiguration), _editBaselineJson, StringComparison.Ordinal);
        }

        private void DeleteLineItem(LaborRule lineItem)
        {
            // Removes from the editor instance only, which changes the snapshot and so marks the
            // edit unsaved.
            CurrentConfiguration?.LineItems.Remove(lineItem);
        }

        #region IJobAwareDocumentPaneModel

        public void Opening()
        {
            // Keeps the current selection when the pane opens.
            LoadOpenJob(_appService.Job, clearSelection: false);
        }

        public void Closed()
        {
            // Undoes the constructor's subscription so events stop reaching a closed pane.
            _eventAggregator.GetEvent<ElevationLaborConfigsChangedEvent>().Unsubscribe(OnElevationLaborConfigsChanged);
        }

        public void ReloadIfClean()
        {
            // An edit with unsaved changes is never reloaded, so outside changes cannot overwrite
            // it.
            if (HasUnsavedChanges())
                return;

            // The Id is read before reloading because the rebuilt list holds new instances, so the
            // selection has to be found again by Id.
            var id = _selectedJobConfig?.Id;
            LoadOpenJob(_appService.Job, clearSelection: false);
            if (!string.IsNullOrEmpty(id))
                SelectConfigById(id);
        }

        public void OnActiveJobChangedAndLoaded(Job job)
        {
            // A different job's rulesets cannot stay selected, so the selection is cleared after
            // the list is rebuilt.
            LoadOpenJob(job, clearSelection: true);
        }

        private void OnElevationLaborConfigsChanged()
        {
            ReloadIfClean();
        }

        private void LoadOpenJob(Job job, bool clearSelection)
        {
            ValidationMessage = null;
            SavedMessage = null;
            // The application choices follow the given job's vendor, while RefreshConfigList reads
            // the job from _appService.
            LaborApplications = global::FendeVio.UI.Main.Labor.LaborApplications.GetDropdownItems(job?.Vendor?.IsMetric ?? false);
            RefreshConfigList();
            if (clearSelection)
                ClearSelection();
        }

        public void OnActiveJobClosed()
        {
            // Empties the existing collection in place; its handler raises
            // LaborConfigListIsHidden.
            JobLaborConfigurations.Clear();
            ClearSelection();
        }

        /// <summary>
        /// Clears the grid selection without prompting.
        /// </summary>
        private void ClearSelection()
        {
            _suppressUnsavedSelectionPrompt = true;
            try
            {
                _selectedJobConfig = null;
                RaisePropertyChanged(nameof(SelectedJobConfig));
                CopySelectedToCurrent();
            }
            finally
            {
                _suppressUnsavedSelectionPrompt = false;
            }
        }

        #endregion

        private void CopySelectedToCurrent()
        {
            if (SelectedJobConfig == null)
            {
                CurrentConfiguration = null;
                Title = "Edit Labor Config";
                _editBaselineJson = null;
                return;
            }

            // A new row is edited in place, so its name and items show in the list while being
            // typed. A saved row is edited on a copy so the list keeps the stored values until the
            // next save.
            if (SelectedJobConfig.Id == null)
            {
                CurrentConfiguration = SelectedJobConfig;
            }
            else
            {
                CurrentConfiguration = new LaborRulesetViewModel(SelectedJobConfig.ToModel().DeepCopy());
            }

            Title = "Labor Ruleset (Job): " + (SelectedJobConfig.Name ?? "New");
            ValidationMessage = null;
            SavedMessage = null;
            // Every new selection starts clean: the baseline is the snapshot of what was just
            // loaded.
            RefreshEditBaseline();
        }

        private void RefreshConfigList()
        {
            // Without a job the list becomes empty. Each entry is a copy, so edits in the list
            // cannot change the job's rulesets directly.
            var source = _appService.Job?.LaborRulesets ?? new List<LaborRuleset>();
            JobLaborConfigurations = new ObservableCollection<LaborRulesetViewModel>(
                source.OrderBy(c => c.Name)
                    .Select(c => new LaborRulesetViewModel(c.DeepCopy())));
        }

        private void SelectConfigById(string configId)
        {
            // A null id leaves the selection unchanged; an id missing from the list does the same.
            if (configId == null)
                return;

            var match = JobLaborConfigurations.FirstOrDefault(c => c.Id == configId);
            if (match == null)
                return;

            _suppressUnsavedSelectionPrompt = true;
            try
            {
                _selectedJobConfig = match;
                RaisePropertyChanged(nameof(SelectedJobConfig));
                CopySelectedToCurrent();
            }
            finally
            {
                _suppressUnsavedSelectionPrompt = false;
            }
        }

        /// <summary>
        /// The grid already shows the rejected item, so raising PropertyChanged with the old value
        /// alone might not make it update. Raising null first and then the previous value forces
        /// the bound control to read it again.
        /// </summary>
        private void RevertSelectedJobConfigBinding()
        {
            var prev = _selectedJobConfig;
            _isRevertingSelection = true;
            _selectedJobConfig = null;
            RaisePropertyChanged(nameof(SelectedJobConfig));
            _selectedJobConfig = prev;
            RaisePropertyChanged(nameof(SelectedJobConfig));
            _isRevertingSelection = false;
        }

        private static LaborRuleset LaborRulesetForSnapshot(LaborRulesetViewModel vm)
        {
            // Null Id, DatasetId and Name become empty strings, so null and empty compare as
            // equal. Line items are copied before serialization.
            return new LaborRuleset(vm.Id ?? "", vm.DatasetId ?? "", vm.Name ?? "")
            {
                IsMetric = vm.IsMetric,
                LineItems = vm.LineItems.Select(x => x.DeepCopy()).ToList()
            };
        }

        private static string SnapshotRuleset(LaborRulesetViewModel vm)
        {
            // Includes Id, DatasetId, Name, IsMetric and line items, so a change to any of them
            // counts as an unsaved change.
            return JsonConvert.SerializeObject(LaborRulesetForSnapshot(vm));
        }

        private void RefreshEditBaseline()
        {
            if (CurrentConfiguration == null)
            {
                _editBaselineJson = null;
                return;
            }

            _editBaselineJson = SnapshotRuleset(CurrentConfiguration);
        }

        private void RemoveBlankLineItems()
        {
            if (CurrentConfiguration == null)
                return;

            // The loop runs over a ToList copy because removing items from the live collection
            // while enumerating it would throw.
            foreach (var lineItem in CurrentConfiguration.LineItems.ToList())
            {
                if (string.IsNullOrWhiteSpace(lineItem.Label))
                    CurrentConfiguration.LineItems.Remove(lineItem);
            }
        }
    }
}
