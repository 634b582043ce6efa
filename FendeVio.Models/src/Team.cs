/*
 * Team adds an id, creator and creation time to NewTeam, which holds the name and member list.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    public class Team : NewTeam
    {
        public Team(string id, string name, string createdBy, DateTime createdAt) : base(name)
        {
            Id = id;
            CreatedBy = createdBy;
            CreatedAt = createdAt;
        }

        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedAt { get; set; }

        internal Team DeepCopy()
        {
            // Copies into a new member list, but the TeamMember objects themselves are shared with
            // the original.
            return new Team(Id, Name, CreatedBy, CreatedAt) { Members = Members.ToList() };
        }
    }

    public class NewTeam
    {
        public NewTeam(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        /// <summary>
        /// Starts as an empty list on construction.
        /// </summary>
        public IList<TeamMember> Members { get; set; } = new List<TeamMember>();
    }
}
