/*
 * Turns one job's data into display rows for a jobs list. JobElevationSummary.FromElevation
 * flattens an elevation by looking up its frame, finish and labor ruleset IDs in the owning job's
 * lists, and it counts entrances and door leaves from the elevation's commands. JobListItem is a
 * bindable row model whose setters raise change notifications through SetProperty. It holds job
 * metadata, an optional full Job model and a collection of elevation summaries. Its loaded,
 * loading and unavailable flags are plain properties that callers set; nothing in this file sets
 * them.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Windows;
using FendeVio.Models;
using FendeVio.UI.Main.UI.Jobs;
namespace FendeVio.Modules.Main.UI.Jobs;

/// <summary>
/// Per-elevation summary used in the Jobs tab detail expander.
/// </summary>
public class JobElevationSummary
{
    public string Mark { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public int NumberOfPanels { get; set; }
    public int EntranceCount { get; set; }
    public int DoorLeafCount { get; set; }
    public string FramingSystemDescription { get; set; } = string.Empty;
    public string FinishName { get; set; } = string.Empty;
    public string LaborRulesetName { get; set; } = string.Empty;
    public string ElevationType { get; set; } = string.Empty;
    public double Width { get; set; }
    public double Height { get; set; }

    /// <summary>
    /// Both arguments are dereferenced, so neither may be null. Each lookup uses List.Find and
    /// takes the first entry whose Id matches. A null list or an unmatched ID leaves that lookup
    /// null, and the field ends up as an empty string instead of throwing.
    /// </summary>
    public static JobElevationSummary FromElevation(Elevation elevation, Job job)
    {
        var frame = job.FramingSystems?.Find(fs => fs.Id == elevation.FrameId);
        // The elevation's own finish overrides the job's finish. When both IDs are null, no lookup
        // is done and FinishName stays empty.
        var finishId = elevation.FinishId ?? job.FinishId;
        var finish = finishId != null ? job.Finishes?.Find(f => f.Id == finishId) : null;
        // The ruleset is looked up only when Labor and its RulesetId are both non-null, so the
        // later dereference cannot fail.
        var ruleset = elevation.Labor?.RulesetId != null
            ? job.LaborRulesets?.Find(lr => lr.Id == elevation.Labor.RulesetId)
            : null;

        // Entrance data comes from Commands; EntranceCount counts EntranceCommands with a matching entrance.
        int entranceCount = 0;
        int doorLeafCount = 0;

        // If either list is null, both counts stay 0 even when the elevation has entrance
        // commands.
        if (elevation.Commands != null && job.Entrances != null)
        {
            foreach (var cmd in elevation.Commands.OfType<FendeVio.Models.Commands.EntranceCommand>())
            {
                var entrance = job.Entrances.Find(e => e.Id == cmd.EntranceId);
                // A command whose EntranceId matches no job entrance is skipped and adds to
                // neither count.
                if (entrance == null) continue;
                entranceCount++;
                // Leaf 1 counts 2 on a pair frame, and leaf 2 always adds 1. So a
                // pair entrance with both leaves gives 3, and any other hand with both
                // gives 2.
                if (entrance.DoorLeaf1Id != null)
                    doorLeafCount += entrance.DoorFrame?.Hand == Hand.Pair ? 2 : 1;
                // Leaf 2 is counted whether or not leaf 1 is set. An entrance with a null
                // DoorFrame is treated as non-pair, so its leaf 1 adds only 1.
                if (entrance.DoorLeaf2Id != null) doorLeafCount += 1;
            }
        }

        // Any ElevationType value not listed maps to an empty string. Width and Height come from
        // the original dimensions.
        return new JobElevationSummary
        {
            Mark = elevation.Code ?? string.Empty,
            Description = elevation.Name ?? string.Empty,
            FramingSystemDescription = frame?.Description ?? string.Empty,
            FinishName = finish?.Name ?? string.Empty,
            LaborRulesetName = ruleset?.Name ?? string.Empty,
            Quantity = elevation.Quantity,
            NumberOfPanels = elevation.NumberOfPanels,
            EntranceCount = entranceCount,
            DoorLeafCount = doorLeafCount,
            ElevationType = elevation.ElevationType switch
            {
                ElevationTypesEnum.Standard => "Standard",
                ElevationTypesEnum.PunchedOpening => "Punched Opening",
                ElevationTypesEnum.PunchedOpeningWithTransom => "P.O. w/ Transom",
                _ => string.Empty
            },
            Width = elevation.OriginalWidth,
            Height = elevation.OriginalHeight
        };
    }
}

public class JobListItem : BindableBase
{
    private bool _isPinned;
    private bool _isArchived;
    private bool _isReadOnly;
    private string _owner;
    private string _id;
    private Vendor _vendor;
    private string _vendorName;
    private string _datasetId;
    private string _name;
    private string _status;
    private string _estimator;
    private string _finishName;
    private int _elevationsCount;
    private DateTime _lastModified;
    private DateTime _lastOpened;
    private DateTime? _bidDate;
    private List<ImportElevationListItem> _elevationItems;
    private Job _jobModel;
    /// <summary>
    /// Starts as an empty collection, so bindings have a non-null list before any summaries are
    /// loaded. Replacing the collection raises a property change, while adding items raises the
    /// collection's own change events.
    /// </summary>
    private ObservableCollection<JobElevationSummary> _elevationSummaries = new();
    private bool _elevationsLoaded;
    private bool _elevationsLoading;
    private bool _elevationsUnavailable;
    private string _elevationsUnavailableMessage;

    /// <summary>
    /// Id and Name go through their property setters. Every other field keeps its default: null
    /// strings, false flags and DateTime.MinValue dates.
    /// </summary>
    public JobListItem(string id, string name)
    {
        Id = id;
        Name = name;
    }

    public bool IsPinned { get => _isPinned; set => SetProperty(ref _isPinned, value); }

    public bool IsArchived { get => _isArchived; set => SetProperty(ref _isArchived, value); }

    public bool IsReadOnly { get => _isReadOnly; set => SetProperty(ref _isReadOnly, value); }

    public string Owner { get => _owner; set => SetProperty(ref _owner, value); }

    public string Id { get => _id; set => SetProperty(ref _id, value); }

    public Vendor Vendor { get => _vendor; set => SetProperty(ref _vendor, value); }

    /// <summary>
    /// Newtonsoft skips VendorName when serializing, while the Vendor object is still serialized.
    /// After deserialization VendorName is null until a caller sets it.
    /// </summary>
    [JsonIgnore]
    public string VendorName { get => _vendorName; set => SetProperty(ref _vendorName, value); }

    public string DatasetId { get => _datasetId; set => SetProperty(ref _datasetId, value); }

    public string Name { get => _name; set => SetProperty(ref _name, value); }

    public string Status { get => _status; set => SetProperty(ref _status, value); }

    public string Estimator { get => _estimator; set => SetProperty(ref _estimator, value); }

    public string FinishName { get => _finishName; set => SetProperty(ref _finishName, value); }

    public int ElevationsCount { get => _elevationsCount; set => SetProperty(ref _elevationsCount, value); }

    public DateTime LastModified { get => _lastModified; set => SetProperty(ref _lastModified, value); }

    public DateTime LastOpened { get => _lastOpened; set => SetProperty(ref _lastOpened, value); }

    public DateTime? BidDate { get => _bidDate; set => SetProperty(ref _bidDate, value); }

    /// <summary>
    /// Unlike the properties around it, this is an auto-property and raises no change notification.
    /// </summary>
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// Derived from BidDate on every read. It is null when there is no bid date, and otherwise
    /// formatted with the current culture's short date pattern.
    /// </summary>
    public String BidDateShort
    {
        get
        {
            if (BidDate is null) return null;
            return BidDate.Value.ToShortDateString();
        }
    }

    public List<ImportElevationListItem> ElevationItems { get => _elevationItems; set => SetProperty(ref _elevationItems, value); }

    public Job JobModel { get => _jobModel; set => SetProperty(ref _jobModel, value); }

    public ObservableCollection<JobElevationSummary> ElevationSummaries
    {
        get => _elevationSummaries;
        set => SetProperty(ref _elevationSummaries, value);
    }

    /// <summary>
    /// Set by whoever loads ElevationSummaries; this class does not read them.
    /// </summary>
    public bool ElevationsLoaded { get => _elevationsLoaded; set => SetProperty(ref _elevationsLoaded, value); }
    public bool ElevationsLoading { get => _elevationsLoading; set => SetProperty(ref _elevationsLoading, value); }
    public bool ElevationsUnavailable { get => _elevationsUnavailable; set => SetProperty(ref _elevationsUnavailable, value); }

    public string ElevationsUnavailableMessage
    {
        get => _elevationsUnavailableMessage;
        set => SetProperty(ref _elevationsUnavailableMessage, value);
    }
}
