namespace FendeVio.UI.Main.UI.DoorLeaves
{
    /// <summary>
    /// Answer to how a zero-profile door leaf should be handled.
    /// </summary>
    public enum ZeroProfileChoice
    {
        /// <summary>Set the profile to 0.00 for the door stiles.</summary>
        StilesOnly,

        /// <summary>Set the profile to 0.00 for all four sides of the door leaf.</summary>
        AllSides,

        /// <summary>Don't do anything different for this case.</summary>
        DoNothing,
    }
}
