/*
 * Backs the job-level labor settings editor: it copies a LaborSettings model into bindable
 * properties, lets the user add or remove per-frame-category rate override rows, and builds a
 * fresh LaborSettings from the current state in ToModel. Every load, add and remove ends with
 * RefreshAvailableOverrides, which lists each LaborRateCategory value that no row uses yet, so
 * RateOverrides and AvailableOverrides stay complementary. Writes to DefaultLaborConfigurationId
 * are locked until LaborConfigurationChoices is assigned. That assignment unlocks this object and
 * every existing override row, and rows added later are unlocked as they are created.
 */
using System.Collections.ObjectModel;
using FendeVio.UI.Common.Extensions;
using FendeVio.Models;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.Specialized;

namespace FendeVio.Modules.Main.UI.Labor
{
    public class JobLaborSettingsViewModel : BindableBase
    {
        /// <summary>
        /// Holds at most one row per LaborRateCategory, because both FromModel and AddOverride skip
        /// a category that already has a row.
        /// </summary>
        public ObservableCollection<FrameCategoryLaborRateViewModel> RateOverrides { get; } = 
            new ObservableCollection<FrameCategoryLaborRateViewModel>();
        
        private DelegateCommand<LaborRateCategory?>? _addOverrideCommand;
        private DelegateCommand<FrameCategoryLaborRateViewModel>? _removeOverrideCommand;

        /// <summary>
        /// The constructor subscribes to this collection, and the LaborConfigurationChoices setter
        /// re-subscribes on replacement, so HasLaborConfigurationChoices is re-raised whenever the
        /// current collection changes.
        /// </summary>
        private ObservableCollection<LaborRulesetViewModel> _laborConfigurationChoices = new();
        private string _id = "";
        private string _datasetId = "";
        /// <summary>
        /// FromModel overwrites this, and both FromModel and ToModel fall back to the same value
        /// when the currency is null.
        /// </summary>
        private string _currency = "USD";
        private bool _canAddOverride;
        private bool _isMetric;
        private double _weightLimitPerLaborer;
        private double _machineryRequiredAtWeight;
        private int _laborersWhenUsingMachinery;
        private decimal _fabLaborRate;
        private decimal _installLaborRate;
        private decimal _glazingLaborRate;
        private decimal _miscLaborRate;
        private string? _defaultLaborConfigurationId;
        /// <summary>
        /// Gates writes to DefaultLaborConfigurationId. It starts false, only
        /// EnableLaborConfigurationSelection sets it true, and nothing resets it.
        /// </summary>
        private bool _laborConfigurationSelectionEnabled;
        
        public JobLaborSettingsViewModel(LaborSettings model)
        {
            // The initial collection is hooked here because the property setter, which normally
            // does the hooking, is never used for it.
            _laborConfigurationChoices.CollectionChanged += OnLaborConfigurationChoicesChanged;
            FromModel(model);
        }

        private void FromModel(LaborSettings model)
        {
            Id = model.Id;
            DatasetId = model.DatasetId;
            Currency = model.Currency ?? "USD";
            IsMetric = model.IsMetric;
            WeightLimitPerLaborer = model.WeightLimitPerLaborer;
            MachineryRequiredAtWeight = model.MachineryRequiredAtWeight;
            LaborersWhenUsingMachinery = model.LaborersWhenUsingMachinery;
            FabLaborRate = model.FabLaborRate;
            InstallLaborRate = model.InstallLaborRate;
            GlazingLaborRate = model.GlazingLaborRate;
            MiscLaborRate = model.MiscLaborRate;
            // This writes the field, not the property, because the property setter drops values
            // until selection is enabled, and selection is never enabled during construction, so
            // the loaded default would be lost.
            _defaultLaborConfigurationId = NormalizeLaborConfigurationId(model.DefaultLaborConfigurationId);
            
            RateOverrides.Clear();
            if (model.RatesByFrameCategory != null)
            {
                foreach (var row in model.RatesByFrameCategory)
                {
                    // When the model has duplicate categories, only the first row for each is
                    // kept, e.g. two entries for one category yield one row built from the first.
                    if (!RateOverrides.Any(r => r.Category == row.Category))
                        RateOverrides.Add(new FrameCategoryLaborRateViewModel(row));
                }
            }

            // Rebuilds the addable categories now that the loaded rows are known.
            RefreshAvailableOverrides();
        }

        public LaborSettings ToModel()
        {
            // Builds a new model on each call. Override rows go through their own ToModel, and the
            // default id is normalized again so an empty string is saved as null.
            return new LaborSettings
            {
                Id = Id,
                DatasetId = DatasetId,

                Currency = Currency ?? "USD",
                IsMetric = IsMetric,

                WeightLimitPerLaborer    = WeightLimitPerLaborer,
                MachineryRequiredAtWeight = MachineryRequiredAtWeight,
                LaborersWhenUsingMachinery= LaborersWhenUsingMachinery,

                FabLaborRate     = FabLaborRate,
                InstallLaborRate = InstallLaborRate,
                GlazingLaborRate = GlazingLaborRate,
                MiscLaborRate    = MiscLaborRate,
                DefaultLaborConfigurationId = NormalizeLaborConfigurationId(DefaultLaborConfigurationId),

                RatesByFrameCategory = RateOverrides.Select(r => r.ToModel()).ToList()
            };
        }
        
        public ObservableCollection<LaborRulesetViewModel> LaborConfigurationChoices
        {
            get => _laborConfigurationChoices;
            set
            {
                // Unhooks the old collection so it no longer raises HasLaborConfigurationChoices
                // on this object.
                if (_laborConfigurationChoices is not null)
                    _laborConfigurationChoices.CollectionChanged -= OnLaborConfigurationChoicesChanged;
                // A null assignment is replaced with an empty collection, so
                // HasLaborConfigurationChoices and the handler never see null.
                _laborConfigurationChoices = value ?? new ObservableCollection<LaborRulesetViewModel>();
                _laborConfigurationChoices.CollectionChanged += OnLaborConfigurationChoicesChanged;
                RaisePropertyChanged(nameof(LaborConfigurationChoices));
                RaisePropertyChanged(nameof(HasLaborConfigurationChoices));
                // Assigning choices, even an empty set, is what unlocks
                // DefaultLaborConfigurationId here and in each existing override row.
                EnableLaborConfigurationSelection();
            }
        }

        public bool HasLaborConfigurationChoices => LaborConfigurationChoices.Count > 0;

        public ObservableCollection<LaborRateCategoryOption> AvailableOverrides { get; } =
            new ObservableCollection<LaborRateCategoryOption>();

        public DelegateCommand<LaborRateCategory?> AddOverrideCommand =>
            _addOverrideCommand ??= new DelegateCommand<LaborRateCategory?>(AddOverride);

        public DelegateCommand<FrameCategoryLaborRateViewModel> RemoveOverrideCommand =>
            _removeOverrideCommand ??= new DelegateCommand<FrameCategoryLaborRateViewModel>(RemoveOverride);

        /// <summary>
        /// Null categories and categories that already have a row are ignored. A new row copies the
        /// job-wide rates and default configuration, e.g. a job FabLaborRate of 45 seeds the row's
        /// fab rate as 45.
        /// </summary>
        private void AddOverride(LaborRateCategory? category)
        {
            if (category == null)
                return;

            if (RateOverrides.Any(r => r.Category == category.Value))
                return;

            var row = new FrameCategoryLaborRateViewModel(new FrameCategoryLaborRates
            {
                Category = category.Value,
                FabLaborRate = FabLaborRate,
                InstallLaborRate = InstallLaborRate,
                GlazingLaborRate = GlazingLaborRate,
                MiscLaborRate = MiscLaborRate,
                DefaultLaborConfigurationId = NormalizeLaborConfigurationId(DefaultLaborConfigurationId)
            });
            // Rows created after selection was enabled must be unlocked one by one, because
            // EnableLaborConfigurationSelection only reaches rows present when it ran.
            if (_laborConfigurationSelectionEnabled)
                row.EnableLaborConfigurationSelection();

            RateOverrides.Add(row);
            RefreshAvailableOverrides();
        }

        /// <summary>
        /// Removing a row frees its category, so the category reappears in AvailableOverrides.
        /// </summary>
        private void RemoveOverride(FrameCategoryLaborRateViewModel row)
        {
            if (row == null)
                return;

            RateOverrides.Remove(row);
            RefreshAvailableOverrides();
        }
        
        /// <summary>
        /// Rebuilds the list from scratch in Enum.GetValues order. With rows for two categories,
        /// every other value is listed. Once all categories have rows, the list is empty and
        /// CanAddOverride becomes false.
        /// </summary>
        private void RefreshAvailableOverrides()
        {
            var used = RateOverrides.Select(r => r.Category).ToHashSet();

            AvailableOverrides.Clear();

            foreach (var cat in Enum.GetValues<LaborRateCategory>())
            {
                if (!used.Contains(cat))
                    AvailableOverrides.Add(new LaborRateCategoryOption(cat));
            }

            CanAddOverride = AvailableOverrides.Count > 0;
        }

        public bool CanAddOverride
        {
            get => _canAddOverride;
            private set => SetProperty(ref _canAddOverride, value);
        }

        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string DatasetId
        {
            get => _datasetId;
            set => SetProperty(ref _datasetId, value);
        }

        public string Currency
        {
            get => _currency;
            set => SetProperty(ref _currency, value);
        }

        public bool IsMetric
        {
            get => _isMetric;
            set => SetProperty(ref _isMetric, value);
        }

        public double WeightLimitPerLaborer
        {
            get => _weightLimitPerLaborer;
            set => SetProperty(ref _weightLimitPerLaborer, value);
        }

        public double MachineryRequiredAtWeight
        {
            get => _machineryRequiredAtWeight;
            set => SetProperty(ref _machineryRequiredAtWeight, value);
        }

        public int LaborersWhenUsingMachinery
        {
            get => _laborersWhenUsingMachinery;
            set => SetProperty(ref _laborersWhenUsingMachinery, value);
        }

        public decimal FabLaborRate
        {
            get => _fabLaborRate;
            set => SetProperty(ref _fabLaborRate, value);
        }

        public decimal InstallLaborRate
        {
            get => _installLaborRate;
            set => SetProperty(ref _installLaborRate, value);
        }

        public decimal GlazingLaborRate
        {
            get => _glazingLaborRate;
            set => SetProperty(ref _glazingLaborRate, value);
        }

        public decimal MiscLaborRate
        {
            get => _miscLaborRate;
            set => SetProperty(ref _miscLaborRate, value);
        }

        public string? DefaultLaborConfigurationId
        {
            get => _defaultLaborConfigurationId;
            set
            {
                // Writes are ignored until EnableLaborConfigurationSelection has run, so a binding
                // that pushes a value before choices exist cannot overwrite the default loaded by
                // FromModel.
                if (!_laborConfigurationSelectionEnabled)
                    return;

                SetProperty(ref _defaultLaborConfigurationId, NormalizeLaborConfigurationId(value));
            }
        }

        private void OnLaborConfigurationChoicesChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(HasLaborConfigurationChoices));
        }

        private void EnableLaborConfigurationSelection()
        {
            _laborConfigurationSelectionEnabled = true;
            // Raising this makes bindings re-read the value that FromModel stored directly in the
            // field while writes were locked.
            RaisePropertyChanged(nameof(DefaultLaborConfigurationId));
            foreach (var rateOverride in RateOverrides)
                rateOverride.EnableLaborConfigurationSelection();
        }

        /// <summary>
        /// Maps null and empty to null, e.g. "" becomes null, while whitespace-only ids are kept
        /// unchanged.
        /// </summary>
        private static string? NormalizeLaborConfigurationId(string? id) =>
            string.IsNullOrEmpty(id) ? null : id;
    }

    /// <summary>
    /// Pairs a LaborRateCategory with display text from the GetDescription extension, computed once
    /// in the constructor, as the item type of AvailableOverrides.
    /// </summary>
    public class LaborRateCategoryOption
    {
        public LaborRateCategoryOption(LaborRateCategory category)
        {
            Category = category;
            DisplayName = category.GetDescription();
        }

        public LaborRateCategory Category { get; }
        public string DisplayName { get; }
    }
}
