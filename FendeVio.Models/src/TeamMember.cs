/*
 * Identifies a team member by email address alone.
 */
namespace FendeVio.Models
{
    public class TeamMember
    {
        public TeamMember(string email)
        {
            Email = email;
        }

        public string Email { get; set; }
    }
}
