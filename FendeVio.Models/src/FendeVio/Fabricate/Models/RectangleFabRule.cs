/*
 * A rectangular fabrication rule that adds Width and Height to the shared FabRuleBase fields, and
 * is stored and read under the "RectangleFabrication" discriminator.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Fabricate.Models
{
    [BsonDiscriminator("RectangleFabrication")]
    public class RectangleFabRule : FabRuleBase
    {
        public RectangleFabRule(string partBlockReferenceId, string partNumber)
            : base(partBlockReferenceId, partNumber)
        {
        }

        public override string FabricationType => "RectangleFabrication";

        // Rectangle-specific properties
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
