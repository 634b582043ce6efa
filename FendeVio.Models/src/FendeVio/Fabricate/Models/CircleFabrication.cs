/*
 * A circular fabrication with a Diameter, stored under a discriminator equal to its
 * FabricationType.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Fabricate.Models
{
    [BsonDiscriminator("CircleFabrication")]
    public class CircleFabrication : FabricationBase
    {
        public override string FabricationType => "CircleFabrication";
        public double Diameter { get; set; }
    }
}
