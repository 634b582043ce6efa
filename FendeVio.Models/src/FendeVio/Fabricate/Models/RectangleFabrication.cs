/*
 * A rectangular fabrication sized by Width and Height, stored under a discriminator equal to its
 * FabricationType.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Fabricate.Models
{
    [BsonDiscriminator("RectangleFabrication")]
    public class RectangleFabrication : FabricationBase
    {
        public override string FabricationType => "RectangleFabrication";
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
