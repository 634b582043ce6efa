/*
 * Backs a glass product editing form: FromModel fills a new view model from a GlassProduct, and
 * ToModel builds a GlassProduct back from the current form values. Validation also goes through
 * ToModel, running GlassProductValidator against a freshly built model. A product is described
 * either by plain Panes and thickness values or, when UsingDetailedMakeup is on, by an ordered
 * list of lite, insulating and laminating layer view models from which panes and thicknesses are
 * derived. Changes to that list, to any layer's properties, or to UsingDetailedMakeup raise
 * MakeupChangedEvent. Muntin settings are held as flat nullable properties and become a
 * GlassMuntinSettings only while HasMuntins is true.
 */
using FluentValidation;
using ValvoTec.Controls;
using Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using FendeVio.CommonModels;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Glass
{


    /// <summary>
    /// Form state for one glass product; the two validation overrides at the end check a model
    /// built from this state rather than the view model's own properties.
    /// </summary>
    public class GlassProductFormViewModel : ValidatableObservable
    {
        /// <summary>
        /// One validator per form instance; it receives the output of ToModel, so its rules see
        /// model properties, not these view model properties.
        /// </summary>
        private GlassProductValidator _validator = new GlassProductValidator();

        /// <summary>
        /// Value and label pairs for a pane count picker, covering 1 to 4.
        /// </summary>
        public DropdownItem<int>[] PaneOptions { get; private set; } =
        [
            new(1, "Single"),
            new(2, "Double"),
            new(3, "Triple"),
            new(4, "Quadruple"),
        ];

        public GlassProductFormViewModel()
        {
            Layers = new ObservableCollection<GlassProductLayerViewModel>();
            // Subscribed in the constructor, so every layer added later, including those FromModel
            // adds, has its property changes forwarded.
            Layers.CollectionChanged += OnLayersCollectionChanged;
        }

        private void OnLayersCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                // Detaching removed layers keeps them from raising MakeupChangedEvent after they
                // leave the list.
                foreach (GlassProductLayerViewModel oldItem in e.OldItems)
                    oldItem.PropertyChanged -= OnLayerPropertyChanged;
            }
            if (e.NewItems != null)
            {
                foreach (GlassProductLayerViewModel newItem in e.NewItems)
                    newItem.PropertyChanged += OnLayerPropertyChanged;
            }

            // Only a change notification: the Panes value is not recomputed here, so bound views
            // re-read whatever value was last set.
            RaisePropertyChanged(nameof(Panes));
            OnMakeupChanged();
        }

        private void OnLayerPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on any layer, for example a new Thickness, counts as a makeup
            // change.
            OnMakeupChanged();
        }

        /// <summary>
        /// The null-forgiving initializers leave these strings null until they are set; FromModel
        /// fills them from the model.
        /// </summary>
        public string Id { get => _id; set => SetProperty(ref _id, value); } private string _id = null!;

        public string DatasetId { get => _datasetId; set => SetProperty(ref _datasetId, value); } private string _datasetId = null!;

        public string Description { get => _description; set => SetProperty(ref _description, value); } private string _description = null!;

        public string ShowLabel { get => _showLabel; set => SetProperty(ref _showLabel, value); } private string _showLabel = null!;

        public string Color { get => _color; set => SetProperty(ref _color, value); } private string _color = null!;

        public string GlassTypeId { get => _glassTypeId; set => SetProperty(ref _glassTypeId, value); } private string _glassTypeId = null!;
        public int Panes { get => _panes; set => SetProperty(ref _panes, value); } private int _panes;
        public double Thickness { get => _thickness; set => SetProperty(ref _thickness, value); } private double _thickness;
        /// <summary>
        /// Also announces EstimatedWeightPerSqFt, which is computed from this value; that extra
        /// notification is sent even when the value did not change.
        /// </summary>
        public double TotalMaterialThickness
        {
            get => _totalMaterialThickness;
            set
            {
                SetProperty(ref _totalMaterialThickness, value);
                RaisePropertyChanged(nameof(EstimatedWeightPerSqFt));
            }
        }
        private double _totalMaterialThickness;

        public decimal PricePerSquareMeterOrFoot { get => _pricePerSquareMeterOrFoot; set => SetProperty(ref _pricePerSquareMeterOrFoot, value); } private decimal _pricePerSquareMeterOrFoot;
        public double MinimumBlockArea { get => _minimumBlockArea; set => SetProperty(ref _minimumBlockArea, value); } private double _minimumBlockArea;
        public string Supplier { get => _supplier; set => SetProperty(ref _supplier, value); } private string _supplier = null!;
        public double BlockSize { get => _blockSize; set => SetProperty(ref _blockSize, value); } private double _blockSize;
        public int FillPattern { get => _fillPattern; set => SetProperty(ref _fillPattern, value); } private int _fillPattern;

        /// <summary>
        /// Also announces EstimatedWeightPerSqFt, which switches formula on this flag; the unit
        /// rule set picked during validation follows it as well.
        /// </summary>
        public bool IsMetric
        {
            get => _isMetric;
            set
            {
                SetProperty(ref _isMetric, value);
                RaisePropertyChanged(nameof(EstimatedWeightPerSqFt));
            }
        }
        private bool _isMetric;

        /// <summary>
        /// Nullable; null means no display color, which is the state ClearDisplayColor returns to.
        /// </summary>
        public System.Drawing.Color? DisplayColor { get => _displayColor; set => SetProperty(ref _displayColor, value); } private System.Drawing.Color? _displayColor = null;

        #region Muntins
        private DelegateCommand clearDisplayColor;
        /// <summary>
        /// Built on first access and cached in the field, so bindings get the same command instance
        /// each time.
        /// </summary>
        public DelegateCommand ClearDisplayColor => clearDisplayColor ?? (clearDisplayColor = new DelegateCommand(PerformClearDisplayColor));
        void PerformClearDisplayColor()
        {
            DisplayColor = null;
        }
        public bool HasMuntins { get => _hasMuntins; set => SetProperty(ref _hasMuntins, value); } private bool _hasMuntins = false;
        public int MuntinStyle
        {
            get => _muntinStyle;
            set
            {
                // SetProperty returns true only when the value changed, so the two derived style
                // flags are re-announced only then.
                if (SetProperty(ref _muntinStyle, value))
                {
                    RaisePropertyChanged(nameof(IsEqualMuntinStyle));
                    RaisePropertyChanged(nameof(IsPrairieMuntinStyle));
                }
            }
        }
        /// <summary>
        /// Defaults to Equal, the same style PerformRemoveMuntins resets to.
        /// </summary>
        private int _muntinStyle = (int)GlassMuntinStyle.Equal;
        public bool IsEqualMuntinStyle => MuntinStyle == (int)GlassMuntinStyle.Equal;
        public bool IsPrairieMuntinStyle => MuntinStyle == (int)GlassMuntinStyle.Prairie;
        public double? HorizontalMuntinProfile { get => _horizontalMuntinProfile; set => SetProperty(ref _horizontalMuntinProfile, value); } private double? _horizontalMuntinProfile;
        public double? VerticalMuntinProfile { get => _verticalMuntinProfile; set => SetProperty(ref _verticalMuntinProfile, value); } private double? _verticalMuntinProfile;
        public int? HorizontalMuntinCount { get => _horizontalMuntinCount; set => SetProperty(ref _horizontalMuntinCount, value); } private int? _horizontalMuntinCount;
        public int? VerticalMuntinCount { get => _verticalMuntinCount; set => SetProperty(ref _verticalMuntinCount, value); } private int? _verticalMuntinCount;
        public double? MaxHorizontalMuntinSpacing { get => _maxHorizontalMuntinSpacing; set => SetProperty(ref _maxHorizontalMuntinSpacing, value); } private double? _maxHorizontalMuntinSpacing;
        public double? MaxVerticalMuntinSpacing { get => _maxVerticalMuntinSpacing; set => SetProperty(ref _maxVerticalMuntinSpacing, value); } private double? _maxVerticalMuntinSpacing;
        public double? MinHorizontalMuntinSpacing { get => _minHorizontalMuntinSpacing; set => SetProperty(ref _minHorizontalMuntinSpacing, value); } private double? _minHorizontalMuntinSpacing;
        public double? MinVerticalMuntinSpacing { get => _minVerticalMuntinSpacing; set => SetProperty(ref _minVerticalMuntinSpacing, value); } private double? _minVerticalMuntinSpacing;
        public double? HorizontalMuntinEdgeDistance { get => _horizontalMuntinEdgeDistance; set => SetProperty(ref _horizontalMuntinEdgeDistance, value); } private double? _horizontalMuntinEdgeDistance;
        public double? VerticalMuntinEdgeDistance { get => _verticalMuntinEdgeDistance; set => SetProperty(ref _verticalMuntinEdgeDistance, value); } private double? _verticalMuntinEdgeDistance;
        public double? HorizontalMuntinSpacing { get => _horizontalMuntinSpacing; set => SetProperty(ref _horizontalMuntinSpacing, value); } private double? _horizontalMuntinSpacing;
        public double? VerticalMuntinSpacing { get => _verticalMuntinSpacing; set => SetProperty(ref _verticalMuntinSpacing, value); } private double? _verticalMuntinSpacing;
        /// <summary>
        /// Static so FromModel can apply it to the instance it is building; null settings mean no
        /// muntins and leave every muntin field at its current value, which is null on a new form.
        /// </summary>
        private static void ApplyMuntinsFromModel(GlassProductFormViewModel vm, GlassMuntinSettings? muntins)
        {
            if (muntins is null)
            {
                vm.HasMuntins = false;
                return;
            }
            vm.HasMuntins = true;
            vm.MuntinStyle = (int)muntins.Style;
            vm.HorizontalMuntinProfile = muntins.HorizontalProfile;
            vm.VerticalMuntinProfile = muntins.VerticalProfile;
            vm.HorizontalMuntinCount = muntins.HorizontalCount;
            vm.VerticalMuntinCount = muntins.VerticalCount;
            vm.MaxHorizontalMuntinSpacing = muntins.MaxHorizontalSpacing;
            vm.MaxVerticalMuntinSpacing = muntins.MaxVerticalSpacing;
            vm.MinHorizontalMuntinSpacing = muntins.MinHorizontalSpacing;
            vm.MinVerticalMuntinSpacing = muntins.MinVerticalSpacing;
            vm.HorizontalMuntinEdgeDistance = muntins.HorizontalEdgeDistance;
            vm.VerticalMuntinEdgeDistance = muntins.VerticalEdgeDistance;
            vm.HorizontalMuntinSpacing = muntins.HorizontalSpacing;
            vm.VerticalMuntinSpacing = muntins.VerticalSpacing;
        }

        private GlassMuntinSettings? CreateMuntinsFromForm()
        {
            // Without HasMuntins the model gets no muntin settings at all, even if the fields
            // still hold values.
            if (!HasMuntins)
            {
                return null;
            }
            return new GlassMuntinSettings
            {
                Style = (GlassMuntinStyle)MuntinStyle,
                HorizontalProfile = HorizontalMuntinProfile,
                VerticalProfile = VerticalMuntinProfile,
                HorizontalCount = HorizontalMuntinCount,
                VerticalCount = VerticalMuntinCount,
                MaxHorizontalSpacing = MaxHorizontalMuntinSpacing,
                MaxVerticalSpacing = MaxVerticalMuntinSpacing,
                MinHorizontalSpacing = MinHorizontalMuntinSpacing,
                MinVerticalSpacing = MinVerticalMuntinSpacing,
                HorizontalEdgeDistance = HorizontalMuntinEdgeDistance,
                VerticalEdgeDistance = VerticalMuntinEdgeDistance,
                HorizontalSpacing = HorizontalMuntinSpacing,
                VerticalSpacing = VerticalMuntinSpacing,
            };
        }

        private DelegateCommand? _addMuntinsCommand;
        public DelegateCommand AddMuntinsCommand => _addMuntinsCommand ?? (_addMuntinsCommand = new DelegateCommand(PerformAddMuntins));
        private void PerformAddMuntins()
        {
            // Only sets the flag; the fields keep whatever they held, which is null on a new form
            // or after PerformRemoveMuntins.
            this.HasMuntins = true;
        }

        private DelegateCommand? _removeMuntinsCommand;
        public DelegateCommand RemoveMuntinsCommand => _removeMuntinsCommand ?? (_removeMuntinsCommand = new DelegateCommand(PerformRemoveMuntins));
        private void PerformRemoveMuntins()
        {
            // Clearing every field means a later add starts from a blank set instead of the
            // earlier values.
            this.HasMuntins = false;
            this.MuntinStyle = (int)GlassMuntinStyle.Equal;
            this.HorizontalMuntinProfile = null;
            this.VerticalMuntinProfile = null;
            this.HorizontalMuntinCount = null;
            this.VerticalMuntinCount = null;
            this.MaxHorizontalMuntinSpacing = null;
            this.MaxVerticalMuntinSpacing = null;
            this.MinHorizontalMuntinSpacing = null;
            this.MinVerticalMuntinSpacing = null;
            this.HorizontalMuntinEdgeDistance = null;
            this.VerticalMuntinEdgeDistance = null;
            this.HorizontalMuntinSpacing = null;
            this.VerticalMuntinSpacing = null;
        }

        /// <summary>
        /// Names the properties for which ValidateProperty runs every rule in the chosen rule sets
        /// instead of filtering to the single property.
        /// </summary>
        private static bool IsMuntinFormProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(MuntinStyle):
                case nameof(HasMuntins):
                case nameof(HorizontalMuntinProfile):
                case nameof(HorizontalMuntinSpacing):
                case nameof(VerticalMuntinProfile):
                case nameof(HorizontalMuntinCount):
                case nameof(VerticalMuntinSpacing):
                case nameof(VerticalMuntinCount):
                case nameof(MaxHorizontalMuntinSpacing):
                case nameof(MinHorizontalMuntinSpacing):
                case nameof(VerticalMuntinEdgeDistance):
                case nameof(MaxVerticalMuntinSpacing):
                case nameof(MinVerticalMuntinSpacing):
                case nameof(HorizontalMuntinEdgeDistance):
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        /// <summary>
        /// Fallback used by ToModel when detailed makeup is on and Description is blank.
        /// </summary>
        public string? GeneratedDescription { get => _generatedDescription; set => SetProperty(ref _generatedDescription, value); } private string? _generatedDescription;

        const double LB_PER_SQFT_OF_1_8TH_INCH_GLASS = 1.635;
        const double KG_PER_CUBIC_METER_OF_GLASS = 2500;

        /// <summary>
        /// Imperial scales a 1/8 inch reference weight, so 0.25 gives 0.25 / 0.125 × 1.635 = 3.27;
        /// metric divides by 1000 before multiplying by a per-cubic-meter density, so 6 gives 6 /
        /// 1000 × 2500 = 15.
        /// </summary>
        public double EstimatedWeightPerSqFt => IsMetric ?
            (TotalMaterialThickness / 1000) * KG_PER_CUBIC_METER_OF_GLASS
            : (TotalMaterialThickness / .125) * LB_PER_SQFT_OF_1_8TH_INCH_GLASS;

        /// <summary>
        /// Ordered layer list, created once in the constructor and never replaced; its order is
        /// kept in ToModel's Layers.
        /// </summary>
        public ObservableCollection<GlassProductLayerViewModel> Layers { get; }


        public bool UsingDetailedMakeup
        {
            get => _usingDetailedMakeup;
            set
            {
                // Fires MakeupChangedEvent even when the value is unchanged.
                SetProperty(ref _usingDetailedMakeup, value);
                OnMakeupChanged();
            }
        }
        private bool _usingDetailedMakeup;

        #region Events

        public event EventHandler? MakeupChangedEvent;

        /// <summary>
        /// Fire the <see cref="MakeupChangedEvent"/> event.
        /// </summary>
        private void OnMakeupChanged()
        {
            // The null-conditional invoke makes firing with no subscribers do nothing.
            MakeupChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region conversion methods

        /// <summary>
        /// Copies the model's fields into a new instance, then derives panes and thicknesses from
        /// the layers when there are any; a null or empty layer list selects the plain makeup.
        /// </summary>
        public static GlassProductFormViewModel FromModel(GlassProduct model)
        {
            var vm = new GlassProductFormViewModel();

            // disable validation while setting values - we'll manually validate when loaded.
            vm.ValidatePropertiesWhenSet = false;
            vm.Id = model.Id;
            vm.DatasetId = model.DatasetId;
            vm.Description = model.Description;
            vm.ShowLabel = model.ShowLabel;
            vm.Color = model.Color;
            vm.GlassTypeId = model.GlassTypeId;
            vm.PricePerSquareMeterOrFoot = model.PricePerSquareMeterOrFoot;
            vm.MinimumBlockArea = model.MinimumBlockArea;
            vm.Supplier = model.Supplier;
            vm.FillPattern = (int)model.FillPattern;
            vm.IsMetric = model.IsMetric;
            // True only when the model has at least one layer; the setter fires
            // MakeupChangedEvent, which has no subscribers yet on this new instance.
            vm.UsingDetailedMakeup = model.Layers is not null && model.Layers.Count > 0;
            vm.DisplayColor = model.DisplayColor;
            ApplyMuntinsFromModel(vm, model.Muntins);

            if (vm.UsingDetailedMakeup && model.Layers is not null)
            {

                // Each insulating layer separates two panes, so panes is their count plus one:
                // lite, insulating, lite gives 1 + 1 = 2.
                vm.Panes = model.Layers.OfType<InsulatingLayer>().Count() + 1;
                foreach (var layer in model.Layers)
                {
                    // Layers of any other type are not added to the form, though they still count
                    // in the thickness sum below.
                    if (layer is LiteLayer lite)
                    {
                        vm.Layers.Add(LiteLayerViewModel.FromModel(lite));
                    }
                    else if (layer is InsulatingLayer iu)
                    {
                        vm.Layers.Add(InsulatingLayerViewModel.FromModel(iu));
                    }
                    else if (layer is LaminatingLayer laminate)
                    {
                        vm.Layers.Add(LaminatingLayerViewModel.FromModel(laminate));
                    }
                }
                // Overall thickness sums every layer, while material thickness sums only lites:
                // lites of 3 and 3 around a 12 insulating layer give 18 and 6.
                vm.Thickness = model.Layers.Sum(l => l.Thickness);
                vm.TotalMaterialThickness = model.Layers.OfType<LiteLayer>().Sum(l => l.Thickness);
            }
            else
            {
                // directly set thickness and material thickness values
                vm.Thickness = model.Thickness;
                vm.TotalMaterialThickness = model.TotalMaterialThickness;
                // Plain makeup: Panes comes straight from the model and Layers stays empty.
                vm.Panes = model.Panes;
            }

            // Re-enabled only after every field is set, so the single Validate call checks the
            // finished state rather than half-filled values.
            vm.ValidatePropertiesWhenSet = true;
            vm.Validate();

            return vm;
        }

        /// <summary>
        /// Converts the ViewModel back to a Model object
        /// </summary>
        /// <returns></returns>
        public GlassProduct ToModel()
        {
            if (Layers is null)
                throw new NullReferenceException("Layers is null");

            // if we're using the detailed makeup AND the description is blank (or only whitespace), then use the generated description - otherwise use the given description!
            var description = Description;
            // A Description of only spaces with detailed makeup on is replaced by
            // GeneratedDescription, which may itself be null.
            if (string.IsNullOrWhiteSpace(description) && UsingDetailedMakeup)
            {
                description = GeneratedDescription;
            }

            // Thickness and TotalMaterialThickness here come from the form fields; for detailed
            // makeup they are overwritten just below from the layer view models, using the same
            // sums as FromModel.
            var model = new GlassProduct(description!, GlassTypeId, IsMetric)
            {
                Id = Id,
                DatasetId = DatasetId,
                ShowLabel = ShowLabel,
                Color = Color,
                Thickness = Thickness,
                TotalMaterialThickness = TotalMaterialThickness,
                PricePerSquareMeterOrFoot = PricePerSquareMeterOrFoot,
                MinimumBlockArea = MinimumBlockArea,
                Supplier = Supplier,
                FillPattern = (FillPatterns)FillPattern,
                // make sure layers is set up before panes as setting the layers update the panes value as well.
                Layers = UsingDetailedMakeup ? Layers.Select(l => l.ToModel()).ToList() : null,
                Panes = UsingDetailedMakeup ? Layers.OfType<InsulatingLayerViewModel>().Count() + 1 : Panes,
                DisplayColor = DisplayColor,
                Muntins = CreateMuntinsFromForm()
            };

            // set these values manually so they'll be up to date
            if (UsingDetailedMakeup)
            {
                // Recomputed from the current layer view models, so edits made after loading are
                // reflected, for example a lite changed from 3 to 4.
                model.TotalMaterialThickness = Layers.OfType<LiteLayerViewModel>().Sum(l => l.Thickness);
                model.Thickness = Layers.Sum(l => l.Thickness);
            }

            return model;
        }
        #endregion

        #region validation
        /// <summary>
        /// Rebuilds the whole model with ToModel and validates that, so each check sees every
        /// current field. Muntin properties drop the IncludeProperties filter, so all rules in the
        /// two rule sets run for them.
        /// </summary>
        protected override FluentValidation.Results.ValidationResult ValidateProperty(string propertyName)
        {
            // Picks the unit-specific rule set by name; it runs alongside "default", which in
            // FluentValidation holds the rules defined outside any named rule set.
            string measurementValidation = IsMetric ? "Metric" : "Imperial";
            if (IsMuntinFormProperty(propertyName))
            {
                return _validator.Validate(ToModel(), options => options.IncludeRuleSets("default", measurementValidation));
            }

            return _validator.Validate(ToModel(), opt =>
                {
                    opt.IncludeProperties(propertyName);
                    opt.IncludeRuleSets("default", measurementValidation);
                });
        }

        /// <summary>
        /// Whole-object pass with the same two rule sets and no property filter.
        /// </summary>
        protected override FluentValidation.Results.ValidationResult ValidateObject()
        {
            string measurementValidation = IsMetric ? "Metric" : "Imperial";

            return _validator.Validate(ToModel(), options =>
            {
                options.IncludeRuleSets("default", measurementValidation);
            });
        }

        #endregion

    }

    /// <summary>
    /// Base for one layer in the detailed makeup; the PropertyChanged events raised here are what
    /// the form view model forwards as MakeupChangedEvent.
    /// </summary>
    public abstract class GlassProductLayerViewModel : Prism.Mvvm.BindableBase
    {
        protected GlassProductLayerViewModel(double thickness)
        {
            // Sets the field directly, so constructing a layer raises no change notification.
            _thickness = thickness;
        }

        public double Thickness { get => _thickness; set => SetProperty(ref _thickness, value); } private double _thickness;

        public string? Description { get => _description; set => SetProperty(ref _description, value); } private string? _description;

        /// <summary>
        /// Each subclass returns its matching model layer type, which the form's FromModel later
        /// tells apart by type.
        /// </summary>
        public abstract GlassProductLayer ToModel();
    }

    public class LiteLayerViewModel : GlassProductLayerViewModel
    {
        public LiteLayerViewModel(double thickness) : base(thickness)
        {

        }

        /// <summary>
        /// Copies Thickness and Description from the model layer.
        /// </summary>
        public static LiteLayerViewModel FromModel(LiteLayer model)
        {
            var vm = new LiteLayerViewModel(model.Thickness);
            vm.Description = model.Description;
            return vm;
        }

        public string Color { get => _color; set => SetProperty(ref _color, value); } private string _color = null!;

        public string Strength { get => _strength; set => SetProperty(ref _strength, value); } private string _strength = null!;

        public string Edge { get => _edge; set => SetProperty(ref _edge, value); } private string _edge = null!;

        public string Coating1 { get => _coating1; set => SetProperty(ref _coating1, value); } private string _coating1 = null!;

        public string Coating2 { get => _coating2; set => SetProperty(ref _coating2, value); } private string _coating2 = null!;

        public override GlassProductLayer ToModel()
        {
            // Produces a LiteLayer, the only layer type counted in TotalMaterialThickness.
            var model = new LiteLayer(Thickness);
            model.Description = Description;
            return model;
        }
    }

    public class InsulatingLayerViewModel : GlassProductLayerViewModel
    {
        public InsulatingLayerViewModel(double thickness) : base(thickness)
        {

        }

        public static InsulatingLayerViewModel FromModel(InsulatingLayer model)
        {
            // Thickness goes through the constructor and Description is set afterwards.
            var vm = new InsulatingLayerViewModel(model.Thickness);
            vm.Description = model.Description;
            return vm;
        }

        public string SpacerDescription { get => _spacerDescription; set => SetProperty(ref _spacerDescription, value); } private string _spacerDescription = null!;

        public string Gas { get => _gas; set => SetProperty(ref _gas, value); } private string _gas = null!;

        public string PrimarySeal { get => _primarySeal; set => SetProperty(ref _primarySeal, value); } private string _primarySeal = null!;

        public string SecondarySeal { get => _secondarySeal; set => SetProperty(ref _secondarySeal, value); } private string _secondarySeal = null!;

        public override GlassProductLayer ToModel()
        {
            // Produces an InsulatingLayer, which adds one to the pane count in both conversion
            // directions.
            var model = new InsulatingLayer(Thickness);
            model.Description = Description;
            return model;
        }
    }

    public class LaminatingLayerViewModel : GlassProductLayerViewModel
    {
        public LaminatingLayerViewModel(double thickness) : base(thickness)
        {

        }

        public static LaminatingLayerViewModel FromModel(LaminatingLayer model)
        {
            // Same copying pattern as the other layer types: thickness via the constructor, then
            // Description.
            var vm = new LaminatingLayerViewModel(model.Thickness);
            vm.Description = model.Description;
            return vm;
        }

        public string Type { get => _type; set => SetProperty(ref _type, value); } private string _type = null!;

        public override GlassProductLayer ToModel()
        {
            // Produces a LaminatingLayer, counted in overall Thickness but in neither the pane
            // count nor material thickness.
            var model = new LaminatingLayer(Thickness);
            model.Description = Description;
            return model;
        }
    }
}
