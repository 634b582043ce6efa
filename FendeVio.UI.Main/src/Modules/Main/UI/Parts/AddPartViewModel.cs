/*
 * Drives a form that creates, copies or edits a vendor part, either in the catalog or inside the
 * current job. OnNavigatedTo reads a PartDetailsNavigationRequest and loads the vendor, part
 * types, the part itself, finishes, per-finish prices and the thumbnail. Thumbnail uploads and
 * removals made in the form are only staged in fields, and Save carries them out next to the
 * create or update call. Catalog saves go through the API. Job saves change the job cache,
 * reprocess elevations and patch the job. Successful saves publish events and navigate back with
 * the saved part.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Prism.Events;
using FluentValidation;
using CalvaVex.MVVM;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Api.Models;
using FendeVio.CommonModels;
using FendeVio.Core.Fabrication;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Theming;
using FendeVio.Core.Processing;
using FendeVio.Data;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Data.Services.ApiErrors;
using FendeVio.LocalCache;
using FendeVio.Models;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Finishes;
using FendeVio.UI.Common.Helpers;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;

namespace FendeVio.Modules.Main.UI.Parts
{
    /// <summary>
    /// Acts as the navigation target for the part editor. It needs WindowManager set before
    /// OnNavigatedTo runs, and it reuses one instance across navigations, so every load resets its
    /// own state first.
    /// </summary>
    public class AddPartViewModel : BindableBase, IWindowManagerAware, INavigationAware, IViewWithAsyncDataLoad
    {
        private readonly IMessageDialog _messageDialog;
        private readonly IAppService _appService;
        private readonly IJobOperationsService _jobOperationsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;
        private readonly IDataCacheClient _dataCacheClient;
        private readonly IThumbnailRequestCoordinator _thumbnailCoordinator;
        private readonly IStoredResourceFileCache _storedResourceFileCache;
        private readonly IThemeManager _themeManager;
        private readonly IFileService _fileService;

        /// <summary>
        /// Raw image bytes behind PartThumbnailImage, kept so a theme change can rebuild the image.
        /// They hold either the downloaded thumbnail or a newly picked one.
        /// </summary>
        private byte[] _thumbnailBytes;
        /// <summary>
        /// Image bytes picked in the form but not uploaded yet. Save uploads them, and they are
        /// cleared only when that upload succeeds.
        /// </summary>
        private byte[] _pendingThumbnailBytes;
        /// <summary>
        /// Stored thumbnail name that RemoveThumbnail marks for deletion in Edit mode. Save deletes
        /// it before any pending upload runs.
        /// </summary>
        private FendeVioResourceName _thumbnailWrnToDeleteOnSave;

        public AddPartViewModel(
            IWindowNavigationService navigationService,
            IMessageDialog messageDialog,
            IAppService appService,
            IJobOperationsService jobOperationsService,
            IEventAggregator eventAggregator,
            IMapper mapper,
            IApiClient apiClient,
            IErrorLogger errorLogger,
            IDataCacheClient dataCacheClient,
            IThumbnailRequestCoordinator thumbnailCoordinator,
            IStoredResourceFileCache storedResourceFileCache,
            IThemeManager themeManager,
            IFileService fileService)
        {
            _messageDialog = messageDialog;
            _appService = appService;
            _jobOperationsService = jobOperationsService;
            _eventAggregator = eventAggregator;
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            _dataCacheClient = dataCacheClient;
            _thumbnailCoordinator = thumbnailCoordinator;
            _storedResourceFileCache = storedResourceFileCache;
            _themeManager = themeManager;
            _fileService = fileService;

            Title = "Add Part";
        }

        /// <summary>
        /// Fixed choices for the Handling dropdown, each pairing a PartHandling value with its
        /// label.
        /// </summary>
        public List<DropdownItem> Handlings { get; } = new List<DropdownItem>
        {
            new DropdownItem(PartHandling.Count, "Count"),
            new DropdownItem(PartHandling.Measure, "Measure (Not optimized)"),
            new DropdownItem(PartHandling.Optimize, "Measure (Optimized)")
        };

        public event EventHandler<EventArgs> DataLoaded;

        public IWindowManager WindowManager { get; set; }
        public string Title { get; set; }
        public string VendorId { get; set; }
        /// <summary>
        /// Part number the part had when it was loaded for editing, or null in Create mode. Save
        /// refuses any model whose part number differs from it.
        /// </summary>
        private string OriginalPartNumber { get; set; }

        private bool IsCatalogSystem => Scope == ObjectScope.Catalog;

        /// <summary>
        /// The two derived flags read Vendor, so the setter raises them itself to keep bindings
        /// current.
        /// </summary>
        public Vendor Vendor
        {
            get => _vendor;
            set
            {
                SetProperty(ref _vendor, value);
                RaisePropertyChanged(nameof(VendorHasAltPartNumbers));
                RaisePropertyChanged(nameof(VendorIsMetric));
            }
        }
        private Vendor _vendor;

        public bool VendorIsMetric => Vendor?.IsMetric ?? false;

        public bool VendorHasAltPartNumbers => Vendor?.HasAlternatePartNumbers ?? false;

        public ObjectScope Scope
        {
            get => _scope;
            set => SetProperty(ref _scope, value);
        }
        private ObjectScope _scope;

        public ModificationMode Mode
        {
            get => _Mode;
            set => SetProperty(ref _Mode, value);
        }
        private ModificationMode _Mode;

        public bool IsInCreateMode => Mode == ModificationMode.Create;

        public PartFormViewModel Part
        {
            get => _Part;
            set => SetProperty(ref _Part, value);
        }
        private PartFormViewModel _Part;

        public ObservableCollection<Finish> FinishesList
        {
            get => _FinishesList;
            set => SetProperty(ref _FinishesList, value);
        }
        private ObservableCollection<Finish> _FinishesList;

        public ObservableCollection<PriceViewModel> Prices
        {
            get => _Prices;
            set => SetProperty(ref _Prices, value);
        }
        public ObservableCollection<PriceViewModel> _Prices;

        public ObservableCollection<DropdownItem> PartTypeList
        {
            get => _PartTypeList;
            set => SetProperty(ref _PartTypeList, value);
        }
        private ObservableCollection<DropdownItem> _PartTypeList;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
        private bool _isBusy;

        public string BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }
        private string _busyMessage;

        /// <summary>
        /// Held false while OnNavigatedTo loads and set true only after loading completes.
        /// </summary>
        public bool EnabledSaving
        {
            get => _enabledSaving;
            set => SetProperty(ref _enabledSaving, value);
        }
        private bool _enabledSaving = true;

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }
        private bool _isLoading = true;

        public string ValidationMessage
        {
            get => _validationMessage;
            set => SetProperty(ref _validationMessage, value);
        }
        private string _validationMessage;

        /// <summary>
        /// The setter is private, so only load, pick and remove code change the image. Both button
        /// flags and the three thumbnail commands depend on it but observe only IsBusy, so a change
        /// here re-raises them by hand.
        /// </summary>
        public BitmapImage PartThumbnailImage
        {
            get => _partThumbnailImage;
            private set
            {
                if (SetProperty(ref _partThumbnailImage, value))
                {
                    RaisePropertyChanged(nameof(ShowUploadThumbnailButton));
                    RaisePropertyChanged(nameof(ShowRemoveThumbnailButton));
                    UploadThumbnailCommand.RaiseCanExecuteChanged();
                    PasteThumbnailCommand.RaiseCanExecuteChanged();
                    RemoveThumbnailCommand.RaiseCanExecuteChanged();
                }
            }
        }
        private BitmapImage _partThumbnailImage;

        /// <summary>
        /// The thumbnail is shown only for parts without engineering detail. A part with
        /// engineering detail gets neither button.
        /// </summary>
        public bool ShowUploadThumbnailButton => !HasEngineeringDetail && PartThumbnailImage == null;

        public bool ShowRemoveThumbnailButton => !HasEngineeringDetail && PartThumbnailImage != null;

        public Transform FabricationOrientationThumbnailRenderTransform
        {
            get => _fabricationOrientationThumbnailRenderTransform;
            private set => SetProperty(ref _fabricationOrientationThumbnailRenderTransform, value);
        }
        private Transform _fabricationOrientationThumbnailRenderTransform;

        /// <summary>
        /// Computed from Part, whose setter does not raise this name, so loading raises it
        /// explicitly after Part is replaced.
        /// </summary>
        public bool HasEngineeringDetail => Part?.EngineeringDetail != null;

        /// <summary>
        /// Detaches the theme handler so a view model left behind no longer rebuilds thumbnails.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext context)
        {
            _themeManager.ThemeChanged -= ThemeManager_ThemeChanged;
        }

        /// <summary>
        /// Returning true lets the region reuse this instance for every request, which is why
        /// OnNavigatedTo clears all thumbnail state before loading.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext context)
        {
            return true;
        }

        /// <summary>
        /// Runs as async void, so failures inside the inner try are shown in a dialog and the
        /// window navigates back. The outer finally always clears IsBusy, even on an early return
        /// such as a part that is not found.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext context)
        {
            // This check sits outside the try, so a missing WindowManager is thrown to the caller
            // instead of being shown in a dialog.
            if (WindowManager == null)
                throw new InvalidOperationException("OnNavigatedTo was called without first setting WindowManager.");

            try
            {
                try
                {
                    BusyMessage = "Loading...";
                    IsBusy = true;
                    EnabledSaving = false;
                    // Clears any image, pending bytes and staged deletion left over from an
                    // earlier navigation of this reused instance.
                    PartThumbnailImage = null;
                    _thumbnailBytes = null;
                    _pendingThumbnailBytes = null;
                    _thumbnailWrnToDeleteOnSave = null;

                    // Removes the handler before adding it, so repeated navigations without
                    // OnNavigatedFrom still leave exactly one subscription.
                    _themeManager.ThemeChanged -= ThemeManager_ThemeChanged;
                    _themeManager.ThemeChanged += ThemeManager_ThemeChanged;

                    // A missing or wrongly typed parameter throws here and ends up in the catch
                    // below, which shows the message and navigates back.
                    var request = (PartDetailsNavigationRequest)context.Parameters["request"];

                    Mode = request.Mode;
                    VendorId = request.VendorId;

                    // The request's master-system flag selects the catalog. Otherwise the part
                    // belongs to the current job, and later branches rely on the job being
                    // present.
                    Scope = request.IsMasterSystem
                        ? ObjectScope.Catalog
                        : ObjectScope.Job;

                    if (_appService.DatasetId == null)
                        throw new InvalidOperationException("DatasetId must be set.");

                    if (Scope == ObjectScope.Job && _appService.Job == null)
                        throw new InvalidOperationException("Cannot navigate to AddPartViewModel while the current Job is null.");

                    // Reuses the job's vendor when the ids match, which saves an API call.
                    // Otherwise, including when no job is set, the vendor is fetched by id.
                    if (_appService.Job?.Vendor?.Id == VendorId)
                        Vendor = _appService.Job.Vendor;
                    else
                        Vendor = await _apiClient.Vendors.GetByIdAsync(VendorId);

                    // A caller may supply its own part-type list. A null or empty list falls back
                    // to the standard and dataset types from the API.
                    if (request.PartTypes == null || request.PartTypes.Count() == 0)
                    {
                        var partTypes = await _apiClient.PartTypes.GetStandardAndDatasetPartTypesAsync();
                        PartTypeList = new ObservableCollection<DropdownItem>(
                            partTypes.Select(pt => new DropdownItem(pt)));
                    }
                    else
                    {
                        PartTypeList = new ObservableCollection<DropdownItem>(request.PartTypes);
                    }

                    var job = _appService.Job;
                    Part part;

                    // Create mode covers two cases. With a PartId it copies an existing catalog
                    // part; without one it builds a blank part.
                    if (Mode == ModificationMode.Create)
                    {
                        Title = "Create Part";
                        OriginalPartNumber = null;

                        // Copies always come from the cached catalog parts for this vendor and
                        // dataset, even when the scope is Job.
                        if (request.PartId != null)
                        {
                            var cachedParts = await _dataCacheClient.GetParts(VendorId, _appService.DatasetId);
                            part = cachedParts.FirstOrDefault(p => p.Id == request.PartId);

                            if (part == null)
                            {
                                _messageDialog.ShowMessage("Part not found.");
                                WindowManager.GoBack();
                                return;
                            }

                            // Clears the id on the fetched part so the copy goes to CreateAsync as
                            // a new record rather than carrying the source's identity.
                            part.Id = null;
                            Part = new PartFormViewModel(part, Vendor.IsMetric);
                            Part.IsCopy = true;
                            // For example, a source part numbered ABC-1 opens as ABC-1-COPY. The
                            // user must still edit it, because the part number is the thumbnail
                            // key and must be unique.
                            Part.DisplayPartNumber += "-COPY";
                            // Clears errors raised while the form was being filled, so a new form
                            // does not open covered in validation messages.
                            Part.ClearErrors();
                        }
                        else
                        {
                            // The blank part starts with multiplier 1, one unit per package and an
                            // empty price list. UpdateViewModelPricesFromModel throws if Prices is
                            // null, so the empty list is required.
                            part = new Part(null, VendorId);
                            part.DatasetId = _appService.DatasetId;
                            part.Multiplier = 1f;
                            part.UnitsPerPackage = 1;
                            part.Prices = new List<PartFinish>();
                            Part = new PartFormViewModel(part, Vendor.IsMetric);

                            if (request.PartNumber != null)
                                Part.DisplayPartNumber = request.PartNumber;

                            // Session defaults are applied before the request's own type and
                            // handling, so explicit request values override them.
                            AddPartSessionDefaults.ApplyIfPresent(Part);

                            if (!string.IsNullOrWhiteSpace(request.DefaultPartType))
                                Part.Type = request.DefaultPartType;

                            if (request.DefaultHandling.HasValue)
                                Part.Handling = request.DefaultHandling.Value;

                            Part.ClearErrors();
                        }
                    }
                    else if (Mode == ModificationMode.Edit)
                    {
                        // Catalog edits read the cached catalog parts. Job edits read the part
                        // list of the current job.
                        if (IsCatalogSystem)
                        {
                            Title = "Edit Part";
                            var cachedParts = await _dataCacheClient.GetParts(VendorId, _appService.DatasetId);
                            part = cachedParts.FirstOrDefault(p => p.Id == request.PartId);

                            if (part == null)
                            {
                                _messageDialog.ShowMessage("Part not found.");
                                WindowManager.GoBack();
                                return;
                            }

                            Part = new PartFormViewModel(part, Vendor.IsMetric);
                        }
                        else
                        {
                            // A PartId that is not in the job gives a null entity. CopyPartObject
                            // then throws, because JSON for null deserializes to null, and the
                            // catch shows the message and navigates back.
                            job = JobNotNullGaurd(job);
                            var partEntity = job.Parts.FirstOrDefault(p => p.Id == request.PartId);
                            Title = "Edit Job Part - " + job.Name;
                            // Edits work on a JSON deep copy, so the job's own part object stays
                            // untouched until Save hands the edited model to UpdateJobPart.
                            part = CopyPartObject(partEntity);
                            Part = new PartFormViewModel(part, Vendor.IsMetric);
                        }

                        // Recorded from the form's part number and compared by Save to block
                        // renames. The stored thumbnail name is built from this number.
                        OriginalPartNumber = Part.PartNumber;
                        // Unlike Create, Edit validates at once, so existing data problems show up
                        // as soon as the form opens.
                        Part.Validate();
                    }
                    else
                    {
                        // Any other mode throws here, and the catch below turns that into a dialog
                        // and a back navigation.
                        throw new ArgumentException("Invalid ModificationMode passed to AddPartViewModel");
                    }

                    // Finishes must load before prices, because UpdateViewModelPricesFromModel
                    // builds one price row per finish and throws when FinishesList is null.
                    await LoadFinishList(job);
                    UpdateViewModelPricesFromModel(part);
                    await LoadPartThumbnailAsync(part);
                    // Builds the orientation preview from the loaded engineering detail, or sets
                    // it to null when the part has none.
                    UpdateFabricationOrientationThumbnailRenderTransform();

                    // Part has changed, so every binding and command that reads it is refreshed,
                    // including the fabrication commands whose CanExecute checks
                    // EngineeringDetail.
                    RaisePropertyChanged(nameof(HasEngineeringDetail));
                    RaisePropertyChanged(nameof(ShowUploadThumbnailButton));
                    RaisePropertyChanged(nameof(ShowRemoveThumbnailButton));
                    UploadThumbnailCommand.RaiseCanExecuteChanged();
                    PasteThumbnailCommand.RaiseCanExecuteChanged();
                    RemoveThumbnailCommand.RaiseCanExecuteChanged();
                    SaveCommand.RaiseCanExecuteChanged();
                    FabricationRotate90CwCommand.RaiseCanExecuteChanged();
                    FabricationRotate90CcwCommand.RaiseCanExecuteChanged();
                    FabricationFlipXCommand.RaiseCanExecuteChanged();
                    FabricationFlipYCommand.RaiseCanExecuteChanged();
                    FabricationResetCommand.RaiseCanExecuteChanged();

                    // SaveCommand observes Part and IsBusy but not Part's error state, so this
                    // handler re-evaluates it whenever the form's HasErrors changes.
                    Part.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == "HasErrors")
                            SaveCommand.RaiseCanExecuteChanged();
                    };

                    EnabledSaving = true;
                    IsLoading = false;
                    RaisePropertyChanged(nameof(HasEngineeringDetail));

                    // Raised only after a complete load. Early returns and failures never raise
                    // it.
                    DataLoaded?.Invoke(this, new EventArgs());
                }
                catch (Exception ex)
                {
                    // Every load failure lands here: a missing dataset or job, a bad mode, API
                    // errors or a missing job part. Each shows the message and leaves the form.
                    _messageDialog.ShowMessage(ex.Message);
                    WindowManager.GoBack();
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Catalog parts take the vendor's finish list from the API. Job parts use the job's own
        /// finishes, and a null job throws.
        /// </summary>
        private async Task LoadFinishList(Job job)
        {
            if (IsCatalogSystem)
            {
                var finishList = await _apiClient.Finishes.GetAllByVendorIdAsync(VendorId);
                FinishesList = new ObservableCollection<Finish>(finishList);
            }
            else
            {
                job = JobNotNullGaurd(job);
                FinishesList = new ObservableCollection<Finish>(job.Finishes);
            }
        }

        /// <summary>
        /// Clears the current image first, so a part without a thumbnail, or a failed or empty
        /// fetch, ends with no image instead of a stale one.
        /// </summary>
        private async Task LoadPartThumbnailAsync(Part part)
        {
            PartThumbnailImage = null;
            _thumbnailBytes = null;

            if (part.Thumbnail == null)
                return;

            try
            {
                // Any exception from the coordinator is swallowed below, so a broken thumbnail
                // never stops the form from loading.
                var bytes = await _thumbnailCoordinator.RequestAsync(part.Thumbnail, this, default);
                if (bytes == null)
                    return;

                _thumbnailBytes = bytes;
                PartThumbnailImage = CreateThumbnailImage(bytes);
            }
            catch (Exception)
            {
                PartThumbnailImage = null;
                _thumbnailBytes = null;
            }
        }

        /// <summary>
        /// Rebuilds the image only when the effective theme really changes and there are bytes to
        /// rebuild from, so the colours follow the theme.
        /// </summary>
        private void ThemeManager_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            if (e.OldEffectiveTheme == e.EffectiveTheme || _thumbnailBytes == null)
                return;

            PartThumbnailImage = CreateThumbnailImage(_thumbnailBytes);
        }

        /// <summary>
        /// Decodes the bytes through ThumbnailBitmapHelper. A null decode gives no image. Under the
        /// dark theme the bitmap is turned into an inverted, transparent version so it stays
        /// readable.
        /// </summary>
        private BitmapImage CreateThumbnailImage(byte[] bytes)
        {
            var image = ThumbnailBitmapHelper.FromBytes(bytes, 128);
            if (image == null)
                return null;

            if (_themeManager.EffectiveTheme == EffectiveTheme.Dark)
                return FendeVio.Data.Helpers.ToInvertedTransparentThumbnail(image);

            return image;
        }

        /// <summary>
        /// Builds the stored-resource name from the vendor as owner type, a fixed kind string, the
        /// vendor id and the part number, so each vendor part number maps to one thumbnail name. A
        /// null VendorId throws.
        /// </summary>
        private FendeVio.Models.FendeVioResourceName BuildThumbnailWrn(string partNumber)
        {
            if (VendorId == null)
                throw new InvalidOperationException("VendorId is required to upload a part thumbnail.");

            return new FendeVio.Models.FendeVioResourceName(
                FendeVio.Models.ResourceOwnerType.Vendor,
                "prt-thumb",
                VendorId,
                partNumber);
        }

        /// <summary>
        /// Sends the PNG bytes to the stored-resource API under the built name and returns that
        /// name, so the caller can cache the image and point the part at it.
        /// </summary>
        private async Task<FendeVioResourceName> UploadPartThumbnailAsync(string partNumber, byte[] pngBytes)
        {
            var wrn = BuildThumbnailWrn(partNumber);

            var uploadRequest = new UploadStoredResourceRequest
            {
                FendeVioResourceName = wrn.ToString(),
                FileBytes = pngBytes,
                ContentType = "image/png"
            };

            await _apiClient.StoredResources.CreateAsync(uploadRequest);

            return wrn;
        }

        /// <summary>
        /// Returns true when there is nothing to upload or the upload succeeds. On false it has
        /// already set ValidationMessage or logged the error, and Save stops without navigating.
        /// The pending bytes stay in place on failure, so saving again retries the upload.
        /// </summary>
        private async Task<bool> TryUploadPendingThumbnailAsync(string partNumber, Part model)
        {
            if (_pendingThumbnailBytes == null)
                return true;

            // The part number is part of the resource name, so a blank number cannot produce a
            // valid name.
            if (string.IsNullOrWhiteSpace(partNumber))
            {
                ValidationMessage = "A part number is required before uploading a thumbnail image.";
                return false;
            }

            try
            {
                var pngBytes = _pendingThumbnailBytes;
                var wrn = await UploadPartThumbnailAsync(partNumber, pngBytes);

                // Puts the same bytes into the local file cache under the new name, so the image
                // can be shown later without downloading it again.
                await _storedResourceFileCache.PutAsync(
                    wrn,
                    pngBytes,
                    "image/png");

                // Updates both the model being saved and the form, so the saved part and any later
                // save refer to the uploaded image.
                model.Thumbnail = wrn;
                if (Part != null)
                    Part.Thumbnail = wrn;

                _pendingThumbnailBytes = null;
                return true;
            }
            catch (ApiException apiEx)
            {
                // A 400 response carries ErrorDetails JSON, and its Detail text is shown to the
                // user. Any other status is logged as well as shown.
                if (apiEx.StatusCode == 400)
                {
                    var details = JsonConvert.DeserializeObject<ErrorDetails>(apiEx.Response);
                    ValidationMessage = details?.Detail ?? "The server rejected the thumbnail image.";
                }
                else
                {
                    ValidationMessage = "The thumbnail image could not be uploaded.";
                    _errorLogger.Catch(apiEx, true);
                }

                return false;
            }
            catch (Exception ex)
            {
                ValidationMessage = "The thumbnail image could not be uploaded.";
                _errorLogger.Catch(ex, true);
                return false;
            }
        }

        /// <summary>
        /// Deletes the thumbnail staged by RemoveThumbnail. It returns true when nothing is staged
        /// or the deletion succeeds, and false after setting a message or logging.
        /// </summary>
        private async Task<bool> TryRemovePendingThumbnailAsync(Part model)
        {
            if (_thumbnailWrnToDeleteOnSave == null)
                return true;

            var wrnToDelete = _thumbnailWrnToDeleteOnSave;

            try
            {
                await _apiClient.StoredResources.DeleteAsync(wrnToDelete.ToString());

                await _storedResourceFileCache.InvalidateAsync(wrnToDelete);

                // Save calls this before TryUploadPendingThumbnailAsync. That order lets a new
                // upload set Thumbnail after this clears it, and keeps this delete from removing a
                // new image stored under the same name.
                model.Thumbnail = null;
                if (Part != null)
                    Part.Thumbnail = null;

                _thumbnailWrnToDeleteOnSave = null;
                return true;
            }
            catch (ApiException apiEx)
            {
                if (apiEx.StatusCode == 400)
                {
                    var details = JsonConvert.DeserializeObject<ErrorDetails>(apiEx.Response);
                    ValidationMessage = details?.Detail ?? "The server rejected the thumbnail removal.";
                }
                else if (apiEx.StatusCode == 404)
                {
                    // Already gone — clear the pending marker.
                    await _storedResourceFileCache.InvalidateAsync(wrnToDelete);

                    model.Thumbnail = null;
                    if (Part != null)
                        Part.Thumbnail = null;

                    _thumbnailWrnToDeleteOnSave = null;
                    return true;
                }
                else
                {
                    ValidationMessage = "The thumbnail image could not be removed.";
                    _errorLogger.Catch(apiEx, true);
                }

                return false;
            }
            catch (Exception ex)
            {
                ValidationMessage = "The thumbnail image could not be removed.";
                _errorLogger.Catch(ex, true);
                return false;
            }
        }

        /// <summary>
        /// Turns a job that vanished during navigation into an InvalidOperationException, which the
        /// load catch shows to the user.
        /// </summary>
        private static Job JobNotNullGaurd(Job job)
        {
            if (job == null)
                throw new InvalidOperationException("AppService.Job was set to null while navigating to AddPartView.");

            return job;
        }

        /// <summary>
        /// Lazily created command. It observes IsBusy, and the PartThumbnailImage setter re-raises
        /// its CanExecute when the image changes.
        /// </summary>
        public DelegateCommand UploadThumbnailCommand => _uploadThumbnailCommand ??=
            new DelegateCommand(UploadThumbnail, CanUploadThumbnail)
                .ObservesProperty(() => IsBusy);
        private DelegateCommand _uploadThumbnailCommand;

        private bool CanUploadThumbnail()
        {
            return !IsBusy && ShowUploadThumbnailButton;
        }

        /// <summary>
        /// Lets the user pick an image file and stages the processed bytes. A cancelled dialog
        /// returns null and changes nothing, and processing failures are shown rather than thrown.
        /// </summary>
        private void UploadThumbnail()
        {
            try
            {
                var path = _fileService.OpenFileDialog(
                    "Image Files (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif");

                if (path == null)
                    return;

                var pngBytes = PartThumbnailImageProcessor.ProcessFromFile(path);
                ApplyPendingThumbnail(pngBytes);
            }
            catch (Exception ex)
            {
                _messageDialog.ShowMessage(
                    $"Could not process the selected image: {ex.Message}",
                    "Upload Image");
            }
        }

        public DelegateCommand PasteThumbnailCommand => _pasteThumbnailCommand ??=
            new DelegateCommand(PasteThumbnail, CanPasteThumbnail)
                .ObservesProperty(() => IsBusy);
        private DelegateCommand _pasteThumbnailCommand;

        private bool CanPasteThumbnail()
        {
            return !IsBusy && ShowUploadThumbnailButton;
        }

        private void PasteThumbnail()
        {
            try
            {
                // Both the ContainsImage check and a null result from GetImage get the same
                // message.
                if (!Clipboard.ContainsImage())
                {
                    _messageDialog.ShowMessage(
                        "The clipboard does not contain an image.",
                        "Paste Image");
                    return;
                }

                var bitmapSource = Clipboard.GetImage();
                if (bitmapSource == null)
                {
                    _messageDialog.ShowMessage(
                        "The clipboard does not contain an image.",
                        "Paste Image");
                    return;
                }

                var pngBytes = PartThumbnailImageProcessor.ProcessFromBitmapSource(bitmapSource);
                ApplyPendingThumbnail(pngBytes);
            }
            catch (Exception ex)
            {
                _messageDialog.ShowMessage(
                    $"Could not process the clipboard image: {ex.Message}",
                    "Paste Image");
            }
        }

        /// <summary>
        /// Stages bytes for upload on save and shows them at once. Setting _thumbnailBytes too lets
        /// a theme change re-render the staged image. A deletion staged earlier is left in place,
        /// so remove-then-replace performs both steps on save.
        /// </summary>
        private void ApplyPendingThumbnail(byte[] pngBytes)
        {
            _pendingThumbnailBytes = pngBytes;
            _thumbnailBytes = pngBytes;
            PartThumbnailImage = CreateThumbnailImage(pngBytes);
        }

        public DelegateCommand RemoveThumbnailCommand => _removeThumbnailCommand ??=
            new DelegateCommand(RemoveThumbnail, CanRemoveThumbnail)
                .ObservesProperty(() => IsBusy);
        private DelegateCommand _removeThumbnailCommand;

        private bool CanRemoveThumbnail()
        {
            return !IsBusy && ShowRemoveThumbnailButton;
        }

        /// <summary>
        /// In Edit mode an existing stored thumbnail is marked for deletion on save. In Create mode
        /// there is nothing stored yet, so only the staged bytes are dropped. Clearing
        /// Part.Thumbnail keeps a later save from pointing at the removed image.
        /// </summary>
        private void RemoveThumbnail()
        {
            if (!ShowRemoveThumbnailButton)
                return;

            if (Mode == ModificationMode.Edit && Part?.Thumbnail != null)
                _thumbnailWrnToDeleteOnSave = Part.Thumbnail;

            _pendingThumbnailBytes = null;
            _thumbnailBytes = null;
            PartThumbnailImage = null;

            if (Part != null)
                Part.Thumbnail = null;
        }

        public DelegateCommand CancelCommand => _cancelCommand ??=
            new DelegateCommand(Cancel);
        private DelegateCommand _cancelCommand;

        /// <summary>
        /// Catalog saves first invalidate the data cache, so a later GetParts reloads parts instead
        /// of returning the old cached copy. The event is skipped when no vendor id can be found,
        /// but the cache is still invalidated.
        /// </summary>
        private void PublishPartSaved(
            Part part,
            string previousPartNumber,
            ObjectScope scope)
        {
            if (scope == ObjectScope.Catalog)
                _dataCacheClient.Invalidate();

            var vendorId = VendorIdFor(part);
            if (string.IsNullOrEmpty(vendorId))
                return;

            _eventAggregator.GetEvent<PartSavedEvent>().Publish(
                new PartSavedEventArgs(
                    part,
                    previousPartNumber,
                    vendorId,
                    scope));
        }

        /// <summary>
        /// Tells listeners for this vendor that a job part is starting or has finished processing.
        /// </summary>
        private void PublishJobPartProcessing(Part part, bool isProcessing)
        {
            var vendorId = VendorIdFor(part);
            if (string.IsNullOrEmpty(vendorId))
                return;

            _eventAggregator.GetEvent<JobPartProcessingEvent>().Publish(
                new JobPartProcessingEventArgs(vendorId, isProcessing));
        }

        /// <summary>
        /// Prefers the vendor id stored on the part and falls back to the form's VendorId when the
        /// part has none.
        /// </summary>
        private string VendorIdFor(Part part)
        {
            return !string.IsNullOrEmpty(part.VendorId)
                ? part.VendorId
                : VendorId;
        }

        private void Cancel()
        {
            if (WindowManager == null)
                throw new InvalidOperationException(
                    "Could not properly cancel from AddPartViewModel because the WindowManager is null.");

            WindowManager.GoBack();
        }

        /// <summary>
        /// Enabled only while a form exists, has no errors and nothing is busy. HasErrors changes
        /// reach it through the handler attached in OnNavigatedTo.
        /// </summary>
        public DelegateCommand SaveCommand => _theActionCommand ??=
            new DelegateCommand(Save, CanSaveCommandExecute)
                .ObservesProperty(() => Part)
                .ObservesProperty(() => IsBusy);
        private DelegateCommand _theActionCommand;

        public bool CanSaveCommandExecute()
        {
            return Part != null && !Part.HasErrors && !IsBusy;
        }

        /// <summary>
        /// Runs as async void. Every path clears IsBusy in the finally, and unexpected exceptions
        /// are logged rather than thrown. Any step that sets ValidationMessage returns early and
        /// keeps the window open, so the user can fix the input and save again.
        /// </summary>
        public async void Save()
        {
            if (Part == null)
                return;

            try
            {
                BusyMessage = "Saving...";
                IsBusy = true;

                if (WindowManager == null)
                    throw new InvalidOperationException("Could not save because the WindowManager is null.");

                if (VendorId == null)
                    throw new InvalidOperationException("VendorId is null.");

                if (_appService.DatasetId == null)
                    throw new InvalidOperationException("DatasetId is null.");

                // Trimming runs on the form before ToModel, so the model, and the Create
                // validation, see the trimmed values.
                if (Mode == ModificationMode.Create)
                    TrimWhiteSpaces();

                var model = Part.ToModel();
                // Replaces the model's price list with rows rebuilt from the price grid, then
                // clears quote-only pricing when any price is positive.
                UpdateModelPricesFromViewModel(model);

                if (model.HasPositivePrice())
                    model.PriceByQuoteOnly = false;

                // Blocks renames of existing parts. For example, editing part ABC-1 and typing
                // ABC-2 stops here with a message. OriginalPartNumber is null in Create mode, so
                // this never fires there.
                if (OriginalPartNumber != null && model.PartNumber != OriginalPartNumber)
                {
                    ValidationMessage =
                        $"The part number cannot be changed from '{OriginalPartNumber}' to '{model.PartNumber}'";
                    return;
                }

                if (Mode == ModificationMode.Create)
                {
                    // Trimming is done on the form before the model is built, so the "Create" rule
                    // set validates the trimmed values.
                    var validator = new PartValidator();
                    var results = validator.Validate(model, options =>
                    {
                        options.IncludeRuleSets("Create");
                    });

                    if (!results.IsValid)
                    {
                        ValidationMessage = results.Errors.First().ErrorMessage;
                        return;
                    }

                    try
                    {
                        // The thumbnail steps run after the create call and use the response, so
                        // they use the part number the server returned.
                        var response = await _apiClient.Parts.CreateAsync(model);

                        if (response != null)
                        {
                            // A staged deletion is only ever set in Edit mode, so for a plain
                            // create this usually returns true at once. Failures leave the created
                            // part in place but keep the window open.
                            if (!await TryRemovePendingThumbnailAsync(response))
                                return;

                            if (!await TryUploadPendingThumbnailAsync(response.PartNumber, response))
                                return;

                            // Captures the form's values as session defaults, which ApplyIfPresent
                            // puts into the next blank Create form.
                            AddPartSessionDefaults.Capture(Part);
                            PublishPartSaved(response, null, ObjectScope.Catalog);
                            // Navigates back before PartAddedEvent is published, and always with
                            // Catalog scope for creates. When CreateAsync returns null this block
                            // is skipped and the code reaches GoBack(model) at the end without
                            // publishing anything.
                            WindowManager.GoBack(response);
                            _eventAggregator.GetEvent<Editor.PartAddedEvent>().Publish();
                            return;
                        }
                    }
                    catch (ApiException apiEx)
                    {
                        // For a rejected create, the server's detail is shown and the form stays
                        // open. Other API failures are logged, and the form also stays open.
                        if (apiEx.StatusCode == 400)
                        {
                            var details = JsonConvert.DeserializeObject<ErrorDetails>(apiEx.Response);
                            ValidationMessage = details?.Detail ?? "The server responded with an unknown error.";
                        }
                        else
                        {
                            _errorLogger.Catch(apiEx, true);
                        }

                        return;
                    }
                }
                else
                {
                    var validator = new PartValidator();
                    // Edits run the validator's default rules. The Create rule set applies only to
                    // new parts.
                    var results = validator.Validate(model);

                    if (!results.IsValid)
                    {
                        ValidationMessage = results.Errors.First().ErrorMessage;
                        return;
                    }

                    // In Edit mode the thumbnail is changed before the part is saved, so the
                    // Thumbnail reference written to the model is part of the update.
                    if (!await TryRemovePendingThumbnailAsync(model))
                        return;

                    if (!await TryUploadPendingThumbnailAsync(model.PartNumber, model))
                        return;

                    if (IsCatalogSystem)
                    {
                        try
                        {
                            await _apiClient.Parts.UpdateAsync(model);
                            PublishPartSaved(model, OriginalPartNumber, ObjectScope.Catalog);
                        }
                        catch (ApiException apiEx)
                        {
                            if (apiEx.StatusCode == 400)
                            {
                                var details = JsonConvert.DeserializeObject<ErrorDetails>(apiEx.Response);
                                ValidationMessage = details?.Detail ?? "The server responded with an unknown error.";
                            }
                            else
                            {
                                _errorLogger.Catch(apiEx, true);
                            }

                            return;
                        }
                    }
                    else
                    {
                        // Job parts are not saved on their own. The edit is written into the job
                        // cache, elevations are reprocessed, and the whole job model is sent as a
                        // patch.
                        var jobCache = _appService.JobDataCache;

                        if (jobCache == null)
                            throw new Exception("Cannot update job part. jobCache is null");

                        _jobOperationsService.UpdateJobPart(jobCache, model);
                        // The processing-true event is paired with the finally below, so listeners
                        // always get the end signal even when reprocessing or the patch throws.
                        // That exception still goes on to the outer catch.
                        PublishJobPartProcessing(model, true);

                        try
                        {
                            await _appService.ProcessElevations(0, false);
                            await _apiClient.JobPatchClient.UpdateJob(jobCache.Model);
                            _eventAggregator.GetEvent<Editor.PartAddedEvent>().Publish();
                            PublishPartSaved(model, OriginalPartNumber, ObjectScope.Job);
                        }
                        finally
                        {
                            PublishJobPartProcessing(model, false);
                        }
                    }
                }

                // Reached after a successful edit, and after a create whose response was null.
                // Returns the saved model to the caller.
                WindowManager.GoBack(model);
            }
            catch (AggregateException aggEx)
            {
                // Unwraps AggregateException to its root cause before logging, so the real error
                // is reported.
                await _errorLogger.Catch(aggEx.GetRootException(), true);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Each fabrication command applies one orientation step through
        /// FabricationTransformHelper, and is enabled only for parts with engineering detail while
        /// nothing is busy.
        /// </summary>
        public DelegateCommand FabricationRotate90CwCommand => _fabricationRotate90CwCommand ??= new DelegateCommand(
            () => ApplyFabricationTransform(FabricationTransformHelper.ApplyRotate90Clockwise),
            CanModifyFabricationOrientation).ObservesProperty(() => IsBusy);
        private DelegateCommand _fabricationRotate90CwCommand;

        public DelegateCommand FabricationRotate90CcwCommand => _fabricationRotate90CcwCommand ??= new DelegateCommand(
            () => ApplyFabricationTransform(FabricationTransformHelper.ApplyRotate90CounterClockwise),
            CanModifyFabricationOrientation).ObservesProperty(() => IsBusy);
        private DelegateCommand _fabricationRotate90CcwCommand;

        public DelegateCommand FabricationFlipXCommand => _fabricationFlipXCommand ??= new DelegateCommand(
            () => ApplyFabricationTransform(FabricationTransformHelper.ApplyFlipX),
            CanModifyFabricationOrientation).ObservesProperty(() => IsBusy);
        private DelegateCommand _fabricationFlipXCommand;

        public DelegateCommand FabricationFlipYCommand => _fabricationFlipYCommand ??= new DelegateCommand(
            () => ApplyFabricationTransform(FabricationTransformHelper.ApplyFlipY),
            CanModifyFabricationOrientation).ObservesProperty(() => IsBusy);
        private DelegateCommand _fabricationFlipYCommand;

        public DelegateCommand FabricationResetCommand => _fabricationResetCommand ??= new DelegateCommand(
            ResetFabricationOrientation,
            CanModifyFabricationOrientation).ObservesProperty(() => IsBusy);
        private DelegateCommand _fabricationResetCommand;

        private bool CanModifyFabricationOrientation()
        {
            return Part?.EngineeringDetail != null && !IsBusy;
        }

        /// <summary>
        /// Reads the stored matrix as a transformation, applies the step, writes it back in storage
        /// form and refreshes the preview. Steps stack, so rotating clockwise twice gives a 180
        /// degree turn.
        /// </summary>
        private void ApplyFabricationTransform(Func<devDept.Geometry.Transformation, devDept.Geometry.Transformation> apply)
        {
            if (Part?.EngineeringDetail == null)
                return;

            var current = FabricationTransformHelper.GetTransformation(Part.EngineeringDetail.FabricationTransform);
            var updated = apply(current);
            Part.EngineeringDetail.FabricationTransform = FabricationTransformHelper.ToStorageMatrix(updated);
            UpdateFabricationOrientationThumbnailRenderTransform();
        }

        /// <summary>
        /// Clears the stored transform entirely instead of writing an identity matrix, then
        /// refreshes the preview from whatever GetTransformation returns for null.
        /// </summary>
        private void ResetFabricationOrientation()
        {
            if (Part?.EngineeringDetail == null)
                return;

            Part.EngineeringDetail.FabricationTransform = null;
            UpdateFabricationOrientationThumbnailRenderTransform();
        }

        /// <summary>
        /// Keeps the WPF preview transform in step with the stored matrix. It is null when the part
        /// has no engineering detail.
        /// </summary>
        private void UpdateFabricationOrientationThumbnailRenderTransform()
        {
            if (Part?.EngineeringDetail == null)
            {
                FabricationOrientationThumbnailRenderTransform = null;
                return;
            }

            var transformation = FabricationTransformHelper.GetTransformation(Part.EngineeringDetail.FabricationTransform);
            FabricationOrientationThumbnailRenderTransform = FabricationTransformHelper.ToWpfRenderTransform(transformation);
        }

        /// <summary>
        /// Trims only the free-text fields a user types. Null fields stay null through the
        /// null-conditional calls.
        /// </summary>
        private void TrimWhiteSpaces()
        {
            if (Part == null)
                return;

            Part.DisplayPartNumber = Part.DisplayPartNumber?.Trim();
            Part.Description = Part.Description?.Trim();
            Part.CatalogCode = Part.CatalogCode?.Trim();
            Part.CatalogPage = Part.CatalogPage?.Trim();
            Part.Notes = Part.Notes?.Trim();
        }

        /// <summary>
        /// Deep-copies through a Newtonsoft round trip, so only serialized members carry over. A
        /// null source yields null, which is thrown as an error.
        /// </summary>
        private Part CopyPartObject(Part source)
        {
            var copy = JsonConvert.DeserializeObject<Part>(JsonConvert.SerializeObject(source));
            if (copy == null)
                throw new Exception("Part did not serialize/deserialized correctly during the copy operation.");

            return copy;
        }

        /// <summary>
        /// Builds one price row per finish, whether or not the part has a stored price for it. A
        /// finish with PriceSourceFinishId set becomes a derived, read-only row whose price follows
        /// its source finish.
        /// </summary>
        private void UpdateViewModelPricesFromModel(Part part)
        {
            if (part?.Prices == null)
                throw new InvalidOperationException("Prices were not loaded to the part model instance.");

            if (FinishesList == null)
                throw new InvalidOperationException("FinishesList must be set before calling UpdateViewModelPricesFromModel.");

            Prices = new ObservableCollection<PriceViewModel>();

            foreach (var finish in FinishesList)
            {
                var existingPrice = part.Prices.FirstOrDefault(p => p.FinishId == finish.Id);

                if (string.IsNullOrEmpty(finish.PriceSourceFinishId))
                {
                    // A plain finish shows the stored price and part number, or empty cells when
                    // the part has no row for that finish.
                    Prices.Add(new PriceViewModel(finish)
                    {
                        Price = existingPrice?.Price,
                        PartNumber = existingPrice?.PartNumber
                    });
                }
                else
                {
                    // A derived row keeps a deep copy of its stored row, so saving writes that row
                    // back unchanged. The tooltip names the source finish, or "another finish"
                    // when the source is not in the list.
                    var sourceName = FinishesList.FirstOrDefault(f => f.Id == finish.PriceSourceFinishId)?.Name;
                    Prices.Add(new PriceViewModel(finish)
                    {
                        PartNumber = existingPrice?.PartNumber,
                        IsPriceDerived = true,
                        KeptRow = existingPrice?.DeepCopy(),
                        DerivedToolTip = FendeVio.Modules.Main.UI.Finishes.FinishPriceMultiplierText.DescribeDerivedPrices(
                            string.IsNullOrEmpty(sourceName) ? "another finish" : sourceName,
                            finish.PriceMultiplier)
                    });
                }
            }

            // Runs after every row exists, so each derived row can find its source row whatever
            // the finish order. For example, a source price of 10 with multiplier 1.5 shows 15. A
            // missing source gives null, and a missing multiplier counts as 1.
            foreach (var derived in Prices.Where(p => p.IsPriceDerived).ToList())
            {
                var source = Prices.FirstOrDefault(p => !p.IsPriceDerived && p.Finish.Id == derived.Finish.PriceSourceFinishId);
                var multiplier = derived.Finish.PriceMultiplier ?? 1m;
                derived.Price = source?.Price * multiplier;

                if (source != null)
                {
                    // Keeps the derived price live: every later edit of the source price
                    // recomputes it with the same multiplier.
                    source.PropertyChanged += (_, e) =>
                    {
                        if (e.PropertyName == nameof(PriceViewModel.Price))
                            derived.Price = source.Price * multiplier;
                    };
                }
            }
        }

        /// <summary>
        /// Rebuilds the model's price list from the grid, replacing whatever prices the model had
        /// before.
        /// </summary>
        private void UpdateModelPricesFromViewModel(Part part)
        {
            if (Part == null)
                throw new InvalidOperationException("Part must be set before calling UpdateModelPricesFromViewModel.");

            if (Prices == null)
                throw new InvalidOperationException("Prices must be loaded before calling UpdateModelPricesFromViewModel.");

            var prices = new List<PartFinish>();

            foreach (var priceVM in Prices)
            {
                // Derived prices are never saved as shown. Only their kept stored row, if one
                // existed, is copied back, so the server's stored value for that finish stays as
                // it was.
                if (priceVM.IsPriceDerived)
                {
                    if (priceVM.KeptRow != null)
                        prices.Add(priceVM.KeptRow.DeepCopy());
                    continue;
                }

                // A plain row with no price is dropped, along with its part number. For example, a
                // finish with a part number but an empty price is not saved at all.
                if (priceVM.Price.HasValue)
                {
                    prices.Add(new PartFinish(priceVM.Finish.Id)
                    {
                        Price = priceVM.Price,
                        PartNumber = priceVM.PartNumber?.Trim()
                    });
                }
            }

            part.Prices = prices;
        }
    }
}
