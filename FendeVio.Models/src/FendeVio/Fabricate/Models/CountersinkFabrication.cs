/*
 * A countersink fabrication with an Angle; its BSON discriminator and FabricationType use the same
 * string.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Fabricate.Models
{
    [BsonDiscriminator("CountersinkFabrication")]
    public class CountersinkFabrication : FabricationBase
    {
        public override string FabricationType => "CountersinkFabrication";
        public double Angle { get; set; }
    }
}
