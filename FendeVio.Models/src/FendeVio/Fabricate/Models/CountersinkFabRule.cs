/*
 * A countersink fabrication rule that adds Angle to the shared FabRuleBase fields, and is stored
 * and read under the "CountersinkFabrication" discriminator.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Fabricate.Models
{
    [BsonDiscriminator("CountersinkFabrication")]
    public class CountersinkFabRule : FabRuleBase
    {
        public CountersinkFabRule(string partBlockReferenceId, string partNumber)
            : base(partBlockReferenceId, partNumber)
        {
        }

        public override string FabricationType => "CountersinkFabrication";

        // Countersink-specific properties
        public double Angle { get; set; }
    }
}
