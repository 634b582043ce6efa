/*
 * A named set of entrance labor minutes for a dataset, keyed by ObjectIds; both groups of minutes
 * start as new objects, so neither is null after construction.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace FendeVio.CommonModels;

public class EntranceLaborConfiguration
{
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string DatasetId { get; set; }

    public string Name { get; set; }

    public EntranceLaborInstallMinutes InstallMinutes { get; set; } = new EntranceLaborInstallMinutes();

    public EntranceLaborFabricationMinutes FabricationMinutes { get; set; } = new EntranceLaborFabricationMinutes();
}
