using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ValvoTec.Controls.Icons;
using CalvaVex.MVVM.Dialogs;
using Microsoft.AspNetCore.SignalR.Client;
using MongoDB.Bson;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using ToastNotifications.Messages.Error;
using ToastNotifications.Messages.Information;
using ToastNotifications.Messages.Success;
using FendeVio.Api.Models;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Parts;
using FendeVio.Modules.Main.UI.Vendors;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Finishes;

/// <summary>
/// Editable catalog/job finish table with add/edit behavior.
/// This ViewModel owns the page-level edit state, draft-card workflow,
/// navigation persistence, and synchronization back to the shared models.
/// </summary>
public class FinishesViewModel : BindableBase, IWindowManagerAware, INavigationAware, IToasterAware
{
    readonly IMessageDialog? _messageDialog;
    readonly IApiClient? _apiClient;
    private readonly IAppService? _appService;
    private readonly ITelemetry _telemetery;
    readonly IErrorLogger? _errorLogger;
    readonly IEventAggregator? _eventAggregator;
    bool _isInJobMode;
    bool _shouldReOptimizeStocksOnClose;
    bool _isClosing;

    private Vendor? _vendor;
    private Double _defaultCleanUpCutStart;
    private Double _defaultCleanUpCutEnd;

    private string? _title;
    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    public string? Title
    {
        get { return _title; }
        set { SetProperty(ref _title, value); }
    }

    private ObservableCollection<FinishWrapper> _finishesList = new();
    /// <summary>
    /// Gets or sets the finishes list.
    /// </summary>
    public ObservableCollection<FinishWrapper> FinishesList
    {
        get { return _finishesList; }
        set { SetProperty(ref _finishesList, value); }
    }

    private ObservableCollection<Finish> _parentFinishes = new();
    /// <summary>
    /// Gets or sets the parent finishes.
    /// </summary>
    public ObservableCollection<Finish> ParentFinishes
    {
        get { return _parentFinishes; }
        set { SetProperty(ref _parentFinishes, value); }
    }

    // Single-edit workflow state. Generated rows stay visible, and an ephemeral draft row provides the
    // existing Add affordance. Commit either calls the API or updates the job and then returns to view.
    static readonly object AddCardEditTarget = new();
    static readonly object VendorCleanupCutsEditTarget = new();
    object? _editTarget;
    private double? _vendorCleanUpCutStartDraft;
    private double? _vendorCleanUpCutEndDraft;
    bool _reloadAfterEdit;
    bool _isSaving;
    string? _newFinishName;
    FinishWrapper? _newFinishDraft;
    string? _newFinishSuffix;
    double? _newFinishCleanUpCutStart;
    double? _newFinishCleanUpCutEnd;

    /// <summary>
    /// Gets a value indicating whether a new finish is being added.
    /// </summary>
    public bool IsAdding => _editTarget == AddCardEditTarget;
    /// <summary>
    /// Gets a value indicating whether the default cleanup cuts are being edited.
    /// </summary>
    public bool IsEditingVendorCleanupCuts => _editTarget == VendorCleanupCutsEditTarget;
    /// <summary>
    /// Gets the finish being edited, if any.
    /// </summary>
    public FinishWrapper? EditingFinish => _editTarget as FinishWrapper;
    /// <summary>
    /// Gets a value indicating whether a new edit may start.
    /// </summary>
    public bool CanStartEdit => _editTarget is null;
    /// <summary>
    /// Gets why a new edit cannot start, or null when it can.
    /// </summary>
    public string? EditBlockedReason
    {
        get
        {
            if (_editTarget is null)
            {
                return null;
            }
            if (IsAdding)
            {
                return "Add or cancel the new finish first.";
            }
            if (IsEditingVendorCleanupCuts)
            {
                return "Save or cancel the cleanup cuts for all finishes first.";
            }
            return "Save or cancel the finish you're editing first.";
        }
    }

    /// <summary>
    /// Gets or sets the draft default cleanup cut start.
    /// </summary>
    public double? VendorCleanUpCutStartDraft
    {
        get { return _vendorCleanUpCutStartDraft; }
        set { SetProperty(ref _vendorCleanUpCutStartDraft, value); }
    }
    /// <summary>
    /// Gets or sets the draft default cleanup cut end.
    /// </summary>
    public double? VendorCleanUpCutEndDraft
    {
        get { return _vendorCleanUpCutEndDraft; }
        set { SetProperty(ref _vendorCleanUpCutEndDraft, value); }
    }

    /// <summary>
    /// Gets or sets the new finish name.
    /// </summary>
    public string? NewFinishName
    {
        get { return _newFinishName; }
        set
        {
            SetProperty(ref _newFinishName, value);
            RaisePropertyChanged(nameof(NewFinishNameError));
            string? name = value?.Trim();
            // An empty or whitespace name is not pushed into the draft, so the draft keeps its
            // last non-empty name. The draft's CALVOBEX base is refreshed only when the name actually
            // changes.
            if (NewFinishDraft is not null && !string.IsNullOrEmpty(name) && NewFinishDraft.Name != name)
            {
                NewFinishDraft.Name = name;
                NewFinishDraft.RefreshCalvobexBaseForName();
            }
        }
    }
    /// <summary>
    /// Gets the draft row of the finish being added.
    /// </summary>
    public FinishWrapper? NewFinishDraft => _newFinishDraft;
    /// <summary>
    /// Gets the error for the new finish name, or null when the name is free.
    /// </summary>
    public string? NewFinishNameError
    {
        get
        {
            string? name = NewFinishName?.Trim();
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // The comparison ignores case, so "Anodized" and "anodized" count as the same name.
            FinishWrapper? existing = FinishesList.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
            if (existing is not null)
            {
                return $"There is already a finish named {existing.Name}.";
            }
            return null;
        }
    }
    /// <summary>
    /// Gets or sets the new finish suffix.
    /// </summary>
    public string? NewFinishSuffix
    {
        get { return _newFinishSuffix; }
        set { SetProperty(ref _newFinishSuffix, value); }
    }
    /// <summary>
    /// Gets or sets the new finish cleanup cut start.
    /// </summary>
    public double? NewFinishCleanUpCutStart
    {
        get { return _newFinishCleanUpCutStart; }
        set { SetProperty(ref _newFinishCleanUpCutStart, value); }
    }
    /// <summary>
    /// Gets or sets the new finish cleanup cut end.
    /// </summary>
    public double? NewFinishCleanUpCutEnd
    {
        get { return _newFinishCleanUpCutEnd; }
        set { SetProperty(ref _newFinishCleanUpCutEnd, value); }
    }

    private DelegateCommand? _closeCommand;
    /// <summary>
    /// Gets the close command.
    /// </summary>
    public DelegateCommand CloseCommand => _closeCommand ??= new DelegateCommand(Cancel);
    private void Cancel()
    {
        WindowManager!.GoBack();
    }

    /// <summary>
    /// Gets or sets the add command.
    /// </summary>
    public ICommand? AddCommand { get; set; }
    /// <summary>
    /// Gets the start add command.
    /// </summary>
    public DelegateCommand StartAddCommand { get; }
    /// <summary>
    /// Gets the cancel add command.
    /// </summary>
    public DelegateCommand CancelAddCommand { get; }
    /// <summary>
    /// Gets the delete command.
    /// </summary>
    public DelegateCommand<FinishWrapper> DeleteCommand { get; }
    private DelegateCommand<FinishWrapper>? _editFinishCommand;
    /// <summary>
    /// Gets the edit finish command.
    /// </summary>
    public DelegateCommand<FinishWrapper> EditFinishCommand => _editFinishCommand ??= new DelegateCommand<FinishWrapper>(BeginEdit, finish => finish is not null && CanStartEdit);
    private DelegateCommand? _cancelEditCommand;
    /// <summary>
    /// Gets the cancel edit command.
    /// </summary>
    public DelegateCommand CancelEditCommand => _cancelEditCommand ??= new DelegateCommand(CancelEdit);

    private DelegateCommand? _editVendorCleanupCutsCommand;
    /// <summary>
    /// Begins editing the default cleanup cuts: draft properties on the page, Save/Cancel arbitrate,
    /// and nothing is written until Save.
    /// </summary>
    public DelegateCommand EditVendorCleanupCutsCommand => _editVendorCleanupCutsCommand
        ??= new DelegateCommand(BeginVendorCleanupCutsEdit, () => CanStartEdit && Vendor is not null)
            .ObservesProperty(() => Vendor);
    private DelegateCommand? _cancelVendorCleanupCutsCommand;
    /// <summary>
    /// Gets the cancel vendor cleanup cuts command.
    /// </summary>
    public DelegateCommand CancelVendorCleanupCutsCommand => _cancelVendorCleanupCutsCommand ??= new DelegateCommand(CancelVendorCleanupCutsEdit);

    private void BeginVendorCleanupCutsEdit()
    {
        if (!CanStartEdit || Vendor is null)
        {
            return;
        }
        VendorCleanUpCutStartDraft = Vendor.DefaultCleanUpCutStart;
        VendorCleanUpCutEndDraft = Vendor.DefaultCleanUpCutEnd;
        SetEditTarget(VendorCleanupCutsEditTarget);
    }

    private async void CancelVendorCleanupCutsEdit()
    {
        if (!IsEditingVendorCleanupCuts || _isSaving)
        {
            return;
        }
        SetEditTarget(null);
        await ReloadIfDeferredAsync();
    }

    /// <summary>
    /// An empty draft field counts as 0, matching the value that Save writes.
    /// </summary>
    private bool VendorCleanupCutsChanged => Vendor is not null
        && ((VendorCleanUpCutStartDraft ?? 0) != Vendor.DefaultCleanUpCutStart
            || (VendorCleanUpCutEndDraft ?? 0) != Vendor.DefaultCleanUpCutEnd);
    /// <summary>
    /// Saves the pending vendor cleanup cuts edit.
    /// </summary>
    /// <returns>A task that returns true when the operation succeeds.</returns>
    public async Task<bool> SaveVendorCleanupCutsAsync()
    {
        Vendor? vendor = Vendor;
        if (!IsEditingVendorCleanupCuts || _isSaving || vendor is null)
        {
            return false;
        }
        // When nothing changed, Save skips the write but still closes the edit.
        if (VendorCleanupCutsChanged)
        {
            _isSaving = true;
            try
            {
                if (!await WriteVendorCleanupCutsAsync(vendor, VendorCleanUpCutStartDraft ?? 0, VendorCleanUpCutEndDraft ?? 0))
                {
                    return false;
                }
            }
            finally
            {
                _isSaving = false;
            }
        }
        SetEditTarget(null);
        await ReloadIfDeferredAsync();
        return true;
    }

    /// <summary>
    /// Writes the new cuts to the vendor first, because the job or vendor update sends that object.
    /// On any failure the previous values are restored, so the page never shows unsaved cuts as
    /// saved.
    /// </summary>
    private async Task<bool> WriteVendorCleanupCutsAsync(Vendor vendor, double start, double end)
    {
        double previousStart = vendor.DefaultCleanUpCutStart;
        double previousEnd = vendor.DefaultCleanUpCutEnd;
        vendor.DefaultCleanUpCutStart = start;
        vendor.DefaultCleanUpCutEnd = end;
        try
        {
            // In job mode the vendor is the job's own vendor, so saving the job saves the cuts.
            // Stocks are re-optimized on close because cleanup cuts change cut lengths.
            if (IsInJobMode)
            {
                Job job = _appService!.Job ?? throw new InvalidOperationException("Cannot save the job's cleanup cuts without an open job.");
                await _apiClient!.JobPatchClient.UpdateJob(job);
                ShouldReOptimizeStocksOnClose = true;
            }
            else
            {
                EditVendorViewModel.AddHttpToWebsiteUrl(vendor);
                await _apiClient!.Vendors.UpdateAsync(vendor);
            }
        }
        catch (Exception ex)
        {
            vendor.DefaultCleanUpCutStart = previousStart;
            vendor.DefaultCleanUpCutEnd = previousEnd;
            _errorLogger!.Catch2(ex);
            return false;
        }
        // The originals advance only after a successful write. This is what keeps OnNavigatedFrom
        // from saving the same cuts a second time.
        OriginalVendorCleanUpCutStart = start;
        OriginalVendorCleanUpCutEnd = end;
        RaisePropertyChanged(nameof(Vendor));
        return true;
    }

    private void StartAdd()
    {
        if (!CanStartEdit || VendorId is null)
        {
            return;
        }
        ResetNewFinish();
        // The draft gets a client-side id so that it can appear in row contexts before the server
        // assigns the real id on create.
        FinishWrapper draft = new(ObjectId.GenerateNewId().ToString(), VendorId, "")
        {
            DatasetId = _appService!.DatasetId
        };
        _newFinishDraft = draft;
        // Edits on the draft can change whether Add is allowed, so the draft's changes feed the
        // Add command's can-execute.
        draft.PropertyChanged += OnNewFinishDraftChanged;
        SyncDraft(draft);
        draft.BeginEdit();
        RaisePropertyChanged(nameof(NewFinishDraft));
        SetEditTarget(AddCardEditTarget);
    }

    private async void CancelAdd()
    {
        if (!IsAdding)
        {
            return;
        }
        SetEditTarget(null);
        ResetNewFinish();
        await ReloadIfDeferredAsync();
    }

    private void ResetNewFinish()
    {
        DetachDraft();
        NewFinishName = null;
        NewFinishSuffix = null;
        NewFinishCleanUpCutStart = null;
        NewFinishCleanUpCutEnd = null;
    }

    private void DetachDraft()
    {
        if (_newFinishDraft is null)
        {
            return;
        }
        _newFinishDraft.PropertyChanged -= OnNewFinishDraftChanged;
        _newFinishDraft = null;
        RaisePropertyChanged(nameof(NewFinishDraft));
    }

    private void OnNewFinishDraftChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Edits on the draft can change whether Add is allowed.
        (AddCommand as DelegateCommand)?.RaiseCanExecuteChanged();
    }
    /// <summary>
    /// Synchronizes the wrapper state.
    /// </summary>
    /// <param name="draft">The draft.</param>
    private void SyncDraft(FinishWrapper draft)
    {
        // The draft's context includes the draft itself alongside the saved rows, so its name and
        // source rules are checked against the full set.
        List<Finish> existing = FinishesList.Select(finish => finish.Model).ToList();
        existing.Add(draft.Model);
        draft.SetContext(new FinishRowContext(existing, ParentFinishes.ToList(), ShowParentLinkage));
        SyncOptions(draft.PriceSourceChoices, BaseFinishChoices());
    }

    private void BeginEdit(FinishWrapper? finish)
    {
        if (finish is null || !CanStartEdit)
        {
            return;
        }
        finish.BeginEdit();
        SetEditTarget(finish);
    }

    private async void CancelEdit()
    {
        if (EditingFinish is not { } finish || _isSaving)
        {
            return;
        }
        finish.CancelEdit();
        SetEditTarget(null);
        // Regenerate the row state of the grid after the edit closes.
        RefreshRowState();
        await ReloadIfDeferredAsync();
    }
    /// <summary>
    /// Saves the pending edit.
    /// </summary>
    /// <returns>A task that returns true when the operation succeeds.</returns>
    public async Task<bool> SaveEditAsync()
    {
        // The edit stays open when its rules fail. Saving with no changes simply closes the edit
        // without writing anything.
        if (EditingFinish is not { } finish || _isSaving || !finish.CanSaveEdit)
        {
            return false;
        }
        bool hasChanges = finish.HasChanges;
        if (hasChanges)
        {
            _isSaving = true;
            try
            {
                if (!await SaveFinishAsync(finish))
                {
                    return false;
                }
            }
            finally
            {
                _isSaving = false;
            }
        }
        finish.EndEdit();
        SetEditTarget(null);
        RefreshRowState();
        // Only a real change is announced. Other pages are notified without a reload request, so
        // this page does not reload itself.
        if (hasChanges)
        {
            PublishFinishesUpdated(reloadFinishList: false);
        }
        await ReloadIfDeferredAsync();
        return true;
    }
    /// <summary>
    /// Creates the add command.
    /// </summary>
    /// <returns>The result of the operation.</returns>
    private DelegateCommand CreateAddCommand()
    {
        // NewFinishName is a property, not a command parameter, so it is an explicit observable input.
        DelegateCommand command = new DelegateCommand(AddFinishExecute, CanAddFinishExecute)
            .ObservesProperty(() => NewFinishName);
        command.CanExecuteChanged += (_, _) =>
        {
            RaisePropertyChanged(nameof(CanAddFinish));
            RaisePropertyChanged(nameof(AddToolTip));
        };
        return command;
    }
    /// <summary>
    /// Gets the add tool tip.
    /// </summary>
    public string AddToolTip => AddBlockedReason ?? "Add this finish (Enter)";
    /// <summary>
    /// Gets a value indicating whether add finish is available.
    /// </summary>
    public bool CanAddFinish => CanAddFinishExecute();

    private bool CanAddFinishExecute()
    {
        return AddBlockedReason is null;
    }

    // Why the add button is disabled, naming the offending value. Null once both the name and the
    // draft's rules are satisfied. Drives the button's tooltip and gates CanAddFinishExecute.
    private string? AddBlockedReason
    {
        get
        {
            if (string.IsNullOrWhiteSpace(NewFinishName))
            {
                return "Enter a name for the new finish.";
            }
            // The checks run in this order: the name is required first, then uniqueness, then the
            // draft's own rules.
            return NewFinishNameError ?? NewFinishDraft?.SaveBlockedReason;
        }
    }
    // True once the user has typed into any of the add-finish inputs (name, suffix, cleanup cuts) or
    // changed the draft. Used by the unsaved-edit prompt.
    private bool NewFinishHasValues =>
        !string.IsNullOrWhiteSpace(NewFinishName)
        || !string.IsNullOrWhiteSpace(NewFinishSuffix)
        || NewFinishCleanUpCutStart.HasValue
        || NewFinishCleanUpCutEnd.HasValue
        || NewFinishDraft?.HasChanges == true;

    private async void AddFinishExecute()
    {
        await AddFinishAsync();
    }
    /// <summary>
    /// Adds a finish.
    /// </summary>
    /// <returns>A task that returns true when the operation succeeds.</returns>
    public async Task<bool> AddFinishAsync()
    {
        try
        {
            if (VendorId is null)
            {
                throw new InvalidOperationException("Cannot call this function while VendorId is null");
            }
            FinishWrapper? draft = NewFinishDraft;
            if (draft is null || !CanAddFinishExecute())
            {
                return false;
            }
            // Write the inputs into the draft and let it validate, so Add and the inline row cannot disagree.
            string name = NewFinishName!.Trim();
            if (draft.Name != name)
            {
                draft.Name = name;
            }
            draft.PartSuffix = NewFinishSuffix;
            draft.CleanUpCutStart = NewFinishCleanUpCutStart;
            draft.CleanUpCutEnd = NewFinishCleanUpCutEnd;
            draft.DatasetId = _appService!.DatasetId;
            if (!draft.CanSaveEdit)
            {
                return false;
            }

            if (IsInJobMode)
            {
                Job job = _appService.Job ?? throw new InvalidOperationException("Cannot add a finish in job mode without an open job.");
                // A new job finish starts at version 1.
                draft.Model.Version = 1;
                // The job stores its own deep copy, so later edits to the draft row do not reach
                // into the job before a save.
                Finish jobFinish = draft.Model.DeepCopy();
                job.Finishes.Add(jobFinish);
                try
                {
                    await _apiClient!.JobPatchClient.UpdateJob(job);
                }
                catch
                {
                    // Takes the copy out again so the in-memory job matches what the server still
                    // holds. The exception then reaches the outer catch, which logs it and returns
                    // false.
                    job.Finishes.Remove(jobFinish);
                    throw;
                }
            }
            else
            {
                // Write a pending CALVOBEX base first, then the child finish.
                if (draft.PendingCalvobexBase is not null
                    && !await AddPendingCalvobexBaseAsync(draft, VendorId))
                {
                    return false;
                }
                // The client-generated id is held back so that it can be put back if the create
                // call throws. Without this, the draft would be left with a null id.
                string clientId = draft.Model.Id!;
                // The id is cleared because the server assigns the real one, and the row then
                // takes the id the server returns.
                draft.Model.Id = null; // Server generates the real id.
                Finish created;
                try
                {
                    created = await _apiClient!.Finishes.CreateAsync(draft.Model);
                }
                catch
                {
                    draft.Model.Id = clientId;
                    throw;
                }
                draft.Model.Id = created.Id;
                draft.Model.Version = 1;
            }
            // These steps run only after the server or job write succeeded. A failed add leaves
            // the draft and its inputs in place for another try.
            draft.EndEdit();
            draft.MarkSaved();
            // Detaching before the draft is added to FinishesList stops draft change events from
            // firing Add's can-execute checks for a row that is now saved.
            DetachDraft();
            FinishesList.Add(draft);
            SetEditTarget(null);
            NewFinishName = null;
            NewFinishSuffix = null;
            NewFinishCleanUpCutStart = null;
            NewFinishCleanUpCutEnd = null;
            RefreshRowState();
            PublishFinishesUpdated(reloadFinishList: false);
            await ReloadIfDeferredAsync();
            return true;
        }
        catch (Exception ex)
        {
            _errorLogger!.Catch2(ex);
            return false;
        }
    }

    // Deletion is offered only for catalog finishes and only while no other edit is open.
    private bool CanDelete(FinishWrapper finish) => !IsInJobMode && CanStartEdit;

    private async void DeleteExecute(FinishWrapper finish)
    {
        try
        {
            if (finish is null || !CanDelete(finish))
            {
                return;
            }
            // Checks the local list first for finishes that use this one, so a delete blocked by
            // the client never reaches the server.
            string? inUse = Finish.GetDeleteBlockedReason(
                finish.Model,
                FinishesList.Select(f => f.Model));
            if (inUse is not null)
            {
                _messageDialog!.ShowMessage(inUse, FinishInUseTitle);
                return;
            }
            if (!_messageDialog!.Prompt(
                $"Delete {finish.Name}?\r\n\r\nIts prices will no longer show in the parts grid.",
                "Delete finish"))
            {
                return;
            }
            // The server re-checks for consumers, so a 409 here is the same "in use" case.
            await _apiClient!.Finishes.DeleteAsync(finish.Model.Id!);
            FinishesList.Remove(finish);
            RefreshRowState();
            PublishFinishesUpdated(reloadFinishList: false);
        }
        catch (ApiException ex) when (ex.StatusCode == 409)
        {
            string? detail = TryGetProblemDetail(ex);
            if (detail is not null)
            {
                _messageDialog!.ShowMessage(detail, FinishInUseTitle);
            }
            else
            {
                _errorLogger!.Display(ex, FinishInUseTitle);
            }
        }
        catch (Exception ex)
        {
            _errorLogger!.Catch2(ex);
        }
    }

    private const string FinishInUseTitle = "Finish in use";

    private const string AddCalvobexBaseTitle = "Cannot add the CALVOBEX base finish";

    public const string UnsavedEditTitle = "Unsaved changes";
    public const string DiscardOption = "Discard";

    private DelegateCommand<FinishWrapper>? _setJobFinishCommand;
    /// <summary>
    /// Gets the set job finish command.
    /// </summary>
    public DelegateCommand<FinishWrapper> SetJobFinishCommand => _setJobFinishCommand ??=
        new DelegateCommand<FinishWrapper>(SetJobFinishExecute, CanSetJobFinish)
            .ObservesProperty(() => IsInJobMode);

    private bool CanSetJobFinish(FinishWrapper? finish)
    {
        // The finish that is already chosen cannot be chosen again, and the choice waits until any
        // open edit closes.
        return IsInJobMode && CanStartEdit && finish is not null && finish.IsJobFinish != true;
    }

    private async void SetJobFinishExecute(FinishWrapper finish)
    {
        await SetJobFinishAsync(finish);
    }
    /// <summary>
    /// Sets the job finish.
    /// </summary>
    /// <param name="finish">The finish.</param>
    /// <returns>A task that returns true when the operation succeeds.</returns>
    public async Task<bool> SetJobFinishAsync(FinishWrapper? finish)
    {
        if (finish is null || !CanSetJobFinish(finish) || _isSaving)
        {
            return false;
        }
        Job? job = _appService!.Job;
        try
        {
            if (job is null)
            {
                throw new InvalidOperationException("Cannot set the job finish without an open job.");
            }
            // Resolve to the job's own finish model. The job references its own copy of the chosen finish.
            Finish jobFinish = job.Finishes.FirstOrDefault(f => f.Id == finish.Model.Id)
                ?? throw new InvalidOperationException($"{finish.Name} is no longer in this job. Close and reopen the finishes to see the job's current finishes.");
            // The previous choice is captured so all three fields can be restored together if the
            // update fails.
            string? previousFinishId = job.FinishId;
            Finish? previousFinish = job.Finish;
            string? previousFinishName = job.FinishName;
            job.FinishId = jobFinish.Id;
            job.Finish = jobFinish;
            job.FinishName = jobFinish.Name;
            _isSaving = true;
            try
            {
                await _apiClient!.JobPatchClient.UpdateJob(job);
            }
            catch
            {
                job.FinishId = previousFinishId;
                job.Finish = previousFinish;
                job.FinishName = previousFinishName;
                throw;
            }
            finally
            {
                _isSaving = false;
            }
        }
        catch (Exception ex)
        {
            _errorLogger!.Catch2(ex);
            return false;
        }
        // Rows are flagged only after a successful write, so exactly one row holds IsJobFinish.
        foreach (FinishWrapper wrapper in FinishesList)
        {
            wrapper.IsJobFinish = wrapper == finish;
        }
        ShouldReOptimizeStocksOnClose = true;
        SetJobFinishCommand.RaiseCanExecuteChanged();
        _eventAggregator?.GetEvent<JobUpdatedEvent>().Publish(job);
        return true;
    }

    // The API's ProblemDetails.Detail for a failed call. Any failure to read it means there is no
    // detail to show.
    private static string? TryGetProblemDetail(ApiException exception)
    {
        try
        {
            return exception.GetProblemDetails().Detail;
        }
        catch (Exception)
        {
            return null;
        }
    }
    /// <summary>
    /// Saves the finish.
    /// </summary>
    /// <param name="finish">The finish.</param>
    /// <returns>A task that returns true when the operation succeeds.</returns>
    private async Task<bool> SaveFinishAsync(FinishWrapper finish)
    {
        try
        {
            if (IsInJobMode)
            {
                Job? job = _appService!.Job;
                if (job is null)
                {
                    throw new InvalidOperationException("Cannot edit finish in job mode without an open job.");
                }
                // Matching is by id. A missing id means the job's finishes were replaced while the
                // row was open.
                int index = job.Finishes.FindIndex(f => f.Id == finish.Model.Id);
                if (index < 0)
                {
                    throw new InvalidOperationException($"{finish.Name} is no longer in this job. Cancel to see the job's current finishes.");
                }
                Finish previousFinish = job.Finishes[index];
                Finish? previousJobFinish = job.Finish;
                string? previousJobFinishName = job.FinishName;
                // The job gets a fresh deep copy, so the row can keep editing without touching the
                // saved job.
                job.Finishes[index] = finish.Model.DeepCopy();
                // When the edited finish is the chosen one, job.Finish is repointed to the new
                // copy. Otherwise it would still reference the replaced object.
                if (finish.IsJobFinish == true)
                {
                    job.Finish = job.Finishes[index];
                    job.FinishName = finish.Name;
                }
                ShouldReOptimizeStocksOnClose = true;
                try
                {
                    await _apiClient!.JobPatchClient.UpdateJob(job);
                }
                catch
                {
                    job.Finishes[index] = previousFinish;
                    job.Finish = previousJobFinish;
                    job.FinishName = previousJobFinishName;
                    throw;
                }
                if (_isClosing && ShouldReOptimizeStocksOnClose)
                {
                    _appService.Job?.Elevations.ForEach(e => e.IsDirty = true);
                    await _appService.ProcessElevations(20, false);
                }
            }
            else
            {
                if (VendorId is null)
                {
                    throw new InvalidOperationException("VendorId should be set before calling EditFinish function.");
                }
                // Older finishes may carry no version, and they are treated as version 1.
                finish.Model.Version ??= 1;
                if (finish.PendingCalvobexBase is not null
                    && !await AddPendingCalvobexBaseAsync(finish, VendorId))
                {
                    return false;
                }
                // A row without an id was never created on the server, so it is created here under
                // this vendor rather than updated.
                if (finish.Model.Id is null)
                {
                    finish.VendorId = VendorId;
                    _ = await _apiClient!.Finishes.CreateAsync(finish.Model);
                }
                else
                {
                    await _apiClient!.Finishes.UpdateAsync(finish.Model);
                }
            }
            finish.MarkSaved();
            return true;
        }
        catch (Exception ex)
        {
            _errorLogger!.Catch2(ex);
            return false;
        }
    }

    /// <summary>
    /// Creates, or reuses, the server snapshot of the pending CALVOBEX base, then links the finish to
    /// it. Only an ApiException that carries a problem detail is shown here; any other failure
    /// propagates to the caller's catch.
    /// </summary>
    private async Task<bool> AddPendingCalvobexBaseAsync(FinishWrapper finish, string vendorId)
    {
        Finish pendingBase = finish.PendingCalvobexBase!;
        Finish baseFinish;
        try
        {
            baseFinish = await _apiClient!.Finishes.CreateFromCalvobexAsync(new CreateFinishFromCalvobexRequest
            {
                VendorId = vendorId,
                CalvobexFinishId = pendingBase.Id!
            });
        }
        catch (ApiException ex) when (TryGetProblemDetail(ex) is { } detail)
        {
            _messageDialog!.ShowMessage(detail, AddCalvobexBaseTitle);
            return false;
        }

        // The server may return an existing snapshot for this CALVOBEX source; add it to the page only
        // when it is not listed yet.
        if (!FinishesList.Any(row => row.Model.Id == baseFinish.Id))
        {
            FinishesList.Add(new FinishWrapper(baseFinish));
            PublishFinishesUpdated(reloadFinishList: false);
        }
        // Row state is refreshed before resolving, so the new base is among the price-source
        // choices that the finish is checked against.
        RefreshRowState();

        string? error = finish.ResolvePendingCalvobexBase(baseFinish);
        if (error is not null)
        {
            _messageDialog!.ShowMessage(error, AddCalvobexBaseTitle);
            return false;
        }
        return true;
    }
    /// <summary>
    /// Shows a dialog carrying a finish-grid validation message.
    /// </summary>
    /// <param name="message">The message.</param>
    public void ShowFinishMessage(string message)
    {
        _messageDialog!.ShowMessage(message);
    }

    private DelegateCommand? _syncFinishesToCatalogCommand;
    /// <summary>
    /// Gets the sync finishes to catalog command.
    /// </summary>
    public DelegateCommand SyncFinishesToCatalogCommand => _syncFinishesToCatalogCommand ??= new DelegateCommand(SyncFinishesToCatalog);

    private void SyncFinishesToCatalog()
    {
        // Temporarily disabled pending a review.
        try
        {
            if (!IsInJobMode)
            {
                throw new InvalidOperationException("Cannot sync finishes to catalog when not in job mode.");
            }
            if (_appService!.Job is null)
            {
                throw new InvalidOperationException("Cannot sync catalog finishes to job without an open job.");
            }
            throw new NotImplementedException("This function has been temporarily disabled pending a review");
        }
        catch (Exception ex)
        {
            _errorLogger!.Catch2(ex, false);
            QuickToaster.ShowError("Could not update the catalog from this job");
        }
    }

    private DelegateCommand? _syncCatalogFinishesToJobCommand;
    /// <summary>
    /// Gets the sync catalog finishes to job command.
    /// </summary>
    public DelegateCommand SyncCatalogFinishesToJobCommand => _syncCatalogFinishesToJobCommand ??= new DelegateCommand(SyncCatalogFinishesToJob);

    private async void SyncCatalogFinishesToJob()
    {
        try
        {
            if (!CanStartEdit)
            {
                return;
            }
            if (!IsInJobMode)
            {
                throw new InvalidOperationException("Cannot sync catalog finishes to job when not in job mode.");
            }
            if (_appService!.Job is null)
            {
                throw new InvalidOperationException("Cannot sync catalog finishes to job without an open job.");
            }
            if (VendorId is null)
            {
                throw new InvalidOperationException("Cannot sync catalog finishes to job while VendorId is null.");
            }
            if (!_messageDialog!.Prompt("Replaces this job's finishes with the catalog. The catalog is not changed.\r\n\r\nAre you sure you want to continue?", "Copy catalog finishes into this job"))
            {
                return;
            }
            Job job = _appService.Job;
            List<Finish>? catalogFinishes = await _apiClient!.Finishes.GetAllByVendorIdAsync(VendorId);
            // A null result is treated as an error, while an empty list is only reported to the
            // user. In both cases the job is left unchanged.
            if (catalogFinishes is null)
            {
                throw new Exception("No catalog finishes to copy.");
            }
            if (catalogFinishes.Count == 0)
            {
                QuickToaster.ShowInformation("No catalog finishes to copy.");
                return;
            }
            job.Finishes = catalogFinishes;
            // The chosen finish is re-resolved by id among the copied finishes. If the catalog has
            // no finish with that id, the job ends up with no chosen finish.
            job.Finish = catalogFinishes.FirstOrDefault(f => f.Id == job.FinishId);
            job.FinishName = job.Finish?.Name;
            ShouldReOptimizeStocksOnClose = true;
            await _apiClient.JobPatchClient.UpdateJob(job);
            // Reloading rebuilds the rows from the replaced job finishes, so the rows no longer
            // hold copies of the old ones.
            LoadJobFinishes();
            PublishFinishesUpdated(reloadFinishList: false);
            QuickToaster.ShowSuccess("Job finishes updated\r\nfrom the catalog");
        }
        catch (Exception ex)
        {
            _errorLogger!.Catch2(ex, false);
            QuickToaster.ShowError("Could not update this job from the catalog");
        }
    }

    // Saved finishes without a price source of their own; these may serve as another finish's price source.
    private List<(string FinishId, string FinishName)> BaseFinishChoices()
    {
        return FinishesList
            .Where(finish => !finish.HasPriceSource && !string.IsNullOrEmpty(finish.Model.Id))
            .Select(finish => (finish.Model.Id!, finish.Name))
            .ToList();
    }

    /// <summary>
    /// Rebuilds the shared row context and every row's price-source choices after the list changes.
    /// The add draft is included so its validation sees the current rows.
    /// </summary>
    private void RefreshRowState()
    {
        FinishRowContext context = new(
            FinishesList.Select(finish => finish.Model).ToList(),
            ParentFinishes.ToList(),
            ShowParentLinkage);
        List<(string FinishId, string FinishName)> choices = BaseFinishChoices();
        foreach (FinishWrapper wrapper in FinishesList)
        {
            // A finish is never offered as its own price source.
            List<(string FinishId, string FinishName)> options = choices
                .Where(option => option.FinishId != wrapper.Model.Id)
                .ToList();
            SyncOptions(wrapper.PriceSourceChoices, options);
            wrapper.SetContext(context);
        }
        if (_newFinishDraft is not null)
        {
            SyncDraft(_newFinishDraft);
        }
        RaisePropertyChanged(nameof(NewFinishNameError));
        (AddCommand as DelegateCommand)?.RaiseCanExecuteChanged();
    }

    // Index-stable update of one row's price-source choices. Mutating in place, instead of clearing and
    // refilling the collection, keeps the bound selections from being reset.
    private static void SyncOptions(ObservableCollection<FinishPriceSourceOption> target, IReadOnlyList<(string FinishId, string FinishName)> desired)
    {
        for (int desiredIndex = 0; desiredIndex < desired.Count; desiredIndex++)
        {
            (string finishId, string finishName) = desired[desiredIndex];
            int currentIndex = -1;
            // The search starts at desiredIndex because every slot before it already holds its
            // final option.
            for (int i = desiredIndex; i < target.Count; i++)
            {
                if (target[i].FinishId == finishId)
                {
                    currentIndex = i;
                    break;
                }
            }
            if (currentIndex < 0)
            {
                target.Insert(desiredIndex, new FinishPriceSourceOption(finishId, finishName));
            }
            else
            {
                if (currentIndex != desiredIndex)
                {
                    target.Move(currentIndex, desiredIndex);
                }
                // The name is refreshed even when the id matches, so a renamed base finish shows
                // its new name.
                target[desiredIndex].Name = finishName;
            }
        }
        // Whatever remains past the desired count was not asked for and is dropped from the end.
        while (target.Count > desired.Count)
        {
            target.RemoveAt(target.Count - 1);
        }
    }

    private void PublishFinishesUpdated(bool reloadFinishList)
    {
        _eventAggregator?.GetEvent<FinishesUpdatedEvent>().Publish(
            new FinishesUpdatedEventArgs(IsInJobMode, VendorId, reloadFinishList));
    }

    /// <summary>
    /// Reloads only for events that ask for it and that match this page's scope. A catalog page
    /// matches only the same vendor id, while any job-mode event matches a job-mode page.
    /// </summary>
    private async void OnFinishesUpdated(FinishesUpdatedEventArgs args)
    {
        try
        {
            if (!args.ReloadFinishList)
            {
                return;
            }
            bool sameScope = IsInJobMode == args.IsJob
                && (IsInJobMode || string.Equals(VendorId, args.VendorId, StringComparison.Ordinal));
            if (!sameScope)
            {
                return;
            }
            // Reloading during an edit would clear the open row or draft. The reload is deferred
            // instead, and runs when the edit closes.
            if (!CanStartEdit)
            {
                _reloadAfterEdit = true;
                return;
            }
            await ReloadFinishesAsync();
        }
        catch (Exception ex)
        {
            _errorLogger!.Catch2(ex);
        }
    }
    private async Task ReloadFinishesAsync()
    {
        if (IsInJobMode)
        {
            LoadJobFinishes();
        }
        else
        {
            await LoadCatalogFinishes();
        }
    }

    /// <summary>
    /// Runs the reload deferred by OnFinishesUpdated once no edit is open. Errors are logged, so a
    /// failed reload does not fail the save or cancel that triggered it.
    /// </summary>
    private async Task ReloadIfDeferredAsync()
    {
        if (!_reloadAfterEdit || !CanStartEdit)
        {
            return;
        }
        try
        {
            await ReloadFinishesAsync();
        }
        catch (Exception ex)
        {
            _errorLogger!.Catch2(ex);
        }
    }

    /// <summary>
    /// Every property and command that depends on the edit target is refreshed here, so buttons
    /// enable and disable together. A new command gated on CanStartEdit needs a line here as well.
    /// </summary>
    private void SetEditTarget(object? target)
    {
        _editTarget = target;
        RaisePropertyChanged(nameof(IsAdding));
        RaisePropertyChanged(nameof(IsEditingVendorCleanupCuts));
        RaisePropertyChanged(nameof(EditingFinish));
        RaisePropertyChanged(nameof(CanStartEdit));
        RaisePropertyChanged(nameof(EditBlockedReason));
        StartAddCommand.RaiseCanExecuteChanged();
        EditFinishCommand.RaiseCanExecuteChanged();
        DeleteCommand.RaiseCanExecuteChanged();
        SetJobFinishCommand.RaiseCanExecuteChanged();
        EditVendorCleanupCutsCommand.RaiseCanExecuteChanged();
    }

    private void ResetEditState()
    {
        EditingFinish?.CancelEdit();
        SetEditTarget(null);
        ResetNewFinish();
        _reloadAfterEdit = false;
    }

    /// <summary>
    /// Builds the prompt for the open edit when it holds unsaved input, or returns null when there is
    /// nothing to save.
    /// </summary>
    /// <param name="hasUnreadableInput">Whether the page holds uncommitted text it could not read.</param>
    /// <returns>The prompt, or null.</returns>
    public UnsavedEditPrompt? GetUnsavedEditPrompt(bool hasUnreadableInput = false)
    {
        if (EditingFinish is { } finish)
        {
            // Unreadable input forces the prompt even when no bound value changed, because that
            // input cannot be compared.
            if (!finish.HasChanges && !hasUnreadableInput)
            {
                return null;
            }
            return new UnsavedEditPrompt($"Save changes to {finish.NameBeforeEdit}?", "Save");
        }
        if (IsAdding)
        {
            if (!NewFinishHasValues && !hasUnreadableInput)
            {
                return null;
            }
            string? name = NewFinishName?.Trim();
            return new UnsavedEditPrompt(
                string.IsNullOrEmpty(name) ? "Add the new finish?" : $"Add the new finish {name}?",
                "Add");
        }
        if (IsEditingVendorCleanupCuts)
        {
            if (!VendorCleanupCutsChanged && !hasUnreadableInput)
            {
                return null;
            }
            return new UnsavedEditPrompt("Save changes to cleanup cuts for all finishes?", "Save");
        }
        return null;
    }

    /// <summary>
    /// If the page holds unsaved input (edit-session drafts on finish rows, the Add-finish row, or the
    /// cleanup-cuts fields), asks whether to save it now and reports the outcome. Returns true when no
    /// prompt was needed, the input was discarded, or Save completed; false when navigation should not
    /// proceed (the user canceled, or the save did not complete).
    /// When <paramref name="unreadableInputMessage"/> is set, the page also has uncommitted text it could
    /// not read (the inline row editors), so the prompt stands even when no bound value changed.
    /// </summary>
    public async Task<bool> ConfirmLeaveAsync(string? unreadableInputMessage = null)
    {
        UnsavedEditPrompt? prompt = GetUnsavedEditPrompt(hasUnreadableInput: unreadableInputMessage is not null);
        if (prompt is null)
        {
            return true;
        }
        // Affirmative saves, Negative discards, and None, meaning the dialog was dismissed, keeps
        // the user on the page.
        ModalReturn choice = _messageDialog!.PromptModal(new PromptModalRequest(
            UnsavedEditTitle,
            prompt.Message,
            prompt.SaveLabel,
            null,
            null,
            DiscardOption));
        switch (choice)
        {
            case ModalReturn.Affirmative:
                // Unreadable input blocks the save and is named to the user.
                return await SaveOpenEditAsync(unreadableInputMessage);
            case ModalReturn.Negative:
                DiscardOpenEdit();
                return true;
            case ModalReturn.None:
                return false;
            default:
                throw new ArgumentOutOfRangeException(nameof(choice), choice, null);
        }
    }

    private async Task<bool> SaveOpenEditAsync(string? unreadableInputMessage)
    {
        // Unreadable input takes precedence, because saving would drop the text the page could not
        // read.
        string? blocked = unreadableInputMessage
            ?? EditingFinish?.SaveBlockedReason
            ?? (IsAdding ? AddBlockedReason : null);
        if (blocked is not null)
        {
            _messageDialog!.ShowMessage(blocked);
            return false;
        }
        if (IsAdding)
        {
            return await AddFinishAsync();
        }
        if (IsEditingVendorCleanupCuts)
        {
            return await SaveVendorCleanupCutsAsync();
        }
        return await SaveEditAsync();
    }

    private void DiscardOpenEdit()
    {
        if (EditingFinish is not null)
        {
            // The cancel methods are async void and are not awaited, so a deferred reload may
            // still be running when navigation continues.
            CancelEdit();
        }
        else if (IsAdding)
        {
            CancelAdd();
        }
        else if (IsEditingVendorCleanupCuts)
        {
            CancelVendorCleanupCutsEdit();
        }
    }
    /// <summary>
    /// Initializes the wrapper state.
    /// </summary>
    /// <param name="messageDialog">The message dialog.</param>
    /// <param name="apiClient">The API client.</param>
    /// <param name="appService">The app service.</param>
    /// <param name="telemetery">The telemetery.</param>
    /// <param name="errorLogger">The error logger.</param>
    /// <param name="eventAggregator">The event aggregator.</param>
    public FinishesViewModel(IMessageDialog messageDialog, IApiClient apiClient, IAppService appService, ITelemetry telemetery, IErrorLogger errorLogger, IEventAggregator eventAggregator)
    {
        _errorLogger = errorLogger;
        _telemetery = telemetery;
        _messageDialog = messageDialog;
        _apiClient = apiClient;
        _appService = appService;
        _eventAggregator = eventAggregator;
        Title = "Edit / Add Part Finishes";
        AddCommand = CreateAddCommand();
        StartAddCommand = new DelegateCommand(StartAdd, () => CanStartEdit);
        CancelAddCommand = new DelegateCommand(CancelAdd);
        DeleteCommand = new DelegateCommand<FinishWrapper>(DeleteExecute, CanDelete)
            .ObservesProperty(() => IsInJobMode);
        // Set to null here and assigned after construction. Cancel relies on it being set before
        // CloseCommand runs.
        WindowManager = null!;
        // OnNavigatedTo loads the catalog or the job finishes by IsInJobMode.
    }

    public bool IsInJobMode
    {
        get { return _isInJobMode; }
        set
        {
            SetProperty(ref _isInJobMode, value);
            RaisePropertyChanged(nameof(ShowParentLinkage));
        }
    }

    public bool ShouldReOptimizeStocksOnClose
    {
        get { return _shouldReOptimizeStocksOnClose; }
        set { SetProperty(ref _shouldReOptimizeStocksOnClose, value); }
    }

    public Vendor? Vendor
    {
        get { return _vendor; }
        set
        {
            SetProperty(ref _vendor, value);
            RaisePropertyChanged(nameof(ShowParentLinkage));
        }
    }
    public double OriginalVendorCleanUpCutStart
    {
        get { return _defaultCleanUpCutStart; }
        set { SetProperty(ref _defaultCleanUpCutStart, value); }
    }

    public double OriginalVendorCleanUpCutEnd
    {
        get { return _defaultCleanUpCutEnd; }
        set { SetProperty(ref _defaultCleanUpCutEnd, value); }
    }

    public bool ShowParentLinkage => !IsInJobMode && Vendor?.ParentId is not null;

    /// <summary>Gets or sets the toaster.</summary>
    public Notifier? Toaster { get; set; }
    /// <summary>Gets or sets the quick toaster.</summary>
    public Notifier? QuickToaster { get; set; }
    /// <summary>Gets or sets the toaster quick tip.</summary>
    public Notifier? ToasterQuickTip { get; set; }

    /// <summary>
    /// Returning false means a fresh instance serves each navigation.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        // A fresh instance serves each navigation.
        return false;
    }
    public async void OnNavigatedFrom(NavigationContext navigationContext)
    {
        try
        {
            // Unsubscribes first, so no reload event can arrive while the page is being torn down.
            _eventAggregator?.GetEvent<FinishesUpdatedEvent>().Unsubscribe(OnFinishesUpdated);
            // Open edits are dropped without saving. ConfirmLeaveAsync is where the user gets to
            // save them.
            ResetEditState();
            if (_appService is null || Vendor is null)
            {
                return;
            }
            if (!IsInJobMode)
            {
                // Avoid an unnecessary save if the vendor was not changed.
                if (OriginalVendorCleanUpCutStart != Vendor.DefaultCleanUpCutStart
                    || OriginalVendorCleanUpCutEnd != Vendor.DefaultCleanUpCutEnd)
                {
                    EditVendorViewModel.AddHttpToWebsiteUrl(Vendor);
                    await _apiClient!.Vendors.UpdateAsync(Vendor);
                }
                // Compare against the open job only when it uses this vendor.
                if (_appService.Job is not null && _appService.Job.Vendor is not null && _appService.Job.Vendor.Id == Vendor.Id)
                {
                    PromptUserAboutUpdatingJobCleanupCutsIfDifferent();
                }
            }
            else
            {
                ShouldReOptimizeStocksOnClose = true;
            }
            // The elevations are marked dirty before processing, so every one is recomputed with
            // the new cuts, and the job is then saved with the results.
            if (ShouldReOptimizeStocksOnClose)
            {
                _appService.Job?.Elevations.ForEach(e => e.IsDirty = true);
                await _appService.ProcessElevations(20, false);
                await _apiClient!.JobPatchClient.UpdateJob(_appService.Job);
            }
            else
            {
                _isClosing = true;
            }
        }
        catch (Exception ex)
        {
            _errorLogger!.Catch2(ex);
        }
    }

    /// <summary>
    /// Checks to see if the new cleanup cuts are different, and asks the user whether they would like to
    /// update the job with the new finishes or not. Every finish's cleanup cuts are compared against the
    /// job's corresponding finish just the same way.
    /// </summary>
    private void PromptUserAboutUpdatingJobCleanupCutsIfDifferent()
    {
        if (Vendor is null || _appService!.Job is null || _appService.Job.Vendor is null)
        {
            throw new InvalidOperationException("Cannot call this function while Vendor or Job Vendor is null.");
        }
        if (Vendor.DefaultCleanUpCutStart != _appService.Job.Vendor.DefaultCleanUpCutStart
            || Vendor.DefaultCleanUpCutEnd != _appService.Job.Vendor.DefaultCleanUpCutEnd)
        {
            if (_messageDialog!.Prompt("Important Note: The default clean up cuts in the catalog are different from the ones in the job. Do you want to update the job?", "Update Job?"))
            {
                _appService.Job.Vendor.DefaultCleanUpCutStart = Vendor.DefaultCleanUpCutStart;
                _appService.Job.Vendor.DefaultCleanUpCutEnd = Vendor.DefaultCleanUpCutEnd;
                ShouldReOptimizeStocksOnClose = true;
            }
        }
        // Compare finishes by position only when both lists hold the same names in the same order.
        List<string> catalogNames = FinishesList.Select(f => f.Name).ToList();
        List<string> jobNames = _appService.Job.Finishes.Select(f => f.Name).ToList();
        if (catalogNames.Count != jobNames.Count || !catalogNames.SequenceEqual(jobNames))
        {
            _messageDialog!.ShowMessage("Important Note: The catalog finishes do not match the job finishes in name or " +
                "order. The job has not been updated to match the catalog finishes.\r\n\r\n" +
                "You may want to re-sync the parts and finishes to the job from the Job Parts view. To do this, go to " +
                "Job > Parts... in the main editor menu", "Job Not Modified");
            return;
        }
        // The first difference is enough to prompt. One yes then copies the cuts for every
        // position.
        bool changed = false;
        for (int i = 0; i < FinishesList.Count && i < _appService.Job.Finishes.Count; i++)
        {
            FinishWrapper catalogFinish = FinishesList[i];
            Finish jobFinish = _appService.Job.Finishes[i];
            if (catalogFinish.CleanUpCutStart != jobFinish.CleanUpCutStart
                || catalogFinish.CleanUpCutEnd != jobFinish.CleanUpCutEnd)
            {
                changed = true;
                break;
            }
        }
        if (changed && _messageDialog!.Prompt("The cleanup cuts have changed on one or more finishes. Would you like to update the job finish cleanup cuts to match the catalog?", "Update Job Cleanup Cuts"))
        {
            for (int i = 0; i < FinishesList.Count && i < _appService.Job.Finishes.Count; i++)
            {
                FinishWrapper catalogFinish = FinishesList[i];
                Finish jobFinish = _appService.Job.Finishes[i];
                jobFinish.CleanUpCutStart = catalogFinish.CleanUpCutStart;
                jobFinish.CleanUpCutEnd = catalogFinish.CleanUpCutEnd;
            }
            ShouldReOptimizeStocksOnClose = true;
        }
    }
    public async void OnNavigatedTo(NavigationContext navigationContext)
    {
        try
        {
            if (_eventAggregator is not null)
            {
                // Unsubscribing before subscribing means a repeated navigation never registers the
                // handler twice. Events are handled on the UI thread because the handler changes
                // bound collections.
                _eventAggregator.GetEvent<FinishesUpdatedEvent>().Unsubscribe(OnFinishesUpdated);
                _eventAggregator.GetEvent<FinishesUpdatedEvent>().Subscribe(
                    OnFinishesUpdated, ThreadOption.UIThread);
            }
            FinishListNavigationRequest request = (FinishListNavigationRequest)navigationContext.Parameters["request"];
            IsInJobMode = request.InJobMode;
            if (IsInJobMode)
            {
                LoadJobFinishes();
                VendorId = _appService!.Job?.VendorId;
            }
            else
            {
                DateTime startTime = DateTime.Now;
                VendorId = request.VendorId;
                await LoadCatalogFinishes();
                _telemetery.TrackPageMetric(TrackedPages.Finishes.DescriptionAttr(), startTime);
            }
            // A missing vendor counts as 0 cuts, which is the same default the draft comparison
            // uses.
            OriginalVendorCleanUpCutStart = Vendor?.DefaultCleanUpCutStart ?? 0;
            OriginalVendorCleanUpCutEnd = Vendor?.DefaultCleanUpCutEnd ?? 0;
        }
        catch (Exception ex)
        {
            _errorLogger!.LogSync(ex);
        }
    }
    /// <summary>
    /// Loads the job finishes.
    /// </summary>
    private void LoadJobFinishes()
    {
        if (_appService!.Job is null)
        {
            throw new InvalidOperationException("Cannot open FinishesView in job mode without an open job.");
        }
        // Any open edit is reset before the rows are replaced, so no edit target refers to a row
        // that is no longer listed.
        ResetEditState();
        FinishesList.Clear();
        ParentFinishes.Clear();
        Vendor = _appService.Job.Vendor;
        // Rows edit deep copies of the job's finishes; saves write them back into the job.
        FinishesList.AddRange(_appService.Job.Finishes.Select(f => new FinishWrapper(f.DeepCopy())));
        // Flag the job's chosen finish.
        FinishWrapper? jobFinish = FinishesList.FirstOrDefault(f => f.Model.Id == _appService.Job.FinishId);
        if (jobFinish is not null)
        {
            jobFinish.IsJobFinish = true;
        }
        RefreshRowState();
    }
    /// <summary>
    /// Loads the catalog finishes.
    /// </summary>
    private async Task LoadCatalogFinishes()
    {
        ResetEditState();
        FinishesList.Clear();
        ParentFinishes.Clear();
        // Fetch the vendor only when none is loaded yet.
        if (Vendor is null)
        {
            Vendor = await _apiClient!.Vendors.GetByIdAsync(VendorId!);
        }
        // The parent finishes and this vendor's finishes load at the same time. Row state is
        // refreshed only after both have arrived, because it needs both lists.
        List<Task> tasks = new();
        if (Vendor.ParentId is not null)
        {
            tasks.Add(GetParentFinishesAsync(Vendor));
        }
        tasks.Add(GetFinishesAsync());
        await Task.WhenAll(tasks);
        RefreshRowState();
    }

    /// <summary>
    /// Gets the FendeVio UI Common window manager.
    /// </summary>
    public IWindowManager WindowManager { get; set; }
    /// <summary>Gets or sets the vendor id.</summary>
    public string? VendorId { get; set; }

    // The predefined finishes of the vendor's parent.
    private async Task GetParentFinishesAsync(Vendor vendor)
    {
        List<Finish> parentfinishes = await _apiClient!.Finishes.GetAllPredefinedByVendorIdAsync(vendor.ParentId!);
        ParentFinishes.AddRange(parentfinishes);
    }
    // Every finish belonging to this vendor.
    private async Task GetFinishesAsync()
    {
        List<Finish> finishes = await _apiClient!.Finishes.GetAllByVendorIdAsync(VendorId!);
        FinishesList.AddRange(finishes.Select(f => new FinishWrapper(f)));
    }
}
