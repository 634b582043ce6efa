/*
 * Backs the default labor settings screen: it loads every labor ruleset from the API and lists
 * those matching the chosen Imperial or Metric system. The user can add, copy, edit, save, cancel
 * and delete rulesets, and edit and save the job labor defaults for that system. Navigation or a
 * unit change runs FetchAndLoadAllLaborConfigurations, which fills _allConfigurations, the
 * filtered LaborConfigurations list and JobLaborDefaults. Selecting an entry feeds
 * CurrentConfiguration, which the commands act on, and changes to IsBusy or CurrentConfiguration
 * re-evaluate which commands are enabled. A LaborConfigurationsChangedEvent is published after
 * each save attempt.
 */
using FluentValidation;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.CommonModels;
using FendeVio.Models;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.Data.Services;
using FendeVio.Data.Contracts;

namespace FendeVio.Modules.Main.UI.Labor;

public class LaborSettingsViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
{
	/// <summary>
	/// Fixed currency used to look up job labor defaults; nothing in this class changes it.
	/// </summary>
	public string TargetCurrency { get; private set; } = "USD";

	/// <summary>
	/// Unfiltered cache of every ruleset from the last fetch, covering both unit systems. It stays
	/// null until a fetch succeeds, and the Save, Copy, Delete and CancelNew commands are disabled
	/// while it is null.
	/// </summary>
	private List<LaborRuleset>? _allConfigurations;

	private const string UNIT_MEASURE_METRIC = "Metric";

	private const string UNIT_MEASURE_IMPERIAL = "Imperial";
	private readonly IErrorLogger _errorLogger;
	private readonly IAppService _appService;
	private readonly IApiClient _apiClient;
	private readonly IEventAggregator _eventAggregator;
	private readonly IUserSettingsService _userSettingsService;
	private readonly IMessageDialog _messageDialog;
	public List<DropdownItem<LaborApplication>> Applications = [];

	public List<DropdownItem> UnitMeasureOptions { get; set; } =
	[
		new DropdownItem("Imperial"),
		new DropdownItem("Metric")
	];

	public List<DropdownItem> LaborCategories { get; set; } =
	[
		new DropdownItem(LaborCategory.Installation, "Installation"),
		new DropdownItem(LaborCategory.Fabrication, "Fabrication"),
		new DropdownItem(LaborCategory.Glazing, "Glazing"),
		new DropdownItem(LaborCategory.Misc, "Misc"),
	];

	private string? _selectedUnitMeasure;

	private int _tabIndex;

	private string? _validationMessage;

	private string? _savedMessage;

	private List<DropdownItem>? _laborApplications;

	private ObservableCollection<LaborRulesetViewModel> _laborConfigurations;

	private JobLaborSettingsViewModel? _jobLaborDefaults;

	private LaborRulesetViewModel? _selectedLaborConfiguration;

	private LaborRulesetViewModel? _openJobLaborConfiguration;

	private bool _showLaborConfigurationsInNewElevation;

	private LaborRulesetViewModel? _currentConfiguration;

	private bool _isBusy;

	private bool _hasJob;

	private DelegateCommand? _addNewconfigurationCommand;

	private DelegateCommand? _saveJobDefaultsCommand;

	/// <summary>
	/// A 0/1 flag swapped atomically by SaveJobDefaults, so a second invocation while a save is
	/// still awaiting returns at once.
	/// </summary>
	private int _saveJobDefaultsInProgress;

	private DelegateCommand? _saveCommand;

	private DelegateCommand? _copyCommand;

	private DelegateCommand? _cancelNewCommand;

	private DelegateCommand? _deleteCommand;

	public LaborSettingsViewModel(IErrorLogger errorLogger, IAppService appService, IApiClient apiClient, IEventAggregator eventAggregator,
		IUserSettingsService userSettingsService, IMessageDialog messageDialog)
	{
		this._errorLogger = errorLogger;
		this._appService = appService;
		this._apiClient = apiClient;
		this._eventAggregator = eventAggregator;
		this._userSettingsService = userSettingsService;
		this._messageDialog = messageDialog;
		this._laborConfigurations = [];

		// Both notifiers start null and must be assigned from outside; SaveJobDefaults calls
		// Toaster directly, so it has to be set before a save succeeds.
		Toaster = null!;
		ToasterQuickTip = null!;
	}

	public IWindowManager WindowManager { get; set; }

	public string Title => "Default Labor Settings";

	public bool TargetMeasurementSystemIsMetric => SelectedUnitMeasure == UNIT_MEASURE_METRIC;

	public string? SelectedUnitMeasure
	{
		get => this._selectedUnitMeasure;
		// Changing the unit system rebuilds the application dropdown and starts a full reload
		// without awaiting it; the reload then filters the list to the new system.
		set
		{
			this.SetProperty(ref this._selectedUnitMeasure, value);
			this.UpdateApplications();
			this.FetchAndLoadAllLaborConfigurations();
		}
	}

	public int TabIndex
	{
		get => this._tabIndex;
		set => this.SetProperty(ref _tabIndex, value);
	}

	/// <summary>
	/// Loads in a fixed order: all rulesets, the unit system if none is chosen yet, the filtered
	/// list, the job defaults for that system, then the roaming editor setting. Any failure is
	/// logged, and IsBusy is cleared on every exit.
	/// </summary>
	private async Task FetchAndLoadAllLaborConfigurations()
	{
		try
		{
			IsBusy = true;
			_allConfigurations = await _apiClient.LaborRulesets.GetAllAsync();
			if (string.IsNullOrEmpty(SelectedUnitMeasure))
			{
				// Writes the backing field instead of the property, because the property setter
				// would start another fetch. A job vendor flagged metric gives "Metric"; a missing
				// job or vendor gives "Imperial".
				_selectedUnitMeasure = _appService?.Job?.Vendor?.IsMetric == true ? UNIT_MEASURE_METRIC : UNIT_MEASURE_IMPERIAL;
				RaisePropertyChanged(nameof(SelectedUnitMeasure));
				UpdateApplications();
			}
			LoadFramingLaborConfigurationsForImperialOrMetric(SelectedUnitMeasure == UNIT_MEASURE_METRIC);
			await LoadDefaultJobLaborConfiguration(TargetCurrency, TargetMeasurementSystemIsMetric);
			RoamingUserSettings roamingUserSettings = await this._userSettingsService.GetRoamingUserSettings();
			// Goes through the property setter, so the value just read is also written back to the
			// roaming settings service.
			this.ShowLaborConfigurationsInNewElevation = roamingUserSettings.EditorSettings.ShowLaborConfigurationsInNewElevation;
			this.HasJob = false;
		}
		catch (Exception ex)
		{
			await this._errorLogger.Catch(ex, true);
		}
		finally
		{
			this.IsBusy = false;
		}
	}

	private void UpdateApplications()
	{
		this.LaborApplications = FendeVio.UI.Main.Labor.LaborApplications.GetDropdownItems(this.SelectedUnitMeasure == UNIT_MEASURE_METRIC);
	}

	public string? ValidationMessage
	{
		get => this._validationMessage;
		set => this.SetProperty(ref this._validationMessage, value);
	}

	public string? SavedMessage
	{
		get => this._savedMessage;
		set => this.SetProperty(ref this._savedMessage, value);
	}


	public List<DropdownItem>? LaborApplications
	{
		get => this._laborApplications;
		set => this.SetProperty(ref this._laborApplications, value);
	}

	/// <summary>
	/// Moves the CollectionChanged subscription from the old collection to the new one. This keeps
	/// LaborConfigListIsHidden and ShowLaborConfigOption current both when the collection is
	/// replaced and when items are added or removed.
	/// </summary>
	public ObservableCollection<LaborRulesetViewModel> LaborConfigurations
	{
		get => this._laborConfigurations;
		set
		{
			if (_laborConfigurations != null)
			{
				_laborConfigurations.CollectionChanged -= LaborConfigurationsListChanged;
			}
			SetProperty(ref _laborConfigurations!, value);

			if (value != null)
			{
				value.CollectionChanged += LaborConfigurationsListChanged;
			}
			RaisePropertyChanged(nameof(LaborConfigListIsHidden));
			RaisePropertyChanged(nameof(ShowLaborConfigOption));
		}
	}

	private void LaborConfigurationsListChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
	{
		this.RaisePropertyChanged("LaborConfigListIsHidden");
		this.RaisePropertyChanged("ShowLaborConfigOption");
	}

	public JobLaborSettingsViewModel? JobLaborDefaults
	{
		get => this._jobLaborDefaults;
		set => this.SetProperty(ref this._jobLaborDefaults, value);
	}

	[SuppressMessage("Usage", "CA2214:Do not call overridable methods in constructors", Justification = "<Pending>")]
	public LaborRulesetViewModel? SelectedLaborConfiguration
	{
		get => this._selectedLaborConfiguration;
		set
		{
			SetProperty(ref this._selectedLaborConfiguration, value);
			CopySelectedConfigToCurrent();
		}
	}

	public LaborRulesetViewModel? OpenJobLaborConfiguration
	{
		get => this._openJobLaborConfiguration;
		set => SetProperty(ref this._openJobLaborConfiguration, value);
	}

	public bool LaborConfigListIsHidden => LaborConfigurations.Count == 0;

	public bool ShowLaborConfigOption => LaborConfigurations.Count > 0;

	/// <summary>
	/// Pushes the new value into the cached roaming settings before storing it. If no roaming
	/// settings are cached yet, only the local field changes.
	/// </summary>
	public bool ShowLaborConfigurationsInNewElevation
	{
		get => this._showLaborConfigurationsInNewElevation;
		set
		{
			var us = _userSettingsService.RoamingUserSettings;
			if (us != null)
			{
				us.EditorSettings.ShowLaborConfigurationsInNewElevation = value;
				_userSettingsService.UpdateRoamingUserSettings(us);
			}
			this.SetProperty(ref _showLaborConfigurationsInNewElevation, value);
		}
	}

	/// <summary>
	/// An unsaved (null Id) or null selection becomes the current configuration itself, so edits to
	/// a new entry show in the list directly. A saved entry is cloned through its model, so edits
	/// stay off the list until Save replaces the list item.
	/// </summary>
	private void CopySelectedConfigToCurrent()
	{
		if (this.SelectedLaborConfiguration?.Id == null)
		{
			this.CurrentConfiguration = this.SelectedLaborConfiguration;
			return;
		}
		if (this.SelectedLaborConfiguration == null)
		{
			this.CurrentConfiguration = null;
			return;
		}
		this.CurrentConfiguration = new LaborRulesetViewModel(this.SelectedLaborConfiguration.ToModel());
	}

	/// <summary>
	/// Every command's CanExecute depends on this value, so all four are re-queried on each change.
	/// </summary>
	public LaborRulesetViewModel? CurrentConfiguration
	{
		get => this._currentConfiguration;
		set
		{
			this.SetProperty(ref _currentConfiguration, value);
			this.CancelNewCommand.RaiseCanExecuteChanged();
			this.DeleteCommand.RaiseCanExecuteChanged();
			this.SaveCommand.RaiseCanExecuteChanged();
			this.CopyCommand.RaiseCanExecuteChanged();
		}
	}

	public bool IsBusy
	{
		get => this._isBusy;
		set
		{
			this.SetProperty(ref _isBusy, value);
			this.CancelNewCommand.RaiseCanExecuteChanged();
			this.DeleteCommand.RaiseCanExecuteChanged();
			this.SaveCommand.RaiseCanExecuteChanged();
			this.CopyCommand.RaiseCanExecuteChanged();
		}
	}

	public bool HasJob
	{
		get => this._hasJob;
		set => this.SetProperty(ref this._hasJob, value);
	}

	public DelegateCommand AddNewConfigurationCommand => (this._addNewconfigurationCommand ?? (this._addNewconfigurationCommand = new DelegateCommand(this.AddNewConfiguration)));

	/// <summary>
	/// The blank entry has no Id, so selecting it makes it the current configuration without
	/// copying.
	/// </summary>
	private void AddNewConfiguration()
	{
		var vm = new LaborRulesetViewModel();
		this.LaborConfigurations.Add(vm);
		this.SelectedLaborConfiguration = vm;
		this.SavedMessage = null;
	}

	public DelegateCommand SaveJobDefaultsCommand => (this._saveJobDefaultsCommand ?? (this._saveJobDefaultsCommand = new DelegateCommand(this.SaveJobDefaults)));

	/// <summary>
	/// async void because it is a command handler; exceptions are logged inside rather than
	/// propagated. The finally block also runs on the early validation returns, so the busy state
	/// and the in-progress flag are reset in every case.
	/// </summary>
	private async void SaveJobDefaults()
	{
		// Exchange returns the previous value: 1 means another save holds the flag, so this call
		// exits without touching it.
		if (Interlocked.Exchange(ref _saveJobDefaultsInProgress, 1) == 1)
			return;
		try
		{
			if (_appService == null)
				throw new InvalidOperationException("_appService is not set");
			if (_appService.DatasetId == null)
				throw new InvalidOperationException("_appService.DatasetId is not set");
			this.ValidationMessage = null;
			IsBusy = true;

			if (JobLaborDefaults == null)
			{
				ValidationMessage = "JobLaborDefaults cannot be null.";
				return;
			}

			var lsvalidator = new JobLaborSettingsValidator();
			var lsresults = lsvalidator.Validate(JobLaborDefaults.ToModel());
			if (!lsresults.IsValid)
			{
				// Only the first validation error is shown.
				ValidationMessage = lsresults.Errors.First().ErrorMessage;
				return;
			}

			// A null Id means the defaults were never stored, so they are created with currency,
			// unit system and dataset stamped on. The returned Id is kept so the next save updates
			// instead of creating again.
			if (JobLaborDefaults.Id == null)
			{
				JobLaborDefaults.Currency = "USD";
				JobLaborDefaults.IsMetric = SelectedUnitMeasure == UNIT_MEASURE_METRIC;
				JobLaborDefaults.DatasetId = _appService.DatasetId;
				LaborSettings? teg = await _apiClient.DefaultLaborSettings.CreateAsync(JobLaborDefaults.ToModel());
				if(teg != null)
					JobLaborDefaults.Id = teg.Id;
			}
			else
			{
				await _apiClient.DefaultLaborSettings.UpdateAsync(JobLaborDefaults.ToModel());
			}
			Toaster.ShowSuccess("New Job Labor Defaults Saved");
		}
		catch (Exception ex)
		{
			await _errorLogger.Catch(ex, true);
		}
		finally
		{
			this.IsBusy = false;
			Interlocked.Exchange(ref _saveJobDefaultsInProgress, 0);
		}
	}

	/// <summary>
	/// Enabled only with a current configuration, a loaded cache and no operation in progress.
	/// </summary>
	public DelegateCommand SaveCommand => (this._saveCommand
		?? (this._saveCommand = new DelegateCommand(async () => { await Save(); }, () => { return CurrentConfiguration != null && _allConfigurations != null && IsBusy != true; })));

	/// <summary>
	/// New rulesets are created and appended to the cache. Existing ones are updated, and their
	/// cache entry and list item are replaced. The list is then rebuilt sorted by Name, and the job
	/// defaults' choices are repointed to it.
	/// </summary>
	private async Task Save()
	{
		try
		{
			if (_allConfigurations == null) return;
			if (CurrentConfiguration == null) return;
			IsBusy = true;
			this.ValidationMessage = null;
			this.SavedMessage = null;
			CurrentConfiguration.IsMetric = TargetMeasurementSystemIsMetric;

			if (CurrentConfiguration.Id == null)
			{
				RemoveBlankLineItems();
				CurrentConfiguration.DatasetId = _appService.DatasetId;
				var model = CurrentConfiguration.ToModel();
				// The model built above predates validation; validation builds its own model from
				// CurrentConfiguration, which already has blank line items removed.
				if (!ValidateLaborConfigModel()) return;
				model = await _apiClient.LaborRulesets.CreateAsync(model);
				// CurrentConfiguration is the same instance as the list entry for new rulesets, so
				// assigning the Id also updates the listed item.
				CurrentConfiguration.Id = model.Id;
				this.SavedMessage = "Config Saved";
				_allConfigurations.Add(model);
			}
			else
			{
				RemoveBlankLineItems();
				var model = CurrentConfiguration.ToModel();
				if (!ValidateLaborConfigModel(true)) return;
				await _apiClient.LaborRulesets.UpdateAsync(model);
				this.SavedMessage = "Config Saved";
				//update current collection 
				var existing = LaborConfigurations.FirstOrDefault(l => l.Id == CurrentConfiguration.Id);
				if(existing != null)
				{
					// The cache holds models, not view models, so the stale entry is removed by Id
					// and a fresh model is appended.
					_allConfigurations.RemoveAll(l => l.Id == CurrentConfiguration.Id);
					_allConfigurations.Add(CurrentConfiguration.ToModel());
					int index = this.LaborConfigurations.IndexOf(existing);
					// Replaces the listed item with the edited clone at the same position.
					this.LaborConfigurations[index] = CurrentConfiguration;
				}
			}
			// Rebuilding creates a new collection instance, which is why JobLaborDefaults must be
			// repointed below. For example, entries named "B" and "A" come out as "A", "B".
			this.LaborConfigurations = new ObservableCollection<LaborRulesetViewModel>(this.LaborConfigurations.OrderBy(l => l.Name));
			if (JobLaborDefaults != null)
				JobLaborDefaults.LaborConfigurationChoices = this.LaborConfigurations;
		}
		catch (Exception ex)
		{
			await _errorLogger.Catch(ex, true);
		}
		finally
		{
			// Runs on every exit from the try, including validation failures and exceptions, so
			// listeners reload even when nothing was saved.
			this._eventAggregator.GetEvent<LaborConfigurationsChangedEvent>().Publish();
			this.IsBusy = false;
		}
	}

	private void RemoveBlankLineItems()
	{
		if (this.CurrentConfiguration != null)
		{
			// Iterates over a snapshot so items can be removed from the live collection during the
			// loop. A label that is null, empty or only whitespace counts as blank.
			foreach (LaborRule item in this.CurrentConfiguration.LineItems.ToList())
			{
				if (string.IsNullOrWhiteSpace(item.Label))
				{
					this.CurrentConfiguration.LineItems.Remove(item);
				}
			}
		}
	}

	/// <summary>
	/// Throws if there is no current configuration. On update, a second validation runs with the
	/// "Update" and "default" rule sets, and its result replaces the first.
	/// </summary>
	private bool ValidateLaborConfigModel(bool update = false)
	{
		if (this.CurrentConfiguration == null)
		{
			throw new InvalidOperationException("Cannot call validate without a current configuration.");
		}
		LaborRuleset model = this.CurrentConfiguration.ToModel();
		LaborRulesetValidator validator = new LaborRulesetValidator();
		var results = validator.Validate(model);
		if (update)
		{
			results = validator.Validate(model, options => {
				options.IncludeRuleSets("Update", "default");
			});
		}
		if (!results.IsValid)
		{
			this.ValidationMessage = results.Errors.First().ErrorMessage;
			return false;
		}
		return true;
	}

	public DelegateCommand CopyCommand => (this._copyCommand
		?? (this._copyCommand = new DelegateCommand(this.CopyCurrent, () => CurrentConfiguration != null && _allConfigurations != null && IsBusy != true)));

	/// <summary>
	/// The copy is a model round trip with the Id cleared, so a later Save creates a new ruleset
	/// instead of overwriting the source. For example, "Standard" becomes "Standard - copy".
	/// </summary>
	private void CopyCurrent()
	{
		if (this.CurrentConfiguration == null)
		{
			return;
		}
		LaborRulesetViewModel laborRulesetViewModel = new LaborRulesetViewModel();
		laborRulesetViewModel.FromModel(CurrentConfiguration.ToModel());
		laborRulesetViewModel.Id = null;
		laborRulesetViewModel.Name += " - copy";
		LaborConfigurations.Add(laborRulesetViewModel);
		SelectedLaborConfiguration = laborRulesetViewModel;
	}

	public DelegateCommand CancelNewCommand => (this._cancelNewCommand ?? (this._cancelNewCommand = new DelegateCommand(this.CancelNew, () => _allConfigurations != null && IsBusy == false)));



	/// <summary>
	/// For an unsaved selection, the entry is only removed from the list. Otherwise the edits are
	/// discarded by re-cloning, and the selection is then cleared; that clear re-runs the copy
	/// logic and leaves CurrentConfiguration null.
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
		catch (Exception ex)
		{
			await _errorLogger.Catch(ex, true);
		}
	}

	public DelegateCommand DeleteCommand => (this._deleteCommand
		?? (this._deleteCommand = new DelegateCommand(this.Delete, () => CurrentConfiguration != null && _allConfigurations != null && IsBusy != true)));


	/// <summary>
	/// Nothing happens unless the user confirms. After the API removal succeeds, the matching entry
	/// is dropped from the displayed list by Id.
	/// </summary>
	private async void Delete()
	{
		if (MessageBox.Show("Deleting is a permenant action. Are you sure?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
		{
			try
			{
				if (this.CurrentConfiguration == null)
				{
					return;
				}
				this.IsBusy = true;
				await _apiClient.LaborRulesets.RemoveAsync(CurrentConfiguration.Id);

				LaborRulesetViewModel existing = this.LaborConfigurations.FirstOrDefault(x => x.Id == this.CurrentConfiguration.Id);
				if (existing != null)
				{
					this.LaborConfigurations.Remove(existing);
				}
			}
			catch (Exception ex)
			{
				await _errorLogger.Catch(ex, true);
			}
			finally
			{
				this.IsBusy = false;
			}
		}
	}

	public Notifier Toaster { get; set; }

	public Notifier QuickToaster { get; set; }

	public Notifier ToasterQuickTip { get; set; }

	public Task LoadAsync()
		=> FetchAndLoadAllLaborConfigurations();

	/// <summary>
	/// Clears old messages and applies an optional "request" parameter's tab index before reloading
	/// everything.
	/// </summary>
	public async void OnNavigatedTo(NavigationContext navigationContext)
	{
		this.ValidationMessage = null;
		this.SavedMessage = null;
		if (navigationContext.Parameters.TryGetValue("request", out LaborConfigurationsNavagationParameters? parameters) && parameters != null)
		{
			this.TabIndex = parameters.TabIndex;
		}
		await this.LoadAsync();
	}

	/// <summary>
	/// A status 204 from the API is treated as "no stored defaults", while any other API error is
	/// rethrown to the caller's handler. Without stored defaults, a fresh settings object seeded
	/// with the fixed values below is used. Either way, the current rulesets list becomes the
	/// defaults' choices.
	/// </summary>
	private async Task LoadDefaultJobLaborConfiguration(string currency, bool isMetric)
	{
		LaborSettings? teg;
		try
		{
			teg = await _apiClient.DefaultLaborSettings.GetByLocaleAsync(currency, isMetric);

		}
		catch (ApiException ex)
		{
			if (ex.StatusCode == 204)
			{
				teg = null;
			}
			else
			{
				throw;
			}
		}

		if (teg == null)
		{
			this.JobLaborDefaults = new JobLaborSettingsViewModel(new LaborSettings
			{
				WeightLimitPerLaborer = 60,
				LaborersWhenUsingMachinery = 4,
				MachineryRequiredAtWeight = 180,
			});
		}
		else
			this.JobLaborDefaults = new JobLaborSettingsViewModel(teg);
		if (this.JobLaborDefaults != null && this._laborConfigurations != null)
		{
			this.JobLaborDefaults.LaborConfigurationChoices = this._laborConfigurations;
		}
	}

	/// <summary>
	/// Wraps only the rulesets matching the requested unit system, sorted by Name, and clears the
	/// selection, which also clears CurrentConfiguration.
	/// </summary>
	private void LoadFramingLaborConfigurationsForImperialOrMetric(bool isMetric)
	{
		if (_allConfigurations == null) return;
		this.LaborConfigurations = new ObservableCollection<LaborRulesetViewModel>(
			this._allConfigurations.Where(x => x.IsMetric == isMetric).Select(x => new LaborRulesetViewModel(x)).OrderBy(l => l.Name)
			);
		this.SelectedLaborConfiguration = null;
	}

	/// <summary>
	/// Returning true lets Prism reuse this instance for every navigation request to the view, so
	/// OnNavigatedTo reloads the data each time.
	/// </summary>
	public bool IsNavigationTarget(NavigationContext navigationContext)
	{
		return true;
	}

	public void OnNavigatedFrom(NavigationContext navigationContext)
	{
	}
}
