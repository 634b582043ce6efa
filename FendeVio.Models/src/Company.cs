/*
 * Company extends NewCompany with the data kept once a company is stored: its id, audit fields,
 * owner, billing details, subscription state and notes. DeepCopy builds an independent copy. It
 * first calls the constructor, then replaces the nested objects with copies, then appends copies
 * of every member, team, subscription history entry and note to the copy's empty lists.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace FendeVio.Models
{
    public class Company : NewCompany
    {
        public Company(string id, string createdBy, DateTime createdAt, DateTime modifiedDate, string name, Address address, Owner owner, string phone):
            base(name, address, phone)
        {
            Id = id;
            Owner = owner;
            CreatedBy = createdBy;
            CreatedAt = createdAt;
            ModifiedAt = modifiedDate;
            // SubscriptionHistory starts empty so DeepCopy can append copied entries without a
            // null check.
            SubscriptionHistory = new List<CompanySubscription>();
        }

        /// <summary>
        /// Id is held as a string in code but written to MongoDB as an ObjectId, so it must be a
        /// valid 24-digit hex ObjectId string.
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        /// <summary>
        /// LegacyId is left out of the stored document while it is null.
        /// </summary>
        [BsonIgnoreIfNull]
        public string? LegacyId { get; set; }

        public Owner Owner { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime ModifiedAt { get; set; }

        [BsonIgnoreIfNull]
        public string? StripeId { get; set; }

        public CompanySubscription? Subscription { get; set; }

        public IList<CompanySubscription> SubscriptionHistory { get; set; }

        public bool EligibleForTrial { get; set; }

        public IList<CompanyNote> Notes { get; set; } = new List<CompanyNote>();

        public bool RolesAndPermissionsEnabled { get; set; }

        public DateTime Version { get; set; }

        /// <summary>
        /// CanManageMembers is never written to or read from MongoDB.
        /// </summary>
        [BsonIgnore]
        public bool CanManageMembers { get; set; }

        public Company DeepCopy()
        {
            // The constructor first receives the original Owner and Address, and the initializer
            // then replaces them with copies. Owner and Address must therefore be non-null,
            // because DeepCopy is called on them directly.
            Company copy = new Company(
                Id,
                CreatedBy,
                CreatedAt,
                ModifiedAt,
                Name,
                Address,
                Owner,
                Phone)
            {
                Subscription = Subscription?.DeepCopy(),
                EligibleForTrial = EligibleForTrial,
                RolesAndPermissionsEnabled = RolesAndPermissionsEnabled,
                Version = Version,
                StripeId = StripeId,
                Owner = Owner.DeepCopy(),
                Address = Address.DeepCopy(),
                LegacyId = LegacyId
            };

            // Members and Teams come from NewCompany's initializers, so the copy's lists start
            // empty and hold only the copied entries after these loops.
            foreach (CompanyMember member in Members)
            {
                copy.Members.Add(member.DeepCopy());
            }

            foreach (CompanySubscription subscription in SubscriptionHistory)
            {
                copy.SubscriptionHistory.Add(subscription.DeepCopy());
            }

            foreach (CompanyNote note in Notes)
            {
                copy.Notes.Add(note.DeepCopy());
            }

            foreach (var team in Teams)
            {
                copy.Teams.Add(team.DeepCopy());
            }

            return copy;
        }
    }
}
