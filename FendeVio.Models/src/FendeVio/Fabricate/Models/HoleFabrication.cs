/*
 * A hole fabrication with no fields beyond the shared base data.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Fabricate.Models
{
    [BsonDiscriminator("HoleFabrication")]
    public class HoleFabrication : FabricationBase
    {
        public override string FabricationType => "HoleFabrication";
    }
}
