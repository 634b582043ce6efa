using FluentValidation;
using MongoDB.Bson;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using FendeVio.CommonModels;
using System.ComponentModel;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Glass;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.Core.Services;
using FendeVio.UI.Main.UI.Glass;

namespace FendeVio.UI.Main.Glass;

/// <summary>
/// Edits one glass product, either in the shared catalog or in the current job, depending on Scope.
/// The mode, units and scope all come from the navigation request.
/// </summary>
public class GlassProductBuilderViewModel : BindableBase, INavigationAware, IWindowManagerAware
{
    private readonly IApiClient _apiClient;
    private readonly IAppService _appService;
    private readonly IErrorLogger _errorLogger;
    private readonly SessionSettings _sessionSettings;
    private readonly IJobOperationsService _jobOperationsService;
    private ObjectScope _scope;
    private DelegateCommand _addInsulatingLayerCommand;
    private DelegateCommand _addLaminatingLayerCommand;
    private DelegateCommand<GlassProductLayerViewModel> _deleteLayerCommand;
    private bool _isMetric;

    /// <summary>
    /// The selectable values for GlassStrength
    /// </summary>
    public string[] GlassStrengths { get; } =
    [
        "Annealed",
        "Heat-Strengthened",
        "Tempered"
    ];


    /// <param name="apiClient">The typed API client (for catalog GlassProducts, product types, GlassTypes).</param>
    /// <param name="appService">The app service.</param>
    /// <param name="errorLogger">The error logger service.</param>
    public GlassProductBuilderViewModel(IApiClient apiClient,
        IAppService appService,
        IErrorLogger errorLogger,
        SessionSettings sessionSettings,
        IJobOperationsService jobOperationsService)
    {
        _apiClient = apiClient;
        _appService = appService;
        _errorLogger = errorLogger;
        _sessionSettings = sessionSettings;
        _jobOperationsService = jobOperationsService;
        GlassFillPatternTypes = EnumExtensions.ToList(typeof(FillPatterns));
        GlassMuntinStyleTypes = EnumExtensions.ToList(typeof(GlassMuntinStyle));
        EdgeTreatments =
        [
            "Flat Ground",
            "Flat Polish",
            "Pencil Ground",
            "Pencil Polish",
            "Seamed"
        ];
    }

    public IWindowManager WindowManager { get; set; } = null!;

    /// <summary>
    /// Op mode only: whether the product is for Catalog or Job scope. Set from navigation request.
    /// </summary>
    public ObjectScope Scope
    {
        get => _scope;
        set
        {
            // CanSaveToGlobalList depends only on Scope, so bindings to it are refreshed only when
            // Scope actually changes.
            if (SetProperty(ref _scope, value))
            {
                RaisePropertyChanged(nameof(CanSaveToGlobalList));
            }
        }
    }

    /// <summary>
    /// Gets whether the control is in Catalog scope.
    /// </summary>
    private bool IsCatalogSystem => Scope == ObjectScope.Catalog;

    /// <summary>
    /// Gets whether the "Save to Global List" button should be enabled.
    /// </summary>
    public bool CanSaveToGlobalList => Scope == ObjectScope.Job;


    /// <summary>
    /// Gets the possible values for GlassFillPatternType as a list of EnumItem objects
    /// </summary>
    public IEnumerable<EnumItem> GlassFillPatternTypes { get; }


    /// <summary>
    /// Gets the possible values for GlassMuntinStyle as a list of EnumItem objects
    /// </summary>
    public IEnumerable<EnumItem> GlassMuntinStyleTypes { get; }

    /// <summary>
    /// The selectable values for EdgeTreatment
    /// </summary>
    public string[] EdgeTreatments { get; private set; }


    /// <summary>AddInsulatingLayer command</summary>
    /// <summary>Add a new insulating layer (and accompanying lite) to the Layers collection if it exists.</summary>
    public DelegateCommand AddInsulatingLayerCommand =>
        _addInsulatingLayerCommand ??= new DelegateCommand(OnAddInsulatingLayer);

    private void OnAddInsulatingLayer()
    {
        // The add commands have no CanExecute. They rely on OnNavigatedTo having assigned
        // GlassProduct before the view can invoke them.
        if (GlassProduct == null)
        {
            throw new NullReferenceException("GlassProduct is null");
        }
        if (GlassProduct.Layers == null)
        {
            throw new NullReferenceException("Layers property is null");
        }
        // Each added spacer is followed by a new lite, so the stack keeps alternating lite,
        // spacer, lite and always ends on a lite. The delete logic depends on this ordering.
        if (IsMetric)
        {
            GlassProduct.Layers.Add(new InsulatingLayerViewModel(13)); // Add a new insulating layer with a default spacing of 13mm
            GlassProduct.Layers.Add(new LiteLayerViewModel(3)); // Add a new lite layer with a default thickness of 3mm
        }
        else
        {
            GlassProduct.Layers.Add(new InsulatingLayerViewModel(.5)); // Add a new insulating layer with a default spacing of 0.5 inches
            GlassProduct.Layers.Add(new LiteLayerViewModel(.125)); // Add a new lite layer with a default thickness of 0.125 inches
        }
    }

    /// <summary>AddLaminatingLayer command</summary>
    /// <summary>Add a new laminating layer (and accompanying lite) to the Layers collection if it exists.</summary>
    public DelegateCommand AddLaminatingLayerCommand =>
        _addLaminatingLayerCommand ??= new DelegateCommand(OnAddLaminatingLayer);

    private void OnAddLaminatingLayer()
    {
        if (GlassProduct == null)
        {
            throw new NullReferenceException("GlassProduct is null");
        }
        if (GlassProduct.Layers == null)
        {
            throw new NullReferenceException("Layers property is null");
        }
        // The imperial lite default here is 0.25, while the insulating path uses 0.125, so the two
        // add commands do not share one default lite thickness.
        if (IsMetric)
        {
            GlassProduct.Layers.Add(new LaminatingLayerViewModel(1)); // Add a new laminating layer with a default thickness of 1mm
            GlassProduct.Layers.Add(new LiteLayerViewModel(3)); // Add a new lite layer with a default thickness of 3mm
        }
        else
        {
            GlassProduct.Layers.Add(new LaminatingLayerViewModel(.06)); // Add a new laminating layer with a default thickness of 0.06 inches
            GlassProduct.Layers.Add(new LiteLayerViewModel(.25)); // Add a new lite layer with a default thickness of 0.25 inches
        }
    }

    /// <summary>DeleteLayerCommand</summary>
    /// <summary>Delete a layer and its accompanying Lite (if any) from the Layers collection</summary>
    /// <remarks>Only the lite layer can be deleted directly; its adjacent insulating or laminating layer is removed with it.</remarks>
    public DelegateCommand<GlassProductLayerViewModel> DeleteLayerCommand =>
        _deleteLayerCommand ??= new DelegateCommand<GlassProductLayerViewModel>(OnDeleteLayer);


    private void OnDeleteLayer(GlassProductLayerViewModel layer)
    {
        // A null parameter or a layer no longer in the collection is ignored silently. A spacer
        // layer throws instead.
        if (layer == null) return;

        if (GlassProduct == null)
        {
            throw new NullReferenceException("GlassProduct is null");
        }
        if (GlassProduct.Layers == null)
        {
            throw new NullReferenceException("Layers property is null");
        }

        var index = GlassProduct.Layers.IndexOf(layer);
        if (index == -1) return;

        // Only LiteLayerViewModel can be deleted
        if (!(layer is LiteLayerViewModel))
        {
            throw new InvalidOperationException($"Cannot delete layer of type {layer.GetType().Name}. Only LiteLayerViewModel can be deleted directly.");
        }

        // Prevent deletion of all layers
        if (GlassProduct.Layers.Count == 1) return;

        // Layers to remove
        var layersToRemove = new List<GlassProductLayerViewModel> { layer };

        // Add the adjacent layer (insulating or laminating) on the next index up or down
        if (index > 0)
        {
            layersToRemove.Add(GlassProduct.Layers[index - 1]);
        }
        else if (index == 0 && GlassProduct.Layers.Count > 1)
        {
            // If it's the first layer, try to remove the next layer
            layersToRemove.Add(GlassProduct.Layers[1]);
        }

        // Remove all identified layers
        foreach (var layerToRemove in layersToRemove)
        {
            GlassProduct.Layers.Remove(layerToRemove);
        }
    }

    /// <summary>IsMetric</summary>
    /// <summary>Gets whether metric units are being used</summary>
    public bool IsMetric
    {
        get => _isMetric;
        set => SetProperty(ref _isMetric, value);
    }

    private GlassProductFormViewModel _glassProduct = null!;
    /// <summary>
    /// Gets the view model form representing the glass product being edited.
    /// </summary>
    public GlassProductFormViewModel GlassProduct
    {
        get => _glassProduct;
        set
        {
            // Unsubscribe from old GlassProduct's property changes
            if (_glassProduct != null)
            {
                _glassProduct.MakeupChangedEvent -= OnGlassProductMakeupChanged;
            }

            // SetProperty runs before the model is rebuilt. As a result, listeners see the new
            // form before GlassProductModel changes.
            SetProperty(ref _glassProduct, value);

            // Subscribe to new GlassProduct's property changes to update GlassProductModel
            if (_glassProduct != null)
            {
                _glassProduct.MakeupChangedEvent += OnGlassProductMakeupChanged;

                // Initialize model on first load so rendering works correctly
                GlassProductModel = _glassProduct.ToModel();
                // The detailed-makeup choice is remembered for the session only while creating.
                // Edits to existing products never change the stored default. This handler is
                // never removed, but it only sends updates to the session settings.
                if (Mode == ModificationMode.Create)
                {
                    _glassProduct.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == nameof(GlassProductFormViewModel.UsingDetailedMakeup)) _sessionSettings.Set("GlassProduct.UseDetailedMakeup", _glassProduct.UsingDetailedMakeup);
                    };
                }
            }
        }
    }

    private GlassProduct? _glassProductModel;
    /// <summary>
    /// Gets the model representation of the glass product being edited.
    /// </summary>
    public GlassProduct? GlassProductModel
    {
        get => _glassProductModel;
        private set => SetProperty(ref _glassProductModel, value);
    }


    private string? _validationMessage;
    public string? ValidationMessage
    {
        get => _validationMessage;
        set => SetProperty(ref _validationMessage, value);
    }

    private ModificationMode _mode;
    /// <summary>
    /// Gets whether the view is in create or edit mode.
    /// </summary>
    public ModificationMode Mode
    {
        get => _mode;
        set => SetProperty(ref _mode, value);
    }


    private List<DropdownItem> _glassTypeList;
    /// <summary>
    /// Gets or sets the list of glass types available for the builder.
    /// Initialized from the predefined glass types plus the glass types returned by the API.
    /// </summary>
    public List<DropdownItem> GlassTypes
    {
        get => _glassTypeList;
        set
        {
            SetProperty(ref _glassTypeList, value);
        }
    }

    /// <summary>
    /// Command to save the glass product.
    /// </summary>
    private DelegateCommand? _saveCommand;
    /// <summary>
    /// Save runs one of four paths: create or update, crossed with catalog or job. Validation
    /// failure sets ValidationMessage and keeps the screen open. Success navigates back with the
    /// saved model.
    /// </summary>
    public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(OnSave));

    /// <summary>
    /// async void: every failure, including the null checks, must be caught here and passed to the
    /// error logger. Otherwise it would escape to the dispatcher.
    /// </summary>
    private async void OnSave()
    {
        try
        {
            if (GlassProduct == null)
            {
                throw new NullReferenceException("GlassProduct is null");
            }

            var model = GlassProduct.ToModel();
            // DatasetId is stamped before validation, so rules in the ruleset can check it.
            model.DatasetId = _appService.DatasetId;
            if (Mode == ModificationMode.Create)
            {
                var createValidator = new GlassProductValidator();
                var createResult = createValidator.Validate(model, options =>
                {
                    // Only the "default" and "Create" rule sets run here. The "Metric" and
                    // "Imperial" sets that the global-list save uses are not included.
                    options.IncludeRuleSets("default", "Create");
                });
                if (!createResult.IsValid)
                {
                    // Only the first failing rule is shown to the user.
                    ValidationMessage = createResult.Errors.First().ErrorMessage;
                    return;
                }

                if (IsCatalogSystem)
                {
                    await _apiClient.GlassProducts.CreateAsync(model);
                }
                else
                {
                    if (_appService.Job == null)
                    {
                        throw new InvalidOperationException("Job must be set to create a glass product in job scope.");
                    }
                    // Job-scoped products get their Id on the client, since they are stored inside
                    // the job rather than created through the catalog endpoint.
                    model.Id = ObjectId.GenerateNewId().ToString();
                    // Create job GlassTypes by copying GlassType from GlassTypes list
                    var glassTypes = GlassTypes?.Select(gt => new FendeVio.Models.GlassType(gt.DisplayText) { Id = (string)gt.Value }).ToList() ?? new List<GlassType>();
                    _jobOperationsService.AddGlassProducts(_appService.Job, new List<GlassProduct> { model }, glassTypes);
                    // Elevations are reprocessed before the job is sent, so the saved job already
                    // reflects the new product.
                    await _appService.ProcessElevations();
                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                }
            }
            else // Update
            {
                var updateValidator = new GlassProductValidator();
                var updateResult = updateValidator.Validate(model, options =>
                {
                    options.IncludeRuleSets("default", "Update");
                });
                if (!updateResult.IsValid)
                {
                    ValidationMessage = updateResult.Errors.First().ErrorMessage;
                    return;
                }

                if (IsCatalogSystem)
                {
                    await _apiClient.GlassProducts.UpdateAsync(model);
                }
                else
                {
                    if (_appService.Job == null)
                    {
                        throw new InvalidOperationException("Job must be set to update a glass product in job scope.");
                    }
                    var existingJobGlassProduct = _appService.Job.GlassProducts.FirstOrDefault(x => x.Id == model.Id);
                    // If no job product has this Id, nothing is written, but the screen still
                    // navigates back with the model.
                    if (existingJobGlassProduct != null)
                    {
                        // Update existing job glass product
                        // Create job GlassTypes by copying GlassType from GlassTypes list
                        var glassTypes = GlassTypes?.Select(gt => new FendeVio.Models.GlassType(gt.DisplayText) { Id = (string)gt.Value }).ToList() ?? new List<GlassType>();
                        _jobOperationsService.UpdateGlassProduct(_appService.Job, model, glassTypes);
                        await _appService.ProcessElevations();
                        await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                    }
                }
            }
            WindowManager.GoBack(model);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    /// <summary>
    /// Command to cancel the operation.
    /// </summary>
    private DelegateCommand? _cancelCommand;
    public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(OnCancel));

    private void OnCancel()
    {
        WindowManager.GoBack();
    }


    private DelegateCommand? _saveToGlobalListCommand;
    /// <summary>
    /// Command to save the glass product to the global catalog list.
    /// Updates an existing catalog glass product if one with the same description exists, otherwise creates a new one.
    /// </summary>
    public DelegateCommand SaveToGlobalListCommand => _saveToGlobalListCommand ?? (_saveToGlobalListCommand = new DelegateCommand(OnSaveToGlobalList));

    private async void OnSaveToGlobalList()
    {
        try
        {
            // This guard repeats CanSaveToGlobalList, because the command has no CanExecute and
            // would otherwise run in catalog scope too.
            if (!CanSaveToGlobalList || GlassProduct == null)
            {
                return;
            }

            var product = GlassProduct.ToModel();
            var existingProducts = await _apiClient.GlassProducts.GetAllAsync();
            var description = product.Description ?? string.Empty;
            // Catalog entries are matched by description using an exact, case-sensitive
            // comparison. A null description is treated the same as an empty one. If several
            // entries match, only the first is updated.
            var existingProduct = existingProducts.FirstOrDefault(g =>
                string.Equals(g.Description ?? string.Empty, description, StringComparison.Ordinal));

            var measurementRuleset = product.IsMetric ? "Metric" : "Imperial";
            // The lifecycle rule set follows the match result. The units rule set is picked from
            // product.IsMetric, not from the screen's IsMetric.
            var catalogLifecycleRuleset = existingProduct != null ? "Update" : "Create";
            product.DatasetId = _appService.DatasetId;
            var validator = new GlassProductValidator();
            var validationResult = validator.Validate(product, options =>
            {
                options.IncludeRuleSets("default", catalogLifecycleRuleset, measurementRuleset);
            });
            if (!validationResult.IsValid)
            {
                ValidationMessage = validationResult.Errors.First().ErrorMessage;
                return;
            }

            ValidationMessage = null;
            if (existingProduct != null)
            {
                // A copy is sent so that overwriting the Id and DatasetId does not alter the job's
                // own product Id.
                var updatedProduct = product.DeepCopy();
                updatedProduct.Id = existingProduct.Id;
                // An updated entry keeps its existing catalog dataset. The current dataset is used
                // only when the entry has none.
                updatedProduct.DatasetId = existingProduct.DatasetId ?? _appService.DatasetId;
                await _apiClient.GlassProducts.UpdateAsync(updatedProduct);
                MessageBox.Show("Glass product updated in global list successfully", "Global List Updated");
            }
            else
            {
                var newProduct = product.DeepCopy();
                newProduct.Id = ObjectId.GenerateNewId().ToString();
                newProduct.DatasetId = _appService.DatasetId;
                await _apiClient.GlassProducts.CreateAsync(newProduct);
                MessageBox.Show("Glass product created in global list successfully", "Global List Updated");
            }
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex);
        }
    }

    /// <summary>
    /// Called to determine if this view model instance is a suitable navigation target.
    /// </summary>
    /// <param name="navigationContext">The navigation context.</param>
    /// <returns>True if this instance accepts the navigation request.</returns>
    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    /// <summary>
    /// Sets the glass product for editing or creation.
    /// </summary>
    /// <param name="navigationContext">The navigation context.</param>
    public async void OnNavigatedTo(NavigationContext navigationContext)
    {
        // OnNavigatedTo is async void, so the exceptions thrown here reach the dispatcher rather
        // than a caller.
        if (!navigationContext.Parameters.ContainsKey("request"))
        {
            throw new ArgumentException("Missing navigation request parameter");
        }

        var request = (AddGlassNavigationRequest)navigationContext.Parameters["request"];
        Mode = request.Mode;
        IsMetric = request.IsMetric;
        Scope = request.Scope;

        if (Scope == ObjectScope.Job)
        {
            if (_appService.Job == null)
            {
                throw new InvalidOperationException("Cannot navigate to GlassProductBuilderViewModel while the current Job is null.");
            }
        }

        // Both branches load the same predefined list, so request.GlassTypes has no effect on the
        // result.
        if (request.GlassTypes == null || request.GlassTypes.Count == 0)
        {
            GlassTypes = DropdownItem.GetPredefinedGlassTypes().ToList();
        }
        else
        {
            GlassTypes = DropdownItem.GetPredefinedGlassTypes().ToList();
        }

        var _globalGlassTypes = await _apiClient.GlassTypes.GetAllAsync();

        // Catalog glass types are appended after the predefined ones. A new list is assigned, so
        // bindings to GlassTypes are told of these items.
        GlassTypes = GlassTypes.Concat(_globalGlassTypes.Select(gt => new DropdownItem(gt.Id, gt.GlassTypeName))).ToList();

        if (Mode == ModificationMode.Create)
        {
            var glassProduct = new GlassProductFormViewModel();
            // A new product starts with one 0.25 lite and no spacer, even when IsMetric is true.
            glassProduct.Layers.Add(new LiteLayerViewModel(.25));
            glassProduct.Panes = 1;
            var usingMakeup = _sessionSettings.Get("GlassProduct.UseDetailedMakeup", false);
            glassProduct.UsingDetailedMakeup = usingMakeup;
            // Mode is already set at this point, so the GlassProduct setter sees Create and
            // attaches the session-settings handler.
            GlassProduct = glassProduct;
        }
        else if (Mode == ModificationMode.Edit)
        {
            FendeVio.Models.GlassProduct? glassProductModel = null;

            if (Scope == ObjectScope.Job)
            {
                if (request.GlassProductId == null)
                {
                    throw new ArgumentException("GlassProductId is required for Edit mode in Job scope.");
                }
                // A job product is found by Id inside the current job. A catalog edit uses the
                // object carried in the request as-is.
                glassProductModel = _appService.Job?.GlassProducts?.FirstOrDefault(gp => gp.Id == request.GlassProductId);
                if (glassProductModel == null)
                {
                    throw new ArgumentException($"Glass product with ID '{request.GlassProductId}' not found in job.");
                }
            }
            else
            {
                if (request.GlassProduct == null)
                {
                    throw new ArgumentException("GlassProduct is required for Edit mode in Catalog scope.");
                }
                glassProductModel = request.GlassProduct;
            }

            var viewModel = GlassProductFormViewModel.FromModel(glassProductModel);

            // Generate description if needed
            if (viewModel.UsingDetailedMakeup)
            {
                // The description is only generated up front for detailed makeup. After that,
                // makeup changes regenerate it.
                viewModel.GeneratedDescription = GenerateGlassProductDescription(glassProductModel);
            }

            // The 'Delete Layer' button is only enabled when there are more than 1 layers
            // So we always have to have at least one layer even if the glass product has none
            if (viewModel.Layers.Count == 0)
            {
                // An empty stack is given one 0.375 lite so the layer editor has a row to work
                // with.
                viewModel.Layers.Add(new LiteLayerViewModel(.375));
            }

            GlassProduct = viewModel;
        }
        else
        {
            throw new ArgumentException("Invalid mode.");
        }
    }

    /// <summary>
    /// Handles the MakeupChangedEvent from GlassProductViewModel.
    /// Updates GlassProductModel when makeup is changed.
    /// </summary>
    private void OnGlassProductMakeupChanged(object? sender, EventArgs e)
    {
        // This event is raised by the current form, so GlassProduct being null here would mean a
        // handler was left attached.
        if (GlassProduct == null)
        {
            throw new NullReferenceException("GlassProduct is null");
        }

        // Update the model when makeup changes
        GlassProductModel = GlassProduct.ToModel();

        // Automatically regenerate description when makeup changes
        // This keeps GeneratedDescription in sync with the makeup structure
        if (GlassProductModel.Layers != null)
        {
            GlassProduct.GeneratedDescription = GenerateGlassProductDescription(GlassProductModel);
        }
    }

    /// <summary>
    /// Generates a glass product description from the GlassProduct's layer structure.
    /// </summary>
    /// <param name="product">The glass product model.</param>
    /// <returns>A formatted description string with newlines.</returns>
    private string GenerateGlassProductDescription(GlassProduct product)
    {
        // The separator is decided by each spacer rather than by the lite. A lite's text is
        // appended as-is. Example: lite, insulating, lite gives "A\r\nI\r\nB". Lite, laminating,
        // lite gives "A, M, B", or "A, , B" when M is empty.
        var description = new StringBuilder();

        for (int i = 0; i < product.Layers.Count; i++)
        {
            var layer = product.Layers[i];
            if (layer is InsulatingLayer)
            {
                // Insulating layers are separated by newlines
                description.Append("\r\n");
                // The units come from the screen's IsMetric, not from the product model's own
                // IsMetric.
                description.Append(GlassProductLayerDescriptionGenerator.DescribeLayer(layer, IsMetric, "Fractional"));
                description.Append("\r\n");
            }
            else if (layer is LaminatingLayer)
            {
                // Laminating layers are embedded within lite layers, separated by commas
                var laminatingDesc = GlassProductLayerDescriptionGenerator.DescribeLayer(layer, IsMetric, "Fractional");
                if (!string.IsNullOrEmpty(laminatingDesc))
                {
                    description.Append(", ");
                    description.Append(laminatingDesc);
                }
                description.Append(", ");
            }
            else
            {
                // LiteLayer
                description.Append(GlassProductLayerDescriptionGenerator.DescribeLayer(layer, IsMetric, "Fractional"));
            }
        }

        return description.ToString();
    }
}
