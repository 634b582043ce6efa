/*
 * Prepares a vendor's catalog change sets for display in a window reached through navigation.
 * OnNavigatedTo loads the roaming user settings, then passes the "updates" and "source" navigation
 * parameters to LoadUpdates. LoadUpdates folds silent change sets into later ones, totals items
 * per category, builds one collapsible summary row per merged set, derives the major/minor labels,
 * and finally raises change notifications for everything it set. The header texts depend on
 * Source, so they read correctly only after LoadUpdates stores it. Closing saves the settings and
 * hands them back to the window manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Api.Models;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Prism;

namespace FendeVio.UI.Main.UI.Vendors;
/// <summary>
/// IsNavigationTarget returns true, so Prism reuses this instance for later navigations. A later
/// call with a null or empty list leaves the previous vendor's data in place.
/// </summary>
public class VendorUpdateViewModel : BindableBase, IWindowManagerAware, INavigationAware
{
    #region Variables

    private readonly IUserSettingsService _userSettingsService;
    private readonly IErrorLogger _errorLogger;
    /// <summary>
    /// Filled on navigation and saved on close. If loading throws, it keeps its previous value,
    /// which is null at first.
    /// </summary>
    private RoamingUserSettings _settings;
    /// <summary>
    /// Assigned from outside through IWindowManagerAware and read only by the close command, so it
    /// must be set before closing.
    /// </summary>
    public IWindowManager WindowManager { get; set; }

    private string _title = "Vendor Updates";
    /// <summary>
    /// These collections are replaced wholesale by LoadUpdates rather than edited, and as plain
    /// auto-properties they reach bindings only through the explicit notifications raised there.
    /// </summary>
    public List<string> UpdateSummaries { get; set; } = new();
    public ObservableCollection<WorkOrderSummaryViewModel> WorkOrderSummaries { get; set; } = new();
    /// <summary>
    /// The private setter raises nothing, so LoadUpdates notifies Source and the header properties
    /// derived from it by hand.
    /// </summary>
    public string Source { get; private set; } = "vendorMenu";
    private string _majorUpdateCountText = string.Empty;
    private string _minorUpdateCountText = string.Empty;
    private string _commaText = string.Empty;
    private bool _hasMajorUpdates;

    #endregion

    #region Constructors

    public VendorUpdateViewModel(IUserSettingsService userSettingsService, IErrorLogger errorLogger)
    {
        _userSettingsService = userSettingsService;
        // Both properties start null, so these lines give them empty strings until LoadUpdates
        // runs.
        VendorName = VendorName ?? "";
        EarliestUpdateDate = EarliestUpdateDate ?? "";
        _errorLogger = errorLogger;
    }

    #endregion

    #region Properties

    public RoamingUserSettings Settings
    {
        get => _settings;
        set => SetProperty(ref _settings, value);
    }

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public async void OnNavigatedTo(NavigationContext navigationContext)
    {
        //Settings
        try
        {
            // OnNavigatedTo is async void, so Prism does not wait for it. The updates still load
            // only after the settings call finishes or fails, and a failure is logged without
            // stopping them.
            Settings = await _userSettingsService.GetRoamingUserSettings();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, true);
        }

        var udpates = navigationContext.Parameters.GetValue<List<CatalogChangeSetData>>("updates");
        var source = navigationContext.Parameters.GetValue<string>("source");
        // The keys must match the ones the navigating caller sets. LoadUpdates ignores a null or
        // empty list.
        LoadUpdates(udpates, source);
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext) { }

    // Add properties for template binding
    public string VendorName { get; set; }
    /// <summary>
    /// TotalUpdates counts merged change sets, not items, and VendorUpdates counts merged sets
    /// carrying a vendor-level change. None of these setters notify, so LoadUpdates raises each
    /// one.
    /// </summary>
    public int TotalUpdates { get; set; }
    public int VendorUpdates { get; set; }
    public int PartUpdates { get; set; }
    public int FinishUpdates { get; set; }
    public int EntranceUpdates { get; set; }
    public int DoorFrameUpdates { get; set; }
    public int DoorLeafUpdates { get; set; }
    public string EarliestUpdateDate { get; set; }

    public string MajorUpdateCountText
    {
        get => _majorUpdateCountText;
        set => SetProperty(ref _majorUpdateCountText, value);
    }

    public string MinorUpdateCountText
    {
        get => _minorUpdateCountText;
        set => SetProperty(ref _minorUpdateCountText, value);
    }

    public string CommaText
    {
        get => _commaText;
        set => SetProperty(ref _commaText, value);
    }

    public bool HasMajorUpdates
    {
        get => _hasMajorUpdates;
        set => SetProperty(ref _hasMajorUpdates, value);
    }

    public string SinceText => $"Updates added since {EarliestUpdateDate} are shown below:";

    public string HeaderText
    {
        get
        {
            // Only the exact value openJobPrompt selects the prompt wording. Every other source,
            // including vendorMenu, gets the menu wording.
            if (Source == "openJobPrompt")
                return "Catalog " + VendorName + " has been recently updated.";
            else
                return VendorName + " recent updates are listed below.";
        }
    }
    public string SubHeaderText
    {
        get
        {
            if (Source == "openJobPrompt")
                return "You can also view these updates through the \"Catalogs\" drop down menu.";
            else
                return "";
        }
    }
    public bool ShowSubHeader => Source == "openJobPrompt";

    /// <summary>
    /// Fills every display property from one vendor's change sets and does nothing for a null or
    /// empty list. Counts come from the merged sets, so items in silent sets are still counted, but
    /// the silent sets themselves add nothing to TotalUpdates.
    /// </summary>
    public void LoadUpdates(List<CatalogChangeSetData> updates, string source = "vendorMenu")
    {
        if (updates != null && updates.Count > 0)
        {
            // Merge silent work orders into the next non-silent work order.
            var mergedUpdates = MergeSilentWorkOrders(updates);

            // The vendor name comes from the caller's first entry, before any sorting.
            var vendorName = updates[0] != null ? updates[0].VendorName : string.Empty;
            VendorName = vendorName;
            VendorUpdates = mergedUpdates.Count(u => u.Vendor != null);
            // Per-category sums treat a null list as zero. For example, merged sets holding 3 and
            // 2 parts give PartUpdates 5.
            PartUpdates = mergedUpdates.Sum(u => u.Parts?.Count ?? 0);
            FinishUpdates = mergedUpdates.Sum(u => u.Finishes?.Count ?? 0);
            EntranceUpdates = mergedUpdates.Sum(u => u.Entrances?.Count ?? 0);
            DoorFrameUpdates = mergedUpdates.Sum(u => u.DoorFrames?.Count ?? 0);
            DoorLeafUpdates = mergedUpdates.Sum(u => u.DoorLeaves?.Count ?? 0);
            TotalUpdates = mergedUpdates.Count;

            // Update title
            if (source == "vendorMenu")
            {
                // The title changes only for the two known sources. Any other source keeps the
                // current title.
                Title = "Vendor Updates (" + VendorName + ")";
            }
            else if (source == "openJobPrompt")
            {
                Title = "Recent Vendor Updates (" + VendorName + ")";
            }

            // Earliest update date
            var earliest = mergedUpdates.Count > 0 ? mergedUpdates.Min(u => u.CreatedAt) : DateTime.MaxValue;
            // DateTime.MaxValue marks the case with no sets and turns into "Unknown". Otherwise
            // the date is formatted in the current culture.
            EarliestUpdateDate = earliest != DateTime.MaxValue ? earliest.ToString("MMM. dd, yyyy") : "Unknown";

            // Update summaries
            UpdateSummaries = new List<string>
            {
                $"• Parts: {PartUpdates}",
                $"• Finishes: {FinishUpdates}",
                $"• Entrances: {EntranceUpdates}",
                $"• Door Frames: {DoorFrameUpdates}",
                $"• Door Leaves: {DoorLeafUpdates}"
            };

            // Work order summaries
            WorkOrderSummaries = new ObservableCollection<WorkOrderSummaryViewModel>(
                mergedUpdates.OrderByDescending(u => u.CreatedAt)
                    .Select(u =>
                    {
                        // Rows run newest first. The count adds one for a vendor-level change plus
                        // every item in each category; for example, a vendor change, 3 parts and 2
                        // finishes give "6 changes".
                        var changeCount = (u.Vendor != null ? 1 : 0) +
                                          (u.Parts?.Count ?? 0) +
                                          (u.Finishes?.Count ?? 0) +
                                          (u.Entrances?.Count ?? 0) +
                                          (u.DoorFrames?.Count ?? 0) +
                                          (u.DoorLeaves?.Count ?? 0);

                        var summaryText = $"▸ {u.CreatedAt:MMM. dd, yyyy} - {changeCount} changes";

                        // Changes list
                        var partDetails = (u.Parts != null && u.Parts.Count > 0 && u.Parts.Any(p => p.New != null && !string.IsNullOrEmpty(p.New.DisplayPartNumber)))
                            ? u.Parts.Where(p => p.New != null && !string.IsNullOrEmpty(p.New.DisplayPartNumber)).Select(p => p.New.DisplayPartNumber + " - " + p.New.Description).ToList()
                            : new List<string>();
                        // Parts are listed only when the new version has a display part number,
                        // and finishes only when they have a friendly name. Entrances, frames and
                        // leaves are listed only when the new version has a description. Items
                        // failing these tests still count in the header, so a row can list fewer
                        // lines than its count.
                        var finishDetails = (u.Finishes != null && u.Finishes.Count > 0)
                            ? u.Finishes.Where(f => !string.IsNullOrEmpty(f.FriendlyName)).Select(f => f.FriendlyName).ToList()
                            : new List<string>();
                        var entranceDetails = (u.Entrances != null && u.Entrances.Count > 0)
                            ? u.Entrances.Where(e => e.New != null && !string.IsNullOrEmpty(e.New.Description)).Select(e => e.New.Description).ToList()
                            : new List<string>();
                        var doorFrameDetails = (u.DoorFrames != null && u.DoorFrames.Count > 0)
                            ? u.DoorFrames.Where(df => df.New != null && !string.IsNullOrEmpty(df.New.Description)).Select(df => df.New.Description).ToList()
                            : new List<string>();
                        var doorLeafDetails = (u.DoorLeaves != null && u.DoorLeaves.Count > 0)
                            ? u.DoorLeaves.Where(dl => dl.New != null && !string.IsNullOrEmpty(dl.New.Description))
                                .Select(dl => dl.New.Description).ToList()
                            : new List<string>();

                        // Rows start collapsed. IsExpanded is the only row property that raises
                        // change notifications, which the view's toggle relies on.
                        return new WorkOrderSummaryViewModel
                        {
                            Summary = summaryText,
                            CreatedAt = u.CreatedAt,
                            IsMajorUpdate = u.IsMajorUpdate,
                            IsExpanded = false,

                            WorkOrderSummary = u.Summary,
                            PartDetails = partDetails,
                            FinishDetails = finishDetails,
                            EntranceDetails = entranceDetails,
                            DoorFrameDetails = doorFrameDetails,
                            DoorLeafDetails = doorLeafDetails
                        };
                    })
                );

            // Calculate update counts
            CalculateUpdateCounts();

            // Source
            Source = source;

            // Notify UI
            RaisePropertyChanged("Source");
            // Notifications come after Source and every value are set, because the header
            // properties read Source and most properties here lack a notifying setter.
            RaisePropertyChanged("HeaderText");
            RaisePropertyChanged("SubHeaderText");
            RaisePropertyChanged("ShowSubHeader");
            RaisePropertyChanged("VendorName");
            RaisePropertyChanged("TotalUpdates");
            RaisePropertyChanged("VendorUpdates");
            RaisePropertyChanged("PartUpdates");
            RaisePropertyChanged("FinishUpdates");
            RaisePropertyChanged("EntranceUpdates");
            RaisePropertyChanged("DoorFrameUpdates");
            RaisePropertyChanged("DoorLeafUpdates");
            RaisePropertyChanged("EarliestUpdateDate");
            RaisePropertyChanged("SinceText");
            RaisePropertyChanged("UpdateSummaries");
            RaisePropertyChanged("WorkOrderSummaries");
            RaisePropertyChanged("MajorUpdateCountText");
            RaisePropertyChanged("MinorUpdateCountText");
            RaisePropertyChanged("CommaText");
            RaisePropertyChanged("HasMajorUpdates");
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Must run after WorkOrderSummaries is rebuilt, since it counts from that collection. For
    /// example, 2 major and 3 minor rows give "2 Major", ", " and "3 Minor". With only minor rows,
    /// the major text and comma stay empty and HasMajorUpdates is false.
    /// </summary>
    private void CalculateUpdateCounts()
    {
        // Reset counts
        MajorUpdateCountText = string.Empty;
        MinorUpdateCountText = string.Empty;

        // With no collection, every label is empty and no major flag is shown.
        if (WorkOrderSummaries == null)
        {
            CommaText = string.Empty;
            HasMajorUpdates = false;
            return;
        }

        // Count major and minor updates from existing work orders
        var majorCount = WorkOrderSummaries.Count(x => x.IsMajorUpdate);
        var minorCount = WorkOrderSummaries.Count(x => !x.IsMajorUpdate);

        // Set update text based on counts
        if (majorCount > 0)
        {
            MajorUpdateCountText = majorCount.ToString();
            MajorUpdateCountText += " Major";
        }

        if (minorCount > 0)
        {
            MinorUpdateCountText = minorCount.ToString();
            MinorUpdateCountText += " Minor";
        }

        // Set text formatting
        CommaText = (majorCount > 0 && minorCount > 0) ? ", " : string.Empty;
        HasMajorUpdates = majorCount > 0;
    }

    #endregion

    #region Commands

    private DelegateCommand _closeCommand;
    public DelegateCommand CloseCommand
    {
        // The command is created on first read and reused afterwards.
        get { return _closeCommand ?? (_closeCommand = new DelegateCommand(CloseCommandExecute)); }
    }
    private async void CloseCommandExecute()
    {
        // GoBack runs only after the save completes. If the save throws, the exception leaves this
        // async void method before GoBack is reached.
        await _userSettingsService.SaveRoamingUserSettings(this.Settings);
        this.WindowManager.GoBack(this.Settings);
    }

    #endregion

    /// <summary>
    /// Folds every silent change set into the next non-silent one, so silent items appear under
    /// that later set's date, major flag and summary. Example: silent S1 with 2 parts, then silent
    /// S2 with 1 finish, then non-silent N with 1 part, gives a single set N with 3 parts and 1
    /// finish. Only IsSilentUpdate equal to true counts as silent.
    /// </summary>
    private static List<CatalogChangeSetData> MergeSilentWorkOrders(List<CatalogChangeSetData> updates)
    {
        // Sorting oldest first makes "next" mean the next later set.
        var orderedUpdates = updates.OrderBy(u => u.CreatedAt).ToList();
        var mergedUpdates = new List<CatalogChangeSetData>();
        var pendingParts = new List<PartChangeData>();
        var pendingFinishes = new List<FinishPatchData>();
        var pendingEntrances = new List<EntranceChangeData>();
        var pendingDoorFrames = new List<DoorFrameChangeData>();
        var pendingDoorLeaves = new List<DoorLeafChangeData>();

        foreach (var update in orderedUpdates)
        {
            if (update.IsSilentUpdate == true)
            {
                // Null category lists contribute nothing. A silent set's own vendor change and
                // summary are not carried forward.
                pendingParts.AddRange(update.Parts ?? new List<PartChangeData>());
                pendingFinishes.AddRange(update.Finishes ?? new List<FinishPatchData>());
                pendingEntrances.AddRange(update.Entrances ?? new List<EntranceChangeData>());
                pendingDoorFrames.AddRange(update.DoorFrames ?? new List<DoorFrameChangeData>());
                pendingDoorLeaves.AddRange(update.DoorLeaves ?? new List<DoorLeafChangeData>());
                continue;
            }

            // In each list the pending silent items come first, followed by the set's own items.
            var mergedUpdate = new CatalogChangeSetData
            {
                VendorId = update.VendorId,
                VendorName = update.VendorName,
                IsMajorUpdate = update.IsMajorUpdate,
                IsSilentUpdate = false,
                Summary = update.Summary,
                Vendor = update.Vendor,
                Parts = pendingParts.Concat(update.Parts ?? new List<PartChangeData>()).ToList(),
                Finishes = pendingFinishes.Concat(update.Finishes ?? new List<FinishPatchData>()).ToList(),
                Entrances = pendingEntrances.Concat(update.Entrances ?? new List<EntranceChangeData>()).ToList(),
                DoorFrames = pendingDoorFrames.Concat(update.DoorFrames ?? new List<DoorFrameChangeData>()).ToList(),
                DoorLeaves = pendingDoorLeaves.Concat(update.DoorLeaves ?? new List<DoorLeafChangeData>()).ToList(),
                CreatedAt = update.CreatedAt
            };

            // These are fresh accumulators, so the next run of silent sets starts empty. The
            // merged set already holds its own copies made by ToList.
            pendingParts = new List<PartChangeData>();
            pendingFinishes = new List<FinishPatchData>();
            pendingEntrances = new List<EntranceChangeData>();
            pendingDoorFrames = new List<DoorFrameChangeData>();
            pendingDoorLeaves = new List<DoorLeafChangeData>();

            mergedUpdates.Add(mergedUpdate);
        }

        // Silent sets after the last non-silent one become a single trailing entry, dated and
        // summarised from the last of them, never major and with no vendor change. If those
        // trailing silent sets carried no items, no entry is added.
        if (pendingParts.Count > 0 ||
            pendingFinishes.Count > 0 ||
            pendingEntrances.Count > 0 ||
            pendingDoorFrames.Count > 0 ||
            pendingDoorLeaves.Count > 0)
        {
            // A silent set must exist here, because only silent sets fill the pending lists.
            var lastSilentUpdate = orderedUpdates.Last(u => u.IsSilentUpdate == true);
            mergedUpdates.Add(new CatalogChangeSetData
            {
                VendorId = lastSilentUpdate.VendorId,
                VendorName = lastSilentUpdate.VendorName,
                IsMajorUpdate = false,
                IsSilentUpdate = false,
                Summary = lastSilentUpdate.Summary,
                Vendor = null,
                Parts = pendingParts,
                Finishes = pendingFinishes,
                Entrances = pendingEntrances,
                DoorFrames = pendingDoorFrames,
                DoorLeaves = pendingDoorLeaves,
                CreatedAt = lastSilentUpdate.CreatedAt
            });
        }

        return mergedUpdates;
    }
}
