// Stand-in for the program's SignalR hub (/hub, Newtonsoft protocol): sessions, job locks and team
// links, with the pushes (Disconnect, TeamLinkInviteChanged, TeamLinkChanged; JobChanged and
// TransferChanged come from RestApi) sent to the other sessions when their cause happens.
using FendeVio.Api.Models;
using FendeVio.Api.Models.Hubs;
using FendeVio.Api.Models.Notifications;
using FendeVio.Api.Models.Socket;
using FendeVio.Models.Teams;
using Microsoft.AspNetCore.SignalR;

namespace ApiServer;

public sealed class ApiHub(Store store) : Hub
{
    private List<TeamLinkInvite> Invites => store.TeamLinkInvites;
    private List<TeamLink> Links => store.TeamLinks;
    private Dictionary<string, TeamLinkCode> Codes => store.TeamLinkCodes;

    public override Task OnConnectedAsync()
    {
        var caller = Caller.Of(Context.GetHttpContext()!, store);
        lock (store.Gate)
        {
            store.Sessions[Context.ConnectionId] = new Session(Context.ConnectionId, caller);
        }
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        lock (store.Gate)
        {
            store.Sessions.Remove(Context.ConnectionId);
            ReleaseLocks();
        }
        return base.OnDisconnectedAsync(exception);
    }

    private Session Me
    {
        get
        {
            lock (store.Gate)
            {
                return store.Sessions[Context.ConnectionId];
            }
        }
    }

    /// <summary>
    /// Starts the session for a device. The same account's sessions on other devices are told to
    /// disconnect.
    /// </summary>
    public async Task<BeginSessionResponse> BeginSession(BeginSessionRequest request)
    {
        var validation = new BeginSessionRequestValidator().Validate(request ?? new BeginSessionRequest());
        if (!validation.IsValid)
        {
            return new BeginSessionResponse(new ErrorResponse(validation.Errors[0].ErrorMessage, "BAD_REQUEST"));
        }
        List<string> others;
        lock (store.Gate)
        {
            var me = store.Sessions[Context.ConnectionId];
            me.DeviceName = request!.DeviceName;
            others = store.Sessions.Values
                .Where(s => me.Caller.SignedIn && s.Caller.UserId == me.Caller.UserId && s.DeviceName != null && s.DeviceName != me.DeviceName)
                .Select(s => s.ConnectionId)
                .ToList();
        }
        await Clients.Clients(others).SendAsync("Disconnect", "Signed in on another device.");
        return new BeginSessionResponse(true);
    }

    public JobLockResponse LockJob(JobLockRequest request)
    {
        if (request?.JobId == null)
        {
            return new JobLockResponse(new ArgumentNullErrorDetails("jobId"));
        }
        lock (store.Gate)
        {
            var me = store.Sessions[Context.ConnectionId];
            if (!store.Collection("Jobs").TryGetValue(request.JobId, out var job))
            {
                return new JobLockResponse(new ErrorDetails("JOB_NOT_FOUND", "The job does not exist."));
            }
            var dataset = job.Value<string>("datasetId");
            if (dataset != null && me.Caller.DatasetId != null && dataset != me.Caller.DatasetId)
            {
                return new JobLockResponse(new ErrorDetails("ACCESS_DENIED", "The job belongs to another team."));
            }
            if (store.JobLocks.TryGetValue(request.JobId, out var holder) && holder != Context.ConnectionId && store.Sessions.ContainsKey(holder) && !request.Force)
            {
                return new JobLockResponse(new ErrorDetails("JOB_IN_USE", "The job is open in another session (" + store.Sessions[holder].Caller.Email + ")."));
            }
            // A session holds one job at a time.
            ReleaseLocks();
            store.JobLocks[request.JobId] = Context.ConnectionId;
            return new JobLockResponse(true);
        }
    }

    public void UnlockJob()
    {
        lock (store.Gate)
        {
            ReleaseLocks();
        }
    }

    private void ReleaseLocks()
    {
        foreach (var jobId in store.JobLocks.Where(l => l.Value == Context.ConnectionId).Select(l => l.Key).ToList())
        {
            store.JobLocks.Remove(jobId);
        }
    }

    #region Team links

    public TeamLinkGetLinkCodeResult TeamLinkGetLinkCode()
    {
        var team = Me.TeamId!;
        lock (store.Gate)
        {
            if (!Codes.TryGetValue(team, out var code))
            {
                code = new TeamLinkCode(Store.NewId(), Convert.ToHexString(Guid.NewGuid().ToByteArray())[..8], team, DateTime.UtcNow);
                Codes[team] = code;
            }
            return new TeamLinkGetLinkCodeResult(code);
        }
    }

    public async Task<TeamLinkSendInviteResult> TeamLinkSendInvite(TeamLinkSendInviteRequest request)
    {
        var me = Me;
        TeamLinkInvite invite;
        lock (store.Gate)
        {
            var target = Codes.Values.FirstOrDefault(c => string.Equals(c.Code, request?.TeamLinkCode, StringComparison.OrdinalIgnoreCase));
            if (target == null)
            {
                return new TeamLinkSendInviteResult(null!, Error(TeamLinkSendInviteResult.ErrorTypeNotFound, "No team has that link code."));
            }
            if (target.TeamId == me.TeamId)
            {
                return new TeamLinkSendInviteResult(null!, Error(TeamLinkSendInviteResult.ErrorTypeCannotAddOwnTeam, "That is your own team's code."));
            }
            if (Invites.Any(i => i.SourceTeamId == me.TeamId && i.TargetTeamId == target.TeamId && Pending(i)))
            {
                return new TeamLinkSendInviteResult(null!, Error(TeamLinkSendInviteResult.ErrorTypeInviteAlreadyPending, "An invite to that team is pending."));
            }
            if (Links.Any(l => l.TeamId == me.TeamId && l.TargetTeamId == target.TeamId && !l.Revoked))
            {
                return new TeamLinkSendInviteResult(null!, Error(TeamLinkSendInviteResult.ErrorTypeTeamAlreadyLinked, "That team is linked already."));
            }
            var (targetTeamName, targetCompanyName, _) = TeamNames(target.TeamId);
            invite = new TeamLinkInvite(Store.NewId(), me.Caller.CompanyName, me.Caller.TeamName, me.TeamId, me.Caller.UserId, DateTime.UtcNow, targetCompanyName, targetTeamName, target.TeamId);
            Invites.Add(invite);
        }
        await PushInvite(invite, TeamLinkInviteChangeType.Added);
        return new TeamLinkSendInviteResult(invite);
    }

    public TeamLinkGetInvitesResult TeamLinkGetInvites()
    {
        var team = Me.TeamId;
        lock (store.Gate)
        {
            return new TeamLinkGetInvitesResult(Invites.Where(i => (i.SourceTeamId == team || i.TargetTeamId == team) && Pending(i)).ToList());
        }
    }

    public async Task<TeamLinkAcceptInviteResult> TeamLinkAcceptInvite(TeamLinkAcceptInviteRequest request)
    {
        var me = Me;
        TeamLinkInvite? invite;
        List<TeamLink> added;
        lock (store.Gate)
        {
            invite = Invites.FirstOrDefault(i => i.Id == request?.InviteId);
            if (invite == null)
            {
                return new TeamLinkAcceptInviteResult(Error(TeamLinkAcceptInviteResult.ErrorTypeInviteNotFound, "No such invite."));
            }
            if (invite.TargetTeamId != me.TeamId || !Pending(invite))
            {
                return new TeamLinkAcceptInviteResult(Error(TeamLinkAcceptInviteResult.ErrorTypeCannotAccept, "The invite cannot be accepted by this team."));
            }
            Answer(invite, true, me);
            // A link each way, so each team sees the other.
            var now = DateTime.UtcNow;
            added =
            [
                new TeamLink(Store.NewId(), invite.SourceTeamId, TeamNames(invite.SourceTeamId).CompanyId, invite.TargetTeamId, TeamNames(invite.TargetTeamId).CompanyId, invite.TargetTeamName, invite.TargetCompanyName, now, me.Caller.UserId),
                new TeamLink(Store.NewId(), invite.TargetTeamId, me.Caller.CompanyId, invite.SourceTeamId, TeamNames(invite.SourceTeamId).CompanyId, invite.SourceTeamName, invite.SourceCompanyName, now, me.Caller.UserId),
            ];
            Links.AddRange(added);
        }
        await PushInvite(invite, TeamLinkInviteChangeType.Updated);
        foreach (var link in added)
        {
            await PushLink(link.TeamId, new TeamLinkChange(TeamLinkChangeType.Added, link.Id, link));
        }
        return new TeamLinkAcceptInviteResult();
    }

    public async Task<TeamLinkDeclineInviteResult> TeamLinkDeclineInvite(TeamLinkDeclineInviteRequest request)
    {
        var me = Me;
        TeamLinkInvite? invite;
        lock (store.Gate)
        {
            invite = Invites.FirstOrDefault(i => i.Id == request?.InviteId);
            if (invite == null)
            {
                return new TeamLinkDeclineInviteResult(Error(TeamLinkDeclineInviteResult.ErrorTypeInviteNotFound, "No such invite."));
            }
            if (invite.TargetTeamId != me.TeamId || !Pending(invite))
            {
                return new TeamLinkDeclineInviteResult(Error(TeamLinkDeclineInviteResult.ErrorTypeCannotDecline, "The invite cannot be declined by this team."));
            }
            Answer(invite, false, me);
        }
        await PushInvite(invite, TeamLinkInviteChangeType.Updated);
        return new TeamLinkDeclineInviteResult();
    }

    public async Task<TeamLinkCancelInviteResult> TeamLinkCancelInvite(TeamLinkCancelInviteRequest request)
    {
        var me = Me;
        TeamLinkInvite? invite;
        lock (store.Gate)
        {
            invite = Invites.FirstOrDefault(i => i.Id == request?.InviteId);
            if (invite == null)
            {
                return new TeamLinkCancelInviteResult(Error(TeamLinkCancelInviteResult.ErrorTypeInviteNotFound, "No such invite."));
            }
            if (invite.SourceTeamId != me.TeamId || !Pending(invite))
            {
                return new TeamLinkCancelInviteResult(Error(TeamLinkCancelInviteResult.ErrorTypeCannotCancel, "The invite cannot be canceled by this team."));
            }
            invite.Canceled = true;
            invite.CanceledBy = me.Caller.UserId;
            invite.CanceledAt = DateTime.UtcNow;
        }
        await PushInvite(invite, TeamLinkInviteChangeType.Updated);
        return new TeamLinkCancelInviteResult();
    }

    public TeamLinkGetLinksResult TeamLinkGetLinks()
    {
        var team = Me.TeamId;
        lock (store.Gate)
        {
            return new TeamLinkGetLinksResult(Links.Where(l => l.TeamId == team && !l.Revoked).ToList());
        }
    }

    /// <summary>Revokes a link of the caller's team, and the other team's link back.</summary>
    public async Task<TeamLinkRevokeResult> TeamLinkRevokeLink(TeamLinkRevokeRequest request)
    {
        var me = Me;
        List<TeamLink> revoked;
        lock (store.Gate)
        {
            var link = Links.FirstOrDefault(l => l.Id == request?.TeamLinkId && !l.Revoked);
            if (link == null)
            {
                return new TeamLinkRevokeResult(Error(TeamLinkRevokeResult.ErrorTypeLinkNotFound, "No such link."));
            }
            if (link.TeamId != me.TeamId)
            {
                return new TeamLinkRevokeResult(Error(TeamLinkRevokeResult.ErrorTypeCannotRevoke, "The link is not this team's."));
            }
            revoked = Links.Where(l => !l.Revoked && (l == link || (l.TeamId == link.TargetTeamId && l.TargetTeamId == link.TeamId))).ToList();
            foreach (var l in revoked)
            {
                l.Revoked = true;
                l.RevokedAt = DateTime.UtcNow;
                l.RevokedBy = me.Caller.UserId;
            }
        }
        foreach (var l in revoked)
        {
            await PushLink(l.TeamId, new TeamLinkChange(TeamLinkChangeType.Removed, l.Id, null!));
        }
        return new TeamLinkRevokeResult();
    }

    private static bool Pending(TeamLinkInvite invite) => invite.Response == null && !invite.Canceled;

    private static void Answer(TeamLinkInvite invite, bool response, Session me)
    {
        invite.Response = response;
        invite.RespondedBy = me.Caller.UserId;
        invite.RespondedAt = DateTime.UtcNow;
    }

    private static ProblemDetails Error(string type, string detail) => new() { Type = type, Title = type, Detail = detail, Status = 400 };

    /// <summary>A team's names, from its dataset or from a session of it.</summary>
    private (string TeamName, string CompanyName, string CompanyId) TeamNames(string teamId)
    {
        var dataset = store.Collection("Dataset").Values.FirstOrDefault(d => d.Value<string>("teamId") == teamId);
        if (dataset != null)
        {
            return (dataset.Value<string>("teamName") ?? "", dataset.Value<string>("companyName") ?? "", dataset.Value<string>("companyId") ?? "");
        }
        var session = store.Sessions.Values.FirstOrDefault(s => s.TeamId == teamId);
        return session == null ? ("", "", "") : (session.Caller.TeamName, session.Caller.CompanyName, session.Caller.CompanyId);
    }

    private Task PushInvite(TeamLinkInvite invite, TeamLinkInviteChangeType type)
    {
        List<string> connections;
        lock (store.Gate)
        {
            connections = store.TeamConnections(invite.SourceTeamId, Context.ConnectionId)
                .Concat(store.TeamConnections(invite.TargetTeamId, Context.ConnectionId)).Distinct().ToList();
        }
        return Clients.Clients(connections).SendAsync("TeamLinkInviteChanged", new TeamLinkInviteChange(invite, type));
    }

    private Task PushLink(string teamId, TeamLinkChange change)
    {
        List<string> connections;
        lock (store.Gate)
        {
            connections = store.TeamConnections(teamId, Context.ConnectionId);
        }
        return Clients.Clients(connections).SendAsync("TeamLinkChanged", change);
    }

    #endregion
}
