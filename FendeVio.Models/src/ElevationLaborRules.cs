/*
 * Holds an elevation's labor ruleset reference and its line-item modifications, stored under the
 * BSON name lineItems.
 */
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    [BsonIgnoreExtraElements]
    public class ElevationLaborRules
    {
        [BsonRepresentation(BsonType.ObjectId)]
        public string RulesetId { get; set; }

        [BsonElement("lineItems")]
        public List<LaborRuleModification> LineItems { get; set; } = new List<LaborRuleModification>();
        
        /// <summary>
        /// Each line item is copied through its own DeepCopy, so changing the copy's list or items
        /// leaves the original untouched.
        /// </summary>
        public ElevationLaborRules DeepCopy()
        {
            return new ElevationLaborRules()
            {
                RulesetId = RulesetId,
                LineItems = LineItems.Select(x=>x.DeepCopy()).ToList()
            };
        }
    }
}
