using System;
using FendeVio.Models.Teams;

namespace FendeVio.Api.Models.Notifications;

/// <summary>
/// A change that happened to a TeamLink associated with a team.
/// </summary>
public sealed class TeamLinkChange
{

	/// <param name="type">The type of change the TeamLink underwent.</param>
	/// <param name="teamLinkId">The ID of the TeamLink that underwent the change.</param>
	/// <param name="teamLink">The TeamLink which underwent the change. For removed TeamLinks this may be null.</param>
	/// <exception cref="InvalidOperationException">Thrown if the change type is added or updated, but the associated team link is null.</exception>
	public TeamLinkChange(TeamLinkChangeType type, string teamLinkId, TeamLink teamLink)
	{
		// Added and Updated changes require a TeamLink; other types may pass null.
		if (type is TeamLinkChangeType.Added or TeamLinkChangeType.Updated)
		{
			if (teamLink == null)
			{
				// Thrown before any property is set, so no partial object escapes.
				throw new InvalidOperationException("The team link must be set using the constructor overload when the change type is 'Added' or 'Updated'");
			}
		}

		this.Type = type;
		this.TeamLinkId = teamLinkId;
		this.TeamLink = teamLink;
	}

    /// <summary>
    /// What kind of change has occurred on the TeamLink.
    /// </summary>
    public TeamLinkChangeType Type { get; init; }
    /// <summary>
    /// The ID of the updated TeamLink.
    /// </summary>
    public string TeamLinkId { get; init; }
    /// <summary>
    /// The updated TeamLink. Check the <see cref="Type"/> first, this could be null.
    /// </summary>
    public TeamLink TeamLink { get; init; }
}
