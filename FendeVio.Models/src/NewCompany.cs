/*
 * NewCompany holds the name, address, phone, optional website, teams and members of a company.
 * Company extends it, and its DeepCopy relies on Teams and Members being non-null.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    public class NewCompany
    {
        public NewCompany(string name, Address address, string phone)
        {
            Name = name;
            Address = address;
            Phone = phone;
        }

        public string Name { get; set; }

        public Address Address { get; set; }

        public string Phone { get; set; }

        /// <summary>
        /// Website is left out of the stored document while it is null.
        /// </summary>
        [BsonIgnoreIfNull]
        public string? Website { get; set; }

        public IList<Team> Teams { get; set; } = new List<Team>();

        public IList<CompanyMember> Members { get; set; } = new List<CompanyMember>();
    }
}
