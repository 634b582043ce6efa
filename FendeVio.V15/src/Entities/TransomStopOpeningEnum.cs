namespace FendeVio.Entities
{
    /// <summary>
    /// Values of DoorFrame.StopPositions (iWhereStop), where the transom stops go. NoStop puts no
    /// stop at the top of the transom opening.
    /// </summary>
    public static class TransomStopOpeningEnum
    {
        public const short NoStop = 0;
    }
}
