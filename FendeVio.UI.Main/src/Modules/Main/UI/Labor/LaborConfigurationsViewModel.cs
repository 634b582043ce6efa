/*
 * Drives a WPF screen (built on Prism) for managing labor rulesets and job labor defaults. On
 * navigation a unit system is chosen, all rulesets are fetched into _allConfigurations, and those
 * matching the unit are wrapped into LaborConfigurations. The dataset's default job labor settings
 * and the open job's own settings are then loaded and resolved against that list. Selecting a list
 * entry sets CurrentConfiguration, which Save creates or updates through the API and mirrors back
 * into the list and cache. Save, Copy, Delete and CancelNew need the cache loaded and IsBusy
 * false, and all but CancelNew also need CurrentConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using FluentValidation;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications.Messages;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using JobLaborConfiguration = FendeVio.Models.LaborSettings;
using JobLaborConfigurationValidator = FendeVio.Models.Validators.JobLaborSettingsValidator;
using JobLaborConfigurationViewModel = FendeVio.Modules.Main.UI.Labor.JobLaborSettingsViewModel;
using LaborConfiguration = FendeVio.Models.LaborRuleset;
using LaborConfigurationValidator = FendeVio.Models.Validators.LaborRulesetValidator;

namespace FendeVio.Modules.Main.UI.Labor
{
	public class LaborConfigurationsViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
	{
		/// <summary>
		/// The collection is assigned to the backing field, not the property, so no
		/// CollectionChanged handler is attached until a load replaces it through
		/// LaborConfigurations. Toaster starts null and must be assigned by the host before any
		/// save path runs, since those paths call it without a null check.
		/// </summary>
		public LaborConfigurationsViewModel(IErrorLogger errorLogger, IAppService appService, IApiClient apiClient, IEventAggregator eventAggregator, IUserSettingsService userSettingsService, IMessageDialog messageDialog)
		{
			this._errorLogger = errorLogger;
			this._appService = appService;
			this._apiClient = apiClient;
			this._eventAggregator = eventAggregator;
			this._userSettingsService = userSettingsService;
			this._messageDialog = messageDialog;
			this._laborConfigurations = new ObservableCollection<LaborConfigurationViewModel>();
			this.Toaster = null;
			this.ToasterQuickTip = null;
		}

		public FendeVio.UI.Common.Prism.IWindowManager WindowManager { get; set; }

		public string Title
		{
			get { return "Default Labor Settings"; }
		}

		/// <summary>
		/// Nothing in this class changes it, so the defaults lookup always asks for USD; the save
		/// paths also write "USD" directly.
		/// </summary>
		public string TargetCurrency { get; private set; } = "USD";

		/// <summary>
		/// True only for the exact string "Metric"; any other value, including null before
		/// navigation, counts as imperial.
		/// </summary>
		public bool TargetMeasurementSystemIsMetric
		{
			get	{ return this.SelectedUnitMeasure == UNIT_MEASURE_METRIC; }
		}
		public List<DropdownItem> UnitMeasureOptions { get; set; } = new List<DropdownItem>
		{
			new DropdownItem(UNIT_MEASURE_IMPERIAL),
			new DropdownItem(UNIT_MEASURE_METRIC),
		};
		public string SelectedUnitMeasure
		{
			get	{ return _selectedUnitMeasure; }
			// Order matters: the application labels switch units first, then a full reload starts.
			// The reload's task is not awaited here, so the setter returns while loading is still
			// running.
			set
			{
				SetProperty(ref _selectedUnitMeasure, value);
				UpdateApplications();
				FetchAndLoadAllLaborConfigurations();
			}
		}

		public List<DropdownItem> LaborCategories { get; set; } = new List<DropdownItem>
		{
			new DropdownItem(LaborCategory.Installation, "Installation"),
			new DropdownItem(LaborCategory.Fabrication, "Fabrication"),
			new DropdownItem(LaborCategory.Glazing, "Glazing"),
			new DropdownItem(LaborCategory.Misc, "Misc"),
		};

		public int TabIndex
		{
			get { return _tabIndex; }
			set { SetProperty(ref _tabIndex, value); }
		}

		/// <summary>
		/// Load order matters: the unit-filtered list must be built before the defaults and the
		/// open job's ruleset are looked up, because both resolve their ids against
		/// LaborConfigurations. Any failure, including a non-204 API error from the defaults
		/// lookup, goes to the error logger, and IsBusy is cleared in finally.
		/// </summary>
		private async Task FetchAndLoadAllLaborConfigurations()
		{
			try
			{
				IsBusy = true;
				_allConfigurations = await _apiClient.LaborConfigurations.GetAllAsync();
				LoadFramingLaborConfigurationsForImperialOrMetric(SelectedUnitMeasure == UNIT_MEASURE_METRIC);
				await LoadDefaultJobLaborConfiguration(TargetCurrency, TargetMeasurementSystemIsMetric);
				// Assigning through the property rather than the field runs its setter, which
				// writes the same value back to roaming settings and saves them.
				ShowLaborConfigurationsInNewElevation = (await _userSettingsService.GetRoamingUserSettings()).EditorSettings
					.ShowLaborConfigurationsInNewElevation;

				if (_appService?.Job != null)
				{
					HasJob = true;
					// The job's settings are deep-copied so that edits on this screen do not reach
					// the job until SaveOpenJobDefaults writes them back.
					var jobLaborSettings = _appService.Job.LaborConfiguration?.DeepCopy();
					if (jobLaborSettings != null)
					{
						OpenJobLaborSettings = new JobLaborConfigurationViewModel(jobLaborSettings);
						// Null when the job's default id matches no ruleset of the current unit.
						OpenJobLaborConfiguration = LaborConfigurations.FirstOrDefault(lc => lc.Id == OpenJobLaborSettings.DefaultLaborConfigurationId);
					}
				}
				else
				{
					HasJob = false;
				}
			}
			catch (Exception err)
			{
				await _errorLogger.Catch(err, true);
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Both lists hold the same 15 options in the same order. Only the three length-based
		/// labels differ: "per Foot" for Imperial and "per Meter" for any other value.
		/// </summary>
		private void UpdateApplications()
		{

			if (SelectedUnitMeasure == UNIT_MEASURE_IMPERIAL)
			{
				LaborApplications = new List<DropdownItem>
				{
					new DropdownItem(LaborApplication.PerElevation, "Per Elevation"),
					new DropdownItem(LaborApplication.PerPanel, "Per Panel"),
					new DropdownItem(LaborApplication.PerEntrance, "Per Entrance"),
					new DropdownItem(LaborApplication.PerDoorLeaf, "Per Door Leaf"),
					new DropdownItem(LaborApplication.PerCut, "Per Cut"),
					new DropdownItem(LaborApplication.PerJoint, "Per Joint"),
					new DropdownItem(LaborApplication.PerLite, "Per Lite per Glazier"),
					new DropdownItem(LaborApplication.PerLitePerimeter, "Lite Perimeter per Foot"),
					new DropdownItem(LaborApplication.PerPerimeterUnitMeasure, "Perimeter per Foot"),
					new DropdownItem(LaborApplication.PerPressurePlateUnitMeasure, "Pressure Plate per Foot"),
					new DropdownItem(LaborApplication.PerWallJamb, "Per Wall Jamb"),
					new DropdownItem(LaborApplication.PerIntermediateVertical, "Per Intermediate Vertical"),
					new DropdownItem(LaborApplication.PerSill, "Per Sill"),
					new DropdownItem(LaborApplication.PerHorizontal, "Per Horizontal"),
					new DropdownItem(LaborApplication.PerHead, "Per Head"),
				};
			}
			else
			{
				LaborApplications = new List<DropdownItem>
				{
					new DropdownItem(LaborApplication.PerElevation, "Per Elevation"),
					new DropdownItem(LaborApplication.PerPanel, "Per Panel"),
					new DropdownItem(LaborApplication.PerEntrance, "Per Entrance"),
					new DropdownItem(LaborApplication.PerDoorLeaf, "Per Door Leaf"),
					new DropdownItem(LaborApplication.PerCut, "Per Cut"),
					new DropdownItem(LaborApplication.PerJoint, "Per Joint"),
					new DropdownItem(LaborApplication.PerLite, "Per Lite per Glazier"),
					new DropdownItem(LaborApplication.PerLitePerimeter, "Lite Perimeter per Meter"),
					new DropdownItem(LaborApplication.PerPerimeterUnitMeasure, "Perimeter per Meter"),
					new DropdownItem(LaborApplication.PerPressurePlateUnitMeasure, "Pressure Plate per Meter"),
					new DropdownItem(LaborApplication.PerWallJamb, "Per Wall Jamb"),
					new DropdownItem(LaborApplication.PerIntermediateVertical, "Per Intermediate Vertical"),
					new DropdownItem(LaborApplication.PerSill, "Per Sill"),
					new DropdownItem(LaborApplication.PerHorizontal, "Per Horizontal"),
					new DropdownItem(LaborApplication.PerHead, "Per Head"),
				};
			}
		}

		public string ValidationMessage
		{
			get { return _validationMessage; }
			set { SetProperty(ref _validationMessage, value); }
		}
		public string SavedMessage
		{
			get { return _savedMessage; }
			set { SetProperty(ref _savedMessage, value); }
		}

		public List<DropdownItem> LaborApplications
		{
			get { return _laborApplications; }
			set { SetProperty(ref _laborApplications, value); }
		}

		public ObservableCollection<LaborConfigurationViewModel> LaborConfigurations
		{
			get { return _laborConfigurations; }
			// Moves the change handler from the old collection to the new one, so
			// LaborConfigListIsHidden is re-raised on each add or remove and whenever the whole
			// list is swapped.
			set	{
				if (_laborConfigurations != null)
				{
					_laborConfigurations.CollectionChanged -= LaborConfigurationsListChanged;
				}
				SetProperty(ref _laborConfigurations, value);
				if (value != null)
				{
					value.CollectionChanged += LaborConfigurationsListChanged;
				}
				RaisePropertyChanged(nameof(LaborConfigListIsHidden));
			}
		}

		private void LaborConfigurationsListChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(LaborConfigListIsHidden));
		}

		public JobLaborConfigurationViewModel JobLaborDefaults
		{
			get { return _jobLaborDefaults; }
			set { SetProperty(ref _jobLaborDefaults, value); }
		}

		public JobLaborConfigurationViewModel OpenJobLaborSettings
		{
			get { return _openJobLaborSettings; }
			set { SetProperty(ref _openJobLaborSettings, value); }
		}

		/// <summary>
		/// Every selection change rebuilds CurrentConfiguration, so assigning null also clears the
		/// editor.
		/// </summary>
		public LaborConfigurationViewModel SelectedLaborConfiguration
		{
			get { return _selectedLaborConfiguration; }
			set
			{
				SetProperty(ref _selectedLaborConfiguration, value);
				CopySelectedConfigToCurrent();
			}
		}

		public LaborConfigurationViewModel DefaultLaborConfiguration
		{
			get { return _defaultLaborConfiguration; }
			set { SetProperty(ref _defaultLaborConfiguration, value); }
		}

		public LaborConfigurationViewModel OpenJobLaborConfiguration
		{
			get { return _openJobLaborConfiguration; }
			set { SetProperty(ref _openJobLaborConfiguration, value); }
		}

		public bool LaborConfigListIsHidden
		{
			get { return LaborConfigurations.Count == 0; }
		}

		public bool ShowLaborConfigurationsInNewElevation
		{
			get { return _showLaborConfigurationsInNewElevation; }
			// Reads settings synchronously by blocking on the task, stores the flag and saves, and
			// only then updates the field and raises change.
			set
			{
				var roamingUserSettings = _userSettingsService.GetRoamingUserSettings().Result;
				roamingUserSettings.EditorSettings.ShowLaborConfigurationsInNewElevation = value;
				_userSettingsService.SaveRoamingUserSettings(roamingUserSettings);
				SetProperty(ref _showLaborConfigurationsInNewElevation, value);
			}
		}

		/// <summary>
		/// A selection with no Id (new or copied, not yet saved) is used as is, so the editor and
		/// the list entry are one object. A saved selection gets a new view model built from its
		/// model, so its list entry changes only when Save calls FromModel. With no selection, the
		/// first branch already assigns null.
		/// </summary>
		private void CopySelectedConfigToCurrent()
		{
			if (SelectedLaborConfiguration?.Id == null)
			{
				CurrentConfiguration = SelectedLaborConfiguration;
			}
			else if (SelectedLaborConfiguration == null)
			{
				CurrentConfiguration = null;
			}
			else
			{
				CurrentConfiguration = new LaborConfigurationViewModel(SelectedLaborConfiguration.ToModel());
			}
		}

		/// <summary>
		/// The CanExecute predicates of the four commands read this value, so each change
		/// re-queries them.
		/// </summary>
		public LaborConfigurationViewModel CurrentConfiguration
		{
			get { return _currentConfiguration; }
			set
			{
				SetProperty(ref _currentConfiguration, value);
				CancelNewCommand.RaiseCanExecuteChanged();
				DeleteCommand.RaiseCanExecuteChanged();
				SaveCommand.RaiseCanExecuteChanged();
				CopyCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// Same re-query as CurrentConfiguration, because every one of these predicates also
		/// requires !IsBusy.
		/// </summary>
		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				SetProperty(ref _isBusy, value);
				CancelNewCommand.RaiseCanExecuteChanged();
				DeleteCommand.RaiseCanExecuteChanged();
				SaveCommand.RaiseCanExecuteChanged();
				CopyCommand.RaiseCanExecuteChanged();
			}
		}

		public bool HasJob
		{
			get { return _hasJob; }
			set { SetProperty(ref _hasJob, value); }
		}

		public DelegateCommand AddNewConfigurationCommand => _addNewconfigurationCommand ?? (_addNewconfigurationCommand = new DelegateCommand(AddNewConfiguration));
		/// <summary>
		/// The new entry has no Id, so selecting it makes it CurrentConfiguration directly, and
		/// Save will create it.
		/// </summary>
		private void AddNewConfiguration()
		{
			var newLaborConfiguration = new LaborConfigurationViewModel();
			LaborConfigurations.Add(newLaborConfiguration);
			SelectedLaborConfiguration = newLaborConfiguration;
			SavedMessage = null;
		}

		public DelegateCommand<bool?> SaveOpenJobDefaultsCommand => _saveOpenJobDefaultsCommand ?? (_saveOpenJobDefaultsCommand = new DelegateCommand<bool?>(SaveOpenJobDefaults));

		/// <summary>
		/// Shared by SaveOpenJobDefaultsCommand and SyncJobLaborSettingsCommand; only a parameter
		/// of true takes the sync path, and null counts as false. With sync, the dataset defaults
		/// replace the open job's settings and the job's ruleset id comes from
		/// DefaultLaborConfiguration. Otherwise the edited job settings and
		/// OpenJobLaborConfiguration are used. Declining the prompt returns before anything
		/// changes.
		/// </summary>
		private async void SaveOpenJobDefaults(bool? sync = false)
		{
			if (_appService == null)
				throw new InvalidOperationException("_appService is not set");

			ValidationMessage = null;
			if (!_messageDialog.Prompt("Overwrite current Job Labor Settings?", "Confirm Save"))
				return;

			var laborSettings = OpenJobLaborSettings;
			if (sync == true)
			{
				laborSettings = JobLaborDefaults;
				if (JobLaborDefaults != null)
				{
					// The open job view is rebuilt from the defaults' model rather than sharing
					// the JobLaborDefaults instance.
					OpenJobLaborSettings = new JobLaborConfigurationViewModel(JobLaborDefaults.ToModel());
				}
			}

			if (laborSettings == null)
			{
				ValidationMessage = "laborSettings cannot be null.";
				return;
			}

			var validator = new JobLaborConfigurationValidator();
			var results = validator.Validate(laborSettings.ToModel());
			if (!results.IsValid)
			{
				// Only the first validation error is shown.
				ValidationMessage = results.Errors.First().ErrorMessage;
				return;
			}

			try
			{
			var job = _appService.Job;
			if (job != null)
			{
				job.LaborConfiguration = laborSettings.ToModel();
				job.LaborConfiguration.DefaultLaborConfigurationId = sync == true ? DefaultLaborConfiguration?.Id : OpenJobLaborConfiguration?.Id;
				await _apiClient.JobPatchClient.UpdateJob(job);
				_eventAggregator.GetEvent<JobUpdatedEvent>().Publish(job);
				// Every elevation is flagged dirty and then reprocessed, after the updated job was
				// sent and JobUpdatedEvent published.
				job.Elevations.ForEach(e => e.IsDirty = true);
				await _appService.ProcessElevations(0, false);
				Toaster.ShowSuccess($"Job: ({job.Name})\r\nLabor Settings Updated");
				if (sync == true)
				{
					// Runs only after the job was updated and recalculated. The defaults are saved
					// before the reload below, so the reload shows them as stored.
					await SaveJobDefaults();
				}

				// The reload refreshes the lists and rebuilds OpenJobLaborSettings from a copy of
				// the job's updated settings.
				await FetchAndLoadAllLaborConfigurations();
			}
			else
			{
				ValidationMessage = "Job cannot be null.";
			}
			}
			catch (Exception err)
			{
				await _errorLogger.Catch(err, true);
			}
		}

		public DelegateCommand<bool?> SyncJobLaborSettingsCommand => _syncJobLaborSettingsCommand ?? (_syncJobLaborSettingsCommand = new DelegateCommand<bool?>(SaveOpenJobDefaults));

		public DelegateCommand SaveJobDefaultsCommand => _saveJobDefaultsCommand ?? (_saveJobDefaultsCommand = new DelegateCommand(async () => await SaveJobDefaults()));
		/// <summary>
		/// With no Id, the defaults are created for USD, the current unit and the dataset, and the
		/// returned Id is stored so the next save updates instead of creating. With an Id, they are
		/// updated. Both paths write DefaultLaborConfiguration's Id, or null if none is selected.
		/// Guard exceptions and early returns still pass through catch and finally, so IsBusy is
		/// cleared.
		/// </summary>
		private async Task SaveJobDefaults()
		{

			try
			{
				if (_appService == null)
					throw new InvalidOperationException("_appService is not set");

				if(_appService.DatasetId == null)
					throw new InvalidOperationException("_appService.DatasetId is not set");

				ValidationMessage = null;

				IsBusy = true;

				if (JobLaborDefaults == null)
				{
					ValidationMessage = "JobLaborDefaults cannot be null.";
					return;
				}

				var validator = new JobLaborConfigurationValidator();
				var results = validator.Validate(JobLaborDefaults.ToModel());
				if (!results.IsValid)
				{
					ValidationMessage = results.Errors.First().ErrorMessage;
					return;
				}

				if (JobLaborDefaults.Id == null)
				{
					JobLaborDefaults.Currency = "USD";
					JobLaborDefaults.IsMetric = SelectedUnitMeasure == UNIT_MEASURE_METRIC;
					JobLaborDefaults.DatasetId = _appService.DatasetId;
					JobLaborDefaults.DefaultLaborConfigurationId = DefaultLaborConfiguration?.Id;
					var created = await _apiClient.DefaultJobLaborConfigurations.CreateAsync(JobLaborDefaults.ToModel());
					if (created != null)
						JobLaborDefaults.Id = created.Id;
				}
				else
				{
					JobLaborDefaults.DefaultLaborConfigurationId = DefaultLaborConfiguration?.Id;
					await _apiClient.DefaultJobLaborConfigurations.UpdateAsync(JobLaborDefaults.ToModel());
				}

				Toaster.ShowSuccess("New Job Labor Defaults Saved");
			}
			catch (Exception err)
			{
				await _errorLogger.Catch(err, true);
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Requires a selected editor, a loaded cache (null until the first fetch succeeds) and no
		/// running operation.
		/// </summary>
		public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(
												async () => await Save(),
												() => CurrentConfiguration != null && _allConfigurations != null && !IsBusy));

		/// <summary>
		/// Every call publishes LaborConfigurationsChangedEvent in finally, including early returns
		/// and failed validation.
		/// </summary>
		private async Task Save()
		{
			try
			{
				if (_allConfigurations == null)
					return;

				if(CurrentConfiguration == null)
					return;

				IsBusy = true;
				ValidationMessage = null;
				SavedMessage = null;

				// Stamps the current unit so that the saved ruleset stays in this unit's filtered
				// list when the cache is next filtered.
				CurrentConfiguration.IsMetric = TargetMeasurementSystemIsMetric;

				if (CurrentConfiguration.Id == null)
				{
					// Line items with blank or whitespace labels are dropped before the model is
					// built and validated.
					RemoveBlankLineItems();

					CurrentConfiguration.DatasetId = _appService.DatasetId;
					CurrentConfiguration.CurrencyCode = "USD";

					var newConfigModel = CurrentConfiguration.ToModel();
					// Validates a fresh model built from CurrentConfiguration rather than
					// newConfigModel; both come from the same state.
					if (!ValidateLaborConfigModel())
						return;

					newConfigModel = await _apiClient.LaborConfigurations.CreateAsync(newConfigModel);
					// For a new entry, CurrentConfiguration is the list entry itself, so setting
					// Id here also marks that entry as saved. For example, CancelNew will then no
					// longer remove it.
					CurrentConfiguration.Id = newConfigModel.Id;
					SavedMessage = "Config Saved";

					// Adds the created ruleset to the cache, so a later filter by unit includes it
					// without a refetch.
					_allConfigurations.Add(newConfigModel);
				}
				else
				{
					RemoveBlankLineItems();
					var updateConfigModel = CurrentConfiguration.ToModel();
					if (!ValidateLaborConfigModel(true))
						return;

					await _apiClient.LaborConfigurations.UpdateAsync(updateConfigModel);
					// Refreshes the matching list entry, which is a separate object from the
					// editor for saved rulesets.
					LaborConfigurations.FirstOrDefault(x => x.Id == updateConfigModel.Id)?.FromModel(updateConfigModel);
					var cachedIndex = _allConfigurations.FindIndex(x => x.Id == updateConfigModel.Id);
					// FindIndex returns -1 when the cache lacks the Id, and the cache is then left
					// as is.
					if (cachedIndex >= 0)
						_allConfigurations[cachedIndex] = updateConfigModel;
					SavedMessage = "Config Saved";
				}
			}
			catch (Exception err)
			{
				await _errorLogger.Catch(err, true);
			}
			finally
			{
				_eventAggregator.GetEvent<LaborConfigurationsChangedEvent>().Publish();
				IsBusy = false;
			}
		}

		private void RemoveBlankLineItems()
		{
			if (CurrentConfiguration != null)
			{
				var itemsToRemove = CurrentConfiguration.LineItems.ToList();
				foreach (var item in itemsToRemove)
				{
					if (string.IsNullOrWhiteSpace(item.Label))
					{
						CurrentConfiguration.LineItems.Remove(item);
					}
				}
			}
		}

		/// <summary>
		/// With update true, the ruleset is validated again with the "Update" and "default" rule
		/// sets, and that result replaces the first one. Only the first error message goes into
		/// ValidationMessage.
		/// </summary>
		private bool ValidateLaborConfigModel(bool update = false)
		{
			if (CurrentConfiguration == null)
				throw new InvalidOperationException("Cannot call validate without a current configuration.");

			var configModel = CurrentConfiguration.ToModel();
			var results = new LaborConfigurationValidator().Validate(configModel);

			if (update == true)
			{
				results = new LaborConfigurationValidator().Validate(configModel, options => options.IncludeRuleSets("Update", "default"));
			}

			if (!results.IsValid)
			{
				ValidationMessage = results.Errors.First().ErrorMessage;
				return false;
			}
			return true;
		}

		public DelegateCommand CopyCommand => _copyCommand ?? (_copyCommand = new DelegateCommand(
												CopyCurrent,
												() => CurrentConfiguration != null && _allConfigurations != null && !IsBusy));

		/// <summary>
		/// Round-trips the editor through ToModel and FromModel, then clears Id so that Save
		/// creates a new ruleset. For example, "Shop Rates" becomes "Shop Rates - copy".
		/// </summary>
		private void CopyCurrent()
		{
			if (CurrentConfiguration == null)
				return;

			var copy = new LaborConfigurationViewModel();
			copy.FromModel(CurrentConfiguration.ToModel());
			copy.Id = null;
			copy.Name = $"{copy.Name} - copy";
			LaborConfigurations.Add(copy);
			SelectedLaborConfiguration = copy;
		}

		public DelegateCommand CancelNewCommand => _cancelNewCommand ?? (_cancelNewCommand = new DelegateCommand(
												CancelNew,
												() => _allConfigurations != null && !IsBusy));

		/// <summary>
		/// An unsaved selection is removed from the list. Otherwise the editor is rebuilt from the
		/// selection, and then clearing the selection runs CopySelectedConfigToCurrent again, so
		/// CurrentConfiguration ends up null.
		/// </summary>
		private async void CancelNew()
		{
			try
			{
				if (SelectedLaborConfiguration != null && SelectedLaborConfiguration.Id == null)
				{
					LaborConfigurations.Remove(SelectedLaborConfiguration);
				}
				else
				{
					CopySelectedConfigToCurrent();
					SelectedLaborConfiguration = null;
				}
			}
			catch (Exception err)
			{
				await _errorLogger.Catch(err, true);
			}
		}

		public DelegateCommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new DelegateCommand(
												Delete,
												() => CurrentConfiguration != null && _allConfigurations != null && !IsBusy));

		/// <summary>
		/// Only a Yes answer proceeds. The ruleset is removed on the server by Id, and then the
		/// list entry with the same Id is removed.
		/// </summary>
		private async void Delete()
		{
			var result = System.Windows.MessageBox.Show("Deleting is a permenant action. Are you sure?", "Confirm Delete",
											 MessageBoxButton.YesNo, MessageBoxImage.Warning);
			if (result == MessageBoxResult.Yes)
			{
				try
				{

					if (CurrentConfiguration == null)
						return;
					IsBusy = true;
					await _apiClient.LaborConfigurations.RemoveAsync(CurrentConfiguration.Id);
					// If the server call throws, this line is skipped, the list is left unchanged
					// and the error goes to the logger.
					LaborConfigurations.Remove(LaborConfigurations.FirstOrDefault(x => x.Id == CurrentConfiguration.Id));
				}
				catch (Exception err)
				{
					await _errorLogger.Catch(err, true);
				}
				finally
				{
					IsBusy = false;
				}
			}
		}

		public DelegateCommand CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand(Close));

		public ToastNotifications.Notifier Toaster { get; set; }
		public ToastNotifications.Notifier QuickToaster { get; set; }
		public ToastNotifications.Notifier ToasterQuickTip { get; set; }

		private void Close()
		{
			WindowManager?.GoBack();
		}

		/// <summary>
		/// Requires a "request" parameter of type LaborConfigurationsNavagationParameters. The unit
		/// comes from the open job's vendor and falls back to Imperial. The unit setter starts one
		/// reload, and this method then awaits a second one.
		/// </summary>
		public async void OnNavigatedTo(NavigationContext navigationContext)
		{
			ValidationMessage = null;
			SavedMessage = null;

			var request = (LaborConfigurationsNavagationParameters)navigationContext.Parameters["request"];

			TabIndex = request.TabIndex;
			if (_appService?.Job?.Vendor != null)
			{
				var vendorIsMetric = _appService.Job.Vendor.IsMetric;
				SelectedUnitMeasure = vendorIsMetric ? UNIT_MEASURE_METRIC : UNIT_MEASURE_IMPERIAL;
			}
			else
			{
				SelectedUnitMeasure = UNIT_MEASURE_IMPERIAL;
			}

			await FetchAndLoadAllLaborConfigurations();
		}

		private async Task LoadDefaultJobLaborConfiguration(string currency, bool isMetric)
		{
			JobLaborConfiguration laborConfig;
			try
			{
				// A 204 status means no defaults are stored; other API errors propagate to
				// FetchAndLoadAllLaborConfigurations.
				laborConfig = await _apiClient.DefaultJobLaborConfigurations.GetByLocaleAsync(currency, isMetric);
			}
			catch (ApiException err) when(err.StatusCode == 204)
			{
				laborConfig = null;
			}
			// Cleared first so that a ruleset from the previous load does not remain when the
			// stored id is empty or unmatched.
			DefaultLaborConfiguration = null;
			if (laborConfig == null)
			{
				// Fallback values used when nothing is stored. Nothing is saved until
				// SaveJobDefaults runs, and no Id is set here, so that save takes its create path.
				JobLaborDefaults = new JobLaborConfigurationViewModel(new JobLaborConfiguration
				{
					WeightLimitPerLaborer = 60d,
					LaborersWhenUsingMachinery = 4,
					MachineryRequiredAtWeight = 180d
				});
			}
			else
			{
				JobLaborDefaults = new JobLaborConfigurationViewModel(laborConfig);
				// A null id and an empty id both mean no default ruleset.
				if(JobLaborDefaults.DefaultLaborConfigurationId != null && JobLaborDefaults.DefaultLaborConfigurationId != string.Empty)
				{
					var defaultLaborConfig = LaborConfigurations.FirstOrDefault(lc => lc.Id == JobLaborDefaults.DefaultLaborConfigurationId);
					if (defaultLaborConfig != null)
					{
						DefaultLaborConfiguration = defaultLaborConfig;
						RaisePropertyChanged(nameof(DefaultLaborConfiguration));
					}
				}
			}
		}

		/// <summary>
		/// If the cache is not loaded, the current list is kept. Otherwise the list is replaced
		/// through the property, which rewires its handler, and the selection is cleared, which
		/// also clears the editor.
		/// </summary>
		private void LoadFramingLaborConfigurationsForImperialOrMetric(bool isMetric)
		{
			if (_allConfigurations == null)
				return;
			
			LaborConfigurations = new ObservableCollection<LaborConfigurationViewModel>(_allConfigurations
				.Where(x => x.IsMetric == isMetric)
				.Select(x => new LaborConfigurationViewModel(x)));
			SelectedLaborConfiguration = null;
		}

		/// <summary>
		/// Returning true lets Prism reuse this instance, so OnNavigatedTo reloads on every visit.
		/// </summary>
		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			return true;
		}

		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
			// no-op
		}

		/// <summary>
		/// These strings serve both as the dropdown values and as the values compared in
		/// TargetMeasurementSystemIsMetric, UpdateApplications, Save and SaveJobDefaults.
		/// </summary>
		private const string UNIT_MEASURE_METRIC = "Metric";
		private const string UNIT_MEASURE_IMPERIAL = "Imperial";
		private readonly IErrorLogger _errorLogger;
		private readonly IAppService _appService;
		private readonly IApiClient _apiClient;
		private readonly IEventAggregator _eventAggregator;
		private readonly IUserSettingsService _userSettingsService;
		private readonly IMessageDialog _messageDialog;
		/// <summary>
		/// Cache of rulesets for both units from the last fetch. It stays null until the first
		/// fetch succeeds, which keeps Save, Copy, Delete and CancelNew disabled.
		/// </summary>
		private List<LaborConfiguration> _allConfigurations;
		private int _tabIndex;

		private string _selectedUnitMeasure;

		private string _validationMessage;
		private string _savedMessage;
		private List<DropdownItem> _laborApplications;

		private ObservableCollection<LaborConfigurationViewModel> _laborConfigurations;
		private JobLaborConfigurationViewModel _jobLaborDefaults;
		private JobLaborConfigurationViewModel _openJobLaborSettings;
		private LaborConfigurationViewModel _selectedLaborConfiguration;
		private LaborConfigurationViewModel _defaultLaborConfiguration;
		private LaborConfigurationViewModel _openJobLaborConfiguration;
		private bool _showLaborConfigurationsInNewElevation;

		/// <summary>
		/// The ruleset being edited; see CopySelectedConfigToCurrent for when it is the same object
		/// as the list entry.
		/// </summary>
		private LaborConfigurationViewModel _currentConfiguration;

		private bool _isBusy;
		private bool _hasJob;

		private DelegateCommand _addNewconfigurationCommand;
		private DelegateCommand<bool?> _saveOpenJobDefaultsCommand;
		private DelegateCommand<bool?> _syncJobLaborSettingsCommand;
		private DelegateCommand _saveJobDefaultsCommand;
		private DelegateCommand _saveCommand;
		private DelegateCommand _copyCommand;
		private DelegateCommand _cancelNewCommand;
		private DelegateCommand _deleteCommand;
		private DelegateCommand _closeCommand;
	}
}
