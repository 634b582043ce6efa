using System;
using FendeVio.Models.Teams;

namespace FendeVio.Api.Models.Notifications
{
    /// <summary>
    /// A change that happened to a TeamLinkInvite associated with a team.
    /// </summary>
    public sealed class TeamLinkInviteChange
    {
        /// <summary>
        /// Instantiate the change using the standard constructor.
        /// </summary>
        /// <param name="invite">The invitation the change is about.</param>
        /// <param name="type">The reason the change happened.</param>
        public TeamLinkInviteChange(TeamLinkInvite invite, TeamLinkInviteChangeType type = TeamLinkInviteChangeType.Added)
        {
            // Reads invite.Id, so a null invite throws here.
            Invite = invite;
            Type = type;
            InviteId = invite.Id;
        }

        /// <summary>
        /// Reason for the change.
        /// </summary>
        public TeamLinkInviteChangeType Type { get; init; }
        /// <summary>
        /// The id of the invite affected by the change.
        /// </summary>
        public string InviteId { get; init; }
        /// <summary>
        /// The invite affected by the change.
        /// </summary>
        public TeamLinkInvite Invite { get; init; }
    }

}
