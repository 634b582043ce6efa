/*
 * A slot fabrication rule that adds Width and Height to the shared FabRuleBase fields, and is
 * stored and read under the "SlotFabrication" discriminator.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Fabricate.Models
{
    [BsonDiscriminator("SlotFabrication")]
    public class SlotFabRule : FabRuleBase
    {
        public SlotFabRule(string partBlockReferenceId, string partNumber)
            : base(partBlockReferenceId, partNumber)
        {
        }

        public override string FabricationType => "SlotFabrication";

        // Slot-specific properties
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
