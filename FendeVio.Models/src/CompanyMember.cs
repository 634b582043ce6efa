/*
 * Company member record with only string fields; DeepCopy creates a new instance with the same
 * values, so setting a property on the copy leaves the original unchanged.
 */
namespace FendeVio.Models
{
    /// <summary>
    /// A user who belongs to a company.
    /// </summary>
    public class CompanyMember
    {
        public string Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public CompanyMember DeepCopy()
        {
            return new CompanyMember
            {
                Id = Id,
                FirstName = FirstName,
                LastName = LastName,
                Email = Email
            };
        }
    }
}
