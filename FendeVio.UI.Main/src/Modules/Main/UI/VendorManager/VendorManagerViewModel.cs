/*
 * Loads the user's vendors and the predefined vendors from the API, then pairs each predefined
 * vendor with a user vendor whose `ParentId` points at it, forming catalog rows. Vendors can be
 * created, edited, copied from a predefined entry or deleted through dialogs and API calls.
 * `Vendors`, `PredefinedVendors` and `CatalogVendors` are the shared state: `ReloadCatalog` clears
 * and rebuilds all three, and the action handlers patch them in place afterwards. Because a reload
 * can replace row objects while an add is awaiting the server, rows are found again by predefined
 * Id through `CurrentRow`. `VendorNameValidation` supplies name checks that ignore case and
 * surrounding spaces.
 */
using ValvoTec.Controls.Icons;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Api.Models;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Interop;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.VendorList;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.VendorManager
{
    public sealed class VendorManagerViewModel : BindableBase, ISharedViewModel
    {
        private readonly IWindowManager _windowManager;
        private readonly IMessageDialog _messageDialog;
        private readonly IEventAggregator _eventAggregator;
        private readonly IErrorLogger _errorLogger;
        private readonly IApiClient _apiClient;
        private readonly IErrorListService _errorListService;
        private readonly IInteropService _interopService;

        public string Title => "Manage Vendors";

        public ObservableCollection<VendorViewModel> Vendors { get; } = new ObservableCollection<VendorViewModel>();
        public ObservableCollection<VendorViewModel> PredefinedVendors { get; } = new ObservableCollection<VendorViewModel>();
        public ObservableCollection<CatalogVendorRowViewModel> CatalogVendors { get; } = new ObservableCollection<CatalogVendorRowViewModel>();

        public VendorManagerViewModel(IWindowManager windowManager, IMessageDialog messageDialog, IEventAggregator eventAggregator, IErrorLogger errorLogger, IApiClient apiClient, IErrorListService errorListService, IInteropService interopService)
        {
            _windowManager = windowManager;
            _messageDialog = messageDialog;
            _eventAggregator = eventAggregator;
            _errorLogger = errorLogger;
            _apiClient = apiClient;
            _errorListService = errorListService;
            _interopService = interopService;
            // `Reload` points at the same rebuild routine, so calling it from outside does the
            // same work as `ReloadCommand`.
            Reload = ReloadCatalog;
            ShowWebSite = new DelegateCommand<Uri>(ShowWebSiteAction);
            // `ReloadCatalog` is async void, so the constructor returns before any data arrives;
            // the collections fill later, and `CanBeReloaded` stays false until loading ends.
            ReloadCatalog();
        }

        private CatalogVendorRowViewModel _selectedCatalogRow;
        public CatalogVendorRowViewModel SelectedCatalogRow
        {
            get => _selectedCatalogRow;
            set
            {
                // `SetProperty` returns false when the same row is assigned again, so the two
                // selected vendors change only on a real change of selection. Raising
                // `SelectedVendor` here lets the edit and delete commands, which observe it,
                // re-evaluate `CanExecute`.
                if (!SetProperty(ref _selectedCatalogRow, value)) return;
                _selectedVendor = value?.ChildVendor;
                RaisePropertyChanged(nameof(SelectedVendor));
                _selectedPredefinedVendor = value?.Predefined;
                RaisePropertyChanged(nameof(SelectedPredefinedVendor));
            }
        }

        private VendorViewModel _selectedVendor;
        public VendorViewModel SelectedVendor
        {
            get => _selectedVendor;
            set => SetProperty(ref _selectedVendor, value);
        }

        private VendorViewModel _selectedPredefinedVendor;
        public VendorViewModel SelectedPredefinedVendor
        {
            get => _selectedPredefinedVendor;
            set => SetProperty(ref _selectedPredefinedVendor, value);
        }

        public DelegateCommand<Uri> ShowWebSite { get; }

        private bool _reloadable;
        public bool CanBeReloaded
        {
            get => _reloadable;
            set => SetProperty(ref _reloadable, value);
        }

        public Action Reload { get; set; }

        private DelegateCommand _reloadCommand;
        /// <summary>
        /// The command is disabled while a reload is running, because `ReloadCatalog` clears
        /// `CanBeReloaded` and `ObservesProperty` re-queries `CanExecute` whenever that flag
        /// changes.
        /// </summary>
        public DelegateCommand ReloadCommand => _reloadCommand ?? (_reloadCommand = new DelegateCommand(ReloadCatalog, CanReload).
            ObservesProperty(() => CanBeReloaded));

        private bool CanReload() => CanBeReloaded;

        private void ShowWebSiteAction(Uri uri)
        {
            if (uri != null)
                _interopService.OpenBrowser(uri);
        }

        private DelegateCommand _createCommand;
        public DelegateCommand CreateCommand => _createCommand ??
                                                (_createCommand = new DelegateCommand(CreateNewCatalog));

        /// <summary>
        /// The dialog is opened with an empty request. Only a returned `Vendor` is appended to the
        /// end of `Vendors`, unsorted and linked to no catalog row; cancelling adds nothing.
        /// </summary>
        private void CreateNewCatalog()
        {
            var args = new FendeVio.Modules.Main.UI.Vendors.EditVendorNavigationRequest();
            var result = _windowManager.ShowDialog("EditVendorView", args);
            if (result is Vendor vendor)
            {
                Vendors.Add(new VendorViewModel(vendor));
            }
        }

        private DelegateCommand<CatalogVendorRowViewModel> _addCatalogVendorCommand;
        public DelegateCommand<CatalogVendorRowViewModel> AddCatalogVendorCommand =>
            _addCatalogVendorCommand ?? (_addCatalogVendorCommand = new DelegateCommand<CatalogVendorRowViewModel>(AddCatalogVendorAction));

        /// <summary>
        /// `row.IsPreparing` stays true for the whole operation, including the name prompt, and
        /// `IsAddEnabled` is checked first. When the predefined name clashes with an existing
        /// vendor, the user is asked for another name until it is unique or the prompt is
        /// cancelled.
        /// </summary>
        private async void AddCatalogVendorAction(CatalogVendorRowViewModel row)
        {
            if (row == null || !row.IsAddEnabled) return;
            var predefined = row.Predefined;
            row.IsPreparing = true;
            try
            {
                // Copy server-side first; only construct the list VM once we know its real Id.
                if (!VendorNameValidation.IsItValid(Vendors, predefined.Name))
                {
                    var nameUnique = false;
                    var inputs = new Dictionary<string, string>();
                    string validationMessage = null;
                    // For example, if "Acme" and "Acme (1)" already exist, the prompt is prefilled
                    // with "Acme (2)".
                    var availableName = VendorNameValidation.GetAvailableVendorName(Vendors, predefined.Name ?? "New Vendor");
                    while (!nameUnique)
                    {
                        // `validationMessage` is null on the first prompt and carries the reason
                        // for the last rejection on later ones.
                        inputs = _messageDialog.InputModal(
                            "Vendor Name Conflict",
                            new Dictionary<string, string> { { "Vendor Name", availableName } },
                            "Copy Vendor",
                            validationMessage);
                        if (inputs == null) return; // cancelled; `finally` resets the flag.

                        var name = inputs["Vendor Name"];
                        if (string.IsNullOrWhiteSpace(name))
                        {
                            validationMessage = "Vendor name must not be empty.";
                        }
                        else if (!VendorNameValidation.IsItValid(Vendors, name))
                        {
                            validationMessage = "Vendor name is already in use. Please choose a different name.";
                            availableName = VendorNameValidation.GetAvailableVendorName(Vendors, name);
                        }
                        else
                        {
                            // The copy and the rename are two server calls. If `UpdateAsync`
                            // throws, the copy already exists on the server under its original
                            // name, but it is not added to `Vendors`, and the error goes to the
                            // catch blocks below.
                            var copiedVendor = await _apiClient.Vendors.CopyPredefinedAsync(predefined.Id);
                            copiedVendor.Name = name;
                            await _apiClient.Vendors.UpdateAsync(copiedVendor);
                            var child = new VendorViewModel(copiedVendor);
                            Vendors.Add(child);
                            // After the await, a reload may have replaced `row`, so the child is
                            // attached to whichever row now represents this predefined vendor.
                            CurrentRow(row).ChildVendor = child;
                            nameUnique = true;
                            return;
                        }
                    }
                }

                // Without a clash, the copy keeps the name the server gave it.
                var clonedVendor = new VendorViewModel(await _apiClient.Vendors.CopyPredefinedAsync(predefined.Id));
                Vendors.Add(clonedVendor);
                CurrentRow(row).ChildVendor = clonedVendor;
            }
            catch (ApiException apiEx) when (apiEx.StatusCode == 403)
            {
                _errorListService.ShowPermissionDeniedDialog(apiEx.Response);
            }
            catch (Exception error)
            {
                _errorLogger.Catch2(error);
            }
            finally
            {
                // Resetting the flag through `CurrentRow` clears it on the row that is actually
                // displayed, including one rebuilt by a reload that carried the preparing state
                // over.
                CurrentRow(row).IsPreparing = false;
            }
        }

        /// <summary>
        /// Matches on `Predefined.Id`. When no row matches, for example because the catalog is
        /// empty, it falls back to the row that was passed in.
        /// </summary>
        private CatalogVendorRowViewModel CurrentRow(CatalogVendorRowViewModel row) =>
            CatalogVendors.FirstOrDefault(r => r.Predefined.Id == row.Predefined.Id) ?? row;

        private async void ReloadCatalog()
        {
            CanBeReloaded = false;
            try
            {
                // The three loads run one after another before anything is cleared, so a failure
                // in the first two leaves the current lists untouched. A failure in the quality
                // load only yields null.
                var dbVendors = await _apiClient.Vendors.GetAllAsync();
                var predefinedVendors = await _apiClient.Vendors.GetPredefinedAsync();
                var confidenceByVendorId = await LoadPredefinedQualityByVendorIdAsync();

                // The Ids of rows with an add still in progress are captured before clearing, so
                // the rebuilt rows keep showing the preparing state.
                var preparingIds = new HashSet<string>(
                    CatalogVendors.Where(r => r.IsPreparing).Select(r => r.Predefined.Id));

                Vendors.Clear();
                PredefinedVendors.Clear();
                CatalogVendors.Clear();

                // Both lists are sorted by name, which fixes the display order and decides which
                // child wins below.
                var orderedVendors = dbVendors.OrderBy(x => x.Name).ToList();
                var orderedPredefinedVendors = predefinedVendors.OrderBy(x => x.Name).ToList();

                foreach (var item in orderedVendors)
                    Vendors.Add(new VendorViewModel(item));

                // If there is a predefined vendor that has a child vendor with corresponding id, then the row is
                // added to the list with the predefined vendor on the left and its child (if any) on the right.
                var childVendorsWithParentIds = orderedVendors.
                    Where(v => !string.IsNullOrEmpty(v.ParentId)).
                    GroupBy(v => v.ParentId).ToDictionary(g => g.Key, g => g.First());
                // Because the grouping runs over name-ordered vendors, when two vendors share a
                // `ParentId` only the first by name is paired: with "Beta" and "Alpha" both under
                // P, "Alpha" becomes P's child.
                foreach (var item in orderedPredefinedVendors)
                {
                    var predefinedVendor = new VendorViewModel(item);

                    PredefinedVendors.Add(predefinedVendor);
                    VendorViewModel child = null;
                    if (childVendorsWithParentIds.TryGetValue(item.Id, out var childVendor))
                        child = Vendors.FirstOrDefault(v => v.Id == childVendor.Id);
                    var row = new CatalogVendorRowViewModel(predefinedVendor, child);
                    if (preparingIds.Contains(item.Id)) row.IsPreparing = true;
                    // The dictionary is null when the quality load failed; rows then get no
                    // summary.
                    if (confidenceByVendorId != null &&
                        confidenceByVendorId.TryGetValue(item.Id, out var summary))
                        row.SetQualitySummary(summary);
                    CatalogVendors.Add(row);
                }
            }
            catch (Exception)
            {
                // Any failure shows one generic message. If it happens after the clearing step,
                // the lists remain partly rebuilt.
                _messageDialog.ShowMessage("Cannot load vendors", "Error");
            }
            finally
            {
                CanBeReloaded = true;
            }
        }

        private DelegateCommand<VendorViewModel> _editCommand;

        public DelegateCommand<VendorViewModel> EditCommand => _editCommand ?? (_editCommand = new DelegateCommand<VendorViewModel>(EditAction, IsLocal).
            ObservesProperty(() => SelectedVendor));
        /// <summary>
        /// Both commands need a selected vendor and a parameter whose Id is not the empty string.
        /// </summary>
        private bool IsLocal(VendorViewModel viewModel) => SelectedVendor != null && viewModel != null &&
                                                           viewModel.Id != string.Empty;

        private void EditAction(VendorViewModel viewModel)
        {
            // The request carries the vendor's Id. On save, the existing view model is updated in
            // place rather than replaced, so rows that reference it stay linked.
            var args = new FendeVio.Modules.Main.UI.Vendors.EditVendorNavigationRequest(viewModel.Id);
            var result = _windowManager.ShowDialog("EditVendorView", args);
            if (result is Vendor vendor)
            {
                viewModel.UpdateWith(vendor);
            }
        }

        private DelegateCommand<VendorViewModel> _deleteCommand;

        public DelegateCommand<VendorViewModel> DeleteCommand => _deleteCommand ?? (_deleteCommand = new DelegateCommand<VendorViewModel>(DeleteAction, IsLocal).
            ObservesProperty(() => SelectedVendor));
        private async void DeleteAction(VendorViewModel viewModel)
        {
            var promptResult = _messageDialog.PromptModal(new PromptModalRequest(
                "Confirm Update",
                "Are you sure you want to delete this catalog?\r\nThis decision is not reversible.",
                "Confirm Delete"));
            // Any answer other than `Ok` aborts before the server is called.
            if (promptResult != ModalReturn.Ok) return;
            try
            {
                await _apiClient.Vendors.DeleteVendorAsync(viewModel.Id);
                // The vendor leaves the local lists only after the server has confirmed the
                // delete. Any catalog row pointing at it loses its child by Id match.
                Vendors.Remove(viewModel);
                var parentRow = CatalogVendors.FirstOrDefault(r => r.ChildVendor?.Id == viewModel.Id);
                if (parentRow != null) parentRow.ChildVendor = null;
            }
            catch (ApiException apiEx)
            {
                if (apiEx.StatusCode == 409)
                {
                    try
                    {
                        // A 409 may arrive as the generic `ApiException<T>`, so its `Result` is
                        // read through reflection to reach a `ProblemDetails` title and detail.
                        var exceptionType = apiEx.GetType();
                        if (exceptionType.IsGenericType && exceptionType.GetGenericTypeDefinition() == typeof(ApiException<>))
                        {
                            var resultProperty = exceptionType.GetProperty("Result");
                            if (resultProperty != null)
                            {
                                var problemDetails = resultProperty.GetValue(apiEx) as ProblemDetails;
                                if (problemDetails != null)
                                {
                                    _messageDialog.PromptModal(new PromptModalRequest(
                                        problemDetails.Title ?? "Job Dependency Found",
                                        problemDetails.Detail ?? apiEx.Response,
                                        "Ok"));
                                    return;
                                }
                            }
                        }

                        // When the payload is not a `ProblemDetails`, the rethrow lands in the
                        // catch below, which shows the raw response text instead; a failure inside
                        // the reflection ends up there too.
                        throw;
                    }
                    catch
                    {
                        _messageDialog.PromptModal(new PromptModalRequest(
                            "Job Dependency Found",
                            apiEx.Response,
                            "Ok"));
                    }
                }
                else if (apiEx.StatusCode == 404)
                {
                    // A 404 means the vendor no longer exists on the server, so the message is
                    // shown and the vendor is still removed from `Vendors`.
                    _messageDialog.ShowMessage(apiEx.Response);
                    // Target already deleted elsewhere, so it leaves the list.
                    Vendors.Remove(viewModel);
                }
                else if (apiEx.StatusCode == 403)
                {
                    _errorListService.ShowPermissionDeniedDialog(apiEx.Response);
                }
                else
                {
                    // Status codes other than 409, 404 and 403 are wrapped with context and passed
                    // to the error logger.
                    await _errorLogger.Catch(new Exception($"Unexpected server response deleting a vendor: {apiEx.Message}", apiEx), true);
                }
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(new Exception($"Unexpected error deleting a vendor: {ex.Message}", ex), true);
            }
        }

        /// <summary>
        /// Returns null instead of throwing, so the catalog still loads without quality data. A
        /// duplicate `VendorId` makes `ToDictionary` throw, which also leads to null.
        /// </summary>
        private async Task<Dictionary<string, VendorConfidenceSummary>?> LoadPredefinedQualityByVendorIdAsync()
        {
            try
            {
                var list = await _apiClient.Vendors.GetPredefinedQualityAsync();
                return list.ToDictionary(s => s.VendorId);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex, false);
                return null;
            }
        }
    }

    public static class VendorNameValidation
    {
        /// <summary>
        /// A blank name is invalid. A name exactly equal to `originalName` (case-sensitive) is
        /// valid, so a vendor can keep its own name. Otherwise names are compared trimmed and
        /// lower-cased, so " acme " clashes with "Acme"; vendors with a null name never clash.
        /// </summary>
        public static bool IsItValid(ObservableCollection<VendorViewModel> vendors, string name, string originalName = null)
        {
            if (string.IsNullOrWhiteSpace(name)) return false;
            if (name == originalName) return true;

            foreach (var vendor in vendors)
            {
                if (vendor.Name?.Trim().ToLower() == name.Trim().ToLower())
                {
                    return false;
                }
            }
            return true;
        }

        public static string GetAvailableVendorName(ObservableCollection<VendorViewModel> vendors, string baseName)
        {
            // A blank base returns "New Vendor" without checking it against existing names.
            if (string.IsNullOrWhiteSpace(baseName)) return "New Vendor";

            var existingNames = vendors.Select(x => x.Name).ToList();

            int suffix = 1;
            string newName = baseName;
            // The suffix always goes onto the original base, not the previous try: with "acme" and
            // "Acme (1)" taken, "Acme" yields "Acme (1)", then "Acme (2)", which is returned.
            while (existingNames.Any(vn => vn?.Trim().ToLower() == newName.Trim().ToLower()))
            {
                newName = $"{baseName} ({suffix})";
                suffix++;
            }

            return newName;
        }
    }
}
