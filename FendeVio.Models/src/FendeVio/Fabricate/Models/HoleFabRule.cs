/*
 * A hole fabrication rule with no fields beyond FabRuleBase, identified by the "HoleFabrication"
 * discriminator.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Fabricate.Models
{
    [BsonDiscriminator("HoleFabrication")]
    public class HoleFabRule : FabRuleBase
    {
        public HoleFabRule(string partBlockReferenceId, string partNumber)
            : base(partBlockReferenceId, partNumber)
        {
        }

        public override string FabricationType => "HoleFabrication";
    }
}
