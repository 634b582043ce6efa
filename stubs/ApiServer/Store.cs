// Stand-in for the program's REST API: the in-memory store, the caller's identity and the shape of
// each route's answer (read from FendeVio.Data's service interfaces).
using System.Collections;
using System.Reflection;
using System.Text;
using FendeVio.Data.Contracts;
using FendeVio.Models;
using FendeVio.Models.Json;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer;

/// <summary>
/// Everything the server holds: one collection per area (items as camelCase JSON keyed by id),
/// job tokens and reports, team subscriptions and the hub's sessions, locks and team links. Each
/// write of a client is logged ("AuditRecords", the change log) and each write to the vendor
/// catalogue ("Predefined…") is recorded as a change set of its vendor ("VendorUpdate").
/// All access goes through <see cref="Gate"/>.
/// </summary>
public sealed class Store
{
    public readonly object Gate = new();

    private static readonly JsonSerializer Json = JsonSerializer.Create(JsonSettings.CreateJsonSettings());

    /// <summary>The collections of the log, the change sets and the update markers: not logged themselves.</summary>
    private static readonly HashSet<string> Unlogged = new(StringComparer.OrdinalIgnoreCase) { "AuditRecords", "VendorUpdate", "LatestUpdates" };

    /// <summary>The client whose write is being answered (set under Gate for the call); null for reads.</summary>
    public Caller? Writer { get; set; }

    /// <summary>The elevations each job's last saved patch changed, which its processed overlay processes.</summary>
    public Dictionary<string, List<string>> ChangedElevations { get; } = new();

    private readonly Dictionary<string, OrderedDictionary<string, JObject>> _collections = new(StringComparer.OrdinalIgnoreCase);

    public Dictionary<string, int> JobTokens { get; } = new();
    /// <summary>The stored job report per job: its content and the job token it was accepted at.</summary>
    public Dictionary<string, (JObject Content, int Token)> JobReports { get; } = new();
    public bool JobReportsEnabled { get; set; } = true;
    /// <summary>Subscription status per team id, set only by a test running the server in-process. Missing means unpaid.</summary>
    public Dictionary<string, string> Subscriptions { get; } = new();
    public Dictionary<string, Session> Sessions { get; } = new();
    public List<FendeVio.Models.Teams.TeamLinkInvite> TeamLinkInvites { get; } = [];
    public List<FendeVio.Models.Teams.TeamLink> TeamLinks { get; } = [];
    /// <summary>Each team's link code, by team id.</summary>
    public Dictionary<string, FendeVio.Models.Teams.TeamLinkCode> TeamLinkCodes { get; } = [];
    /// <summary>Job id to the hub connection holding its lock.</summary>
    public Dictionary<string, string> JobLocks { get; } = new();

    public OrderedDictionary<string, JObject> Collection(string name)
    {
        if (!_collections.TryGetValue(name, out var collection))
        {
            collection = new OrderedDictionary<string, JObject>(StringComparer.Ordinal);
            _collections[name] = collection;
        }
        return collection;
    }

    public List<string> CollectionNames() => _collections.Keys.ToList();

    public static string NewId() => ObjectId.GenerateNewId().ToString();

    /// <summary>
    /// Stores a copy of the item under its id (a new id when it has none) and moves the latest
    /// update marker of its collection and vendor.
    /// </summary>
    public JObject Put(string collectionName, JObject item)
    {
        var stored = (JObject)item.DeepClone();
        var id = stored.Value<string>("id");
        if (string.IsNullOrEmpty(id))
        {
            id = NewId();
            stored["id"] = id;
        }
        if (string.Equals(collectionName, "LatestUpdates", StringComparison.OrdinalIgnoreCase) && stored["lastUpdated"] == null)
        {
            stored["lastUpdated"] = DateTime.UtcNow;
        }
        var collection = Collection(collectionName);
        collection.TryGetValue(id, out var before);
        collection[id] = stored;
        Touch(collectionName, stored);
        Record(collectionName, before, stored);
        return stored;
    }

    public bool Remove(string collectionName, string id)
    {
        var collection = Collection(collectionName);
        if (!collection.Remove(id, out var removed))
        {
            return false;
        }
        Touch(collectionName, removed);
        Record(collectionName, removed, null);
        return true;
    }

    /// <summary>
    /// Logs a client's write as an audit record (AuditRecordListItem, with the dataset it belongs
    /// to) and, for the vendor catalogue, as a change set of the vendor (CatalogChangeSetData).
    /// </summary>
    private void Record(string collectionName, JObject? before, JObject? after)
    {
        if (Writer == null || Unlogged.Contains(collectionName))
        {
            return;
        }
        var item = (after ?? before)!;
        var id = item.Value<string>("id");
        var changes = before == null || after == null ? [] : FieldChanges("", before, after);
        var record = JObject.FromObject(new AuditRecordListItem
        {
            Id = NewId(),
            Timestamp = DateTime.UtcNow,
            CollectionName = collectionName,
            EntityId = id,
            UserId = Writer.UserId,
            Action = before == null ? AuditAction.Create : after == null ? AuditAction.Delete : AuditAction.Update,
            Changes = changes.Select(c => new AuditFieldChange { Path = c.Path, Operation = c.Operation, Before = c.Before?.ToString(Formatting.None), After = c.After?.ToString(Formatting.None) }).ToList(),
        }, Json);
        // A new dataset's own record belongs to that dataset (its writer has none yet).
        record["datasetId"] = item.Value<string>("datasetId") ?? (collectionName == "Dataset" ? id : Writer.DatasetId);
        Collection("AuditRecords")[record.Value<string>("id")!] = record;

        var entity = collectionName.StartsWith("Predefined", StringComparison.Ordinal) ? collectionName["Predefined".Length..] : null;
        var vendorId = entity == "Vendors" ? id : item.Value<string>("vendorId");
        if (entity == null || vendorId == null)
        {
            return;
        }
        var op = before == null ? OpType.Add : after == null ? OpType.Remove : OpType.Modify;
        var name = item.Value<string>("name") ?? item.Value<string>("displayPartNumber") ?? item.Value<string>("description") ?? id;
        var ops = changes.Select(c => new PatchOpData { Path = c.Path, OldValue = c.Before, Value = c.After }).ToList();
        T? Data<T>(JObject? version) where T : class => version?.ToObject<T>(Json);
        var set = new CatalogChangeSetData
        {
            VendorId = vendorId,
            VendorName = (Collection("PredefinedVendors").TryGetValue(vendorId, out var vendor) ? vendor : item).Value<string>("name"),
            Summary = entity + " " + name + (op == OpType.Add ? " added" : op == OpType.Remove ? " removed" : " changed"),
            CreatedAt = DateTime.UtcNow,
        };
        switch (entity)
        {
            case "Vendors": set.Vendor = new VendorPatchData { Id = id, FriendlyName = name, Op = op, Ops = ops }; break;
            case "Parts": set.Parts.Add(new PartChangeData { New = Data<PartData>(after) }); break;
            case "Finishes": set.Finishes.Add(new FinishPatchData { FinishId = id, FriendlyName = name, Op = op, Ops = ops }); break;
            case "Entrances": set.Entrances.Add(new EntranceChangeData { Old = Data<EntranceData>(before), New = Data<EntranceData>(after) }); break;
            case "DoorFrames": set.DoorFrames.Add(new DoorFrameChangeData { Old = Data<DoorFrameData>(before), New = Data<DoorFrameData>(after) }); break;
            case "DoorLeaves": set.DoorLeaves.Add(new DoorLeafChangeData { Old = Data<DoorLeafData>(before), New = Data<DoorLeafData>(after) }); break;
        }
        var changeSet = JObject.FromObject(set, Json);
        changeSet["id"] = NewId();
        Collection("VendorUpdate")[changeSet.Value<string>("id")!] = changeSet;
    }

    /// <summary>The changed values between two versions of a record, by JSON path, objects and lists followed down.</summary>
    private static List<(string Path, string Operation, JToken? Before, JToken? After)> FieldChanges(string path, JToken? before, JToken? after)
    {
        if (before is JObject a && after is JObject b)
        {
            return a.Properties().Select(p => p.Name).Union(b.Properties().Select(p => p.Name))
                .SelectMany(name => FieldChanges(path + "/" + name, a[name], b[name])).ToList();
        }
        if (before is JArray x && after is JArray y)
        {
            return Enumerable.Range(0, Math.Max(x.Count, y.Count))
                .SelectMany(i => FieldChanges(path + "/" + i, i < x.Count ? x[i] : null, i < y.Count ? y[i] : null)).ToList();
        }
        return JToken.DeepEquals(before, after) ? [] : [(path, before == null ? "add" : after == null ? "remove" : "replace", before, after)];
    }

    private DateTime _lastUpdate;

    /// <summary>
    /// The latest update marker ("LatestUpdates") of a collection and vendor moves on every write,
    /// so cache clients keyed on it read again.
    /// </summary>
    private void Touch(string collectionName, JObject item)
    {
        if (string.Equals(collectionName, "LatestUpdates", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        var now = DateTime.UtcNow;
        _lastUpdate = now > _lastUpdate ? now : _lastUpdate.AddMilliseconds(1);
        var vendorId = item.Value<string>("vendorId");
        var updates = Collection("LatestUpdates");
        var marker = updates.Values.FirstOrDefault(u =>
            string.Equals(u.Value<string>("collectionName"), collectionName, StringComparison.OrdinalIgnoreCase)
            && u.Value<string>("vendorId") == vendorId);
        if (marker == null)
        {
            marker = new JObject { ["id"] = NewId(), ["collectionName"] = collectionName, ["vendorId"] = vendorId, ["datasetId"] = item.Value<string>("datasetId") };
            updates[marker.Value<string>("id")!] = marker;
        }
        marker["lastUpdated"] = _lastUpdate;
    }

    /// <summary>The dataset record (from Dataset/InitializeDataset) of an id, if any.</summary>
    public JObject? Dataset(string? datasetId)
        => datasetId != null && Collection("Dataset").TryGetValue(datasetId, out var dataset) ? dataset : null;

    /// <summary>The hub sessions of a team, except one connection.</summary>
    public List<string> TeamConnections(string? teamId, string? exceptConnectionId = null)
        => Sessions.Values.Where(s => s.TeamId == teamId && s.ConnectionId != exceptConnectionId).Select(s => s.ConnectionId).ToList();
}

/// <summary>One hub connection: who opened it, for which dataset and team.</summary>
public sealed record Session(string ConnectionId, Caller Caller)
{
    public string? DeviceName { get; set; }
    public string? TeamId => Caller.TeamId;
}

/// <summary>
/// Who calls: read from the bearer token (a JWT whose payload is read, not checked: the sign-in
/// stand-in signs nothing), the Dataset header and the SessionId header. The team is the dataset's
/// team when the dataset is known, else the token's.
/// </summary>
public sealed record Caller(string UserId, string Email, string TeamId, string TeamName, string CompanyId, string CompanyName, string? DatasetId, string? SessionId)
{
    /// <summary>Whether a token named the user (requests without one all act as "local-user").</summary>
    public bool SignedIn { get; init; }

    public static Caller Of(HttpContext context, Store store)
    {
        var token = context.Request.Headers.Authorization.ToString();
        token = token.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? token[7..] : context.Request.Query["access_token"].ToString();
        var claims = ReadPayload(token);
        string Claim(string name, string fallback) => claims?.Value<string>(name) is { Length: > 0 } value ? value : fallback;

        var userId = Claim("sub", "local-user");
        var caller = new Caller(
            userId,
            Claim("email", userId + "@localhost"),
            Claim("team_id", "team-" + userId),
            Claim("team_name", "Team"),
            Claim("company_id", "company-" + userId),
            Claim("company_name", "Company"),
            Header(context, "Dataset"),
            Header(context, "SessionId")) { SignedIn = claims?.Value<string>("sub") != null };

        lock (store.Gate)
        {
            if (store.Dataset(caller.DatasetId) is { } dataset)
            {
                caller = caller with
                {
                    TeamId = dataset.Value<string>("teamId") ?? caller.TeamId,
                    TeamName = dataset.Value<string>("teamName") ?? caller.TeamName,
                    CompanyId = dataset.Value<string>("companyId") ?? caller.CompanyId,
                    CompanyName = dataset.Value<string>("companyName") ?? caller.CompanyName,
                };
            }
        }
        return caller;
    }

    private static string? Header(HttpContext context, string name)
        => context.Request.Headers.TryGetValue(name, out var value) && !string.IsNullOrEmpty(value.ToString()) ? value.ToString() : null;

    private static JObject? ReadPayload(string token)
    {
        var parts = token.Split('.');
        if (parts.Length < 2)
        {
            return null;
        }
        try
        {
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
        }
        catch (Exception)
        {
            return null;
        }
    }
}

public enum ShapeKind { None, Object, List, Bool, Int, File, Map }

/// <summary>What a route answers with: read once from the return types of FendeVio.Data's service
/// interfaces, whose names give the route (I&lt;Area&gt;Service.&lt;Operation&gt;Async).</summary>
public readonly record struct Shape(ShapeKind Kind, bool StringItems)
{
    private static readonly Dictionary<string, Shape> Shapes;

    static Shape()
    {
        Shapes = Read();
    }

    private static readonly Dictionary<string, Type> EnumArguments = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A query argument as the store holds it: an enum argument (sent by name) as its number.
    /// </summary>
    public static string Argument(string area, string operation, string name, string value)
    {
        if ((EnumArguments.TryGetValue(area + "/" + operation + "/" + name, out var type)
                || EnumArguments.TryGetValue(area + "/" + operation.TrimEnd("0123456789".ToCharArray()) + "/" + name, out type))
            && Enum.TryParse(type, value, true, out var parsed))
        {
            return Convert.ToInt64(parsed).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        return value;
    }

    public static Shape Of(string area, string operation)
    {
        if (Shapes.TryGetValue(area + "/" + operation, out var shape)
            || Shapes.TryGetValue(area + "/" + operation.TrimEnd("0123456789".ToCharArray()), out shape))
        {
            return shape;
        }
        return new Shape(ShapeKind.Object, false);
    }

    private static Dictionary<string, Shape> Read()
    {
        var shapes = new Dictionary<string, Shape>(StringComparer.OrdinalIgnoreCase);
        foreach (var type in typeof(ApiServiceBase).Assembly.GetTypes())
        {
            if (!type.IsInterface || type.Namespace != typeof(ApiServiceBase).Namespace || !type.Name.StartsWith('I') || !type.Name.EndsWith("Service"))
            {
                continue;
            }
            var area = type.Name[1..^"Service".Length];
            foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (method.Name.EndsWith("Async"))
                {
                    var operation = method.Name[..^"Async".Length];
                    shapes[area + "/" + operation] = FromType(method.ReturnType);
                    foreach (var parameter in method.GetParameters())
                    {
                        var argumentType = Nullable.GetUnderlyingType(parameter.ParameterType) ?? parameter.ParameterType;
                        if (argumentType.IsEnum)
                        {
                            EnumArguments[area + "/" + operation + "/" + parameter.Name] = argumentType;
                        }
                    }
                }
            }
        }
        return shapes;
    }

    private static Shape FromType(Type type)
    {
        if (!type.IsGenericType)
        {
            return new Shape(ShapeKind.None, false);
        }
        var result = type.GetGenericArguments()[0];
        if (type.GetGenericTypeDefinition() == typeof(IAsyncEnumerable<>))
        {
            return new Shape(ShapeKind.List, false);
        }
        if (result == typeof(FileResponse)) return new Shape(ShapeKind.File, false);
        if (result == typeof(bool)) return new Shape(ShapeKind.Bool, false);
        if (result == typeof(int)) return new Shape(ShapeKind.Int, false);
        if (typeof(IDictionary).IsAssignableFrom(result)) return new Shape(ShapeKind.Map, false);
        if (result != typeof(string) && typeof(IEnumerable).IsAssignableFrom(result))
        {
            var item = result.IsGenericType ? result.GetGenericArguments()[0] : typeof(object);
            return new Shape(ShapeKind.List, item == typeof(string));
        }
        return new Shape(ShapeKind.Object, false);
    }
}
