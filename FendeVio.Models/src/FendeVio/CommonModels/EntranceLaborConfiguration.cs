/*
 * Holds a named set of door-entrance labor minutes for a dataset. The times are split into install
 * and bench fabrication groups, and both groups start as empty instances, so they are not null on
 * a new object.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.CommonModels;

public class EntranceLaborConfiguration 
{
    /// <summary>
    /// Id and DatasetId are ObjectIds in BSON but strings here, and both are nullable.
    /// </summary>
    [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
    public string? Id { get; set; }

    [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
    public string? DatasetId { get; set; }

    public string? Name { get; set; }

    // Installation times (6 fields total)
    public EntranceLaborInstallMinutes InstallMinutes { get; set; } = new();

    // Bench/fabrication times (5 fields total)
    public EntranceLaborFabricationMinutes FabricationMinutes { get; set; } = new();
}

public class EntranceLaborInstallMinutes
{
    public double SingleDoorWithTransom { get; set; }
    public double SingleDoorWithoutTransom { get; set; }
    public double DoorPairWithTransom { get; set; }
    public double DoorPairWithoutTransom { get; set; }
    public double DoorLeafAdjustment { get; set; }
    public double DoorLeafHardware { get; set; }
}

/// <summary>
/// Has the install set's fields except DoorLeafHardware, so it holds five times against six.
/// </summary>
public class EntranceLaborFabricationMinutes
{
    public double SingleDoorWithTransom { get; set; }
    public double SingleDoorWithoutTransom { get; set; }
    public double DoorPairWithTransom { get; set; }
    public double DoorPairWithoutTransom { get; set; }
    public double DoorLeafAdjustment { get; set; }
}
