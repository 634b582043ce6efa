// Stand-in for the program's REST API: every route FendeVio.Data's clients call
// ("<VERB> api/<Area>/<Operation>"), answered by convention from the store, with a small table of
// routes that do more than store and read.
using System.Text;
using FendeVio.Api.Models.Notifications;
using FendeVio.Data.Contracts;
using FendeVio.Models;
using FendeVio.Models.Json;
using JsonDiffPatchDotNet;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer;

/// <summary>One request as the handlers see it.</summary>
public sealed class Call
{
    public required string Area { get; init; }
    public required string Operation { get; init; }
    public required string Method { get; init; }
    public required Caller Caller { get; init; }
    public required JToken? Body { get; init; }
    public required List<(string Name, string Value)> Query { get; init; }
    public required Shape Shape { get; init; }
    public required Store Store { get; init; }
    public required IHubContext<ApiHub> Hub { get; init; }

    public string? Q(string name) => Query.Where(q => string.Equals(q.Name, name, StringComparison.OrdinalIgnoreCase)).Select(q => q.Value).FirstOrDefault();
}

public static class RestApi
{
    private static readonly JsonSerializer Serializer = JsonSerializer.Create(JsonSettings.CreateJsonSettings());

    /// <summary>Areas holding one record per user or dataset rather than a collection.</summary>
    private static readonly HashSet<string> SingletonAreas = new(StringComparer.OrdinalIgnoreCase) { "RoamingUserSettings", "DatasetSettings", "TeamWbpSettings", "Me" };

    /// <summary>Query arguments that page or order a read rather than pick records.</summary>
    private static readonly HashSet<string> PagingArguments = new(StringComparer.OrdinalIgnoreCase) { "take", "skip", "beforeTimestamp", "beforeId", "includeOlder", "since", "until", "request" };

    /// <summary>Query arguments named otherwise than the property they pick by.</summary>
    private static readonly Dictionary<string, string> Aliases = new(StringComparer.OrdinalIgnoreCase) { ["collection"] = "collectionName", ["glassTypeName"] = "name", ["key"] = "fendeVioResourceName", ["gridCategory"] = "category" };

    private static readonly Dictionary<string, Func<Call, IResult>> Special = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Jobs/Create"] = CreateJob,
        ["Jobs/GetByJobId"] = GetJob,
        ["Jobs/GetByDatasetIdJobMetadata"] = GetJobMetadata,
        ["Jobs/Patch"] = PatchJob,
        ["Jobs/PatchReport"] = PatchJobReport,
        ["Jobs/GetReport"] = GetJobReport,
        ["Jobs/CopyToVendor"] = CopyJobToVendor,
        ["Dataset/InitializeDataset"] = InitializeDataset,
        ["Companies/GetAssociatedTeamAccounts"] = GetAssociatedTeamAccounts,
        ["Transfers/SendJob"] = SendJob,
        ["Transfers/GetJobs"] = GetTransfers,
        ["Transfers/AcceptTransfer"] = c => EndTransfer(c, accept: true),
        ["Transfers/CancelTransfer"] = c => EndTransfer(c, accept: false),
        ["Vendors/CopyPredefined"] = CopyPredefined,
        ["GlassProducts/CopyPredefined"] = CopyPredefined,
        ["StoredResources/Create"] = c => Json(StoreResource(c, "StoredResources", c.Body as JObject), 201),
        ["CadDetails/Create"] = c => Json(StoreResource(c, "CadDetails", c.Body as JObject), 201),
        ["StoredResources/UploadThumbnailsBatch"] = c => UploadResources(c, c.Body?["items"] as JArray),
        ["StoredResources/UploadThumbnailsBatchStreaming"] = c => UploadResources(c, c.Body as JArray),
        ["StoredResources/DownloadThumbnailsBatchStreaming"] = DownloadResources,
        ["AdminAuditRecords/GetFeed"] = AuditFeed,
        ["VendorUpdate/GetVendorUpdates"] = c => List(c, c.Store.Collection("VendorUpdate").Values
            .Where(u => Matches(u, c.Query) && (Date(c.Q("request")) is not { } since || u.Value<DateTime>("createdAt") >= since)).ToList()),
    };

    public static void Map(WebApplication app)
    {
        app.MapGet("/api/admin-flags/{id}", (string id, Store store) =>
        {
            lock (store.Gate)
            {
                return id == AdminFlag.JobReportsId ? Json(new JObject { ["enabled"] = store.JobReportsEnabled }) : NotFound("No such flag.");
            }
        });
        app.MapGet("/api/Jobs/{jobId}/processed/{token:int}", ProcessedOverlay);

        app.Map("/api/{area}/{operation}", Handle);
    }

    private static async Task<IResult> Handle(HttpContext context, string area, string operation, Store store, IHubContext<ApiHub> hub)
    {
        JToken? body = null;
        using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
        {
            var text = await reader.ReadToEndAsync();
            if (!string.IsNullOrWhiteSpace(text))
            {
                try
                {
                    body = JToken.Parse(text);
                }
                catch (JsonException ex)
                {
                    return Problem(400, "Bad request", "The body is not JSON: " + ex.Message);
                }
            }
        }
        var call = new Call
        {
            Area = area,
            Operation = operation,
            Method = context.Request.Method.ToUpperInvariant(),
            Caller = Caller.Of(context, store),
            Body = body,
            Query = context.Request.Query.SelectMany(q => q.Value.Select(v => (q.Key, Shape.Argument(area, operation, q.Key, v ?? "")))).ToList(),
            Shape = Shape.Of(area, operation),
            Store = store,
            Hub = hub,
        };
        try
        {
            lock (store.Gate)
            {
                store.Writer = call.Method == "GET" ? null : call.Caller;
                try
                {
                    return Special.TryGetValue(area + "/" + operation, out var special) ? special(call) : Generic(call);
                }
                finally
                {
                    store.Writer = null;
                }
            }
        }
        catch (Exception ex) when (ex is JsonException or InvalidCastException or FormatException or ArgumentException)
        {
            return Problem(400, "Bad request", ex.Message);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            return Problem(500, "Server error", ex.GetType().Name + ": " + ex.Message);
        }
    }

    #region Convention

    /// <summary>
    /// The collection a route works on: its area, with admin areas and "Predefined" operations on
    /// the predefined (vendor catalogue) copy.
    /// </summary>
    private static string CollectionOf(Call c, out bool predefined)
    {
        var admin = c.Area.StartsWith("Admin", StringComparison.Ordinal);
        var entity = admin ? c.Area["Admin".Length..] : c.Area;
        predefined = admin || c.Operation.Contains("Predefined", StringComparison.Ordinal);
        return predefined ? "Predefined" + entity : entity;
    }

    private static IResult Generic(Call c)
    {
        var name = CollectionOf(c, out var predefined);
        if (SingletonAreas.Contains(c.Area))
        {
            return Singleton(c, name);
        }
        return c.Method switch
        {
            "GET" => Read(c, name, predefined),
            "POST" when c.Operation.StartsWith("Get", StringComparison.Ordinal) => ReadByBody(c, name),
            "POST" => Create(c, name, predefined),
            "PUT" or "PATCH" => Update(c, name),
            "DELETE" => Delete(c, name),
            _ => Problem(405, "Method not allowed", c.Method),
        };
    }

    private static IResult Read(Call c, string name, bool predefined)
    {
        var found = c.Store.Collection(name).Values.Where(i => Matches(i, c.Query) && InScope(c, i, predefined)
            && (!c.Operation.EndsWith("ByUser", StringComparison.Ordinal) || StringOf(i, "userId") == c.Caller.UserId)).ToList();
        switch (c.Shape.Kind)
        {
            case ShapeKind.List:
                return List(c, found);
            case ShapeKind.Map:
                return Json(new JObject());
            case ShapeKind.File:
                var file = found.FirstOrDefault();
                return file == null ? NotFound("No such file.") : FileOf(file);
            default:
                // Nothing stored answers 204, which the clients read as "no record".
                var item = c.Operation.StartsWith("GetLatest", StringComparison.Ordinal) ? found.LastOrDefault() : found.FirstOrDefault();
                return Answer(c, item);
        }
    }

    /// <summary>A read whose body lists the part numbers to pick.</summary>
    private static IResult ReadByBody(Call c, string name)
    {
        var numbers = (c.Body as JArray)?.Select(t => t.ToString()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (numbers == null)
        {
            return Create(c, name, false);
        }
        var found = c.Store.Collection(name).Values
            .Where(i => Matches(i, c.Query) && (StringOf(i, "partNumber") is { } number && numbers.Contains(number)
                || i["partNumbers"] is JArray listed && listed.Any(n => numbers.Contains(n.ToString()))))
            .ToList();
        return List(c, found);
    }

    private static IResult Create(Call c, string name, bool predefined)
    {
        var created = new List<JObject>();
        foreach (var item in BodyItems(c))
        {
            if (!predefined && c.Caller.DatasetId != null && StringOf(item, "datasetId") == null)
            {
                item["datasetId"] = c.Caller.DatasetId;
            }
            // A user's own record (e.g. a pin) is the caller's.
            if (item.TryGetValue("userId", out var user) && user.Type == JTokenType.Null)
            {
                item["userId"] = c.Caller.UserId;
            }
            created.Add(c.Store.Put(name, item));
        }
        return c.Shape.Kind switch
        {
            ShapeKind.List => List(c, created),
            ShapeKind.Int => Json(created.Count),
            _ => Answer(c, created.FirstOrDefault()),
        };
    }

    private static IResult Update(Call c, string name)
    {
        var collection = c.Store.Collection(name);
        if (c.Body == null)
        {
            // Arguments only: set them on the record the id names (e.g. UpdateIsArchived?id=..&isArchived=true).
            var id = c.Q("id");
            if (id == null || !collection.TryGetValue(id, out var record))
            {
                return NotFound("No record with id '" + id + "'.");
            }
            foreach (var (argument, value) in c.Query.Where(q => !string.Equals(q.Name, "id", StringComparison.OrdinalIgnoreCase)))
            {
                record[Aliases.GetValueOrDefault(argument, argument)] = ValueOf(value);
            }
            return Answer(c, c.Store.Put(name, record));
        }
        if (c.Body is JArray strings && strings.All(t => t.Type == JTokenType.String))
        {
            // A list of names replaces the dataset's list.
            foreach (var old in collection.Values.Where(i => InScope(c, i, false)).ToList())
            {
                collection.Remove(StringOf(old, "id")!);
            }
        }
        var updated = new List<JObject>();
        foreach (var item in BodyItems(c))
        {
            if (c.Q("id") is { } id)
            {
                item["id"] = id;
            }
            // A record keeps its dataset when the update leaves it out.
            if (StringOf(item, "id") is { } key && collection.TryGetValue(key, out var old) && StringOf(item, "datasetId") == null && StringOf(old, "datasetId") is { } dataset)
            {
                item["datasetId"] = dataset;
            }
            updated.Add(c.Store.Put(name, item));
        }
        return c.Shape.Kind == ShapeKind.List ? List(c, updated) : Answer(c, updated.FirstOrDefault());
    }

    private static IResult Delete(Call c, string name)
    {
        List<string> ids;
        if (c.Body is JObject one)
        {
            ids = [StringOf(one, "id") ?? ""];
        }
        else if (c.Body is JArray many)
        {
            ids = many.Select(t => t is JObject o ? StringOf(o, "id") ?? "" : t.ToString()).ToList();
        }
        else if (c.Query.Count > 0)
        {
            ids = c.Store.Collection(name).Values.Where(i => Matches(i, c.Query)).Select(i => StringOf(i, "id")!).ToList();
        }
        else
        {
            return Problem(400, "Bad request", "Nothing names the record to delete.");
        }
        var removed = ids.Count(id => c.Store.Remove(name, id));
        if (removed == 0)
        {
            return NotFound("No record to delete.");
        }
        foreach (var id in ids)
        {
            c.Store.JobTokens.Remove(id);
        }
        return Answer(c, null);
    }

    /// <summary>
    /// One record per user (roaming settings, permissions) or per dataset (dataset and team
    /// settings); unsaved settings read as defaults.
    /// </summary>
    private static IResult Singleton(Call c, string name)
    {
        var perUser = c.Area is "RoamingUserSettings" or "Me";
        var key = perUser ? c.Q("userId") ?? c.Caller.UserId : c.Caller.DatasetId ?? c.Caller.TeamId;
        var collection = c.Store.Collection(name);
        collection.TryGetValue(key, out var stored);
        if (c.Method == "GET")
        {
            stored ??= c.Area == "Me" ? Permissions(c) : new JObject();
            return Json(stored);
        }
        JObject record;
        if (c.Body is JObject body)
        {
            record = body;
        }
        else
        {
            // e.g. UpdateDrawingConfigurations: the body is one property of the record.
            record = stored ?? new JObject();
            var property = c.Operation.StartsWith("Update", StringComparison.Ordinal) ? c.Operation["Update".Length..] : c.Operation;
            record[char.ToLowerInvariant(property[0]) + property[1..]] = c.Body;
        }
        record["id"] = key;
        return Answer(c, c.Store.Put(name, record));
    }

    /// <summary>
    /// The caller's permissions (MePermissionsResponse) from its company's record: owner when the
    /// record's owner is the caller, roles and permissions as the record switches them, and then the
    /// permissions the caller's entry among its members lists (none when off: all is allowed).
    /// </summary>
    private static JObject Permissions(Call c)
    {
        c.Store.Collection("Companies").TryGetValue(c.Caller.CompanyId, out var company);
        var enabled = company?.Value<bool?>("rolesAndPermissionsEnabled") ?? false;
        var member = (company?["members"] as JArray)?.OfType<JObject>().FirstOrDefault(m => StringOf(m, "id") == c.Caller.UserId);
        return new JObject
        {
            ["rolesAndPermissionsEnabled"] = enabled,
            ["isCompanyOwner"] = company?["owner"] is JObject owner && StringOf(owner, "id") == c.Caller.UserId,
            ["permissions"] = enabled ? member?["permissions"]?.DeepClone() ?? new JArray() : new JArray(),
        };
    }

    /// <summary>
    /// Whether a record answers the query: an argument named like a property must match it, one
    /// ending in "Id" that no property has must match the record's id; others are ignored.
    /// </summary>
    private static bool Matches(JObject item, List<(string Name, string Value)> query)
    {
        foreach (var group in query.GroupBy(q => q.Name, StringComparer.OrdinalIgnoreCase))
        {
            var name = group.Key;
            var values = group.Select(g => g.Value).ToList();
            if (string.Equals(name, "includeArchived", StringComparison.OrdinalIgnoreCase))
            {
                if (values.Contains("false") && item.Value<bool?>("isArchived") == true)
                {
                    return false;
                }
                continue;
            }
            if (PagingArguments.Contains(name))
            {
                continue;
            }
            var token = item.GetValue(Aliases.GetValueOrDefault(name, name), StringComparison.OrdinalIgnoreCase);
            if (token != null)
            {
                if (!values.Any(v => Same(token, v)))
                {
                    return false;
                }
            }
            else if (name.EndsWith("id", StringComparison.OrdinalIgnoreCase) || name is "key" or "fendevioResourceName")
            {
                if (!values.Contains(StringOf(item, "id") ?? ""))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>A team's own records are read only with its dataset; the vendor catalogue is shared.</summary>
    private static bool InScope(Call c, JObject item, bool predefined)
        => predefined || c.Caller.DatasetId == null || StringOf(item, "datasetId") is not { } dataset || dataset == c.Caller.DatasetId;

    private static bool Same(JToken token, string value) => token.Type switch
    {
        JTokenType.Null => value.Length == 0,
        JTokenType.String => string.Equals((string?)token, value, StringComparison.OrdinalIgnoreCase),
        JTokenType.Boolean => bool.TryParse(value, out var b) && (bool)token == b,
        JTokenType.Integer or JTokenType.Float => double.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, out var d) && (double)token == d,
        _ => string.Equals(token.ToString(Formatting.None).Trim('"'), value, StringComparison.OrdinalIgnoreCase),
    };

    /// <summary>The records a body carries: one object, a list of them, a list of names, or none (then the query arguments make the record).</summary>
    private static IEnumerable<JObject> BodyItems(Call c) => c.Body switch
    {
        JObject one => [(JObject)one.DeepClone()],
        JArray many when many.All(t => t.Type == JTokenType.String) => many.Select(t => new JObject { ["id"] = t.ToString() }),
        JArray many => many.OfType<JObject>().Select(o => (JObject)o.DeepClone()),
        null => [new JObject(c.Query.Select(q => new JProperty(Aliases.GetValueOrDefault(q.Name, q.Name), ValueOf(q.Value))))],
        _ => [],
    };

    private static JToken ValueOf(string value) => bool.TryParse(value, out var b) ? new JValue(b) : new JValue(value);

    private static string? StringOf(JObject item, string name)
        => item[name] is JValue { Type: JTokenType.String } value ? (string?)value : null;

    #endregion

    #region Jobs

    private static int NewToken(int? after = null)
    {
        if (after is { } token)
        {
            // The next token; 0 stays out since the client reads it as "no state".
            return token == int.MaxValue || token == -1 ? token + 2 : token + 1;
        }
        int next;
        do
        {
            next = Random.Shared.Next(int.MinValue, int.MaxValue);
        } while (next == 0);
        return next;
    }

    private static IResult CreateJob(Call c)
    {
        if (c.Body is not JObject job)
        {
            return Problem(400, "Bad request", "The body is not a job.");
        }
        if (StringOf(job, "datasetId") == null && c.Caller.DatasetId != null)
        {
            job["datasetId"] = c.Caller.DatasetId;
        }
        var stored = c.Store.Put("Jobs", job);
        c.Store.JobTokens[StringOf(stored, "id")!] = NewToken();
        return Json(stored, 201);
    }

    private static IResult GetJob(Call c)
    {
        var id = c.Q("jobId") ?? "";
        if (!c.Store.Collection("Jobs").TryGetValue(id, out var job))
        {
            return Results.NoContent();
        }
        return Json(new JObject { ["job"] = job, ["token"] = c.Store.JobTokens[id], ["isArchived"] = job.Value<bool?>("isArchived") ?? false });
    }

    /// <summary>The dataset's jobs as the models' own JobMetadata makes them.</summary>
    private static IResult GetJobMetadata(Call c)
    {
        var jobs = c.Store.Collection("Jobs").Values.Where(j => Matches(j, c.Query) && InScope(c, j, false));
        var metadata = jobs.Select(j => new JobMetadata(new JobModel(j.ToObject<Job>(Serializer)!) { IsArchived = j.Value<bool?>("isArchived") ?? false }));
        return Json(JArray.FromObject(metadata, Serializer));
    }

    /// <summary>
    /// Applies a JsonDiffPatch delta (JobUpdateDispatcher's diff of the saved job against the
    /// edited one) when the request carries the job's current token, answers the next token and
    /// tells the job's other sessions. Any other token is stale: 409 with problem details.
    /// </summary>
    private static IResult PatchJob(Call c)
    {
        var id = c.Q("id") ?? "";
        var jobs = c.Store.Collection("Jobs");
        if (!jobs.TryGetValue(id, out var job))
        {
            return NotFound("No job with id '" + id + "'.");
        }
        var request = c.Body?.ToObject<JobUpdateRequest>(Serializer) ?? new JobUpdateRequest();
        var token = c.Store.JobTokens[id];
        if (request.Token != token)
        {
            return Problem(409, "Stale job token", "The job was saved by another session since token " + request.Token + "; reload it.", "https://api.stand-in/problems/stale_token");
        }
        JObject patched;
        try
        {
            patched = request.Patch is null or { Type: JTokenType.Null }
                ? job
                : (JObject)new JsonDiffPatch().Patch(job, request.Patch);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            return Problem(422, "Patch does not apply", ex.Message);
        }
        patched["id"] = id;
        c.Store.Put("Jobs", patched);
        var next = NewToken(token);
        c.Store.JobTokens[id] = next;

        var datasetId = StringOf(patched, "datasetId") ?? c.Caller.DatasetId;
        var others = c.Store.Sessions.Values
            .Where(s => s.Caller.DatasetId == datasetId && (c.Caller.SessionId == null || s.Caller.SessionId != c.Caller.SessionId))
            .Select(s => s.ConnectionId)
            .ToList();
        var notification = new JobChangedNotification
        {
            JobId = id,
            DatasetId = datasetId ?? "",
            Actor = c.Caller.Email,
            SessionId = c.Caller.SessionId ?? "",
            CorrelationId = Store.NewId(),
            Command = "Patch",
            OccurredAt = DateTime.UtcNow,
            Token = next,
            AffectedElevationIds = ChangedElevations(job, patched),
        };
        c.Store.ChangedElevations[id] = notification.AffectedElevationIds;
        _ = c.Hub.Clients.Clients(others).SendAsync("JobChanged", notification);
        return Json(next);
    }

    /// <summary>The ids of the elevations that differ between two versions of a job.</summary>
    private static List<string> ChangedElevations(JObject before, JObject after)
    {
        static Dictionary<string, JToken> ById(JObject job) => (job["elevations"] as JArray ?? [])
            .OfType<JObject>().Where(e => e.Value<string>("id") != null).GroupBy(e => e.Value<string>("id")!).ToDictionary(g => g.Key, g => (JToken)g.First());
        var old = ById(before);
        var now = ById(after);
        return old.Keys.Union(now.Keys)
            .Where(k => !old.TryGetValue(k, out var a) || !now.TryGetValue(k, out var b) || !JToken.DeepEquals(a, b))
            .ToList();
    }

    /// <summary>
    /// Stores a job report, whole or as a JsonDiffPatch delta of its content against the report
    /// stored at BaseSourceToken.
    /// </summary>
    private static IResult PatchJobReport(Call c)
    {
        var id = c.Q("id") ?? "";
        if (!c.Store.Collection("Jobs").ContainsKey(id))
        {
            return NotFound("No job with id '" + id + "'.");
        }
        if (!c.Store.JobReportsEnabled)
        {
            return Outcome(JobReportPatchOutcome.Disabled);
        }
        var request = c.Body?.ToObject<JobReportPatchRequest>(Serializer) ?? new JobReportPatchRequest();
        if (request.Report != null)
        {
            c.Store.JobReports[id] = (JobReportContent.ToJson(request.Report), request.JobToken);
            return Outcome(JobReportPatchOutcome.Stored);
        }
        if (request.Patch == null || !c.Store.JobReports.TryGetValue(id, out var stored) || stored.Token != request.BaseSourceToken)
        {
            return Outcome(JobReportPatchOutcome.Unappliable);
        }
        try
        {
            var content = (JObject)new JsonDiffPatch().Patch(stored.Content, request.Patch);
            JobReportContent.FromJson(content);
            c.Store.JobReports[id] = (content, request.JobToken);
            return Outcome(JobReportPatchOutcome.Stored);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            return Outcome(JobReportPatchOutcome.Unappliable);
        }

        static IResult Outcome(JobReportPatchOutcome outcome) => Json(JObject.FromObject(new JobReportPatchResponse { Outcome = outcome }, Serializer));
    }

    private static IResult GetJobReport(Call c)
    {
        var id = c.Q("jobId") ?? "";
        if (!c.Store.JobReports.TryGetValue(id, out var stored) || !c.Store.Collection("Jobs").TryGetValue(id, out var job))
        {
            return Results.NoContent();
        }
        var report = JobReportContent.FromJson(stored.Content);
        report.Id = id;
        report.DatasetId = StringOf(job, "datasetId");
        report.VendorId = StringOf(job, "vendorId");
        report.SchemaVersion = JobReport.CurrentSchemaVersion;
        report.SourceToken = stored.Token;
        return Json(JObject.FromObject(new JobReportRead { Report = report }, Serializer));
    }

    private static IResult CopyJobToVendor(Call c)
    {
        var request = c.Body?.ToObject<FendeVio.Api.Models.CopyToVendorRequest>(Serializer);
        if (request == null || !c.Store.Collection("Jobs").TryGetValue(request.JobId ?? "", out var job))
        {
            return NotFound("No such job.");
        }
        var copy = (JObject)job.DeepClone();
        copy["id"] = Store.NewId();
        copy["vendorId"] = request.VendorId;
        copy["vendor"] = c.Store.Collection("Vendors").GetValueOrDefault(request.VendorId ?? "")?.DeepClone();
        // The job's finish is the chosen one, among the finishes of its new vendor.
        var finishes = c.Store.Collection("Finishes").Values.Where(f => StringOf(f, "vendorId") == request.VendorId).ToList();
        var finish = finishes.FirstOrDefault(f => StringOf(f, "id") == request.FinishId);
        copy["finishId"] = request.FinishId;
        copy["finish"] = finish?.DeepClone();
        copy["finishName"] = finish == null ? null : StringOf(finish, "name");
        copy["finishes"] = new JArray(finishes.Select(f => f.DeepClone()));
        if (request.Name != null)
        {
            copy["name"] = request.Name;
        }
        var stored = c.Store.Put("Jobs", copy);
        c.Store.JobTokens[StringOf(stored, "id")!] = NewToken();
        return Json(stored, 201);
    }

    /// <summary>
    /// GET api/Jobs/{jobId}/processed/{token}: the job as saved at that token, with what the
    /// program's engine makes of the elevations its last patch changed (Processing), or 409 when the
    /// job has moved past it.
    /// </summary>
    private static async Task<IResult> ProcessedOverlay(string jobId, int token, Store store)
    {
        JObject job;
        List<string> changed;
        lock (store.Gate)
        {
            if (!store.Collection("Jobs").TryGetValue(jobId, out var stored))
            {
                return NotFound("No job with id '" + jobId + "'.");
            }
            if (store.JobTokens[jobId] != token)
            {
                return Problem(409, "Stale job token", "The job has moved past token " + token + ".");
            }
            job = (JObject)stored.DeepClone();
            changed = store.ChangedElevations.GetValueOrDefault(jobId) ?? [];
        }
        var overlay = await Processing.ProcessAsync(job, changed);
        overlay["jobId"] = jobId;
        overlay["token"] = token;
        return Results.Bytes(Encoding.UTF8.GetBytes(overlay.ToString(Formatting.None)), "application/json");
    }

    /// <summary>
    /// The change log of the caller's dataset (the audit records the store writes), newest first:
    /// a page of take after the cursor (beforeId, else beforeTimestamp), within since and until,
    /// picked by collection and entity.
    /// </summary>
    private static IResult AuditFeed(Call c)
    {
        var since = Date(c.Q("since"));
        var until = Date(c.Q("until"));
        var before = Date(c.Q("beforeTimestamp"));
        var beforeId = c.Q("beforeId");
        var records = c.Store.Collection("AuditRecords").Values.Reverse()
            .Where(r => Matches(r, c.Query) && StringOf(r, "datasetId") == c.Caller.DatasetId
                && (since == null || r.Value<DateTime>("timestamp") >= since) && (until == null || r.Value<DateTime>("timestamp") <= until)
                && (beforeId != null ? string.CompareOrdinal(StringOf(r, "id"), beforeId) < 0 : before == null || r.Value<DateTime>("timestamp") < before))
            .ToList();
        var take = int.TryParse(c.Q("take"), out var t) ? t : 100;
        var feed = JObject.FromObject(new AuditRecordFeed { Until = until ?? DateTime.UtcNow, Since = since, HasMore = records.Count > take }, Serializer);
        feed["records"] = new JArray(records.Take(take));
        return Json(feed);
    }

    /// <summary>A date argument as the clients send it (UTC, format "s").</summary>
    private static DateTime? Date(string? value)
        => DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var date) ? date : null;

    #endregion

    #region Teams, datasets, transfers, catalogue copies

    private static IResult InitializeDataset(Call c)
    {
        var teamId = c.Q("teamId") ?? c.Caller.TeamId;
        var known = teamId == c.Caller.TeamId;
        var dataset = new JObject
        {
            ["id"] = Store.NewId(),
            ["teamId"] = teamId,
            ["teamName"] = known ? c.Caller.TeamName : null,
            ["companyId"] = known ? c.Caller.CompanyId : null,
            ["companyName"] = known ? c.Caller.CompanyName : null,
            ["forStaging"] = false,
        };
        return Json(c.Store.Put("Dataset", dataset), 201);
    }

    /// <summary>
    /// The signed-in user's team (from the token). Its subscription is unpaid unless a test running
    /// the server in-process set it in the store.
    /// </summary>
    private static IResult GetAssociatedTeamAccounts(Call c)
    {
        // The company's record: its first signed-in user owns it, each one signed in is a member.
        if (!c.Store.Collection("Companies").TryGetValue(c.Caller.CompanyId, out var company))
        {
            var now = DateTime.UtcNow;
            var owner = new Owner { Id = c.Caller.UserId, Email = c.Caller.Email };
            company = c.Store.Put("Companies", JObject.FromObject(new Company(c.Caller.CompanyId, c.Caller.UserId, now, now, c.Caller.CompanyName, null, owner, null), Serializer));
        }
        if (company["members"] is JArray members && !members.OfType<JObject>().Any(m => StringOf(m, "id") == c.Caller.UserId))
        {
            members.Add(JObject.FromObject(new CompanyMember { Id = c.Caller.UserId, Email = c.Caller.Email }, Serializer));
            c.Store.Put("Companies", company);
        }
        var status = c.Store.Subscriptions.GetValueOrDefault(c.Caller.TeamId, nameof(SubscriptionStatus.Canceled));
        var account = new JObject
        {
            ["companyId"] = c.Caller.CompanyId,
            ["companyName"] = c.Caller.CompanyName,
            ["teamId"] = c.Caller.TeamId,
            ["teamName"] = c.Caller.TeamName,
            ["subscriptionStatus"] = status,
            ["entitlements"] = new JArray(),
        };
        return Json(new JArray(account));
    }

    private static IResult SendJob(Call c)
    {
        var request = c.Body?.ToObject<FendeVio.Api.Models.SendJobRequest>(Serializer);
        if (request == null || !c.Store.Collection("Jobs").TryGetValue(request.JobId ?? "", out var job))
        {
            return NotFound("No such job.");
        }
        var recipient = c.Store.Collection("Dataset").Values.FirstOrDefault(d => StringOf(d, "teamId") == request.RecipientTeamId);
        var now = DateTime.UtcNow;
        var transfer = c.Store.Put("Transfers", new JObject
        {
            ["toTeamId"] = request.RecipientTeamId,
            ["toCompanyName"] = recipient?["companyName"],
            ["toTeamName"] = recipient?["teamName"],
            ["fromTeamId"] = c.Caller.TeamId,
            ["fromCompanyName"] = c.Caller.CompanyName,
            ["fromTeamName"] = c.Caller.TeamName,
            ["createdAt"] = now,
            ["expiresAt"] = now.AddDays(30),
            ["canceled"] = false,
            ["accepted"] = false,
            ["description"] = request.Notes ?? job["name"],
            ["vendorName"] = (job["vendor"] as JObject)?["name"],
        });
        c.Store.Collection("TransferJobs")[StringOf(transfer, "id")!] = (JObject)job.DeepClone();
        PushTransfer(c, transfer, TransferChangeType.Created);
        return Json(true);
    }

    private static IResult GetTransfers(Call c)
        => List(c, c.Store.Collection("Transfers").Values
            .Where(t => (StringOf(t, "toTeamId") == c.Caller.TeamId || StringOf(t, "fromTeamId") == c.Caller.TeamId)
                && t.Value<bool>("canceled") == false && t.Value<bool>("accepted") == false)
            .ToList());

    /// <summary>Accepting copies the sent job into the recipient's dataset under the vendor it names.</summary>
    private static IResult EndTransfer(Call c, bool accept)
    {
        var id = c.Q("transferId") ?? "";
        if (!c.Store.Collection("Transfers").TryGetValue(id, out var transfer))
        {
            return NotFound("No transfer with id '" + id + "'.");
        }
        var team = accept ? StringOf(transfer, "toTeamId") : StringOf(transfer, "fromTeamId");
        if (team != c.Caller.TeamId)
        {
            return Problem(403, "Forbidden", "The transfer is not this team's to " + (accept ? "accept." : "cancel."));
        }
        var now = DateTime.UtcNow;
        if (accept)
        {
            var job = (JObject)c.Store.Collection("TransferJobs")[id].DeepClone();
            job["id"] = Store.NewId();
            job["datasetId"] = c.Caller.DatasetId;
            job["vendorId"] = c.Q("vendorId") ?? job["vendorId"];
            var stored = c.Store.Put("Jobs", job);
            c.Store.JobTokens[StringOf(stored, "id")!] = NewToken();
            transfer["accepted"] = true;
            transfer["acceptedAt"] = now;
            transfer["acceptedBy"] = c.Caller.UserId;
        }
        else
        {
            transfer["canceled"] = true;
            transfer["canceledAt"] = now;
            transfer["canceledBy"] = c.Caller.UserId;
        }
        c.Store.Put("Transfers", transfer);
        PushTransfer(c, transfer, accept ? TransferChangeType.Accepted : TransferChangeType.Cancelled);
        return Results.Ok();
    }

    private static void PushTransfer(Call c, JObject transfer, TransferChangeType type)
    {
        var teams = new[] { StringOf(transfer, "toTeamId"), StringOf(transfer, "fromTeamId") };
        var connections = c.Store.Sessions.Values
            .Where(s => teams.Contains(s.TeamId) && (c.Caller.SessionId == null || s.Caller.SessionId != c.Caller.SessionId))
            .Select(s => s.ConnectionId)
            .ToList();
        _ = c.Hub.Clients.Clients(connections).SendAsync("TransferChanged", new JObject { ["type"] = (int)type, ["transfer"] = transfer });
    }

    /// <summary>
    /// Copies the vendor catalogue into the team's dataset: a predefined vendor with every
    /// predefined record of it, or (glass products) every predefined record.
    /// </summary>
    private static IResult CopyPredefined(Call c)
    {
        if (c.Area != "Vendors")
        {
            var copied = 0;
            foreach (var item in c.Store.Collection("Predefined" + c.Area).Values.ToList())
            {
                CopyRecord(c, c.Area, item, null);
                copied++;
            }
            return Json(copied);
        }
        var vendorId = c.Q("vendorId") ?? "";
        if (!c.Store.Collection("PredefinedVendors").TryGetValue(vendorId, out var vendor))
        {
            return NotFound("No predefined vendor with id '" + vendorId + "'.");
        }
        var copy = CopyRecord(c, "Vendors", vendor, null);
        copy["parentId"] = vendorId;
        copy = c.Store.Put("Vendors", copy);
        var newVendorId = StringOf(copy, "id")!;
        foreach (var name in c.Store.CollectionNames().Where(n => n.StartsWith("Predefined", StringComparison.Ordinal) && n != "PredefinedVendors").ToList())
        {
            foreach (var item in c.Store.Collection(name).Values.Where(i => StringOf(i, "vendorId") == vendorId).ToList())
            {
                CopyRecord(c, name["Predefined".Length..], item, newVendorId);
            }
        }
        return Json(copy, 201);
    }

    private static JObject CopyRecord(Call c, string collection, JObject item, string? vendorId)
    {
        var copy = (JObject)item.DeepClone();
        copy["id"] = Store.NewId();
        copy["datasetId"] = c.Caller.DatasetId;
        if (vendorId != null)
        {
            copy["vendorId"] = vendorId;
        }
        return c.Store.Put(collection, copy);
    }

    /// <summary>
    /// Stores an uploaded file under its resource name and answers its header (the fields of both
    /// StoredResourceHeader and CadDetailHeader).
    /// </summary>
    private static JObject StoreResource(Call c, string collection, JObject? request)
    {
        var name = request == null ? null : StringOf(request, "fendeVioResourceName");
        if (name == null)
        {
            throw new ArgumentException("The upload names no resource.");
        }
        var size = StringOf(request!, "fileBytes") is { } data ? Convert.FromBase64String(data).LongLength : 0;
        var header = new JObject
        {
            ["id"] = name,
            ["wrn"] = name,
            ["fileName"] = name,
            ["fendeVioResourceName"] = name,
            ["type"] = request!["fileType"],
            ["contentType"] = request["contentType"],
            ["fileSizeBytes"] = size,
            ["size"] = size,
            ["vendorId"] = FendeVioResourceName.TryParse(name, out var parsed) ? parsed.VendorId : null,
            ["datasetId"] = c.Caller.DatasetId,
            ["uploadedAt"] = DateTime.UtcNow,
            ["uploadedBy"] = c.Caller.UserId,
        };
        var item = (JObject)header.DeepClone();
        item["fileBytes"] = request["fileBytes"];
        item["metadata"] = request["metadata"];
        c.Store.Put(collection, item);
        return header;
    }

    private static IResult UploadResources(Call c, JArray? items)
    {
        var results = (items ?? []).OfType<JObject>().Select(i => new JObject
        {
            ["key"] = i["fendeVioResourceName"],
            ["status"] = 200,
            ["header"] = StoreResource(c, "StoredResources", i),
        });
        return c.Shape.Kind == ShapeKind.None ? Results.NoContent() : Json(new JArray(results));
    }

    private static IResult DownloadResources(Call c)
    {
        var resources = c.Store.Collection("StoredResources");
        var results = (c.Body as JArray ?? []).Select(k => k.ToString()).Select(key => resources.TryGetValue(key, out var item)
            ? new JObject { ["key"] = key, ["status"] = 200, ["contentType"] = item["contentType"], ["data"] = item["fileBytes"] }
            : new JObject { ["key"] = key, ["status"] = 404 });
        return Json(new JArray(results));
    }

    #endregion

    #region Answers

    private static IResult Answer(Call c, JObject? item) => c.Shape.Kind switch
    {
        ShapeKind.None => Results.NoContent(),
        ShapeKind.Bool => Json(true),
        ShapeKind.Int => Json(item == null ? 0 : 1),
        ShapeKind.File => item == null ? Results.Ok() : FileOf(item),
        ShapeKind.List => List(c, item == null ? [] : [item]),
        ShapeKind.Map => Json(new JObject()),
        _ => item == null ? Results.NoContent() : Json(item, c.Method == "POST" ? 201 : 200),
    };

    private static IResult List(Call c, List<JObject> items)
        => Json(c.Shape.StringItems ? new JArray(items.Select(i => i["id"])) : new JArray(items));

    /// <summary>A stored file: its base64 content when the record holds one, else the record itself.</summary>
    private static IResult FileOf(JObject item)
    {
        foreach (var name in new[] { "fileBytes", "data", "content", "bytes", "file" })
        {
            if (item[name] is JValue { Type: JTokenType.String } value)
            {
                try
                {
                    return Results.Bytes(Convert.FromBase64String((string)value!), "application/octet-stream");
                }
                catch (FormatException)
                {
                    break;
                }
            }
        }
        return Results.Bytes(Encoding.UTF8.GetBytes(item.ToString(Formatting.None)), "application/octet-stream");
    }

    private static IResult Json(JToken value, int status = 200)
        => Results.Content(value.ToString(Formatting.None), "application/json", Encoding.UTF8, status);

    private static IResult Problem(int status, string title, string detail, string? type = null)
        => Results.Problem(detail: detail, statusCode: status, title: title, type: type);

    private static IResult NotFound(string detail) => Problem(404, "Not found", detail);

    #endregion
}
