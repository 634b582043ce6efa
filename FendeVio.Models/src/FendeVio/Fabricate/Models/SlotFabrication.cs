/*
 * A slot fabrication sized by Width and Height, with the same fields as a rectangle but its own
 * discriminator.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Fabricate.Models
{
    [BsonDiscriminator("SlotFabrication")]
    public class SlotFabrication : FabricationBase
    {
        public override string FabricationType => "SlotFabrication";
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
