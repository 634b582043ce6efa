/*
 * Holds one display row for a merged catalog change set: a header line, the set's own summary, and
 * per-category lists of item names. Computed flags tell which sections have content.
 */
using System;
using System.Collections.Generic;
using Prism.Mvvm;

namespace FendeVio.UI.Main.UI.Vendors;
public class WorkOrderSummaryViewModel : BindableBase
{
    #region Properties

    public string Summary { get; set; }
    public DateTime CreatedAt { get; set; }
    public bool IsMajorUpdate { get; set; }
    private bool _isExpanded;
    /// <summary>
    /// The only property here that raises change notifications; the view's click handler flips it.
    /// </summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }
    public string WorkOrderSummary { get; set; }
    public bool HasWorkOrderSummary
    {
        get { return !string.IsNullOrEmpty(WorkOrderSummary); }
    }

    public List<string> PartDetails { get; set; } = new();
    public List<string> FinishDetails { get; set; } = new();
    public List<string> EntranceDetails { get; set; } = new();
    public List<string> DoorFrameDetails { get; set; } = new();
    public List<string> DoorLeafDetails { get; set; } = new();
    /// <summary>
    /// These flags are computed on each read from the lists, which the empty defaults and
    /// LoadUpdates keep non-null.
    /// </summary>
    public bool HasPartDetails => PartDetails.Count > 0;
    public bool HasFinishDetails => FinishDetails.Count > 0;
    public bool HasEntranceDetails => EntranceDetails.Count > 0;
    public bool HasDoorFrameDetails => DoorFrameDetails.Count > 0;
    public bool HasDoorLeafDetails => DoorLeafDetails.Count > 0;
    public bool HasAnyDetails => HasPartDetails || HasFinishDetails || HasEntranceDetails || HasDoorFrameDetails || HasDoorLeafDetails;

    #endregion
}
