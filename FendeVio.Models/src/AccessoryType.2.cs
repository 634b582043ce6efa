namespace FendeVio.Models
{
    /// <summary>
    /// The scope to which AccessoryPreset applies.
    /// Values are storage-critical; do not reorder.
    /// </summary>
    public enum AccessoryType
    {
        /// <summary>Denotes accessory to add to whole drawing</summary>
        PerElevation = 0,
        /// <summary>Denotes accessory to add to each glass part</summary>
        PerLite = 1,
        /// <summary>Denotes accessory to add to frame assembly</summary>
        PerDoorFrame = 2,
        /// <summary>Denotes accessory to add to door assembly</summary>
        PerDoor = 3,
        /// <summary>Denotes accessory to add to a water dam</summary>
        WaterDams = 4,
        /// <summary>Denotes accessory to add to a zone bridge</summary>
        ZoneBridges = 5,
        /// <summary>Denotes per-leaf accessory over a door leaf.</summary>
        PerDoorLeaf = 6,
        /// <summary>Denotes per-lite accessory over a door leaf lite.</summary>
        PerDoorLite = 7,
        /// <summary>Denotes per-entrance accessory over an entrance frame.</summary>
        PerEntrance = 8,
    }
}
