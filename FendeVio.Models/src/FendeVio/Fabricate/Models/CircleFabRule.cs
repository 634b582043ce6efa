/*
 * A circular fabrication rule that adds Diameter to the shared FabRuleBase fields and is stored
 * and read under the "CircleFabrication" discriminator.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Fabricate.Models
{
    [BsonDiscriminator("CircleFabrication")]
    public class CircleFabRule : FabRuleBase
    {
        public CircleFabRule(string partBlockReferenceId, string partNumber)
            : base(partBlockReferenceId, partNumber)
        {
        }

        public override string FabricationType => "CircleFabrication";

        // Circle-specific properties
        public double Diameter { get; set; }
    }
}
