/*
 * Owner record with only string fields; DeepCopy makes a separate instance, and because every
 * field is a string, the two share nothing that can change.
 */
namespace FendeVio.Models
{
    /// <summary>
    /// The user who owns a company.
    /// </summary>
    public class Owner
    {
        public string Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public Owner DeepCopy()
        {
            return new Owner
            {
                Id = Id,
                FirstName = FirstName,
                LastName = LastName,
                Email = Email
            };
        }
    }
}
