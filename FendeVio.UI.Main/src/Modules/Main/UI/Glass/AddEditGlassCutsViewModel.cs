/*
 * Collects one glass cut (product, elevation, quantity, width and height) for the job held by
 * IAppService and saves it. OnNavigatedTo fills the product and elevation choices from that job
 * and preselects the first product. Save validates the entry with GlassCutValidator. It checks any
 * chosen elevation against the job and marks it dirty, adds the cut to the job's
 * GlassListModifications, then runs ProcessElevations and patches the job through the API. If
 * either call throws, the cut is taken back out of the list before the error is logged and shown;
 * on success the cut is passed back through WindowManager.GoBack.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.ObjectModel;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.Glass
{
    /// <summary>
    /// Cancel and Save both navigate through WindowManager, so it has to be assigned before either
    /// command runs.
    /// </summary>
    public class AddEditGlassCutsViewModel : BindableBase,INavigationAware,IWindowManagerAware
    {
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly IAppService _appService;

        private ObservableCollection<GlassProduct> _jobGlassProducts;
        private List<Elevation> _elevations;
        /// <summary>
        /// Optional: when it stays null, Save skips the elevation lookup and the cut carries a null
        /// elevation id.
        /// </summary>
        private string _elevationId;
        private string _productId;
        /// <summary>
        /// Quantity, Width and Height start at zero and reach GlassCutValidator unchanged; whether
        /// zero is accepted is decided there.
        /// </summary>
        private int _quantity = 0;
        private double _width = 0;
        private double _height = 0;
        private string _errorMessage;
        private bool _isBusy;
        public IWindowManager WindowManager { get; set; }

        public AddEditGlassCutsViewModel(IApiClient apiClient, IErrorLogger errorLogger, IAppService appService)
        {
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _appService = appService;
        }
        public ObservableCollection<GlassProduct> JobGlassProducts
        {
            get => _jobGlassProducts;
            set => SetProperty(ref _jobGlassProducts, value);
        }

        public List<Elevation> Elevations
        {
            get => _elevations;
            set => SetProperty(ref _elevations, value);
        }

        public string ElevationId
        {
            get => _elevationId;
            set => SetProperty(ref _elevationId, value);
        }

        public string ProductId
        {
            get => _productId;
            set => SetProperty(ref _productId, value);
        }

        public int Quantity
        {
            get => _quantity;
            set => SetProperty(ref _quantity, value);
        }

        public double Width
        {
            get => _width;
            set => SetProperty(ref _width, value);
        }

        public double Height
        {
            get => _height;
            set => SetProperty(ref _height, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// Exceptions here, including one from a null Job, are logged rather than thrown, and any
        /// list not yet assigned keeps its previous value.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                IsBusy = true;
                var job = _appService.Job;
                JobGlassProducts = new ObservableCollection<GlassProduct>(job.GlassProducts);
                // Null when the job has no glass products.
                ProductId = JobGlassProducts.FirstOrDefault()?.Id;
                Elevations = job.Elevations;
            }
            catch (Exception e)
            {
                await _errorLogger.Catch(e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        private DelegateCommand _cancelCommand;

        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

        private void Cancel()
        {
            WindowManager.GoBack();
        }
        
        private DelegateCommand _saveCommand;

        public DelegateCommand SaveCommand =>
            _saveCommand ?? (_saveCommand = new DelegateCommand(Save));

        private async void Save()
        {
            try
            {
                IsBusy = true;
                ErrorMessage = null;

                // Validate using FluentValidation
                var glassCut = new GlassCutModification(null, ProductId, ElevationId, Quantity, Width, Height, GlassCutState.Added);
                var validationResult = new GlassCutValidator().Validate(glassCut);
                if (!validationResult.IsValid)
                {
                    // Only the first validation error is shown.
                    ErrorMessage = validationResult.Errors.First().ErrorMessage;
                    return;
                }

                if (ElevationId != null)
                {
                    var elevation = _appService.Job.Elevations.FirstOrDefault(e => e.Id == ElevationId);
                    if (elevation == null)
                    {
                        ErrorMessage = "Valid elevation required.";
                        return;
                    }
                    // Marked dirty only once the elevation is known to exist in the job, and
                    // before the job is processed and sent.
                    elevation.IsDirty = true;
                }

                // Save via API and update elevation
                _appService.Job?.GlassListModifications.Add(glassCut);
                // Removing the cut on failure keeps the local job from holding a modification the
                // server never accepted; the rethrow hands the error to the outer handler.
                try
                {
                    await _appService.ProcessElevations(20);
                    await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                }
                catch
                {
                    _appService.Job?.GlassListModifications.Remove(glassCut);
                    throw;
                }

                WindowManager.GoBack(glassCut);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex);
                // The view stays open and shows the exception's message after it has been logged.
                ErrorMessage = "Unexpected error: " + ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
