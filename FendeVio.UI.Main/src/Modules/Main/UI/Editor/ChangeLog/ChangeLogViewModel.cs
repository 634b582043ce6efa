/*
 * Copies a dataset's audit records from a remote feed into a local cache and turns audit rows into
 * display items: author labels and field-change lines with optional image thumbnails.
 * AuditHistorySync keeps a saved sync state with a head cursor (newest row seen) and a tail cursor
 * (oldest row fetched). A run either primes that state or walks forward to fill rows newer than
 * the head, then trims to an optional row limit and pages backward until history is complete or
 * the limit is met, reporting progress after each step. ChangeLogActorResolver maps user ids to
 * member names and picks a label and tooltip per row. ChangeLogChangeLine holds one field change,
 * can merge an opposite add/remove into a replace in place, and decodes image values into
 * thumbnails.
 */
using System.Windows.Media.Imaging;
using FendeVio.Data.Contracts;
using FendeVio.LocalCache;
using FendeVio.LocalCache.Entities;
using FendeVio.Models;
using FendeVio.UI.Common.Helpers;
using NewCompany = FendeVio.Models.NewCompany;

namespace FendeVio.Modules.Main.UI.Editor.ChangeLog;

/// <summary>
/// SavedCount is the cached row count at report time; HeadCaughtUp is false only for reports made
/// while the forward walk still has pages to fetch.
/// </summary>
public sealed record AuditSyncProgress(int SavedCount, bool HeadCaughtUp, bool HistoryComplete);

/// <summary>
/// The sync state is read from the cache, changed in place by the private steps, and written back
/// by them, so a later run continues from the saved cursors.
/// </summary>
public sealed class AuditHistorySync
{
    private readonly IAdminAuditRecordsService _feed;
    private readonly IAuditLogCache _cache;

    /// <summary>
    /// Page size for every feed request made by priming, the forward walk and the backward walk.
    /// </summary>
    public const int SYNC_PAGE_SIZE = 500;

    public AuditHistorySync(IAdminAuditRecordsService feed, IAuditLogCache cache)
    {
        _feed = feed;
        _cache = cache;
    }

    /// <summary>
    /// A null rowLimit means no cap, so only HistoryComplete ends the backward loop. Example with
    /// limit 1200: priming caches 500, one older page brings 1000, the next brings 1500, the trim
    /// cuts to 1200 and returns 1200, and the loop stops.
    /// </summary>
    public async Task RunAsync(string datasetId, int? rowLimit, IProgress<AuditSyncProgress>? progress, CancellationToken cancellationToken)
    {
        AuditLogSyncState? state = await _cache.GetSyncStateAsync(datasetId, cancellationToken);
        if (state is null)
        {
            state = await PrimeAsync(datasetId, cancellationToken);
            if (state is null)
            {
                // An empty feed saves no state, so the next run tries priming again.
                await ReportAsync(datasetId, progress, headCaughtUp: true, historyComplete: true, cancellationToken);
                return;
            }
        }
        else
        {
            await FillNewerGapAsync(state, progress, cancellationToken);
        }

        // Trimming runs before the first report so the reported count already respects the limit.
        int saved = await TrimAsync(state, rowLimit, cancellationToken);
        await ReportAsync(datasetId, progress, headCaughtUp: true, IsDone(state, rowLimit, saved), cancellationToken);

        while (!IsDone(state, rowLimit, saved))
        {
            cancellationToken.ThrowIfCancellationRequested();
            await FillOlderPageAsync(state, cancellationToken);
            saved = await TrimAsync(state, rowLimit, cancellationToken);
            await ReportAsync(datasetId, progress, headCaughtUp: true, IsDone(state, rowLimit, saved), cancellationToken);
        }
    }

    /// <summary>
    /// With a limit of 0 this is true at once, because any count is at least 0.
    /// </summary>
    private static bool IsDone(AuditLogSyncState state, int? rowLimit, int saved) =>
        state.HistoryComplete || (rowLimit is int limit && saved >= limit);

    /// <summary>
    /// Releases rows under rowLimit, oldest first, and demotes the boundary row from a cursor to a
    /// stop marker. Without that demotion a later sync resumes past the row that is now the oldest
    /// kept, pulling the page below full and re-fetching the same dead page forever.
    /// </summary>
    private async Task<int> TrimAsync(AuditLogSyncState state, int? rowLimit, CancellationToken cancellationToken)
    {
        // Without a limit nothing is released and the count is the whole cache.
        if (rowLimit is null)
        {
            return await _cache.CountAsync(state.DatasetId, cancellationToken);
        }

        AuditLogCursor? trimmed = await _cache.TrimToNewestAsync(state.DatasetId, rowLimit.Value, cancellationToken);
        // Null means no rows were released, so the tail cursor still points at the oldest cached
        // row.
        if (trimmed is null)
        {
            return await _cache.CountAsync(state.DatasetId, cancellationToken);
        }

        state.TailTicks = trimmed.Value.TimestampUtcTicks;
        state.TailId = trimmed.Value.Id;
        // Rows older than the new tail now exist only on the server, so history can no longer be
        // marked complete.
        state.HistoryComplete = false;
        await _cache.SaveSyncStateAsync(state, cancellationToken);
        // Returns the limit itself as the saved count rather than querying the cache again.
        return rowLimit.Value;
    }

    /// <summary>First sync for a dataset: take the newest page and mark it as the head we have seen.</summary>
    private async Task<AuditLogSyncState?> PrimeAsync(string datasetId, CancellationToken cancellationToken)
    {
        // With no cursor and no since filter the feed returns its newest page; the code treats the
        // page as newest-first, taking the first row as head and the last as tail.
        AuditRecordFeed feed = await _feed.GetFeedAsync(SYNC_PAGE_SIZE, null, null, null, null, null, null, cancellationToken);
        List<AuditRecordListItem> records = feed.Records ?? [];
        if (records.Count == 0)
        {
            // Null tells RunAsync there is nothing to sync.
            return null;
        }

        await _cache.UpsertAsync(datasetId, records, cancellationToken);

        // A dataset that fits in one page (at most 500 rows) is complete after priming, because
        // HasMore is false.
        var state = new AuditLogSyncState
        {
            DatasetId = datasetId,
            HeadTicks = TicksOf(records[0]),
            HeadId = records[0].Id,
            TailTicks = TicksOf(records[^1]),
            TailId = records[^1].Id,
            HistoryComplete = !feed.HasMore
        };
        await _cache.SaveSyncStateAsync(state, cancellationToken);
        return state;
    }

    /// <summary>
    /// Walks forward from the head cursor until the API reports no new rows, so records written
    /// while the viewer was closed arrive without re-reading the whole dataset.
    /// </summary>
    private async Task FillNewerGapAsync(AuditLogSyncState state, IProgress<AuditSyncProgress>? progress, CancellationToken cancellationToken)
    {
        // The since filter is the saved head time; the cursor starts null so the first page is the
        // newest.
        DateTime since = new DateTime(state.HeadTicks, DateTimeKind.Utc);
        DateTime? cursorTimestamp = null;
        string? cursorId = null;
        AuditRecordListItem? newest = null;

        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();

            AuditRecordFeed feed = await _feed.GetFeedAsync(
                SYNC_PAGE_SIZE,
                cursorTimestamp,
                cursorId,
                since, null, null, null,
                cancellationToken);

            List<AuditRecordListItem> records = feed.Records ?? [];
            if (records.Count == 0)
            {
                break;
            }

            await _cache.UpsertAsync(state.DatasetId, records, cancellationToken);
            // Only the first page's first row is kept, since every later page is older.
            newest ??= records[0];

            // The gap is closed once a page holds a row at or older than the head, or the feed has
            // nothing more.
            if (!feed.HasMore || ReachedHead(records, state))
            {
                break;
            }

            await ReportAsync(state.DatasetId, progress, headCaughtUp: false, state.HistoryComplete, cancellationToken);

            // The next request continues below the oldest row of this page.
            AuditRecordListItem last = records[^1];
            cursorTimestamp = AsUtc(last.Timestamp);
            cursorId = last.Id;
        }

        // The head is unchanged when no rows came back or the newest row is not past the head, for
        // example when the only row returned is the head row itself.
        if (newest is null || !IsNewerThanHead(newest, state))
        {
            return;
        }

        // The head advances only after the walk ends, so a walk cancelled midway starts again from
        // the old head on the next run.
        state.HeadTicks = TicksOf(newest);
        state.HeadId = newest.Id;
        await _cache.SaveSyncStateAsync(state, cancellationToken);
    }

    /// <summary>
    /// Fetches one page below the tail cursor and moves the tail to that page's last row.
    /// </summary>
    private async Task FillOlderPageAsync(AuditLogSyncState state, CancellationToken cancellationToken)
    {
        AuditRecordFeed feed = await _feed.GetFeedAsync(
            SYNC_PAGE_SIZE,
            new DateTime(state.TailTicks, DateTimeKind.Utc),
            state.TailId, null, null, null, null,
            cancellationToken);

        List<AuditRecordListItem> records = feed.Records ?? [];
        if (records.Count > 0)
        {
            await _cache.UpsertAsync(state.DatasetId, records, cancellationToken);
            state.TailTicks = TicksOf(records[^1]);
            state.TailId = records[^1].Id;
        }

        // State is saved even for an empty page so the complete flag persists.
        state.HistoryComplete = records.Count == 0 || !feed.HasMore;
        await _cache.SaveSyncStateAsync(state, cancellationToken);
    }

    private async Task ReportAsync(string datasetId, IProgress<AuditSyncProgress>? progress, bool headCaughtUp, bool historyComplete, CancellationToken cancellationToken)
    {
        // Without a listener the count query is skipped.
        if (progress is null)
        {
            return;
        }

        int saved = await _cache.CountAsync(datasetId, cancellationToken);
        progress.Report(new AuditSyncProgress(saved, headCaughtUp, historyComplete));
    }

    /// <summary>
    /// True when any row in the page is not newer than the head, meaning the walk has reached rows
    /// already cached.
    /// </summary>
    private static bool ReachedHead(IReadOnlyList<AuditRecordListItem> records, AuditLogSyncState state)
    {
        foreach (AuditRecordListItem record in records)
        {
            if (!IsNewerThanHead(record, state))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Orders rows by UTC ticks, then by ordinal id as a tiebreak. Example: equal ticks, head id
    /// "a", row id "b" gives newer; row id "a" gives not newer.
    /// </summary>
    private static bool IsNewerThanHead(AuditRecordListItem record, AuditLogSyncState state)
    {
        long ticks = TicksOf(record);
        if (ticks > state.HeadTicks)
        {
            return true;
        }

        return ticks == state.HeadTicks && string.CompareOrdinal(record.Id, state.HeadId) > 0;
    }

    private static long TicksOf(AuditRecordListItem record)
    {
        return AsUtc(record.Timestamp).Ticks;
    }

    private static DateTime AsUtc(DateTime value)
    {
        // Local values are shifted to UTC; Utc and Unspecified values are relabelled as Utc
        // without changing their ticks.
        return value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
    }
}

/// <summary>
/// Resolved author for one audit row. NOTE: <c>Name</c> is the MEMBER's name; the "USER" label in the
/// list is a CONSTANT "this is a user action" pill, NOT this person's role — they're independent fields.
/// </summary>
public readonly record struct ChangeLogActor(string Name, bool IsNoUser, string? Tooltip);

/// <summary>
/// Lookups use the dictionary from FromCompany; rows with no user id fall back to the public API
/// actor or the "Unknown" label.
/// </summary>
public static class ChangeLogActorResolver
{
    /// <summary>Constant pill label marking the row as a user action — distinct from the person's name.</summary>
    public const string ActorKindLabel = "USER";
    /// <summary>
    /// Shown when a row has neither a user id nor a public API actor.
    /// </summary>
    public const string NoUserLabel = "Unknown";
    public const string NoUserTooltip = "This write had no HTTP principal (worker, catalog publish, or migration).";
    public const string UnknownUserTooltip = "Not on this company's member list.";
    public const string PublicApiTooltip = "Public API actor (MCP / command host).";

    /// <summary>Owner is not a CompanyMember — include Owner first so they're never "Unknown".</summary>
    public static Dictionary<string, string> FromCompany(Company? company)
    {
        var names = new Dictionary<string, string>();
        if (company is null)
        {
            return names;
        }

        // The owner goes in first; a member with the same id replaces that entry, because Add
        // writes through the indexer.
        if (company.Owner is not null)
        {
            Add(names, company.Owner.Id, company.Owner.FirstName, company.Owner.LastName, company.Owner.Email);
        }

        if (company.Members is not null)
        {
            foreach (CompanyMember member in company.Members!)
            {
                Add(names, member.Id, member.FirstName, member.LastName, member.Email);
            }
        }

        return names;
    }

    /// <summary>
    /// Precedence: known name, then the raw user id with a tooltip, then the public API actor, then
    /// "Unknown". Example: id "u1" not in the map with actor "bot" gives Name "u1" and the public
    /// API tooltip.
    /// </summary>
    public static ChangeLogActor Resolve(string? userId, IReadOnlyDictionary<string, string>? names, string? publicApiActor = null)
    {
        // A blank stored name counts as missing, so the raw id is shown instead.
        if (!string.IsNullOrWhiteSpace(userId) && names is not null && names.TryGetValue(userId, out string? name) && !string.IsNullOrWhiteSpace(name))
        {
            return new ChangeLogActor(name, IsNoUser: false, Tooltip: null);
        }

        if (!string.IsNullOrWhiteSpace(userId))
        {
            // A user id plus a public API actor is labelled as a public API call rather than as a
            // non-member.
            string uTooltip = !string.IsNullOrWhiteSpace(publicApiActor)
                ? PublicApiTooltip
                : UnknownUserTooltip;
            return new ChangeLogActor(userId, IsNoUser: false, Tooltip: uTooltip);
        }

        if (!string.IsNullOrWhiteSpace(publicApiActor))
        {
            return new ChangeLogActor(publicApiActor, IsNoUser: false, Tooltip: PublicApiTooltip);
        }

        return new ChangeLogActor(NoUserLabel, IsNoUser: true, Tooltip: NoUserTooltip);
    }

    /// <summary>Reads the external actor from a publicApiCommand HTTP activity change, when present.</summary>
    public static string? TryPublicApiActor(IEnumerable<AuditFieldChange>? changes)
    {
        if (changes is null)
        {
            return null;
        }

        // Returns the first matching change that yields a non-blank actor; null or non-matching
        // entries are skipped.
        foreach (AuditFieldChange change in changes)
        {
            if (change?.Path is null || !change.Path.Contains("publicApiCommand", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // The After value is read first; Before is read only when After is null.
            string? actor = TryReadJsonStringProperty(change.After ?? change.Before, "actor");
            if (!string.IsNullOrWhiteSpace(actor))
            {
                return actor;
            }
        }

        return null;
    }

    /// <summary>
    /// Matches the key without regard to case and takes its first occurrence, then returns the text
    /// between the next two quotes after the colon. Example: {"actor":"bot-1"} gives bot-1. A blank
    /// value gives null.
    /// </summary>
    internal static string? TryReadJsonStringProperty(string? json, string propertyName)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        // Minimal scan for "propertyName":"value" without a full JSON parse per diff row.
        string token = "\"" + propertyName + "\"";
        int keyIndex = json.IndexOf(token, StringComparison.OrdinalIgnoreCase);
        if (keyIndex < 0)
        {
            return null;
        }

        int colon = json.IndexOf(':', keyIndex + token.Length);
        if (colon < 0)
        {
            return null;
        }

        int open = json.IndexOf('"', colon + 1);
        if (open < 0)
        {
            return null;
        }

        int close = json.IndexOf('"', open + 1);
        if (close < 0)
        {
            return null;
        }

        string actor = json[(open + 1)..close];
        return string.IsNullOrWhiteSpace(actor) ? null : actor;
    }

    private static void Add(Dictionary<string, string> names, string? id, string? firstName, string? lastName, string? email)
    {
        // Entries without an id cannot be looked up, so they are dropped.
        if (string.IsNullOrWhiteSpace(id))
        {
            return;
        }

        names[id] = FormatName(firstName, lastName, email);
    }

    private static string FormatName(string? firstName, string? lastName, string? email)
    {
        // Trim removes the joining space when a part is missing. Example: "Ann" with a null last
        // name gives "Ann"; both blank falls through to the email, then to "Unknown member".
        string full = (firstName + " " + lastName).Trim();
        if (!string.IsNullOrEmpty(full))
        {
            return full;
        }

        return !string.IsNullOrWhiteSpace(email) ? email : "Unknown member";
    }
}

/// <summary>
/// A null or empty header makes HasHeader false.
/// </summary>
public sealed class ChangeLogChangeGroup
{
    public ChangeLogChangeGroup(string header, IReadOnlyList<ChangeLogChangeLine> lines)
    {
        Header = header;
        Lines = lines;
    }

    public string Header { get; }

    public bool HasHeader => !string.IsNullOrEmpty(Header);

    public IReadOnlyList<ChangeLogChangeLine> Lines { get; }
}

/// <summary>
/// Before and After hold the changed value as text; image values are turned into thumbnails by
/// ResolveImages.
/// </summary>
public sealed class ChangeLogChangeLine
{
    private const int THUMBNAIL_WIDTH = 96;
    /// <summary>
    /// Placeholder value that marks an image change without carrying bytes; it is never decoded.
    /// </summary>
    private const string ImageSentinel = "image";

    public ChangeLogChangeLine(string description, string operation, string before, string after, string? sourcePath = null)
    {
        Description = description;
        Operation = operation;
        Before = before;
        After = after;
        SourcePath = sourcePath;
    }

    public string Description { get; }

    /// <summary>"add", "remove", or "replace" — mutable while coalescing.</summary>
    public string Operation { get; private set; }

    public string Before { get; private set; }

    public string After { get; private set; }

    public string? SourcePath { get; }

    public BitmapImage? BeforeImage { get; private set; }

    public BitmapImage? AfterImage { get; private set; }

    public bool HasImages => BeforeImage is not null || AfterImage is not null;

    public bool HasBothImages => BeforeImage is not null && AfterImage is not null;

    /// <summary>
    /// Text and images are mutually exclusive: once any thumbnail resolves, the text form is
    /// hidden.
    /// </summary>
    public bool HasValueText => !HasImages;

    /// <summary>
    /// Example: add "blue" gives "→ blue"; replace from "red" to "blue" gives "red → blue". Any
    /// unexpected operation uses the replace form.
    /// </summary>
    public string ValueText => Operation switch
    {
        "add" => "→ " + After,
        "remove" => Before + " →",
        _ => Before + " → " + After
    };

    /// <summary>
    /// Combines an opposite-operation neighbor into this line in place (the change line is shared with
    /// the merge grouping, so no new instance may be created). The combined value is read from the
    /// side(s) that actually got touched — never assumed new.
    /// </summary>
    internal bool TryCoalesce(string operation, string before, string after)
    {
        // Example: a stored remove of "red" followed by an add of "blue" becomes a replace from
        // "red" to "blue".
        if (Operation == "remove" && operation == "add")
        {
            Operation = "replace";
            After = after;
            return true;
        }

        if (Operation == "add" && operation == "remove")
        {
            Operation = "replace";
            Before = before;
            return true;
        }

        // Same-direction pairs and existing replaces are not merged, so the caller keeps both
        // lines.
        return false;
    }

    internal void ResolveImages(IReadOnlyList<Elevation>? elevations)
    {
        // Lines that are not image changes keep null images and show text.
        if (!IsImageChange(SourcePath, Before, After))
        {
            return;
        }

        BeforeImage = TryDecode(Before);
        // Only the after side falls back to the elevation's image when its own value cannot be
        // decoded.
        AfterImage = TryDecode(After) ?? ThumbnailFromElevation(SourcePath, elevations);
    }

    internal static bool IsImageChange(string? path, string? before, string? after)
    {
        if (IsImagePath(path))
        {
            return true;
        }

        return LooksLikeImagePayload(before) || LooksLikeImagePayload(after);
    }

    private static bool IsImagePath(string? path)
    {
        return path is not null && path.Contains("ImageBytes", StringComparison.OrdinalIgnoreCase);
    }

    private static bool LooksLikeImagePayload(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        // The placeholder counts as an image so the line is shown as an image change even without
        // bytes.
        if (text.Equals(ImageSentinel, StringComparison.Ordinal))
        {
            return true;
        }

        // Base64-encoded PNG/JPEG/GIF prefixes.
        return text.StartsWith("iVBOR", StringComparison.Ordinal)
            || text.StartsWith("/9j/", StringComparison.Ordinal)
            || text.StartsWith("R0lGOD", StringComparison.Ordinal);
    }

    private static BitmapImage? TryDecode(string? value)
    {
        if (string.IsNullOrEmpty(value) || value.Equals(ImageSentinel, StringComparison.Ordinal))
        {
            return null;
        }

        // Truncated preview from journal data — not a full base64 payload.
        if (value.Contains('…', StringComparison.Ordinal))
        {
            return null;
        }

        // Any decode failure, such as invalid base64 or unreadable image bytes, yields no
        // thumbnail instead of an exception.
        try
        {
            return ThumbnailBitmapHelper.FromBytesConstrainWidth(Convert.FromBase64String(value), THUMBNAIL_WIDTH);
        }
        catch
        {
            return null;
        }
    }

    private static BitmapImage? ThumbnailFromElevation(string? path, IReadOnlyList<Elevation>? elevations)
    {
        if (elevations is null || string.IsNullOrEmpty(path))
        {
            return null;
        }

        // Expects a path like "elevations/2/proposalImageBytes": at least three segments, with a
        // valid index into elevations in the second.
        string[] parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 3 ||
            !string.Equals(parts[0], "elevations", StringComparison.OrdinalIgnoreCase) ||
            !int.TryParse(parts[1], out int index) ||
            index < 0 ||
            index >= elevations.Count)
        {
            return null;
        }

        // The last segment must name an image-bytes field.
        if (!string.Equals(parts[^1], "proposalImageBytes", StringComparison.OrdinalIgnoreCase) &&
            !parts[^1].Contains("ImageBytes", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // Draws from the elevation's current proposal image bytes, at the same width as decoded
        // values.
        return ThumbnailBitmapHelper.FromBytesConstrainWidth(elevations[index].ProposalImageBytes, THUMBNAIL_WIDTH);
    }
}
