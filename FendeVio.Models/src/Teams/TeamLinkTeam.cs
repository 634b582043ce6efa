/*
 * Carries a team's id and name together with its company's id and name, all set from the primary
 * constructor and changeable afterwards.
 */
namespace FendeVio.Models.Teams;

public class TeamLinkTeam(
    string teamId,
    string teamName,
    string companyId,
    string companyName
)
{
    public string TeamId { get; set; } = teamId;

    public string TeamName { get; set; } = teamName;

    public string CompanyId { get; set; } = companyId;

    public string CompanyName { get; set; } = companyName;
}
