/*
 * Drives the dialog for creating or editing one glass product. OnNavigatedTo reads an
 * AddGlassNavigationRequest and builds the glass type dropdown from predefined entries followed by
 * types fetched from the API. It fills the panes choices and wraps either a new product or the
 * supplied one in a GlassProductWrapper. Save is enabled only while a wrapper exists and reports
 * no errors, and it is re-queried whenever the wrapper is replaced or its HasErrors changes.
 * Saving either creates the product through the API or updates it, first copying its price per
 * square foot onto matching elevations of the open job, then navigates back with the model.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System.Collections.ObjectModel;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Glass
{
    public class AddGlassProductViewModel : FractionViewModel, IWindowManagerAware, INavigationAware
    {
        private readonly IApiClient _apiClient;
        private readonly IAppService _appService;
        private readonly IErrorLogger _errorLogger;
        private bool _isBusy;
        private string _busyMessage;

        /// <summary>
        /// False while loading; the finally block in OnNavigatedTo sets it back to true even when
        /// loading failed.
        /// </summary>
        private bool _enabledSaving = false;
        private ModificationMode _mode;
        public IWindowManager WindowManager { get; set; }
        public string Title { get; set; } = "Glass Product Details";

        private List<DropdownItem> _glassTypeList;
        private List<DropdownItem> _laborCodeList;

        private GlassProductWrapper _glass;
        private string _glassCategory;
        private string _blockSize;
        private bool _isMetric;

        public ObservableCollection<EnumItem> PanesTypes { get; } = new ObservableCollection<EnumItem>();

        public AddGlassProductViewModel(IEventAggregator eventAggregator, ILocalUserSettingsService localUserSettingsService, 
            IApiClient apiClient, IAppService appService, IErrorLogger errorLogger): base(localUserSettingsService, eventAggregator)
        {
            _apiClient = apiClient;
            _appService = appService;
            _errorLogger = errorLogger;
            // ObservesProperty re-checks CanSaveCommandExecute whenever Glass is replaced; changes
            // inside the current wrapper are covered by the HasErrors handler added in
            // OnNavigatedTo.
            SaveCommand = new DelegateCommand(SaveCommandExecute, CanSaveCommandExecute).ObservesProperty(() => Glass);
            CancelCommand = new DelegateCommand(CancelCommandExecute);
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public string BusyMessage
        {
            get { return _busyMessage; }
            set { SetProperty(ref _busyMessage, value); }
        }

        public bool EnabledSaving
        {
            get { return _enabledSaving; }
            set { SetProperty(ref _enabledSaving, value); }
        }

        public ModificationMode Mode
        {
            get { return _mode; }
            set { SetProperty(ref _mode, value); }
        }       

        public List<DropdownItem> GlassTypeList 
        { 
            get => _glassTypeList;
            set => SetProperty(ref _glassTypeList, value);
        }

        public List<DropdownItem> LaborCodeList 
        { 
            get => _laborCodeList; 
            set => SetProperty(ref _laborCodeList, value);
        }

        public GlassProductWrapper Glass 
        { 
            get => _glass;
            set => SetProperty(ref _glass, value);
        }

        public string GlassCategory 
        { 
            get => _glassCategory;
            set => SetProperty(ref _glassCategory, value);
        }

        public string BlockSize 
        { 
            get => _blockSize; 
            set => SetProperty(ref _blockSize, value);
        }

        public bool IsMetric 
        { 
            get => _isMetric;
            set => SetProperty(ref _isMetric, value);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        /// <summary>
        /// Any exception, such as a missing or wrongly typed request parameter, is logged and the
        /// view stays open with whatever was set before it.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            BusyMessage = "Loading...";
            IsBusy = true;
            EnabledSaving = false;

            Title = "Add Glass";

            try
            {
                // The caller must pass an AddGlassNavigationRequest under the key request;
                // anything else makes this cast throw.
                var request = (AddGlassNavigationRequest)navigationContext.Parameters["request"];
                Mode = request.Mode;
                IsMetric = request.IsMetric;

                // glass types
                if (request.GlassTypes == null || request.GlassTypes.Count() == 0)
                {
                    GlassTypeList = DropdownItem.GetPredefinedGlassTypes().ToList();
                }
                else
                {
                    GlassTypeList = DropdownItem.GetPredefinedGlassTypes().ToList();
                }

                // Types from the API are appended after the predefined entries, so the predefined
                // ones always come first. A new list is assigned so bindings are told of them.
                var glassTypes = await _apiClient.GlassTypes.GetAllAsync();
                // Each API type becomes a DropdownItem of its Id and GlassTypeName.
                GlassTypeList = GlassTypeList.Concat(glassTypes.Select(item => new DropdownItem(item.Id, item.GlassTypeName))).ToList();

                // Cleared before refilling because IsNavigationTarget returns true, so a reused
                // instance would otherwise collect duplicate panes entries.
                PanesTypes.Clear();
                foreach (var enumItem in typeof(Panes).ToList())
                {
                    PanesTypes.Add(enumItem);
                }
                
                if (Mode == ModificationMode.Create)
                {
                    Title = "Create Glass Product";

                    // A new product starts from a null first argument, "Annealed" and the
                    // request's IsMetric, with PanesName set to Double.
                    Glass = new GlassProductWrapper(new GlassProduct(null, "Annealed", IsMetric))
                    { 
                        PanesName = Panes.Double.ToString()
                    };
                    // Errors are cleared so a blank form does not open already flagged; Edit
                    // instead validates at once, so existing problems show and Save starts
                    // disabled.
                    Glass.ClearErrors();
                }
                else if (Mode == ModificationMode.Edit)
                {
                    if (request.GlassProduct == null)
                    {
                        throw new ArgumentException("GlassProduct is required for Edit mode.");
                    }
                    Title = "Edit Glass Product";
                    Glass = new GlassProductWrapper(request.GlassProduct);
                    Glass.Validate(); // Initial validation
                }
                else
                {
                    throw new ArgumentException("Invalid mode.");
                }

                // Re-queries Save once for the new wrapper's current error state.
                SaveCommand.RaiseCanExecuteChanged();
                // Later edits flip HasErrors on the wrapper, and each flip re-queries Save so the
                // button follows validation as the user types.
                Glass.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(Glass.HasErrors))
                    {
                        SaveCommand.RaiseCanExecuteChanged();
                    }
                };
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e);
            }
            finally
            {
                // Runs after success or failure, so the busy overlay clears either way.
                IsBusy = false;
                EnabledSaving = true;
            }
        }

        public DelegateCommand SaveCommand { get; set; }

        /// <summary>
        /// False while there is no wrapper, for example before navigation completes or after it
        /// failed early.
        /// </summary>
        public bool CanSaveCommandExecute()
        {
            return Glass != null && !Glass.HasErrors;
        }

        /// <summary>
        /// Order is validate, then create or update through the API, then navigate back with the
        /// model; a failed validation or an exception leaves the dialog open, and IsBusy is cleared
        /// in finally on every path.
        /// </summary>
        public async void SaveCommandExecute()
        {
            if (Glass == null)
            {
                return;
            }

            BusyMessage = "Saving...";
            IsBusy = true;

            try
            {
                if(!Glass.Validate())
                {
                    return;
                }

                if (Mode == ModificationMode.Create)
                {
                    // The new product is tied to the app's current dataset before creation.
                    Glass.Model.DatasetId = _appService.DatasetId;
                    var result = await _apiClient.GlassProducts.CreateAsync(Glass.Model);
                    // When the API returns a product, Glass is rewrapped around it so GoBack hands
                    // the caller the server's copy; a null result sends back the locally built
                    // model instead.
                    if (result != null)
                    {
                        if (result != null)
                            Glass = new GlassProductWrapper(result);
                    }
                }
                else
                {
                    // With no open job only the API update runs.
                    if (_appService.Job != null)
                    {
                        // On edit, the product's price is copied to the elevations of the open
                        // job whose glass commands use this product.
                        foreach (var elevation in _appService.Job.Elevations.Where(e =>
                            e.Commands.OfType<GlassCommand>().Any(gc => gc.GlassId == Glass.Model.Id)))
                        {
                            // Elevations match when any of their GlassCommands has this product's
                            // Id as GlassId; an elevation with several matching commands is still
                            // set only once.
                            elevation.GlassPricePerSquareFoot = Glass.PricePerSquareFoot;
                        }
                    }
                    await _apiClient.GlassProducts.UpdateAsync(Glass.Model);
                }
                

                // Create and Edit both return the model to the caller; on an exception this line
                // is skipped and the dialog stays open.
                WindowManager.GoBack(Glass.Model);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Navigates back without a result, unlike Save.
        /// </summary>
        public void CancelCommandExecute()
        {
            WindowManager.GoBack();
        }
     
    }

    /// <summary>
    /// Immutable bundle of what the glass product dialog needs, passed as the request navigation
    /// parameter; all values are fixed at construction.
    /// </summary>
    public class AddGlassNavigationRequest
    {
        public ModificationMode Mode { get; }
        public GlassProduct GlassProduct { get; }
        public string GlassProductId { get; }
        public List<DropdownItem> GlassTypes { get; }
        public bool IsMetric { get; }
        public ObjectScope Scope { get; }

        /// <summary>
        /// Leaves GlassProduct null, so a request built this way fails the Edit check in
        /// OnNavigatedTo.
        /// </summary>
        public AddGlassNavigationRequest(ModificationMode mode, List<DropdownItem> glassTypes, bool isMetric)
            : this(mode, glassTypes, isMetric, ObjectScope.Job, null, null)
        {
        }

        /// <summary>
        /// Supplies the product that Edit mode requires.
        /// </summary>
        public AddGlassNavigationRequest(ModificationMode mode, List<DropdownItem> glassTypes, bool isMetric, GlassProduct glassProduct)
            : this(mode, glassTypes, isMetric, ObjectScope.Job, glassProduct, null)
        {
        }

        /// <summary>
        /// Scope defaults to Job in the shorter overloads; GlassProductId is set only through
        /// this constructor.
        /// </summary>
        public AddGlassNavigationRequest(ModificationMode mode, List<DropdownItem> glassTypes, bool isMetric,
            ObjectScope scope, GlassProduct? glassProduct = null, string? glassProductId = null)
        {
            Mode = mode;
            GlassProduct = glassProduct;
            GlassProductId = glassProductId;
            GlassTypes = glassTypes;
            IsMetric = isMetric;
            Scope    = scope;
        }
    }
}
